/*
 * A page controller that tags itself as the normal shop page and sets its title on Start.
 */
using UnityEngine;

public class NormalShopPage : PageControllerBase
{
	public override void pageSignature()
	{
		signature = PageSignature.NormalShopPage;
	}

	private void Start()
	{
		base.Start();
		title = "商城";
	}

	private void Update()
	{
		base.Update();
	}
}
