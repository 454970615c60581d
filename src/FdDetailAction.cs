/*
 * A clickable action button: its action type picks the sprite shown on both the button and its
 * light overlay, and each click plays a button sound and then hands the button itself to one
 * listener. Because the listener gets the sender, one handler can serve several buttons and tell
 * them apart by ActionType.
 */
using UnityEngine;

public class FdDetailAction : MonoBehaviour {

    public enum FdActionType
    {
        Normal = 0,
        Desctruction = 1,              //파괴
        Request = 2,                   //초대
        GuildRequest = 3,             //주군으로 모시기
        GuildReject = 4,             //파면
        Close = 5
    }
    #region DELEGATE
    public delegate void OnClickedDelegate(FdDetailAction sender);
    #endregion

    #region DELEGATE INSTANCE
    public OnClickedDelegate OnClicked;
    #endregion

    #region COMPONENT
    public UIButton Button;
    public UILabel TextLabel;
    public UISprite buttonLight;
    #endregion

    #region PRIVATE VALUE
    /// <summary>
    /// Starts as Normal, the enum's zero value, so assigning Normal first changes nothing and
    /// leaves the sprites as set in the scene.
    /// </summary>
    private FdActionType _actionType;
    
    #endregion

    #region PROPERTY
    public FdActionType ActionType
    {
        get
        {
            return _actionType;
        }
        set
        {
            // Equal values are skipped, so setting the same type again does not touch the sprites.
            if (_actionType != value)
            {
                _actionType = value;
                if (_actionType == FdActionType.Normal)
                {
                    // The light and the button get the same sprite name so the lit state matches
                    // the idle look.
                    buttonLight.spriteName = "Common Button_2";
                    Button.normalSprite = "Common Button_2";
                }
                else if (_actionType == FdActionType.Desctruction)
                {
                    buttonLight.spriteName = "Common Button_2";
                    Button.normalSprite = "Common Button_2";
                }
                else if (_actionType == FdActionType.Request)
                {
                    buttonLight.spriteName = "Common Button_2";
                    Button.normalSprite = "Common Button_2";
                }
                else if (_actionType == FdActionType.GuildRequest)
                {
                    // The two guild actions use circular sprites and Close uses another, while the
                    // first three types share one.
                    buttonLight.spriteName = "Common Button_Circle1";
                    Button.normalSprite = "Common Button_Circle1";
                }
                else if (_actionType == FdActionType.GuildReject)
                {
                    buttonLight.spriteName = "Common Button_Circle2";
                    Button.normalSprite = "Common Button_Circle2";
                }
                else if (_actionType == FdActionType.Close)
                {
                    buttonLight.spriteName = "Common Button_4";
                    Button.normalSprite = "Common Button_4";
                }
            }
        }
    }
   
    #endregion   
   
    public void OnButtonClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // With no listener attached, a click only plays the sound.
        if (OnClicked != null)
        {
            OnClicked(this);
        }
    }


}
