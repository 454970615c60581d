/*
 * Runs a chat panel for five display modes. It slides a preset-message or emoji template panel in
 * and out, sends typed or template text through ChatSocket (guild chat goes through an HTTP API
 * request instead), and shows incoming battle chat as bubbles over seat pet holders. Each mode's
 * send cooldown is a static server-unix deadline shared by all instances. Sending sets that
 * deadline and the talkCoolDown flag, and Update polls the deadline each frame to show a countdown
 * on the input and disable its collider until it passes. isOpenTemplate and templateMode record
 * the panel state that showTemplateAnimation uses to decide between toggling and swapping content.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using SimpleJSON;

public class MessagerControllerPanel : MonoBehaviour
{
    /// <summary>
    /// Coop match used for battle chat. It may be null: Update, openMessager and the click handlers
    /// check for that, but ReceivceChat dereferences it directly.
    /// </summary>
    public Coop_LinkMatch coopgame;

    /// <summary>
    /// Selects the layout in resetPage, the tween targets, the send channel and which static
    /// cooldown deadline Update reads.
    /// </summary>
    public DisplayMode mode;

    /// <summary>
    /// Supplies currentChatID for guild sends and reloads its history from the server response.
    /// </summary>
    [SerializeField]
    GuildChatRoomPage guildChatRoom;
    /// <summary>
    /// Active only while the template panel is shown. openTemplatePanel enables it after the
    /// slide-in wait, and closeTemplatePanel disables it after the slide-out wait.
    /// </summary>
    [SerializeField]
    UIWidget blocker;
    [SerializeField]
    UIWidget chatTemplateContainer;
    [SerializeField]
    UIWidget TextInputContainer;
    [SerializeField]
    UIWidget battleModeContainer;
    [SerializeField]
    UIInput inputField;
    [SerializeField]
    UISprite btn_battle_chat;

    /// <summary>
    /// Static, so one value is attached to lobby, global and typed private messages from every
    /// instance.
    /// </summary>
    public static string iconPetId;

    /// <summary>
    /// Set true before the opening tween starts and false before the closing tween starts, so a
    /// click during a tween sees the new state.
    /// </summary>
    bool isOpenTemplate = false;

    /// <summary>
    /// The content kind currently shown. showTemplateAnimation compares it with the requested kind
    /// to choose between closing the panel and swapping its content.
    /// </summary>
    ChatTemplateDisplayController.TemplateMode templateMode;
    /// <summary>
    /// Local Y the template panel slides to in every non-battle mode. Battle uses a fixed -327
    /// instead.
    /// </summary>
    public float templatePanelShowY = -232;
    /// <summary>
    /// Y of the text input container after resetPage in GuildChat and Lobby modes.
    /// </summary>
    public float msgInputPanelShowY = -524;

    public bool IsOpenTemplate
    {
        get
        {
            return isOpenTemplate;
        }
    }
    /// <summary>
    /// Static counter passed to each chat bubble, so a later message gets a higher value than an
    /// earlier one. It is reset to zero in each Awake.
    /// </summary>
    public static int depthcount;
    void Awake()
    {
        // resetPage uses whatever mode was serialized, because DisplayModeUpdate has not run yet.
        resetPage();
        inputField.label.text = Localization.Get("chatroom_tips");

        // Template picks inside ChatTemplateDisplayController are routed back here to be sent
        // under the current mode.
        chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().OnSendMessage = onSendTemplateMessage;

        // Both the default text and the label end up as the chat_limit50 string. Update rewrites
        // it again while a cooldown is pending.
        inputField.defaultText = inputField.label.text = Localization.Get("chat_limit50");
        depthcount = 0;
    }

    /// <summary>
    /// True means Update must keep polling the current mode's deadline. It is cleared only once
    /// that deadline has passed.
    /// </summary>
    bool talkCoolDown = false;

    #region
    /// <summary>
    /// Deadlines in server unix seconds, one per channel. They are static so a cooldown carries
    /// over when the panel is recreated or the mode changes.
    /// </summary>
    public static long coopTalkCoolDownCount = 0;
    public static long globaltalkCoolDownCount = 0;
    public static long privateTalkCoolDownCount = 0;
    public static long guildTalkCoolDownCount = 0;

    /// <summary>
    /// Seconds added to server time when a message is sent.
    /// </summary>
    long TALK_COOL_DOWN = 3;
    #endregion
    /// <summary>
    /// Sets the mode and cooldown length, then raises talkCoolDown so the next Update reads the new
    /// mode's deadline and locks or unlocks the input to match.
    /// </summary>
    public void DisplayModeUpdate(DisplayMode mode)
    {
        this.mode = mode;
        switch (mode)
        {
            case DisplayMode.Lobby:
                TALK_COOL_DOWN = 3;
                break;
            case DisplayMode.GuildChat:
            case DisplayMode.Global:
            case DisplayMode.Private:
                TALK_COOL_DOWN = 3;
                break;
            default:
                // Battle falls into the default case and gets a zero cooldown.
                TALK_COOL_DOWN = 0;
                break;
        }
        float cooldown = 0;
        switch (mode)
        {
            case DisplayMode.Lobby:
                cooldown = coopTalkCoolDownCount;
                break;
            case DisplayMode.Global:
                cooldown = globaltalkCoolDownCount;
                break;
            case DisplayMode.Private:
                cooldown = privateTalkCoolDownCount;
                break;
            case DisplayMode.GuildChat:
                cooldown = guildTalkCoolDownCount;
                break;
            default:
                cooldown = 0;
                break;
        }
        talkCoolDown = true;
    }


    internal void ReceivceChat(ChatSocket.ChatMessage chat)
    {
        // Chat is dropped once the match has switched to single play or when the sender's uid is
        // in the kicked list.
        if (coopgame.switchToSingle || coopgame.coopKicked.Contains(chat.uid))
        {
            return;
        }
        UIWidget petHolder = coopgame.GetPetHolder(chat.seat);
        // The counter advances even when the seat has no pet holder.
        depthcount++;
        if (petHolder != null)
        {
            ChatBubble bubble = petHolder.GetComponentInChildren<ChatBubble>();
            // Emoji messages place the bubble text at y 32 and pass 44 to saySomthing. Plain text
            // uses y 36 and passes 22.
            if (UIEmojiLabel.HasEmoji(chat.message))
            {
                bubble.message.transform.localPosition = new Vector3(0, 32, 0);
                bubble.saySomthing(chat.message, 44, depthcount);
            }
            else
            {
                bubble.message.transform.localPosition = new Vector3(0, 36, 0);
                bubble.saySomthing(chat.message, 22, depthcount);
            }
        }
    }


    void Start()
    {
    }
    void Update()
    {
        // When the coop game ends, an open template panel closes itself on the next frame.
        if (coopgame != null && coopgame._gameEnd && isOpenTemplate)
        {
            closeMessager();
        }
        // In private mode with no friend selected, the input is locked no matter what the cooldown
        // is. talkCoolDown is not cleared on this path, so polling continues.
        bool isPrivateChannelEmpty = mode == DisplayMode.Private && ChatSocket.Instance.targetFriendUserId == string.Empty;
        if (talkCoolDown || isPrivateChannelEmpty)
        {
            if (isPrivateChannelEmpty)
            {
                inputField.defaultText = inputField.label.text = Localization.Get("chat_limit50");
                inputField.GetComponent<BoxCollider>().enabled = false;
            }
            else
            {
                long cooldown = 0;
                // Battle falls into the default case, so it reads privateTalkCoolDownCount.
                switch (mode)
                {
                    case DisplayMode.Lobby:
                        cooldown = coopTalkCoolDownCount;
                        break;
                    case DisplayMode.Global:
                        cooldown = globaltalkCoolDownCount;
                        break;
                    case DisplayMode.GuildChat:
                        cooldown = guildTalkCoolDownCount;
                        break;
                    default:
                        cooldown = privateTalkCoolDownCount;
                        break;
                }
                long unix = GameTime.Instance.ServerUnixForCountDown;
                // Worked example: a send at server time 1000 with a cooldown of 3 stores 1003. At
                // 1001 the label shows "(2)". At 1003 the comparison is still false, so it shows
                // "(0)". At 1004 the input unlocks and polling stops.
                if (cooldown < unix)
                {
                    inputField.defaultText = inputField.label.text = Localization.Get("chat_limit50");
                    inputField.GetComponent<BoxCollider>().enabled = true;
                    talkCoolDown = false;
                }
                else
                {
                    inputField.defaultText = inputField.label.text = Localization.Get("chat_limit50") + " (" + Mathf.CeilToInt(cooldown - unix).ToString() + ")";
                    inputField.GetComponent<BoxCollider>().enabled = false;
                }
            }

        }
    }
    public void closeMessager()
    {
        // The flag is cleared before the tween runs, so a reopen request made during the slide-out
        // is treated as an open.
        isOpenTemplate = false;
        StartCoroutine(closeTemplatePanel());
    }
    /// <summary>
    /// In a coop game the request is refused before entry or after the game ends. Any mode other
    /// than Emoji opens the preset-message panel.
    /// </summary>
    public void openMessager(ChatTemplateDisplayController.TemplateMode mode)
    {
        if (coopgame != null)
        {
            if (!coopgame.alreadyEntry)
                return;
            if (coopgame._gameEnd)
                return;
        }
        StartCoroutine(showTemplateAnimation(mode == ChatTemplateDisplayController.TemplateMode.Emoji));
    }

    public void OnClick_Emoji()
    {
        if (coopgame != null && coopgame._gameEnd)
            return;
        // Both template buttons do nothing while a cooldown is pending.
        if (talkCoolDown)
            return;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        StartCoroutine(showTemplateAnimation(true));
    }

    public void OnClick_TemplateMsg()
    {
        if (coopgame != null && coopgame._gameEnd)
            return;
        if (talkCoolDown)
            return;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        StartCoroutine(showTemplateAnimation(false));
    }
    /// <summary>
    /// If the panel is open and the same kind is requested, it closes as a toggle. If the other
    /// kind is requested, it closes, swaps content and reopens, waiting for each step, and
    /// isOpenTemplate stays true throughout. If the panel is closed, it sets the flag and starts
    /// opening without waiting.
    /// </summary>
    IEnumerator showTemplateAnimation(bool isEmoji = false)
    {
        if (isOpenTemplate)
        {
            if ((templateMode == ChatTemplateDisplayController.TemplateMode.Emoji && isEmoji) || (templateMode != ChatTemplateDisplayController.TemplateMode.Emoji && !isEmoji))
            {
                isOpenTemplate = false;
                yield return StartCoroutine(closeTemplatePanel());

            }


            else if (templateMode != ChatTemplateDisplayController.TemplateMode.Emoji && isEmoji)
            {
                templateMode = ChatTemplateDisplayController.TemplateMode.Emoji;
                yield return StartCoroutine(closeTemplatePanel());
                chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().showTemplate(templateMode);
                yield return StartCoroutine(openTemplatePanel());
            }
            else if (templateMode == ChatTemplateDisplayController.TemplateMode.Emoji && !isEmoji)
            {
                templateMode = ChatTemplateDisplayController.TemplateMode.PresetMsg;
                yield return StartCoroutine(closeTemplatePanel());
                chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().showTemplate(templateMode);
                yield return StartCoroutine(openTemplatePanel());
            }
        }
        else
        {
            isOpenTemplate = true;
            if (isEmoji)
            {
                templateMode = ChatTemplateDisplayController.TemplateMode.Emoji;
                chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().showTemplate(templateMode);
                StartCoroutine(openTemplatePanel());
            }
            else
            {
                templateMode = ChatTemplateDisplayController.TemplateMode.PresetMsg;
                chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().showTemplate(templateMode);
                StartCoroutine(openTemplatePanel());
            }
        }
    }
    /// <summary>
    /// Slides the container below the bottom edge. For example, a height of 200 gives y = -568 -
    /// 100 - 20 = -688. It does not touch isOpenTemplate, so callers must set it themselves.
    /// </summary>
    IEnumerator closeTemplatePanel()
    {
        CommonMethod.moveTo(chatTemplateContainer.gameObject, new Vector3(0, -568 - chatTemplateContainer.height / 2 - 20, 0), 0.15f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
        switch (mode)
        {
            case DisplayMode.Battle:
                // Only Battle also fades both the template and input containers to alpha 0,
                // undoing the fade-in from openTemplatePanel.
                CommonMethod.faldInOut(chatTemplateContainer.gameObject, 0, 0.15f, 0, UITweener.Style.Once, UITweener.Method.EaseOut, null);
                CommonMethod.faldInOut(TextInputContainer.gameObject, 0, 0.2f, 0, UITweener.Style.Once, UITweener.Method.EaseOut, null);
                break;
            case DisplayMode.Lobby:
                break;
            case DisplayMode.GuildChat:
                break;
        }
        // The blocker stays up for the length of the 0.15s slide so taps cannot land
        // mid-animation.
        yield return new WaitForSeconds(0.15f);
        blocker.gameObject.SetActive(false);
        yield return null;
    }
    /// <summary>
    /// Battle slides to -327 over 0.3s and fades in halfway through, because resetPage left it at
    /// alpha 0. In Battle the blocker turns on after about 0.3s. The other modes slide to
    /// templatePanelShowY and enable the blocker after 0.15s.
    /// </summary>
    IEnumerator openTemplatePanel()
    {
        switch (mode)
        {
            case DisplayMode.Battle:
                CommonMethod.moveTo(chatTemplateContainer.gameObject, new Vector3(0, -327, 0f), 0.3f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut, null);
                yield return new WaitForSeconds(0.15f);
                CommonMethod.faldInOut(chatTemplateContainer.gameObject, 1, 0.15f, 0, UITweener.Style.Once, UITweener.Method.EaseOut, null);
                yield return new WaitForSeconds(0.15f);
                blocker.gameObject.SetActive(true);
                break;
            case DisplayMode.Lobby:
                CommonMethod.moveTo(chatTemplateContainer.gameObject, new Vector3(0, templatePanelShowY, 0), 0.15f, 0, UITweener.Style.Once, UITweener.Method.EaseOut, null);
                yield return new WaitForSeconds(0.15f);
                blocker.gameObject.SetActive(true);
                break;
            case DisplayMode.GuildChat:
            case DisplayMode.Global:
            case DisplayMode.Private:
                CommonMethod.moveTo(chatTemplateContainer.gameObject, new Vector3(0, templatePanelShowY, 0), 0.15f, 0, UITweener.Style.Once, UITweener.Method.EaseOut, null);
                yield return new WaitForSeconds(0.15f);
                blocker.gameObject.SetActive(true);
                break;
        }

    }
    /// <summary>
    /// Battle starts with both containers hidden at alpha 0. GuildChat and Lobby place the template
    /// container off-screen but opaque, hide its bottom part, and show the input at
    /// msgInputPanelShowY. Global and Private keep their scene positions.
    /// </summary>
    void resetPage()
    {
        blocker.gameObject.SetActive(false);
        switch (mode)
        {
            case DisplayMode.Battle:
                chatTemplateContainer.transform.localPosition = new Vector3(0, -705, 0);
                chatTemplateContainer.alpha = 0;
                // For example, an input height of 100 gives y = -568 - 50 - 45 = -663.
                TextInputContainer.transform.localPosition = new Vector3(0, (-568 - TextInputContainer.height / 2 - 45), 0);
                TextInputContainer.alpha = 0;
                break;
            case DisplayMode.GuildChat:
            case DisplayMode.Lobby:
                chatTemplateContainer.transform.localPosition = new Vector3(0, (-568 - chatTemplateContainer.height / 2 - 20), 0);
                chatTemplateContainer.alpha = 1;
                chatTemplateContainer.GetComponent<ChatTemplateDisplayController>().bottom.gameObject.SetActive(false);
                TextInputContainer.transform.localPosition = new Vector3(0, msgInputPanelShowY, 0);
                TextInputContainer.alpha = 1;
                break;
        }
    }

    /// <summary>
    /// Callback for template picks. Battle messages are sent with no cooldown deadline. A private
    /// template message is sent without iconPetId. The panel is closed after every path.
    /// </summary>
    private void onSendTemplateMessage(string msg)
    {
        if (mode == DisplayMode.Battle)
        {
            ChatSocket.Talk(msg, ChatSocket.ChatType.Battle);
        }
        else if (mode == DisplayMode.Lobby || mode == DisplayMode.Global || mode == DisplayMode.Private)
        {
            switch (mode)
            {
                case DisplayMode.Lobby:
                    {
                        ChatSocket.Talk(msg, ChatSocket.ChatType.LobbyChat, iconPetId);
                        coopTalkCoolDownCount = GameTime.Instance.ServerUnixForCountDown + TALK_COOL_DOWN;
                    }
                    break;
                case DisplayMode.Global:
                    {
                        if (MainGameController.RunningGame.playerInfo.Level < 10)
                        {
                            // Below level 10 nothing is sent and the global deadline is not
                            // advanced. talkCoolDown is still raised below, so Update clears it on
                            // the next frame if the old deadline has already passed.
                            PopupAlert.ShowAlertMessage(Localization.Format("unlock_require_18", 10), 2, "eb3b1e", 10002);
                        }
                        else
                        {
                            ChatSocket.Talk(msg, ChatSocket.ChatType.GlobalChat, iconPetId);
                            globaltalkCoolDownCount = GameTime.Instance.ServerUnixForCountDown + TALK_COOL_DOWN;
                        }
                    }
                    break;
                case DisplayMode.Private:
                    {
                        if (ChatSocket.Instance.targetFriendUserId != string.Empty)
                        {
                            ChatSocket.Talk(msg, ChatSocket.ChatType.FriendChat);
                            privateTalkCoolDownCount = GameTime.Instance.ServerUnixForCountDown + TALK_COOL_DOWN;
                        }
                        else
                        {
                            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        }
                    }
                    break;
            }
            // This makes Update show the countdown that was just stored.
            talkCoolDown = true;
        }
        else if (mode == DisplayMode.GuildChat)
        {
            // The guild deadline starts before the request, whether or not the request later
            // succeeds.
            guildTalkCoolDownCount = GameTime.Instance.ServerUnixForCountDown + TALK_COOL_DOWN;
            talkCoolDown = true;
            StartCoroutine(sendToServer(msg));
        }
        closeMessager();
    }

    public void onInputChanged()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
        // Emoji are stripped on every edit, so typed text never carries them.
        inputField.value = Config.RemoveEmoji(inputField.value);
    }
    public void onSubmit()
    {
        // The trimmed copy is used only for the empty check. The untrimmed inputField.value is
        // what gets sent.
        string contentTxt = inputField.value.Trim();
        if (isOpenTemplate)
        {
            // This starts the slide-out but leaves isOpenTemplate set. In the lobby, global and
            // private branch, closeMessager below clears it.
            StartCoroutine(closeTemplatePanel());
        }
        if (!string.IsNullOrEmpty(contentTxt))
        {
            if (mode == DisplayMode.Lobby || mode == DisplayMode.Global || mode == DisplayMode.Private)
            {
                switch (mode)
                {
                    case DisplayMode.Lobby:
                        {
                            ChatSocket.Talk(inputField.value, ChatSocket.ChatType.LobbyChat, iconPetId);
                            coopTalkCoolDownCount = GameTime.Instance.ServerUnixForCountDown + TALK_COOL_DOWN;
                        }
                        break;
                    case DisplayMode.Global:
                        {
                            if (MainGameController.RunningGame.playerInfo.Level < 10)
                            {
                                PopupAlert.ShowAlertMessage(Localization.Format("unlock_require_18", 10), 2, "eb3b1e", 10002);
                            }
                            else
                            {
                                ChatSocket.Talk(inputField.value, ChatSocket.ChatType.GlobalChat, iconPetId);
                                globaltalkCoolDownCount = GameTime.Instance.ServerUnixForCountDown + TALK_COOL_DOWN;
                            }
                        }
                        break;
                    case DisplayMode.Private:
                        {
                            if (ChatSocket.Instance.targetFriendUserId != string.Empty)
                            {
                                ChatSocket.Talk(inputField.value, ChatSocket.ChatType.FriendChat, iconPetId);
                                privateTalkCoolDownCount = GameTime.Instance.ServerUnixForCountDown + TALK_COOL_DOWN;
                            }
                            else
                            {
                                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                            }
                        }
                        break;
                }
                // In these modes the input is cleared at once. For guild chat it is cleared only
                // in the success callback of sendToServer.
                inputField.value = "";
                talkCoolDown = true;
                if (IsOpenTemplate)
                {
                    closeMessager();
                }
            }
            else if (mode == DisplayMode.GuildChat)
            {
                guildTalkCoolDownCount = GameTime.Instance.ServerUnixForCountDown + TALK_COOL_DOWN;
                talkCoolDown = true;
                StartCoroutine(sendToServer(inputField.value));
            }
        }

    }

    /// <summary>
    /// Posts the room's currentChatID and the message after it passes through Config.MessageRule.
    /// The coroutine ends immediately and all the work happens in the callbacks. On success the
    /// returned message node rebuilds the guild history and the input is cleared. On failure the
    /// input text is kept and only a trace is logged.
    /// </summary>
    IEnumerator sendToServer(string msg)
    {
        Hashtable postData = new Hashtable();
        postData.Add("log_id", guildChatRoom.currentChatID);
        postData.Add("message", Config.MessageRule(msg));

        APIRequest request = new APIRequest(APIPath.GuildChatRoom_SendMessage, NetworkHandler.HTTP_METHOD_POST, postData);

        Utility.showLoadingIndicator();

        APIRequester.Instance.SendAPIRequestWithResponse(request,
            delegate (JSONNode responseJSONNode)
            {
                // Skipped when the response has no message node or the room page is gone.
                if (responseJSONNode["message"] != null && guildChatRoom != null)
                {
                    StartCoroutine(guildChatRoom.setupHistory(responseJSONNode["message"], 0));
                }
                inputField.value = "";
                Utility.hideHalfLoadingIndicator();
            }, delegate (WWW www, APIError apiError)
            {
                Utility.Trace("Update chat room fail!!!!!");
                Utility.hideHalfLoadingIndicator();

            }, null, 10f, true);
        yield break;

    }

    /// <summary>
    /// Global and Private share the guild opening tween in openTemplatePanel, but resetPage leaves
    /// their layout untouched.
    /// </summary>
    public enum DisplayMode
    {
        Battle,
        GuildChat,
        Lobby,
        Global,
        Private,
    }
}
