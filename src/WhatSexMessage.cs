/*
 * Renders one chat message row, picking a layout from message_type: own text, incoming text, a
 * bonus thumbnail that opens an album page, or a voice clip with play and pause buttons. Setting
 * must run before the other methods, because the click handlers read the _messageJson and itemType
 * it stores. AnimationText is a coroutine that plays the sending or typing effect and then hands
 * control back through its callback. Voice playback is left to whoever assigns voicePlayAction and
 * voicePauseAction; this component only swaps button visibility and passes itself along.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WhatSexMessage : MonoBehaviour
{
    public GameObject meSide;
    public UILabel mebubbleLable;
    public UISprite meTick;

    public GameObject npcSide;
    public UILabel npcbubbleLable;
    public GameObject bonus;
    public ImageFromFile bonusImage;
    public GameObject npcbubble;
    public UITexture npcTexture;
    public UILabel npcName;
    public UISprite npcInputAnimation;
    public GameObject npcPetIcon;
    public GameObject voiceGO;
    public UILabel voiceTimeLable;
    public UIButton voicePlayButton;
    public UIButton voicePauseButton;

    /// <summary>
    /// Invoked with the clip and this row, so the receiver knows which row is playing. Both voice
    /// delegates are called without a null check and must be assigned before the buttons are
    /// clicked.
    /// </summary>
    public UnityAction<AudioClip,WhatSexMessage> voicePlayAction;
    public UnityAction<WhatSexMessage> voicePauseAction;
    public UnityAction cgChangePageAction;

    [SerializeField]public WhatSexMessageJson _messageJson;

    /// <summary>
    /// Set by Setting to CG for type 2 and Spine for type 3, then passed to the album panel. For
    /// other types it keeps whatever value it already had.
    /// </summary>
    private EventAlbumBox.AlbumItemType itemType;

    public void Setting(WhatSexMessageJson messageJson)
    {
        _messageJson = messageJson;

        // Hides every optional part first, so a reused row shows only the parts for the new type.
        meSide.SetActive(false);
        npcSide.SetActive(false);
        bonus.SetActive(false);
        npcInputAnimation.gameObject.SetActive(false);
        // 0 is own text, 1 is incoming text, 2 and 3 are bonus thumbnails that differ only in
        // itemType, and 4 is voice. Any other value leaves the whole row hidden.
        switch (messageJson.message_type)
        {
            case 0:
                meSide.SetActive(true);
                mebubbleLable.text = messageJson.message_text;
                // Caps wide labels at 520 and lets them grow in height, so long text wraps. For
                // example, a label 700 wide becomes 520 wide and taller.
                if (mebubbleLable.width > 520)
                {
                    mebubbleLable.overflowMethod = UILabel.Overflow.ResizeHeight;
                    mebubbleLable.width = 520;
                }
                // tick02 is the settled state; AnimationText switches to tick01 while the message
                // is being sent.
                meTick.spriteName = "MSG_tick02";
                break;
            case 1:
                npcSide.SetActive(true);
                npcbubble.SetActive(true);
                npcPetIcon.SetActive(true);
                voiceGO.SetActive(false);
                npcbubbleLable.text = messageJson.message_text;
                // Incoming bubbles are capped at 420 rather than 520.
                if (npcbubbleLable.width > 420)
                {
                    npcbubbleLable.overflowMethod = UILabel.Overflow.ResizeHeight;
                    npcbubbleLable.width = 420;
                }
                npcTexture.mainTexture = AssetsManager.CreatePetIconSpriteWithPetId(messageJson.sender,-1,true);
                npcName.text = GameEngine_Pet.PetConfigManager.instance.GetPetConfigData(messageJson.sender).Name;
                break;
            case 2:
                npcSide.SetActive(true);
                npcbubble.SetActive(false);
                npcPetIcon.SetActive(false);
                bonus.SetActive(true);
                voiceGO.SetActive(false);
                npcTexture.mainTexture = AssetsManager.CreatePetIconSpriteWithPetId(messageJson.sender, -1, true);
                npcName.text = GameEngine_Pet.PetConfigManager.instance.GetPetConfigData(messageJson.sender).Name;
                // Builds the thumbnail path from pet_id and cg_id. For example, pet 3 and cg 7
                // give /pet_event/CGIcon/Pet3/Pet3_EventAlbum_7_s.png.
                bonusImage.LoadTex(string.Format("/pet_event/CGIcon/Pet{0}/Pet{0}_EventAlbum_{1}_s.{2}", messageJson.bouns_cg_setting.pet_id, messageJson.bouns_cg_setting.cg_id, "png"));
                itemType = EventAlbumBox.AlbumItemType.CG;
                break;
            case 3:
                npcSide.SetActive(true);
                npcbubble.SetActive(false);
                npcPetIcon.SetActive(false);
                bonus.SetActive(true);
                voiceGO.SetActive(false);
                npcTexture.mainTexture = AssetsManager.CreatePetIconSpriteWithPetId(messageJson.sender, -1, true);
                npcName.text = GameEngine_Pet.PetConfigManager.instance.GetPetConfigData(messageJson.sender).Name;
                bonusImage.LoadTex(string.Format("/pet_event/CGIcon/Pet{0}/Pet{0}_EventAlbum_{1}_s.{2}", messageJson.bouns_cg_setting.pet_id, messageJson.bouns_cg_setting.cg_id, "png"));
                itemType = EventAlbumBox.AlbumItemType.Spine;
                break;
            case 4:
                npcSide.SetActive(true);
                npcbubble.SetActive(false);
                npcPetIcon.SetActive(true);
                bonus.SetActive(false);
                voiceGO.SetActive(true);
                npcTexture.mainTexture = AssetsManager.CreatePetIconSpriteWithPetId(messageJson.sender, -1, true);
                npcName.text = GameEngine_Pet.PetConfigManager.instance.GetPetConfigData(messageJson.sender).Name;
                // Shows voice_size formatted as minutes and seconds.
                voiceTimeLable.text = Utility.GetLansaviaTimerOnlyMinuteSecond(messageJson.voice_setting.voice_size);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// For own messages it shows tick01, waits 2 seconds, then calls afterAtion. For incoming
    /// messages it hides the bubble, bonus and voice parts and plays the loading frames before
    /// calling afterAtion. It does not re-show the hidden parts and leaves the loading sprite
    /// active.
    /// </summary>
    public IEnumerator AnimationText(bool isMe, UnityAction afterAtion)
    {
        if (isMe)
        {
            meTick.spriteName = "MSG_tick01";
            yield return new WaitForSeconds(2f);
            afterAtion();
            yield break;
        }
        else
        {
            bonus.SetActive(false);
            npcbubble.SetActive(false);
            voiceGO.SetActive(false);
            npcInputAnimation.gameObject.SetActive(true);
            // i runs from 0 to 3 inclusive, so the loop makes 4 passes of 3 frames at 0.33 s each,
            // about 3.96 s in total.
            for (int i = 0; i <= 3; i++)
            {
                npcInputAnimation.spriteName = "MSG_talkbox_loading01";
                yield return new WaitForSeconds(0.33f);
                npcInputAnimation.spriteName = "MSG_talkbox_loading02";
                yield return new WaitForSeconds(0.33f);
                npcInputAnimation.spriteName = "MSG_talkbox_loading03";
                yield return new WaitForSeconds(0.33f);
            }
            afterAtion();
        }
    }

    public void OnBounsCGClick()
    {
        // Calls cgChangePageAction first, with no null check. It then loads the album prefab,
        // gives it the ids and itemType from Setting, and pushes it as a new navigation layer over
        // this transform.
        cgChangePageAction();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject albumPanelObject = Instantiate(Resources.Load("Prefabs/Pages UI/Event/EventAlbum/EventAlbumPanel") as GameObject);
        EventAlbumPanel albumPanel = albumPanelObject.GetComponent<EventAlbumPanel>();
        albumPanel.importData(_messageJson.bouns_cg_setting.pet_id,_messageJson.bouns_cg_setting.cg_id,itemType);
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(albumPanel, transform, true);
    }

    public void OnClickVoicePlay()
    {
        // Playback starts only if the clip named by voice_name is already in the sound dictionary.
        // Otherwise the click does nothing and the buttons stay as they are.
        if (SoundManger.Instance.sfxDict.ContainsKey(_messageJson.voice_setting.voice_name))
        {
            voicePlayButton.gameObject.SetActive(false);
            voicePauseButton.gameObject.SetActive(true);
            voicePlayAction(SoundManger.Instance.sfxDict[_messageJson.voice_setting.voice_name], this);
        }
    }

    public void OnClickVoicePause()
    {
        voicePlayButton.gameObject.SetActive(true);
        voicePauseButton.gameObject.SetActive(false);
        voicePauseAction(this);
    }

    /// <summary>
    /// Returns the voice controls to idle and rewrites the duration label from voice_size, as
    /// Setting does.
    /// </summary>
    public void ResetVoice()
    {
        voicePlayButton.gameObject.SetActive(true);
        voicePauseButton.gameObject.SetActive(false);
        voiceTimeLable.text = Utility.GetLansaviaTimerOnlyMinuteSecond(_messageJson.voice_setting.voice_size);
    }
}
