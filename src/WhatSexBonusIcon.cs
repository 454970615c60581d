/*
 * Picks an icon's background and front sprites by type and sets the front sprite's fill to
 * flipCount.
 */
using UnityEngine;

public class WhatSexBonusIcon : MonoBehaviour {
    public UISprite bgSprite;
    public UISprite flipSprite;

    public void Setup(int type, float flipCount) {
        this.bgSprite.spriteName = "MSG_event_" + type + "B";
        this.flipSprite.spriteName = "MSG_event_" + type;
        this.flipSprite.fillAmount = flipCount;
    }
}
