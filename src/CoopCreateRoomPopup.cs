/*
 * Drives the co-op room creation popup. Setup stores the caller's room-creation action and clears
 * the option flags. The buttons then set password, withPassword or shouldRankNear, and CreateRoom
 * runs the action and closes the popup. Any code reading these public fields during the action
 * sees them as the button left them. Setup must run before any create button, since createRoom is
 * assigned only there.
 */
using UnityEngine;
using System;

public class CoopCreateRoomPopup : PopupPageContainer
{
    [SerializeField]
    private PetIconController_v2 petIcon;
    [SerializeField]
    private UILabel rankRangeLabel;

    private OnCloseDelegate cancelCallBack;
    private PlayerData player;
    public delegate void ConfirmDelegate(TeamateData data);

    private Action createRoom;

    internal string password = string.Empty;

    public UIWidget cerateByAllPlayer;

    public bool withPassword = false;
    public PopupPassword popPass;
    public bool shouldRankNear = false;

    public void Setup(Action createRoom, OnCloseDelegate cancelCallBack = null)
    {
        this.player = MainGameController.RunningGame.playerInfo;

        if (cancelCallBack != null) onCloseDelegate += cancelCallBack;

        this.shouldRankNear = false;
        this.withPassword = false;

        this.createRoom = createRoom;
        int nearLevel = Config.coopRoomRankNear;
        // Lower bound of the rank range, floored at 1: level 10 with coopRoomRankNear 3 gives 7,
        // and level 2 gives 1 instead of -1.
        int leftLevel = Mathf.Max(this.player.Level - nearLevel, 1);

        this.rankRangeLabel.text = Localization.Get("create_room_rank2").Replace("@num", leftLevel.ToString());
    }

    public void CreatePrivateRoom()
    {
        this.pageBoard.gameObject.SetActive(false);
        this.popPass.gameObject.SetActive(true);

        // A saved password is reused; a random one is generated only when none loads.
        if (this.popPass.Load() == false)
        {
            this.popPass.RandomPassword();
        }

        this.withPassword = true;
    }

    public void ClosePasswordPopup()
    {
        this.pageBoard.gameObject.SetActive(true);
        this.popPass.gameObject.SetActive(false);

        this.withPassword = false;
    }

    public void CreateRoomForRankRange()
    {
        // Set before CreateRoom so the flag is already true when the createRoom callback runs.
        this.shouldRankNear = true;

        this.CreateRoom();
    }

    public void CreateRoom()
    {
        this.createRoom();
        OnClose();
    }

    public void OnClick_CreateRoomWithPassword()
    {
        this.password = this.popPass.password;

        PopupPassword.Save(this.password);
        this.CreateRoom();
    }
}
