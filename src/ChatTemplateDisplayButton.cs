/*
 * One tappable template cell, holding either a preset message or an emoji, that passes itself to a
 * callback when clicked. The controller reads Text from that sender to decide what to send.
 */
using UnityEngine;
using System.Collections;

public class ChatTemplateDisplayButton : MonoBehaviour
{
    public delegate void ClickedDelegate(ChatTemplateDisplayButton sender);
    protected ClickedDelegate OnClicked;
    [SerializeField]
    private UILabel lb_text;
    public UISprite emoji;
    public string text;

    private int tenplateID;
    public string Text
    {
        get
        {
            return text;
        }
    }
    public int TenplateID
    {
        get
        {
            return tenplateID;
        }
    }
    public void setTemplateID(int tenplateID, ClickedDelegate callBack, ChatTemplateDisplayController.TemplateMode mode = ChatTemplateDisplayController.TemplateMode.PresetMsg)
    {
        this.tenplateID = tenplateID;
        // The label text comes from ChatSystemConfig, so a user-saved override shows in place of
        // the localized default.
        this.text = ChatSystemConfig.loadTemplateString(tenplateID, mode);
        lb_text.text = text;
        OnClicked = callBack;
    }
    public void SetEmoji(string emojiName, ClickedDelegate callBack)
    {
        // For emoji cells the text that gets sent is the atlas sprite name itself.
        this.text = emojiName;
        emoji.spriteName = emojiName;
        OnClicked = callBack;
    }

    void Start()
    {

    }

    void Update()
    {

    }

    public void onClicked()
    {
        // The press animation plays even when no callback is set; only the sound tells the two
        // cases apart.
        StartCoroutine(clickAnimation());
        if (OnClicked != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            OnClicked(this);
        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
        }
    }
    private IEnumerator clickAnimation()
    {
        // Shrinks to 0.9 over 0.1 s, overshoots to 1.1 over 0.05 s, then settles at 1 over 0.02 s.
        // Each wait matches the length of the tween it follows.
        CommonMethod.scaleTo(this.gameObject, new Vector3(0.9f, 0.9f, 0.9f), 0.1f, 0f, UITweener.Style.Once, UITweener.Method.Linear);
        
        yield return new WaitForSeconds(0.1f);
        CommonMethod.scaleTo(this.gameObject, new Vector3(1.1f, 1.1f, 1.1f), 0.05f, 0f, UITweener.Style.Once, UITweener.Method.Linear);
        yield return new WaitForSeconds(0.05f);
        CommonMethod.scaleTo(this.gameObject, Vector3.one, 0.02f, 0f, UITweener.Style.Once, UITweener.Method.Linear);
        yield break;
    }
    

}
