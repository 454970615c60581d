/*
 * Pause overlay for a running battle. Show starts a coroutine that fills in the stage name, the
 * wave text, the volume sliders and up to three mission rows, with crowns taken from the player's
 * saved mission completion. It then lays out the info widget according to whether any mission is
 * shown. Resume and quit call delegates supplied by the caller and then hide the page. A sound
 * popup lets the sliders change volume live: confirm writes the values into Config and saves them,
 * close restores the saved values, and both fade the popup out.
 */
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using GameEngine_Pet.Skill;
using SimpleJSON;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class PausePage : MonoBehaviour {
    public delegate void PausePageDelegate();

    public CoreGameSystem core;
    public PausePageDelegate OnQuit;
    public PausePageDelegate OnResume;
    public UILabel stageName;
    public UI2DSprite TipsSprite;
    public UISprite ShareSprite;
    public UIButton SoundBtn;
    public UIButton QuiteBtn;
    public UIButton ResumeBtn;
    public UIButton FdBtn;
    public UIButton GuildBtn;
    public UIButton ConfirmBtn;
    public UIButton guideBtn;
    private bool _fdSelected = false;
    private bool _guildSelected = false;
    /// <summary>
    /// Holds the pending delayed save so that saveSetting can cancel it and start again.
    /// </summary>
    private IEnumerator _saveSettingCorouting;

    [SerializeField]
    private GameObject _arrow1;

    [SerializeField]
    private GameObject _arrow2;

    public UIWidget widInfo;

    [Header("Mission")]
    public UIWidget missionBox;
    public UILabel missionWave;
    public UIWidget[] missionGroup = new UIWidget[3];
    public UILabel[] missionDesc = new UILabel[3];
    public UISprite[] missionCrown = new UISprite[3];

    [Header("Sound")]
    public UIWidget soundPopup;
    public TweenAlpha soundAlpha;
    public TweenScale soundScale;
    public UISlider MusicVolumeSlider;
    public UISlider SoundVolumeSlider;
    public UISlider voiceVolumeSlider;
    public UIButton soundCancelBtn;
    public UIButton soundConfirmBtn;
    /// <summary>
    /// Set when a close of the sound popup begins and cleared once the popup is hidden;
    /// CloseSoundBoxIgnoreTimeScale relies on it because WaitForSeconds uses scaled time and does
    /// not finish while Time.timeScale is 0.
    /// </summary>
    bool soundShouldClose = false;
    /// <summary>
    /// A single cached WaitForEndOfFrame is reused for every end-of-frame yield in this class.
    /// </summary>
    WaitForEndOfFrame eof = new WaitForEndOfFrame();

    IEnumerator ShowAfterInit(CoreGameSystem core, BattleObject battle) {
        this.core = core;
        // If Start has not yet set initFinish, waits exactly one end of frame before touching the
        // widgets.
        if (initFinish == false) yield return eof;

        PlayerData player = MainGameController.RunningGame.playerInfo;
        // Mission descriptions are looked up in this config node by MissionId.
        JSONNode json = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_setting"];

        // These battle kinds show the bare name; all others get a number prefix, e.g. BattleNumber
        // 3 gives "3. " followed by the name.
        if (battle.IsPVPBattle || battle.IsGuildBoss || battle.IsExplore)
            this.stageName.text = battle.BattleName;
        else
            this.stageName.text = string.Format("{0}. {1}", battle.BattleNumber, battle.BattleName);

        this.missionWave.text = core.Mode.WaveString;

        MusicVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingBGM].AsFloat;
        SoundVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
        voiceVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingVoice].AsFloat;

        this.guideBtn.gameObject.SetActive(!battle.IsPVPBattle);

        if (this.soundPopup != null)
            this.soundPopup.gameObject.SetActive(false);

        var showMission = 0;

        // PVP, coop and guide battles skip missions entirely, so showMission stays 0 and the
        // mission box is hidden.
        if (!battle.IsPVPBattle && !battle.IsCoopBattle && !core.isGuide) {
            JArray missionData = null;

            // These two chapter ids read completion from "event_battle_mission" and every other
            // chapter reads from "battle_mission". Both maps are keyed by chapter id, then by
            // battle id, and hold an array that is matched against mission serial ids; missionData
            // stays null when no key matches.
            if (battle.ChapterId == "997" || battle.ChapterId == "998")//event
            {
                foreach (var chapter in (JObject)player.MetaNode["event_battle_mission"]) {
                    if (chapter.Key == battle.ChapterId) {
                        foreach (var area in (JObject)chapter.Value) {
                            if (area.Key == battle.BattleId)
                                missionData = area.Value.ToObject<JArray>();
                        }
                    }
                }
            } else {
                foreach (var chapter in (JObject)player.MetaNode["battle_mission"]) {
                    if (chapter.Key == battle.ChapterId) {
                        foreach (var area in (JObject)chapter.Value) {
                            if (area.Key == battle.BattleId)
                                missionData = area.Value.ToObject<JArray>();
                        }
                    }
                }
            }

            // There are three fixed slots, and a slot is shown only if the battle has that many
            // missions. For example, with 2 missions slots 0 and 1 are filled, slot 2 is hidden
            // and showMission ends at 2.
            for (int i = 0; i < 3; i++) {
                if (i < battle.Meta.Missions.Count) {
                    this.missionGroup[i].gameObject.SetActive(true);
                    var mission = battle.Meta.Missions[i];
                    this.missionDesc[i].text = Localization.Get(json[mission.MissionId]["description"].Value);

                    bool isComplete = false;
                    
                    if (missionData != null)
                    {
                        foreach (var m in missionData)
                        {
                            // A mission counts as complete when any entry of the array has the
                            // same text form as its SerialId.
                            if (m.ToString() == mission.SerialId)
                            {
                                isComplete = true;
                                break;
                            }
                        }
                    }
                    
                    if(isComplete)
                        this.missionCrown[i].spriteName = "Crown_On_B";
                    else
                        this.missionCrown[i].spriteName = "Crown_Off_B";

                    showMission++;
                }
                else {
                    this.missionGroup[i].gameObject.SetActive(false);
                }
            }
        }


        // With missions the info widget spans 0 to 350 above the vertical center; without them it
        // shrinks to the 85 to 265 band.
        if (showMission > 0) {
            this.missionBox.gameObject.SetActive(true);
            this.widInfo.bottomAnchor.Set(0.5f, 0);
            this.widInfo.topAnchor.Set(0.5f, 350);
        }
        else {
            this.missionBox.gameObject.SetActive(false);
            this.widInfo.bottomAnchor.Set(0.5f, 85);
            this.widInfo.topAnchor.Set(0.5f, 265);
        }


        if (this.QuiteBtn != null) {
            // In a death match, quitting is disabled until at least one challenge result has been
            // recorded.
            if (battle.IsDeathMatch && battle.deathMatchInfo.challengeResult.Count < 1) {
                this.QuiteBtn.isEnabled = false;
            }
            else {
                this.QuiteBtn.isEnabled = true;
            }
        }

        // The page is activated here, but the stage name and wave labels stay off until the next
        // end of frame.
        this.gameObject.SetActive(true);

        if (this.stageName != null)
            this.stageName.gameObject.SetActive(false);

        if (this.missionWave != null)
            this.missionWave.gameObject.SetActive(false);

        yield return eof;

        if (this.stageName != null)
            this.stageName.gameObject.SetActive(true);

        if (this.missionWave != null)
            this.missionWave.gameObject.SetActive(true);
    }

    public void Show(CoreGameSystem core, BattleObject battle) {
        // Runs on MainThreadExecutor rather than on this page because the page may still be
        // inactive at this point, and Unity cannot start a coroutine on an inactive object.
        MainThreadExecutor.instance.StartCoroutine(this.ShowAfterInit(core, battle));
    }

    void OnEnable() {
    }

    /// <summary>
    /// Disables the share button for each target already selected, and disables confirm once both
    /// are selected.
    /// </summary>
    private void checkSharable() {
        if (_fdSelected) {
            FdBtn.isEnabled = false;
        }
        if (_guildSelected) {
            GuildBtn.isEnabled = false;
        }
        if (_fdSelected && _guildSelected) {
            ConfirmBtn.isEnabled = false;
        }
    }

    /// <summary>
    /// 回到遊戲
    /// </summary>
    public void OnResumeTapped() {
        // While the sound popup is open, resume only closes it, which discards unconfirmed slider
        // changes, and the game stays paused.
        if (soundPopup.gameObject.activeInHierarchy) {
            OnClick_SoundClose();
            return;
        }

        if (this.OnResume != null)
            this.OnResume();

        ResumeBtn.ResetLastClickTime();

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// 離開遊戲
    /// </summary>
    public void OnQuitTapped() {
        if (this.OnQuit != null)
            this.OnQuit();

        this.gameObject.SetActive(false);
    }

    public void OnShareToFriend() {
    }

    /// <summary>
    /// Each toggle flips the button sprite and re-enables confirm, whichever state it ends in.
    /// </summary>
    public void OnFdBtnToggle() {
        _fdSelected = !_fdSelected;
        if (_fdSelected) {
            FdBtn.normalSprite = "Event_share_on";
        }
        else {
            FdBtn.normalSprite = "Event_share_off";
        }
        ConfirmBtn.isEnabled = true;
    }

    public void OnGuildToggle() {
        _guildSelected = !_guildSelected;
        if (_guildSelected) {
            GuildBtn.normalSprite = "Event_share_on";
        }
        else {
            GuildBtn.normalSprite = "Event_share_off";
        }
        ConfirmBtn.isEnabled = true;
    }

    /// <summary>
    /// Slider handlers apply the clamped value to the audio source at once but leave Config
    /// untouched, so nothing persists until confirm.
    /// </summary>
    public void OnBGMChanged() {
        var volm = Mathf.Clamp01(MusicVolumeSlider.value);     
        Utility.Log("BGM: " + volm);
        
        SoundManger.Instance._bgmAudioSource.volume = volm;
    }

    public void OnSFXChanged()
    {
        var volm = Mathf.Clamp01(SoundVolumeSlider.value);
        Utility.Log("SFX: " + volm);

        SoundManger.Instance._sfxAudioSource.volume = volm;
    }

    public void OnChange_Voice()
    {
        var volm = Mathf.Clamp01(voiceVolumeSlider.value);
        Utility.Log("Voice: " + volm);

        SoundManger.Instance.voiceSource.volume = volm;
    }

    private IEnumerator saveSettingAfterDelay() {
        yield return new WaitForSeconds(0.3f);
        Config.saveCurrentSetting();
    }

    /// <summary>
    /// Debounces saving: each call cancels any pending save and restarts the 0.3 s wait. For
    /// example, three calls within 0.1 s produce a single save about 0.3 s after the last one.
    /// </summary>
    private void saveSetting() {
        if (this._saveSettingCorouting != null) {
            this.StopCoroutine(this._saveSettingCorouting);
            this._saveSettingCorouting = null;
        }

        this._saveSettingCorouting = this.saveSettingAfterDelay();
        this.StartCoroutine(this._saveSettingCorouting);
    }

    /// <summary>
    /// Resumes first so the page is hidden, then shows the game explanation only in link-game mode.
    /// </summary>
    public void OnClick_Guide() {
        this.OnResumeTapped();
        if (this.core.Mode is BattleMode_LinkGame) {
            this.core.modeLinkGame.ShowGameExplain();
        }
    }

    /// <summary>
    /// Sliders are reset to the saved values on every open, so edits left unconfirmed last time do
    /// not carry over.
    /// </summary>
    public void OnClick_Sound() {
        MusicVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingBGM].AsFloat;
        SoundVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
        voiceVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingVoice].AsFloat;

        soundPopup.gameObject.SetActive(true);
        soundAlpha.PlayForward();
        soundScale.PlayForward();
    }

    /// <summary>
    /// Reverts every audio source to the saved settings, undoing live slider previews, and saves
    /// the unchanged settings.
    /// </summary>
    public void OnClick_SoundClose() {
        float volmBGM = Config.CurrentSetting[ConfigKey.kLocalSettingBGM].AsFloat;
        SoundManger.Instance._bgmAudioSource.volume = volmBGM;

        float volmSFX = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
        SoundManger.Instance._sfxAudioSource.volume = volmSFX;

        float volmVoice = Config.CurrentSetting[ConfigKey.kLocalSettingVoice].AsFloat;
        SoundManger.Instance.voiceSource.volume = volmVoice;

        Config.saveCurrentSetting();

        soundShouldClose = true;
        StartCoroutine(CloseSoundBox());
    }

    /// <summary>
    /// Stores each slider value as JSONData under its setting key, applies it to the matching audio
    /// source and saves.
    /// </summary>
    public void OnClick_SoundConfirm() {

        float volmBGM = MusicVolumeSlider.value;
        Config.CurrentSetting[ConfigKey.kLocalSettingBGM] = new JSONData(volmBGM);
        SoundManger.Instance._bgmAudioSource.volume = volmBGM;

        float volmSFX = SoundVolumeSlider.value;
        Config.CurrentSetting[ConfigKey.kLocalSettingSFX] = new JSONData(volmSFX);
        SoundManger.Instance._sfxAudioSource.volume = volmSFX;

        float volmVoice = voiceVolumeSlider.value;
        Config.CurrentSetting[ConfigKey.kLocalSettingVoice] = new JSONData(volmVoice);
        SoundManger.Instance.voiceSource.volume = volmVoice;

        Config.saveCurrentSetting();

        soundShouldClose = true;
        StartCoroutine(CloseSoundBox());
    }

    /// <summary>
    /// Plays both tweens backwards and hides the popup after 0.2 s of scaled time.
    /// </summary>
    public IEnumerator CloseSoundBox() {
        soundAlpha.PlayReverse();
        soundScale.PlayReverse();

        yield return new WaitForSeconds(0.2f);

        soundPopup.gameObject.SetActive(false);
        soundShouldClose = false;
    }

    public void CloseSoundBoxIgnoreTimeScale() {
        // Fallback for when the game is paused: if a close is pending, the popup is hidden
        // immediately and the click times of the three sound buttons are reset.
        if(Time.timeScale == 0 && soundShouldClose) {
            soundPopup.gameObject.SetActive(false);
            soundShouldClose = false;

            SoundBtn.ResetLastClickTime();
            soundCancelBtn.ResetLastClickTime();
            soundConfirmBtn.ResetLastClickTime();
        }
    }

    /// <summary>
    /// Set by Start; ShowAfterInit waits a frame while it is still false.
    /// </summary>
    bool initFinish = false;

    public void Start() {
        initFinish = true;
    }
}
