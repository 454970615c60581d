/*
 * Pans the background texture across the stage in one of four directions, but only when the
 * texture is larger than the stage along that axis. StartTween sets the move's start and end
 * offsets from the texture size and the stage size read in SetBackground. EndTween then moves all
 * of this object's children up to its parent while keeping their world positions.
 */
using UnityEngine;

public class bgPan : StoryMoveInOut
{
	public enum Movement
	{
		TopToBottom = 0,
		BottomToTop = 1,
		LeftToRight = 2,
		RightToLeft = 3
	}

	public Movement panDirection;

	private UITexture bg;

	private int stageWidth;

	private int stageHeight;

	private bool ride = true;

	public override void SetBackground(StoryBackground background)
	{
		base.SetBackground(background);
		bg = background.background;
		StoryStage stage = background.player.stage;
		stageWidth = Mathf.FloorToInt(stage.Width);
		stageHeight = Mathf.FloorToInt(stage.Height);
	}

	protected override void StartTween(bool forward)
	{
		bool canPan = false;
		if (bg != null && bg.mainTexture != null)
		{
			switch (panDirection)
			{
			case Movement.TopToBottom:
				canPan = bg.height > stageHeight;
				offsetA = new Vector2(0f, -bg.height);
				offsetB = Vector2.zero;
				break;
			case Movement.BottomToTop:
				canPan = bg.height > stageHeight;
				offsetA = Vector2.zero;
				offsetB = new Vector2(0f, -bg.height);
				break;
			case Movement.LeftToRight:
			{
				canPan = bg.width > stageWidth;
				// E.g. a stage 1280 wide and a texture 1600 wide give offsetA (-160, 0) and
				// offsetB (160, 0).
				float halfStage = (float)stageWidth / 2f;
				float halfBg = (float)bg.width / 2f;
				offsetA = new Vector2(halfStage - halfBg, 0f);
				offsetB = new Vector2(0f - halfStage + halfBg, 0f);
				break;
			}
			case Movement.RightToLeft:
			{
				canPan = bg.width > stageWidth;
				float halfStage = (float)stageWidth / 2f;
				float halfBg = (float)bg.width / 2f;
				offsetA = new Vector2(0f - halfStage + halfBg, 0f);
				offsetB = new Vector2(halfStage - halfBg, 0f);
				break;
			}
			}
		}
		if (canPan)
		{
			ride = true;
			base.StartTween(forward);
		}
	}

	protected override void EndTween(bool forward)
	{
		// ride starts true and is set again only when a pan starts, and it is cleared after every
		// end.
		if (ride)
		{
			base.EndTween(forward);
		}
		while (base.transform.childCount > 0)
		{
			base.transform.GetChild(0).SetParent(base.transform.parent, true);
		}
		ride = false;
	}
}
