/*
 * Page with its own signature that only sets a fixed title in Awake; Start and Update are empty.
 */
using UnityEngine;

public class PVPSeasonRewardList : PageControllerBase
{
	public override void pageSignature()
	{
		this.signature = PageSignature.PVPSeasonRewardList;
	}

	public new void Awake()
	{
		base.Awake();
		this.title = "季度獎勵一覽";
	}

	private void Start()
	{
	
	}

	private void Update()
	{

	}
}
