/*
 * Shows one tips panel at a time: the static entry point creates the panel under the "Camera"
 * object when none exists, then sets its block type and finish callback. Start loads an image for
 * death or ice blocks and runs a four-second countdown before enabling confirm; confirming runs
 * the callback and destroys the panel.
 */
using UnityEngine;
using System.Collections;

public class TipsDialog : MonoBehaviour 
{
	public delegate void OnFinishedDelegate();
	public OnFinishedDelegate OnFinish;
	[SerializeField]
	UIButton _confirmBtn;
	[SerializeField]
	UILabel _countDownLabel;
    public ImageFromFile image;

	public BlockType TipsBlockType;
	static TipsDialog instance;

	public static void ShowTipsForBlockType(BlockType bt, OnFinishedDelegate OnFinished=null)
	{
		if(instance == null)
		{
			GameObject cameraObj = GameObject.Find("Camera");
			if(cameraObj)
			{
				GameObject go = Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/TipsPanel") as GameObject);
				go.transform.parent = cameraObj.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				instance = go.GetComponent<TipsDialog>();
			}
		}
		// If no object named "Camera" is found, no panel is created and the call does nothing.
		if(instance != null)
		{
			// On a new panel these are set right after Instantiate, before its Start runs, so
			// Start sees the chosen block type.
			instance.TipsBlockType = bt;
			instance.OnFinish = OnFinished;
		}
	}

	public static void DismissTips()
	{
		if(instance != null)
		{
			instance.onConfirmed();
		}
	}

	void Awake()
	{
		_confirmBtn.isEnabled = false;
	}

	void Start()
	{
		if(TipsBlockType == BlockType.DEATH_BLOCK)
		{
            image.LoadTex("/battle/explain/GrimReaper.png");
		}
        else if (TipsBlockType == BlockType.ICE_BLOCK)
        {
            image.LoadTex("/battle/explain/IceLock.png");
        }
		StartCoroutine(activateConfirmBtn());
	}

	IEnumerator activateConfirmBtn()
	{
		yield return new WaitForSeconds(1f);
		_countDownLabel.text = "(3)";
		yield return new WaitForSeconds(1f);
		_countDownLabel.text = "(2)";
		yield return new WaitForSeconds(1f);
		_countDownLabel.text = "(1)";
		yield return new WaitForSeconds(1f);
		_countDownLabel.text = "";

		//show confirm button
		_confirmBtn.isEnabled = true;
	}
	public void onConfirmed()
	{
		if(OnFinish != null)
			OnFinish();
		Destroy(this.gameObject);
	}
}
