/*
 * Positions the bottom bar's tween between the bottom-center screen anchor (posB) and a point 120
 * units below it (posA). These points are recomputed on every Visible call, before the base tween
 * runs.
 */
using UnityEngine;

public class NavBottomBar : NavTween
{
    public UIWidget widget;
    public UIWidget coopHelpMessage;
    public UIWidget iconMain;
    public UIWidget iconTeam;
    public UIWidget iconSummon;
    public UIWidget iconShop;
    public UIWidget iconGuild;
    public UIWidget iconFriend;

    public override void Visible(bool show, bool withTween = true)
    {
        var target = MainSceneController.Instance.ScreenAnchor.BottomCenter.transform;
        posB = target.position;
        posA = target.TransformPoint(target.localPosition + new Vector3(0, -120, 0));
        base.Visible(show, withTween);
    }
}
