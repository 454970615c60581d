/*
 * Shows one reward type's running total in a grid cell and, on a press held without moving, a
 * tooltip with its name. Setup creates the tally on its first call and afterwards passes matching
 * amounts to UpdateExpectReward, which adds or subtracts, hides the cell at zero and refreshes the
 * number. onPressed records the press position and touch and starts a delayed check, and
 * onReleased stops it and hides any tooltip.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class GlyphSellEle : MonoBehaviour
{
    public UI2DSprite itemIcon;
    public UILabel numLabel;

    public RewardData currentReward;

    private string itemName;

    public bool canShowToolTip = false;
    public Vector2 mousePosition = Vector2.zero;
    public Vector2 currentInputPos = Vector2.zero;
    private UICamera.MouseOrTouch touch;
    private Coroutine showToolTips = null;

    /// <summary>
    /// The first call copies type and id with a value of 0, loads the icon and name, then adds that
    /// 0 to itself, so the cell starts hidden. Later calls count only when the AssetId matches: for
    /// example, adding 5 and then 3 shows 8, and removing 8 hides the cell again.
    /// </summary>
    public void Setup(RewardData rewardData = null , bool isAdd = true)
    {
        if (rewardData != null)
        {
            if (currentReward == null)
            {
                currentReward = new RewardData(rewardData.RewardType, rewardData.AssetId, 0);
                Sprite sprite = AssetsManager.CreateSpriteFromDocumentPath(RewardData.FindItemDataByRewardData(rewardData).ItemIconPath);
                itemIcon.sprite2D = sprite;
                itemName = RewardData.FindItemDataByRewardData(rewardData).ItemName;
                UpdateExpectReward(currentReward,isAdd);
            }
            else if(currentReward.AssetId == rewardData.AssetId)
            {
                UpdateExpectReward(rewardData, isAdd);
            }
        }
    }

    public void UpdateExpectReward(RewardData data, bool isAdd)
    {
        if (isAdd)
        {
            currentReward.Value += data.Value;
        }
        else
        {
            currentReward.Value -= data.Value;
        }
        if (currentReward.Value == 0)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            this.gameObject.SetActive(true);
        }
        numLabel.text = currentReward.Value.ToString();
    }

    public void onPressed()
    {
        mousePosition = Input.mousePosition;
        touch = UICamera.currentTouch;
        showToolTips = StartCoroutine(showToolTip());
    }

    public void onReleased()
    {
        if (showToolTips != null)
        {
            StopCoroutine(showToolTips);
        }
        StopCoroutine(showToolTip());
        if (ToolTip.sharedToolTip != null)
            ToolTip.hiddenToolTip();
    }

    IEnumerator showToolTip()
    {
        // Yields before sampling the button, so the held-and-still test runs after the press
        // rather than on it.
        yield return new WaitForSeconds(0.0f);
        enabled = true;
        bool isPressed = false;
        isPressed = Input.GetMouseButton(0);
        // move to a far far away to detect whether the mouse position is really move
        currentInputPos = isPressed ? (Vector2)Input.mousePosition : new Vector2(10000, 10000);
        // if the pressed is true and hasn't move
        isPressed &= Vector2.Distance(mousePosition, currentInputPos).CompareTo(30f) <= 0;
        if (isPressed)
        {
            ToolTip.showToolTip(touch.current.GetComponent<UIWidget>(), touch, itemName);
        }
    }

}
