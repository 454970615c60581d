/*
 * Drives a chat-style event screen with two panels: a main panel lists event groups and their
 * sub-thread buttons, and a message panel shows one sub-thread's recorded conversation plus up to
 * two choices for the next step. SetupMainPage builds the group list, picks a default event and
 * starts a one-second timer that redraws the energy bar. A group click calls SetupThread, and a
 * sub-thread click calls OnClickThread, which slides the message panel in and calls SetupMessage.
 * SetupMessage rebuilds the bubbles from the server's message_record, posts new steps and calls
 * itself again after each response or text animation. Voice playback state is shared by the play,
 * pause and reset paths, and a "WhatSex" PlayerPrefs list holds event_thread_subthread keys for
 * steps that finished while their sub-thread was not fully shown.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WhatSexPage : PageControllerBase
{
    /// <summary>
    /// Per-message entry that SetupMessage builds for each message of type 2, 3 or 4 along the
    /// first-branch chain, used to draw one bonus icon each; type copies message_type, totalstep is
    /// the message's 1-based position in that chain and id is its message id.
    /// </summary>
    public class WhatSexCountList
    {
        public int type;
        /// <summary>
        /// SetupMessage never assigns this, so it stays 0 in the icon percent formula.
        /// </summary>
        public int step;
        public int totalstep;
        public string id;
    }

    // Main
    [Header("MainPage")]
    public GameObject mainPage;
    /// <summary>
    /// Parent of the group buttons made by SetupMainPage; Update repositions it every frame.
    /// </summary>
    public UIGrid messageGroupViewGrid;
    /// <summary>
    /// Parent of the sub-thread buttons; SetupThread destroys and refills it on every call.
    /// </summary>
    public UIGrid threadViewGrid;
    public UIScrollView messageGroupScrollView;
    public UIScrollView threadScrollView;
    public UILabel messageGroupTitle;
    public UILabel messageGroupSubTitle;
    public GameObject messageGroupPrefab;
    public GameObject threadPrefab;
    /// <summary>
    /// Turned on while the page slide runs and left on while the message panel is shown; only the
    /// leave path of messagePageAnimation turns it off.
    /// </summary>
    public GameObject mainPageBlocker;
    /// <summary>
    /// Highlight object that is reparented under whichever group button is selected and centred on
    /// it.
    /// </summary>
    public GameObject groupSelect;

    // Message
    [Header("MessagePage")]
    public UIScrollBar scrollBar;
    /// <summary>
    /// Scroll bar of the message list; Update pins it to value 1 while scrollAnimation is set.
    /// </summary>
    public UIScrollBar messagescrollBar;
    public UIPanel messagePage;
    public UIPanel messageScroll;
    public UILabel subTreadTitle;
    public UILabel groupMember;
    /// <summary>
    /// Choice slots; SetupMessage indexes only 0 and 1 and fills at most two of them.
    /// </summary>
    public WhatSexChoseMessage[] whatSexChoses;
    public UITable messageTable;
    public GameObject whatSexMessageBubble;
    public UIPanel ChooseBoard;
    public UIPanel ChooseBoardLeftGrid;
    public UIPanel ChooseBoardRightGrid;
    public UIGrid bonusIconGrid;
    public GameObject bonusIconPrefab;
    /// <summary>
    /// Set for the whole run of messagePageAnimation so OnScrollBarChange does not start a second
    /// slide on top of it.
    /// </summary>
    public bool isAnimation = false;
    /// <summary>
    /// Set between OnDrag and OnRelease so the slide bar is not snapped while the player holds it.
    /// </summary>
    public bool isDrag = false;
    /// <summary>
    /// While true, Update resets the message scroll view and forces its bar to value 1 every frame.
    /// </summary>
    bool scrollAnimation = false;
    public AudioSource audioSource;
    public AudioClip curPlayAudioClip;
    /// <summary>
    /// Seconds of the current clip already counted; a pause keeps it, so a later play of the same
    /// clip continues the countdown from here.
    /// </summary>
    int curPlayAudioSec = 0;
    /// <summary>
    /// Countdown coroutine for the playing voice; stopped on pause and on every reset path.
    /// </summary>
    Coroutine voiceIE;
    /// <summary>
    /// Bubble that owns the playing clip; each reset path calls ResetVoice on it.
    /// </summary>
    WhatSexMessage voiceWhatSexMessage;

    // Bottom Menu
    [Header("BottomBar")]
    public UIPanel bottomBar;
    public UILabel energyLable;
    public UILabel energyTimePeriod;
    public UISprite energyFillBar;

    /// <summary>
    /// Event whose threads are listed; SetupThread is re-run with it after leaving the message
    /// panel or finishing a step elsewhere.
    /// </summary>
    int curEventId;
    Coroutine curCoroutine;
    /// <summary>
    /// Sub-thread currently shown on the message panel; async callbacks compare against it to drop
    /// results for a sub-thread the player has left, and it is null after leaving.
    /// </summary>
    WhatSexSubThreadSetting curWhatSexSubThread;

    public override void Awake()
    {
        base.Awake();
        // Set after base.Awake so this page starts with every navigation bar hidden.
        startupUIMode = NavBar.NavBarMode._3HiddenAllBar;

    }

    /// <summary>
    /// The back button position is customised before base.WillBeBack runs, and the bar mode is
    /// reassigned after it, so returning to this page keeps the same layout as Start.
    /// </summary>
    public override void WillBeBack()
    {
        NavBar.Instance.navBackButton.isCustomize = true;
        NavBar.Instance.navBackButton.customizeposIn = new Vector3(-435f, -520, 0);
        NavBar.Instance.navBackButton.customizeposOut = new Vector3(-320f, -520, 0);
        base.WillBeBack();
        startupUIMode = NavBar.NavBarMode._3HiddenAllBar;
    }

    public override void Start()
    {
        // The back button is moved to this page's custom spot and shown at once before base.Start
        // runs.
        NavBar.Instance.navBackButton.isCustomize = true;
        NavBar.Instance.navBackButton.customizeposIn = new Vector3(-435f, -520, 0);
        NavBar.Instance.navBackButton.customizeposOut = new Vector3(-320f, -520, 0);
        NavBar.Instance.navBackButton.DirectMoveIn();

        base.Start();
        SetupMainPage();

        // The help popup opens only on the first visit; the flag is stored before the popup is
        // shown.
        if(!PlayerPrefs.HasKey("WhatSexHelp"))
        {
            PlayerPrefs.SetInt("WhatSexHelp", 1);
            this.OnClickHelpBtn();
        }

        // Raises the panels' sorting orders relative to their inspector values so the layers stack
        // as scroll area, message page, choose board, its grids, then bottom bar on top; this runs
        // once per Start.
        messagePage.sortingOrder += 3;
        messageScroll.sortingOrder += 2;
        ChooseBoard.sortingOrder += 4;
        ChooseBoardLeftGrid.sortingOrder += 5;
        ChooseBoardRightGrid.sortingOrder += 5;
        bottomBar.sortingOrder += 6;
    }

    public override void pageSignature()
    {
        signature = PageSignature.WhatSexPage;
    }

    public void SetupMainPage()
    {
        int availableEventId = 0;
        GameObject availableEvent = null;

        // Voice bubbles play through this source, so it follows the sound-effect volume setting.
        audioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;

        // Setup Event
        foreach (KeyValuePair<string, WhatSexSettingData> dic in WhatSexManager.Instance.whatSexSettingDatas)
        {
            // Hidden groups are skipped unless the key event_id followed by "_" is unlocked.
            if(dic.Value.whatsexGroupSetting.hidden && !WhatSexManager.Instance.CheckUnlock(dic.Value.whatsexGroupSetting.event_id + "_"))
                continue;

            // Groups whose start_time is now or later are skipped, except replicas, which show
            // before they start.
            if(dic.Value.whatsexGroupSetting.is_replica != 1 && dic.Value.whatsexGroupSetting.start_time >= GameTime.Instance.ServerUnixForCountDown)
                continue;

            GameObject groupObj = GameObject.Instantiate(messageGroupPrefab, messageGroupViewGrid.transform);
            WhatSexMessageGroupButton btn = groupObj.GetComponent<WhatSexMessageGroupButton>();
            groupObj.name = "Group_" + dic.Value.whatsexGroupSetting.order;

            // The default event is the first group in dictionary order that is either permanent
            // (event_type 0) or timed with end_time still in the future; later groups do not
            // replace it.
            if(availableEventId == 0)
            {
                if(dic.Value.whatsexGroupSetting.event_type == 0)
                {
                    availableEventId = dic.Value.whatsexGroupSetting.event_id;
                    availableEvent = groupObj;
                }
                else
                {
                    long end_time = dic.Value.whatsexGroupSetting.end_time;
                    long intervaltime = end_time - GameTime.Instance.ServerUnixForCountDown;

                    if(intervaltime > 0)
                    {
                        availableEventId = dic.Value.whatsexGroupSetting.event_id;
                        availableEvent = groupObj;
                    }
                }
            }

            // The click handler captures this iteration's dic and groupObj, so each button opens
            // its own event and moves the highlight onto itself.
            btn.Setup(dic.Value.whatsexGroupSetting, () => {
                curEventId = dic.Value.whatsexGroupSetting.event_id;
                SetupThread(dic.Value.whatsexGroupSetting.event_id);
                groupSelect.SetActive(true);
                groupSelect.gameObject.transform.parent = groupObj.transform;
                groupSelect.transform.localPosition = Vector3.zero;
            });
        }

        // Fires immediately and then every second; AddTo ties the subscription's lifetime to this
        // component.
        Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe(tick =>
        {
            CountDisplayWillPower();
        }).AddTo(this);

        // With no eligible group, nothing is selected and the thread list stays empty.
        if(availableEventId != 0)
        {
            curEventId = availableEventId;
            SetupThread(availableEventId);
            groupSelect.SetActive(true);
            groupSelect.gameObject.transform.parent = availableEvent.transform;
            groupSelect.transform.localPosition = Vector3.zero;
        }
    }

    public void CountDisplayWillPower()
    {
        // Holds the energy cap, used as both the displayed maximum and the refill ceiling.
        int cost_energy = WhatSexManager.Instance.energy_settings.max_energy;

        long last_energy_time = WhatSexManager.Instance.whatSexUserData.energy_refilled_at;
        long curren_account_time = GameTime.Instance.ServerUnixForCountDown;
        int regain_energy = WhatSexManager.Instance.energy_settings.refill_unit;
        int regain_time = WhatSexManager.Instance.energy_settings.refill_period;

        // Projects refills since the last server refill time: whole elapsed periods times
        // refill_unit. Example: cap 10, period 300 s, unit 1, stored energy 7, 650 s elapsed gives
        // 650/300 = 2 periods, so 2.
        int CarryOver_minutes = (int)((curren_account_time - last_energy_time) / regain_time) * regain_energy;
        int current_energy = WhatSexManager.Instance.whatSexUserData.energy;
        // The projected gain is limited to the room left under the cap and floored at 0; in the
        // example min(2, 10 - 7) = 2, so the label reads 9/10, and stored energy above the cap
        // adds nothing.
        int display_energy = Math.Max(Math.Min(CarryOver_minutes, cost_energy - current_energy), 0);

        energyLable.text = (current_energy + display_energy) + "/" + cost_energy;

        // Publishes the projected total on the manager for other code to read.
        WhatSexManager.Instance.curEnergy = current_energy + display_energy;
        energyFillBar.fillAmount = (((float)current_energy + (float)display_energy) / cost_energy);

        // Seconds until the next refill period; in the example 300 - (650 % 300) = 250.
        long timer = regain_time - ((curren_account_time - last_energy_time) % regain_time);

        // The countdown is shown only while the projected energy is below the cap.
        if(current_energy + display_energy < cost_energy)
        {
            energyTimePeriod.text = Utility.GetLansaviaTimerFormat(timer);
            energyTimePeriod.gameObject.SetActive(true);
        }
        else
        {
            energyTimePeriod.text = Utility.GetLansaviaTimerFormat(0);
            energyTimePeriod.gameObject.SetActive(false);
        }
    }

    public override void Update()
    {   
        base.Update();
        // Grids and tables are re-laid out every frame because bubbles, icons and buttons are
        // added and destroyed asynchronously.
        messageGroupViewGrid.Reposition();
        threadViewGrid.Reposition();
        messageTable.Reposition();
        bonusIconGrid.Reposition();

        foreach(WhatSexChoseMessage msg in whatSexChoses)
        {
            msg.rewardGrid.Reposition();
        }

        // Polled every frame so a slide bar left between its ends snaps to one side.
        OnScrollBarChange();

        if(scrollAnimation)
        {
            messagescrollBar.GetComponent<UIScrollView>().ResetPosition();
            messagescrollBar.value = 1;
            messagescrollBar.barSize = 1;
        }
    }

    // Setup Main
    public void SetupThread(int eventId)
    {
        if (WhatSexManager.Instance.whatSexSettingDatas != null && WhatSexManager.Instance.whatSexSettingDatas.ContainsKey(eventId.ToString()))
        {
            messageGroupTitle.text = WhatSexManager.Instance.whatSexSettingDatas[eventId.ToString()].whatsexGroupSetting.name;
            messageGroupSubTitle.text = string.Empty;

            long end_time = WhatSexManager.Instance.whatSexSettingDatas[eventId.ToString()].whatsexGroupSetting.end_time;
            long start_time = WhatSexManager.Instance.whatSexSettingDatas[eventId.ToString()].whatsexGroupSetting.start_time;
            long intervaltime = end_time - GameTime.Instance.ServerUnixForCountDown;

            // The subtitle reads as ended for a timed event past its end_time, or for a replica
            // whose start_time has not arrived yet.
            if( (WhatSexManager.Instance.whatSexSettingDatas[eventId.ToString()].whatsexGroupSetting.event_type != 0 && intervaltime < 0 ) ||
                (WhatSexManager.Instance.whatSexSettingDatas[eventId.ToString()].whatsexGroupSetting.is_replica == 1 && start_time > GameTime.Instance.ServerUnixForCountDown) )               
            {
                messageGroupSubTitle.text = Localization.Get("WhatSexEventEnd");
            }

            // Destroy is deferred to the end of the frame, so childCount does not change during
            // the loop and indexing by i reaches every child; SetActive(false) hides each one at
            // once.
            for (int i = 0; i < threadViewGrid.transform.childCount; i++)
            {
                threadViewGrid.transform.GetChild(i).gameObject.SetActive(false);
                GameObject.Destroy(threadViewGrid.transform.GetChild(i).gameObject);
            }

            foreach(KeyValuePair<string, WhatSexThreadSetting> dic in WhatSexManager.Instance.whatSexSettingDatas[eventId.ToString()].thread_setting)
            {
                // Hidden threads are skipped unless the key event_id_thread_id is unlocked; every
                // sub-thread of a shown thread gets its own button.
                if(dic.Value.hidden && !WhatSexManager.Instance.CheckUnlock(dic.Value.event_id + "_" + dic.Value.thread_id))
                    continue;

                foreach(KeyValuePair<string, WhatSexSubThreadSetting> dic2 in dic.Value.sub_thread_setting)
                {
                    GameObject threadObj = GameObject.Instantiate(threadPrefab, threadViewGrid.transform);
                    WhatSexThreadButton btn = threadObj.GetComponent<WhatSexThreadButton>();
                    threadObj.gameObject.name = "SubThread" + dic.Value.order + "_" + dic2.Value.order;

                    btn.Setup(dic2.Value, () => {
                        OnClickThread(dic2.Value);
                    });
                }
            }
        }
    }

    // Main Page Action
    public void OnClickThread(WhatSexSubThreadSetting whatSexSubThreadSetting)
    {
        // Starts sliding the slide bar to 0, bringing the message panel in, while the content
        // below is filled.
        StartCoroutine(messagePageAnimation(false));

        subTreadTitle.text = whatSexSubThreadSetting.name;
        groupMember.text = string.Empty;

        // Member names are listed only for group chats, meaning more than one pet in pet_group.
        if (whatSexSubThreadSetting.pet_group.Count > 1)
        {
            foreach (string id in whatSexSubThreadSetting.pet_group)
            {
                groupMember.text += GameEngine_Pet.PetConfigManager.instance.GetPetConfigData(id).Name + " ";
            }
        }

        foreach(KeyValuePair<string, WhatSexMessageJson> dic in whatSexSubThreadSetting.message_json)
        {
            // Voice clips (message type 4) are requested up front so they are loaded before their
            // bubbles are played.
            if(dic.Value.message_type == 4)
            {
                StartCoroutine(SoundManger.Instance.LoadSFX(dic.Value.voice_setting.voice_name));
            }
        }

        SetupMessage(whatSexSubThreadSetting);

        // Opening the sub-thread clears its pending key from the stored "WhatSex" list; the list
        // object made first is replaced by the parsed one.
        if(PlayerPrefs.HasKey("WhatSex"))
        {
            WhatSexPlayerPrefs wspf = new WhatSexPlayerPrefs();
            wspf.list = new List<string>();
            wspf = JsonUtility.FromJson<WhatSexPlayerPrefs>(PlayerPrefs.GetString("WhatSex"));

            if(wspf.list.Contains(whatSexSubThreadSetting.event_id + "_" + whatSexSubThreadSetting.thread_id + "_" + whatSexSubThreadSetting.sub_thread_id))
            {
                wspf.list.Remove(whatSexSubThreadSetting.event_id + "_" + whatSexSubThreadSetting.thread_id + "_" + whatSexSubThreadSetting.sub_thread_id);
            }

            PlayerPrefs.SetString("WhatSex", JsonUtility.ToJson(wspf));
            PlayerPrefs.Save();
        }
    }

    private IEnumerator ScrollAnimation()
    {
        // Pins the message list to the end for two lengths of the choose board tween, covering its
        // slide plus the relayout in between.
        scrollAnimation = true;
        yield return new WaitForSeconds(ChooseBoard.GetComponent<TweenPosition>().duration);

        // 修正第一與第二排項目間隔，強制更新格線
        for (int i = 0; i < whatSexChoses[0].rewardGrid.transform.childCount; i++)
        {
            whatSexChoses[0].rewardGrid.transform.GetChild(i).gameObject.SetActive(false);
            whatSexChoses[0].rewardGrid.transform.GetChild(i).gameObject.SetActive(true);
        }

        for (int i = 0; i < whatSexChoses[1].rewardGrid.transform.childCount; i++)
        {
            whatSexChoses[1].rewardGrid.transform.GetChild(i).gameObject.SetActive(false);
            whatSexChoses[1].rewardGrid.transform.GetChild(i).gameObject.SetActive(true);
        }

        yield return new WaitForSeconds(ChooseBoard.GetComponent<TweenPosition>().duration);
        scrollAnimation = false;
    }

    /// <summary>
    /// Counts curPlayAudioSec up once per second and shows the remaining time. Example with sec 5:
    /// labels read 4, 3, 2, 1, 0 a second apart, then after the last wait the playback state is
    /// cleared.
    /// </summary>
    private IEnumerator VoiceLabelController(WhatSexMessage message, int sec)
    {
        // Because curPlayAudioSec is a field, a countdown restarted after a pause resumes from the
        // stored count instead of from zero.
        while (curPlayAudioSec < sec)
        {
            curPlayAudioSec++;
            message.voiceTimeLable.text = Utility.GetLansaviaTimerOnlyMinuteSecond(sec - curPlayAudioSec);
            yield return new WaitForSeconds(1.0f);
        }

        // End of clip: the same reset used elsewhere stops audio, resets the bubble and clears the
        // counter, clip and this coroutine.
        if (curPlayAudioClip != null)
        {
            audioSource.Stop();
            if (audioSource.clip != null)
            {
                audioSource.clip = null;
            }

            if (voiceWhatSexMessage != null)
            {
                voiceWhatSexMessage.ResetVoice();
            }

            curPlayAudioSec = 0;
            if (curPlayAudioClip != null)
            {
                curPlayAudioClip = null;
            }

            if (voiceIE != null)
            {
                StopCoroutine(voiceIE);
            }
        }
    }

    public void OnVoicePlayAction(AudioClip clip, WhatSexMessage message)
    {
        // Playing a different clip first resets the old one; replaying the current clip after a
        // pause skips the reset, so curPlayAudioSec and the countdown carry on.
        if (curPlayAudioClip != null && clip != curPlayAudioClip)
        {
            audioSource.Stop();
            if (audioSource.clip != null)
            {
                audioSource.clip = null;
            }

            if (voiceWhatSexMessage != null)
            {
                voiceWhatSexMessage.ResetVoice();
                voiceWhatSexMessage = null;
            }

            curPlayAudioSec = 0;
            if (curPlayAudioClip != null)
            {
                curPlayAudioClip = null;
            }

            if (voiceIE != null)
            {
                StopCoroutine(voiceIE);
            }
        }

        audioSource.clip = clip;
        audioSource.Play();
        curPlayAudioClip = clip;
        voiceWhatSexMessage = message;
        // The countdown length comes from the message's voice_size, not from the clip itself.
        voiceIE = StartCoroutine(VoiceLabelController(message, message._messageJson.voice_setting.voice_size));
    }

    public void OnVoicePauseAction()
    {
        // Has effect only once a countdown has started; curPlayAudioSec is kept so the next play
        // resumes the count.
        if (voiceIE != null)
        {
            StopCoroutine(voiceIE);
            audioSource.Pause();
        }
    }

    /// <summary>
    /// Called when a bubble changes to a CG page; it fully stops the voice rather than pausing it.
    /// </summary>
    public void OnCGChangePagaVoicePauseAction()
    {
        // 修改為靜音
        if (curPlayAudioClip != null)
        {
            audioSource.Stop();
            if (audioSource.clip != null)
            {
                audioSource.clip = null;
            }

            if (voiceWhatSexMessage != null)
            {
                voiceWhatSexMessage.ResetVoice();
            }

            curPlayAudioSec = 0;
            if (curPlayAudioClip != null)
            {
                curPlayAudioClip = null;
            }

            if (voiceIE != null)
            {
                StopCoroutine(voiceIE);
            }
        }
    }

    // Setup Message
    public void SetupMessage(WhatSexSubThreadSetting whatSexSubThreadSetting)
    {
        // 訊息列表重新設定時，語音停止
        if (curPlayAudioClip != null)
        {
            audioSource.Stop();
            if (audioSource.clip != null)
            {
                audioSource.clip = null;
            }

            if(voiceWhatSexMessage != null)
            {
                voiceWhatSexMessage.ResetVoice();
            }

            curPlayAudioSec = 0;
            if (curPlayAudioClip != null)
            {
                curPlayAudioClip = null;
            }

            if (voiceIE != null)
            {
                StopCoroutine(voiceIE);
            }
        }

        // Set before any request is sent so every callback below can tell whether this sub-thread
        // is still the one shown.
        curWhatSexSubThread = whatSexSubThreadSetting;

        // TableGrid init
        for (int i = 0; i < messageTable.transform.childCount; i++)
        {
            GameObject.Destroy(messageTable.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < bonusIconGrid.transform.childCount; i++)
        {
            bonusIconGrid.transform.GetChild(i).gameObject.SetActive(false);
            GameObject.Destroy(bonusIconGrid.transform.GetChild(i).gameObject);
        }

        // Walks the first-branch chain from message "1" by always taking post_message[0] until a
        // message has no followers. Example chain 1 → 2 → 5 with message 5 of type 3 gives one
        // entry with totalstep 3.
        int totalMessageStep = 1;
        int totalSubMessageStep = 1;
        int paymentCount = 0;
        string messageId = "1";

        List<WhatSexCountList> countList = new List<WhatSexCountList>();

        while (whatSexSubThreadSetting.message_json[messageId].post_message.Count != 0)
        {
            int nextMessage = whatSexSubThreadSetting.message_json[messageId].post_message[0];

            messageId = nextMessage.ToString();
            totalMessageStep++;
            totalSubMessageStep++;

            if (whatSexSubThreadSetting.message_json[messageId].message_type == 2 ||
              whatSexSubThreadSetting.message_json[messageId].message_type == 3 ||
              whatSexSubThreadSetting.message_json[messageId].message_type == 4)
            {
                WhatSexCountList wscl = new WhatSexCountList();
                wscl.type = whatSexSubThreadSetting.message_json[messageId].message_type;
                wscl.totalstep = totalSubMessageStep;
                wscl.id = whatSexSubThreadSetting.message_json[messageId].id;

                countList.Add(wscl);
            }
        }

        for (int i = 0; i < countList.Count; i++)
        {
            WhatSexBonusIcon bonusIcon = GameObject.Instantiate(bonusIconPrefab, bonusIconGrid.transform).GetComponent<WhatSexBonusIcon>();

            List<string> rec = new List<string>();

            // rec is this sub-thread's server message_record when present, otherwise an empty
            // list.
            if (WhatSexManager.Instance.whatSexUserData.user_records.ContainsKey(whatSexSubThreadSetting.event_id.ToString()) &&
                WhatSexManager.Instance.whatSexUserData.user_records[whatSexSubThreadSetting.event_id.ToString()].ContainsKey(whatSexSubThreadSetting.thread_id.ToString()) &&
                WhatSexManager.Instance.whatSexUserData.user_records[whatSexSubThreadSetting.event_id.ToString()][whatSexSubThreadSetting.thread_id.ToString()].ContainsKey(whatSexSubThreadSetting.sub_thread_id.ToString()))
            {
                rec = WhatSexManager.Instance.whatSexUserData.user_records[whatSexSubThreadSetting.event_id.ToString()][whatSexSubThreadSetting.thread_id.ToString()][whatSexSubThreadSetting.sub_thread_id.ToString()].message_record;
            }

            // With step at 0 this is recorded count over chain position. Example: 2 records and
            // totalstep 3 give about 0.67; more records than the position give a value above 1.
            float percent = (float)(rec.Count - countList[i].step) / (float)countList[i].totalstep;
            bonusIcon.Setup(countList[i].type, percent);

            bonusIcon.gameObject.name = "icon_" + i;
        }

        // Tracks the id of the last shown message, which decides the followers offered next;
        // closures below capture and change this same variable.
        string treeIndex = "1";

        // First visit, meaning no record for this sub-thread or a record without message "1":
        // message "1" is posted to the server before anything is shown.
        if (!WhatSexManager.Instance.whatSexUserData.user_records.ContainsKey(whatSexSubThreadSetting.event_id.ToString()) ||
                    !WhatSexManager.Instance.whatSexUserData.user_records[whatSexSubThreadSetting.event_id.ToString()].ContainsKey(whatSexSubThreadSetting.thread_id.ToString()) ||
                    !WhatSexManager.Instance.whatSexUserData.user_records[whatSexSubThreadSetting.event_id.ToString()][whatSexSubThreadSetting.thread_id.ToString()].ContainsKey(whatSexSubThreadSetting.sub_thread_id.ToString()) ||
                    (WhatSexManager.Instance.whatSexUserData.user_records.ContainsKey(whatSexSubThreadSetting.event_id.ToString()) &&
                    WhatSexManager.Instance.whatSexUserData.user_records[whatSexSubThreadSetting.event_id.ToString()].ContainsKey(whatSexSubThreadSetting.thread_id.ToString()) &&
                    WhatSexManager.Instance.whatSexUserData.user_records[whatSexSubThreadSetting.event_id.ToString()][whatSexSubThreadSetting.thread_id.ToString()].ContainsKey(whatSexSubThreadSetting.sub_thread_id.ToString()) &&
                    !WhatSexManager.Instance.whatSexUserData.user_records[whatSexSubThreadSetting.event_id.ToString()][whatSexSubThreadSetting.thread_id.ToString()][whatSexSubThreadSetting.sub_thread_id.ToString()].message_record.Contains("1")))
        {
            Hashtable req_table = new Hashtable();
            req_table.Add("message_id", "1");
            req_table.Add("event_id", whatSexSubThreadSetting.event_id);
            req_table.Add("thread_id", whatSexSubThreadSetting.thread_id);
            req_table.Add("sub_thread_id", whatSexSubThreadSetting.sub_thread_id);
            APIRequest request = new APIRequest(APIPath.WhatSexRecordMessage, NetworkHandler.HTTP_METHOD_POST, req_table);

            // On success the user data is replaced and SetupMessage runs again; that call sees "1"
            // recorded, takes the other branch and destroys the bubble made just before it.
            // Failure is ignored, leaving the panel empty.
            APIRequester.Instance.SendAPIRequestWithResponse(request, (JSONNode node)=> {
                WhatSexManager.Instance.whatSexUserData = new WhatSexUserData(node);

                WhatSexMessage newMessage = GameObject.Instantiate(whatSexMessageBubble, messageTable.transform).GetComponent<WhatSexMessage>();
                newMessage.gameObject.name = "bubble_" + treeIndex;
                newMessage.Setting(whatSexSubThreadSetting.message_json[treeIndex]);
                newMessage.voicePlayAction = (voiceClip, whatSexMessage) => {
                    OnVoicePlayAction(voiceClip, whatSexMessage);
                };
                newMessage.voicePauseAction = (whatSexMessage) => {
                    OnVoicePauseAction();
                };
                newMessage.cgChangePageAction = () =>
                {
                    OnCGChangePagaVoicePauseAction();
                };

                this.SetupMessage(whatSexSubThreadSetting);
            }, (_www, error) => {});
        }
        else
        {
            // One bubble is built per recorded id in record order, so treeIndex ends as the last
            // recorded message.
            foreach (string line in WhatSexManager.Instance.whatSexUserData.user_records[whatSexSubThreadSetting.event_id.ToString()][whatSexSubThreadSetting.thread_id.ToString()][whatSexSubThreadSetting.sub_thread_id.ToString()].message_record)
            {
                treeIndex = line;

                WhatSexMessage newMessage = GameObject.Instantiate(whatSexMessageBubble, messageTable.transform).GetComponent<WhatSexMessage>();
                newMessage.gameObject.name = "bubble_" + treeIndex;
                newMessage.Setting(whatSexSubThreadSetting.message_json[line]);
                newMessage.voicePlayAction = (voiceClip, whatSexMessage) =>
                {
                    OnVoicePlayAction(voiceClip, whatSexMessage);
                };
                newMessage.voicePauseAction = (whatSexMessage) =>
                {
                    OnVoicePauseAction();
                };
                newMessage.cgChangePageAction = () =>
                {
                    OnCGChangePagaVoicePauseAction();
                };
            }

            // Both choice slots start hidden and are shown again only for followers of type 0.
            foreach (WhatSexChoseMessage choseMessage in whatSexChoses)
                choseMessage.gameObject.SetActive(false);

            // The choose board slides out when the last message has no followers or its first
            // follower is not a choice (type 0), and slides in otherwise; both cases pin the list
            // during the tween.
            if (whatSexSubThreadSetting.message_json[treeIndex].post_message.Count == 0 || whatSexSubThreadSetting.message_json[whatSexSubThreadSetting.message_json[treeIndex].post_message[0].ToString()].message_type != 0)
            {
                ChooseBoard.GetComponent<TweenPosition>().PlayReverse();
                StartCoroutine(ScrollAnimation());
            }
            else
            {
                ChooseBoard.GetComponent<TweenPosition>().PlayForward();
                StartCoroutine(ScrollAnimation());
            }
            

            // Only the first two followers are handled, matching the two choice slots; slot i
            // shows follower i.
            for (int i = 0; i < whatSexSubThreadSetting.message_json[treeIndex].post_message.Count; i++)
            {
                if(i == 2)
                    break;

                if (whatSexSubThreadSetting.message_json[whatSexSubThreadSetting.message_json[treeIndex].post_message[i].ToString()].message_type == 0)
                {
                    whatSexChoses[i].gameObject.SetActive(true);

                    // The chosen message id is copied per iteration so each slot's callback shows
                    // its own message.
                    string txt = whatSexSubThreadSetting.message_json[whatSexSubThreadSetting.message_json[treeIndex].post_message[i].ToString()].id;
                    whatSexChoses[i].Setup(whatSexSubThreadSetting.message_json[whatSexSubThreadSetting.message_json[treeIndex].post_message[i].ToString()], whatSexSubThreadSetting.event_id, whatSexSubThreadSetting.thread_id, whatSexSubThreadSetting.sub_thread_id);
                    // Lets the choice slot's shop flow rebuild this view when it finishes.
                    whatSexChoses[i].shopaction = () => {
                        this.SetupMessage(whatSexSubThreadSetting);
                    };
                    // Runs after the choice slot's own request completes. If the sub-thread is
                    // still shown, the chosen bubble is added and its text animated, then the
                    // board slides out.
                    whatSexChoses[i]._OnClickApiDone = () =>
                    {
                        // only update current thread
                        if (curWhatSexSubThread == whatSexSubThreadSetting)
                        {
                            WhatSexMessage newMessage = GameObject.Instantiate(whatSexMessageBubble, messageTable.transform).GetComponent<WhatSexMessage>();
                            treeIndex = txt;
                            newMessage.gameObject.name = "bubble_" + treeIndex;
                            newMessage.Setting(whatSexSubThreadSetting.message_json[treeIndex]);
                            if (newMessage != null)
                            {
                                StartCoroutine(newMessage.AnimationText(true, () => {
                                    // After the animation: still shown means rebuild and jump to
                                    // the end; otherwise the sub-thread's key is stored as pending
                                    // and the thread list is refreshed for the current event.
                                    if (curWhatSexSubThread == whatSexSubThreadSetting)
                                    {
                                        this.SetupMessage(whatSexSubThreadSetting);
                                        messagescrollBar.value = 1;
                                    }
                                    else
                                    {

                                        WhatSexPlayerPrefs wspf = new WhatSexPlayerPrefs();
                                        wspf.list = new List<string>();
                                        if (PlayerPrefs.HasKey("WhatSex"))
                                        {
                                            wspf = JsonUtility.FromJson<WhatSexPlayerPrefs>(PlayerPrefs.GetString("WhatSex"));
                                        }

                                        wspf.list.Add(whatSexSubThreadSetting.event_id + "_" + whatSexSubThreadSetting.thread_id + "_" + whatSexSubThreadSetting.sub_thread_id);

                                        PlayerPrefs.SetString("WhatSex", JsonUtility.ToJson(wspf));
                                        PlayerPrefs.Save();

                                        this.SetupThread(curEventId);
                                    }
                                }));
                            }
                            newMessage.voicePlayAction = (voiceClip, whatSexMessage) =>
                            {
                                OnVoicePlayAction(voiceClip, whatSexMessage);
                            };
                            newMessage.voicePauseAction = (whatSexMessage) =>
                            {
                                OnVoicePauseAction();
                            };
                            newMessage.cgChangePageAction = () =>
                            {
                                OnCGChangePagaVoicePauseAction();
                            };

                            ChooseBoard.GetComponent<TweenPosition>().PlayReverse();
                        }
                    };
                }
                else
                {
                    Hashtable req_table = new Hashtable();
                    req_table.Add("message_id", whatSexSubThreadSetting.message_json[whatSexSubThreadSetting.message_json[treeIndex].post_message[i].ToString()].id);
                    // A non-choice follower is posted automatically; treeIndex moves to its id
                    // first so the response closure builds that message's bubble.
                    treeIndex = whatSexSubThreadSetting.message_json[whatSexSubThreadSetting.message_json[treeIndex].post_message[i].ToString()].id;
                    req_table.Add("event_id", whatSexSubThreadSetting.event_id);
                    req_table.Add("thread_id", whatSexSubThreadSetting.thread_id);
                    req_table.Add("sub_thread_id", whatSexSubThreadSetting.sub_thread_id);
                    APIRequest request = new APIRequest(APIPath.WhatSexRecordMessage, NetworkHandler.HTTP_METHOD_POST, req_table);

                    APIRequester.Instance.SendAPIRequestWithResponse(request, (JSONNode node) =>
                    {
                        // The pending key is stored on every success, whether or not the
                        // sub-thread is still shown, so steps finished after the player leaves are
                        // remembered.
                        WhatSexPlayerPrefs wspf = new WhatSexPlayerPrefs();
                        wspf.list = new List<string>();
                        if (PlayerPrefs.HasKey("WhatSex"))
                        {
                            wspf = JsonUtility.FromJson<WhatSexPlayerPrefs>(PlayerPrefs.GetString("WhatSex"));
                        }

                        wspf.list.Add(whatSexSubThreadSetting.event_id + "_" + whatSexSubThreadSetting.thread_id + "_" + whatSexSubThreadSetting.sub_thread_id);

                        PlayerPrefs.SetString("WhatSex", JsonUtility.ToJson(wspf));
                        PlayerPrefs.Save();

                        // only update current thread
                        if (curWhatSexSubThread == whatSexSubThreadSetting)
                        {
                            WhatSexManager.Instance.whatSexUserData = new WhatSexUserData(node);

                            WhatSexMessage newMessage = GameObject.Instantiate(whatSexMessageBubble, messageTable.transform).GetComponent<WhatSexMessage>();
                            newMessage.gameObject.name = "bubble_" + treeIndex;
                            newMessage.Setting(whatSexSubThreadSetting.message_json[treeIndex]);
                            newMessage.voicePlayAction = (voiceClip, whatSexMessage) =>
                            {
                                OnVoicePlayAction(voiceClip, whatSexMessage);
                            };
                            newMessage.voicePauseAction = (whatSexMessage) =>
                            {
                                OnVoicePauseAction();
                            };
                            newMessage.cgChangePageAction = () =>
                            {
                                OnCGChangePagaVoicePauseAction();
                            };
                            if (newMessage != null)
                            {
                                // After the text animation, if still shown, the pending key is
                                // removed again, the view is rebuilt (which may post the next
                                // automatic step) and the list is pinned to the end.
                                StartCoroutine(newMessage.AnimationText(false, () => {
                                    if (curWhatSexSubThread == whatSexSubThreadSetting)
                                    {
                                        WhatSexPlayerPrefs donePrefs = new WhatSexPlayerPrefs();
                                        donePrefs.list = new List<string>();
                                        // The "WhatSex" key was just written in this response
                                        // handler, so parsing it finds the list containing this
                                        // sub-thread's key.
                                        donePrefs = JsonUtility.FromJson<WhatSexPlayerPrefs>(PlayerPrefs.GetString("WhatSex"));

                                        if (donePrefs.list.Contains(whatSexSubThreadSetting.event_id + "_" + whatSexSubThreadSetting.thread_id + "_" + whatSexSubThreadSetting.sub_thread_id))
                                        {
                                            donePrefs.list.Remove(whatSexSubThreadSetting.event_id + "_" + whatSexSubThreadSetting.thread_id + "_" + whatSexSubThreadSetting.sub_thread_id);
                                        }

                                        PlayerPrefs.SetString("WhatSex", JsonUtility.ToJson(donePrefs));
                                        PlayerPrefs.Save();

                                        this.SetupMessage(whatSexSubThreadSetting);
                                        this.scrollAnimation = true;
                                    }
                                }));
                            }
                        }


                    }, (_www, error) => { });
                }
            }
        }
    }

    /// <summary>
    /// Called when the player starts dragging the slide bar; blocks the snap in OnScrollBarChange.
    /// </summary>
    public void OnDrag()
    {
        isDrag = true;
    }

    /// <summary>
    /// Called when the drag ends, letting the bar snap to the nearer side on the next Update.
    /// </summary>
    public void OnRelease()
    {
        isDrag = false;
    }

    // Event
    public void OnScrollBarChange()
    {
        // A bar left between its ends, with no drag or slide running, snaps to the nearer end.
        // Example: 0.7 slides to the main panel, 0.3 to the message panel.
        if (!isAnimation && scrollBar.value != 0 && scrollBar.value != 1 && !isDrag)
        {
            if (scrollBar.value > 0.5)
            {
                StartCoroutine(messagePageAnimation(true));
            }
            else
            {
                StartCoroutine(messagePageAnimation(false));
            }
        }
    }

    /// <summary>
    /// Moves the slide bar 0.05 per frame, about 20 frames for a full sweep, and holds isAnimation
    /// throughout.
    /// </summary>
    IEnumerator messagePageAnimation(bool isLeave)
    {
        isAnimation = true;
        mainPageBlocker.SetActive(true);

        if (isLeave)
        {
            // Leaving: after the slide, any playing voice is reset, the thread list is rebuilt,
            // the shown sub-thread is cleared so late callbacks drop their results, and the main
            // panel is unblocked.
            while (scrollBar.value < 1)
            {
                scrollBar.value += 0.05f;
                yield return new WaitForEndOfFrame();
            }
            if (curPlayAudioClip != null)
            {
                audioSource.Stop();
                if (audioSource.clip != null)
                {
                    audioSource.clip = null;
                }

                if (voiceWhatSexMessage != null)
                {
                    voiceWhatSexMessage.ResetVoice();
                }

                curPlayAudioSec = 0;
                if (curPlayAudioClip != null)
                {
                    curPlayAudioClip = null;
                }

                if (voiceIE != null)
                {
                    StopCoroutine(voiceIE);
                }
            }
            SetupThread(curEventId);
            curWhatSexSubThread = null;
            mainPageBlocker.SetActive(false);
        }
        else
        {
            // Entering keeps the main-panel blocker on until a later leave.
            while (scrollBar.value > 0)
            {
                scrollBar.value -= 0.05f;
                yield return new WaitForEndOfFrame();
            }
        }

        isAnimation = false;
    }

    public void OnBackMessageBtn()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
        // Same leave slide as snapping the bar to the main-panel side.
        StartCoroutine(messagePageAnimation(true));
    }

    public void OnClickHelpBtn()
    {
        // Sound effects are stopped before the guide popup opens for this event.
        SoundManger.Instance._sfxAudioSource.Stop();
        GameObject popupPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/EventGuidePopup") as GameObject);
        EventGuidePopup eventGuide = popupPage.GetComponent<EventGuidePopup>();
        eventGuide.eventId = "_WhatSex";
    }

    public void OnClickShopButton()
    {
        SoundManger.Instance._sfxAudioSource.Stop();
        GameObject popupPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/WhatSex/WhatSexShopPopup") as GameObject);
        WhatSexShopPopup whatSexShopPopup = popupPage.GetComponent<WhatSexShopPopup>();

        whatSexShopPopup.gemPackages = WhatSexManager.GetGemPackage();
        whatSexShopPopup.goldPackages = WhatSexManager.GetNutakuGoldPackage();
        // On close, an open sub-thread is rebuilt so purchases made in the shop show up in its
        // choices.
        whatSexShopPopup.onCloseDelegate = () => {

            if(curWhatSexSubThread != null)
                this.SetupMessage(curWhatSexSubThread);
        };
    }

    public void OnClickAddEnergyButton()
    {
        SoundManger.Instance._sfxAudioSource.Stop();

        // Price tier is the purchase count, capped at the last tier. Example: costs [10, 20, 50]
        // with 5 past purchases uses index 2, so 50; only the first purchase_data entry is read.
        int cost = WhatSexManager.Instance.energy_settings.purchase_data[0].
            purchase_cost[Math.Min(WhatSexManager.Instance.whatSexUserData.energy_purchased_count, 
            WhatSexManager.Instance.energy_settings.purchase_data[0].purchase_cost.Count - 1)].Value;
        
        string energy = WhatSexManager.Instance.energy_settings.purchase_data[0].purchase_energy.ToString();

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        Utility.ShowConfirmPurchaseDialog(Localization.Get("WhatSexPurchaseEnergy"), Localization.Format("WhatSexPurchaseEnergyConfimMsg", energy),
            RewardType.Gem, cost, string.Empty, () =>
            {
                // On confirm, posts the shown cost and a count of 1 with a loading indicator up.
                Hashtable req_table = new Hashtable();
                req_table.Add("cost", cost);
                req_table.Add("count", 1);
                APIRequest request = new APIRequest(APIPath.WhatSexPurchaseEnergy, NetworkHandler.HTTP_METHOD_POST, req_table);

                Utility.showLoadingIndicator(false, 0.5f);
                APIRequester.Instance.SendAPIRequestWithResponse(request, (responseJSONNode) =>
                {
                    // The replaced user data is picked up by the energy display on the next
                    // one-second tick; a failure only hides the indicator.
                    WhatSexManager.Instance.whatSexUserData = new WhatSexUserData(responseJSONNode);
                    Utility.hideHalfLoadingIndicator();
                }, (www, apiError) =>
                {
                    Utility.hideHalfLoadingIndicator();
                });
            }, null);
    }
}
