/*
 * Runs a scripted tutorial battle on top of the link-game battle mode. StartSystem first fetches
 * the battle definition from the server, and AnaysisBattle builds the player team from wave 0 and
 * the enemy waves from the later entries; only then does the base setup run and the move limit get
 * fixed. Subclasses supply FakeBlocks and ShowGuides, which NextMove calls with the current wave,
 * round and move so each step gets preset blocks and hints. The finger prompts are created in
 * StartBattle, block input is held back while story pages or guide dialogs show, and
 * GoToRegisterScene ends the tutorial with a white flash and a scene load.
 */
#pragma warning disable 618
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using GameEngine_Battle;
using GameEngine_Pet;
using System.IO;

/// <summary>
/// for UserGuide 
/// </summary>
public abstract class BattleMode_Guide : BattleMode_LinkGame
{
    /// <summary>
    /// finger is an Animator-driven swipe prompt and fingerTap a tap marker; both are created in
    /// StartBattle, so ShowFinger and GuideSkill must not run before it.
    /// </summary>
    protected GameObject finger, fingerTap;
    /// <summary>
    /// When true, blocks stay usable while a GuideDialog is open; when false, any open dialog
    /// blocks all block input.
    /// </summary>
    protected bool ShowGuideBlocks;

	/// <summary>
	/// Sprite scaled up to full screen as the closing flash in GoToRegisterScene.
	/// </summary>
	public UISprite white;

	public GameObject skipTutorialButton;


    protected BattleMode_Guide() : base()
    { 
    }

    public override string BGM
    {
        get
        {
            return "pro_fight.mp3";
        }
    }

    public override string Background
    {
        get
        {
            return "7";
        }
    }

    public override bool Incredible
    {
        get
        {
            return true;
        }
    }

    public override bool HasEaster
    {
        get
        {
            return false;
        }
    }

    public override bool EnableAutoBattle
    {
        get
        {
            return false;
        }
    }

    public override int SpecialPerBlocks
    {
        get
        {
            return 0;
        }
    }

    public override int SpecialPerCombo
    {
        get
        {
            return 0;
        }
    }

    public override bool HasGodAbiliy
    {
        get
        {
            return false;
        }
    }

    public virtual bool DisablePetIconClick
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// isGuide is set before anything else, and APIBattle finishes before base.StartSystem runs, so
    /// the team and waves it fills are in place when the base setup begins.
    /// </summary>
    public override IEnumerator StartSystem()
    {
        core.isGuide = true;
        Application.targetFrameRate = 60;

        yield return StartCoroutine(APIBattle(this.battle.BattleId));

        yield return StartCoroutine(base.StartSystem());
        // A guide round holds three moves: its steps are moves 0 to 2 of a round (991 attacks after the third).
        core.MoveSetLimit(3);
        core.MoveSetRemain(3);
        // The pause button is rebound to show the game explanation, and the auto and pass controls
        // are hidden.
        ui.btnPause.gameObject.SetActive(true);
        EventDelegate.Set(ui.btnPause.onClick, ShowGameExplain);
        ui.dropChest.widget.gameObject.SetActive(false);
        ui.dropCoins.widget.gameObject.SetActive(false);
        ui.btnSemiAuto.gameObject.SetActive(false);
        ui.btnAuto.gameObject.SetActive(false);
        ui.btnPass.gameObject.SetActive(false);
        // The coin counter is shown only for stage "1003".
        ui.dropCoins.change.transform.parent.gameObject.SetActive(battle.StageId == "1003");
    }

    /// <summary>
    /// Sends a GET for the battle and waits until either callback clears wait; on an error,
    /// response stays null, AnaysisBattle is skipped and the battle keeps its previous data.
    /// </summary>
    public virtual IEnumerator APIBattle(string battleId)
    {
        string fileName = string.Format("{0}/Assets/Prologue/battle{1}", Application.persistentDataPath, battleId);
        FileInfo fileInfo = new FileInfo(fileName);

        JSONNode response = null;
        if (response == null)
        {
            bool wait = true;
            APIRequest request = new APIRequest("system/pet_test?battle_id=" + battleId, NetworkHandler.HTTP_METHOD_GET);
            request.name = battleId;
            APIRequester.Instance.SendAPIRequestWithResponse(request, (responseObject) =>
            {
                response = responseObject;
                wait = false;
            }, (www, apiError) =>
            {
                wait = false;
            }, null, 10, false);
            // Yields one frame per check, so the wait never blocks the main thread.
            while (wait)
            {
                yield return null;
            }
        }

        if (response != null)
        {
            yield return StartCoroutine(AnaysisBattle(response));
        }
        yield break;
    }

    /// <summary>
    /// Wave 0 of the response lists the player's pets and the later entries are enemy waves; a
    /// response with four waves gives one team and three BattleWave objects.
    /// </summary>
    protected virtual IEnumerator AnaysisBattle(JSONNode response)
    {
        var battleObject = new BattleObject();
        BattleManager.PrepareBattle(battleObject);
        me = MainGameController.RunningGame.playerInfo;
        team = new PlayerBattleTeam(JSON.Parse("[]"), JSON.Parse("[]"), null, null);
        foreach (JSONNode json in response["waves"][0]["pets"].AsArray)
        {
            PetSerializedData_v2 petData = new PetSerializedData_v2(json);

            // Both FullHP and CurrentHP take current_hp, so every pet starts at full health;
            // current_hp 1200 gives 1200/1200.
            int refImageHP = json["current_hp"].AsInt;
            petData.CurrentHP.Value = refImageHP;
            petData.FullHP.Value = refImageHP;
            petData.Attack.Value = json["current_atk"].AsInt;
            petData.RecoveryHP.Value = json["current_rhp"].AsInt;

            team.PetList.Add(petData);
        }
        List<BattleWave> waves = new List<BattleWave>();
        for (int i = 1; i < response["waves"].Count; i++)
        {
            JSONNode node = response["waves"][i];
            BattleWave wave = new BattleWave(node);
            waves.Add(wave);
        }
        battle.Waves = waves;

        if (response != null)
        {
            // Inline story nodes come first, and an id is only looked up through FindStory when
            // the field is still null afterwards.
            if (response["pre_story"] != null) core.preStoryNode = response["pre_story"];
            if (response["pre_boss_story"] != null) core.preBossStory = response["pre_boss_story"];
            if (response["post_story"] != null) core.postStoryNode = response["post_story"];
            if (response["post_settlement_story"] != null) core.postBattleStory = response["post_settlement_story"];

            if (core.preStoryNode == null && response["pre_story_id"] != null) core.preStoryNode = BattleManager.FindStory(response["pre_story_id"].AsInt);
            if (core.preBossStory == null && response["pre_boss_story_id"] != null) core.preBossStory = BattleManager.FindStory(response["pre_boss_story_id"].AsInt);
            if (core.postStoryNode == null && response["post_story_id"] != null) core.postStoryNode = BattleManager.FindStory(response["post_story_id"].AsInt);
            if (core.postBattleStory == null && response["post_settlement_story_id"] != null) core.postBattleStory = BattleManager.FindStory(response["post_settlement_story_id"].AsInt);

        }

        yield break;
    }

    /// <summary>
    /// Round counters are reset after the base start, so StepRound's first increment makes the
    /// opening round 1.
    /// </summary>
    public override IEnumerator StartBattle()
    {
        yield return StartCoroutine(base.StartBattle());
        round.Value = 0;
        roundTotal.Value = 0;
        finger = GameObject.Instantiate<GameObject>(this.Prefabs.guideFinger);
        finger.transform.parent = core._drawAfter.transform;
        finger.transform.Reset();
        finger.SetActive(false);
        fingerTap = GameObject.Instantiate<GameObject>(this.Prefabs.guideTap);
        fingerTap.transform.parent = core._drawAfter.transform;
        fingerTap.transform.Reset();
        fingerTap.SetActive(false);
    }

	public override IEnumerator LoadBattle()
	{
		yield return StartCoroutine(base.LoadBattle());
		// Lays out the first board as wave 0, round 0, move 0 before any move is made.
		FakeBlocks(0, 0, 0);
    }	

    /// <summary>
    /// Stats are overwritten only for fields present in the node; missing ones keep whatever
    /// GodSerializedData read.
    /// </summary>
    protected GodSerializedData ReadGodData(JSONNode node)
    {
        GodSerializedData godData = new GodSerializedData(node);
        if (node["current_hp"] != null) godData.CurrentHP.Value = node["current_hp"].AsInt;
        if (node["current_atk"] != null) godData.Attack.Value = node["current_atk"].AsInt;
        if (node["current_rhp"] != null) godData.RecoveryHP.Value = node["current_rhp"].AsInt;
        return godData;
    }

    #region NextMove

    /// <summary>
    /// 设置round和moveRound
    /// </summary>
    public override void StepRound()
    {
        SimpleJSON.JSONNode preStory = core.preStoryNode;
        // On first entry this removes the black mask, enables play, steps the first round and
        // raises round and roundTotal from 0 to 1 before NextMove; otherwise control goes to
        // core.nextRound.
        if (justBattleIn)
        {
            ChapterMap_UserGuide.RemoveBlackTutorialMask();
            core._canPlay = true;
            core.StepFirstRound();

            round++;
            roundTotal++;
            NextMove();
        }
        else if (justBattleIn)
        {
            ChapterMap_UserGuide.RemoveBlackTutorialMask();
            NextMove();
        }
        else
        {
            core.nextRound();
        }
    }

    /// <summary>
    /// 设置应出的方块并在设置好后调用下面的函数
    /// </summary>
    public override void NextMove()
    {
        // FakeBlocks and ShowGuides read wave, round and moveRound only after base.NextMove has
        // run.
        base.NextMove();
        FakeBlocks((int)wave, (int)round, (int)moveRound);
        ShowGuides((int)wave, (int)round, (int)moveRound);
    }

    internal abstract void FakeBlocks(int wave, int round, int moveRound);

    internal abstract void ShowGuides(int wave, int round, int moveRound);

    /// <summary>
    /// Only round is reset here; roundTotal keeps counting across waves.
    /// </summary>
    public override void NextWave()
    {
        round.Value = 0;
        SetWave((int)wave + 1);
    }

    #endregion

    public void ShowFinger(string animation)
    {
        // The request is ignored unless the game is in the playing state.
        if (core._gameState == GameState.GAME_PLAYING)
        {
            finger.SetActive(true);
            finger.GetComponent<Animator>().Play(animation);
        }
    }

    public void HideFinger()
    {
        finger.SetActive(false);
    }

    public void GuideSkill(Pet pet)
    {
        GuideSkill(pet.battleIcon.transform);
    }
    /// <summary>
    /// Parenting the tap marker to the target makes it follow that icon.
    /// </summary>
    public  void GuideSkill(Transform trans)
    {
        fingerTap.SetActive(true);
        fingerTap.transform.parent = trans;
        fingerTap.transform.Reset();
    }

    public void HideGuideSkill()
    {
        // The tap marker is moved back under _drawAfter before it is hidden, so it is not left
        // attached to an icon.
        fingerTap.transform.parent = core._drawAfter.transform;
        fingerTap.SetActive(false);
    }

    /// <summary>
    /// Story pages always block input, and guide dialogs block it unless ShowGuideBlocks is set;
    /// only then do the base rules apply.
    /// </summary>
    public override bool BlockAvailable(Block blk)
    {
        if (StoryPageController.IsShowing)
        {
            return false;
        }
        if (GuideDialog.IsShowing && !ShowGuideBlocks)
        {
            return false;
        }
        return base.BlockAvailable(blk);
    }

    /// <summary>
    /// Scripted drop order filled by subclasses; NextDrop returns BlockType.NONE once the queue is
    /// empty.
    /// </summary>
    protected Queue<BlockType> drops = new Queue<BlockType>();
    internal virtual BlockType NextDrop()
    {
        if (drops.Count>0)
        {
            return drops.Dequeue();
        }
        else
        {
            return BlockType.NONE;
        }
    }

	#region override method to hide finger
	/// <summary>
	/// Any completed match or skill cast counts as following the prompt, so the finger is hidden.
	/// </summary>
	public override bool AfterBlocksDestroy()
	{
		HideFinger();
		return base.AfterBlocksDestroy();
	}

	public override void SkillCast(Pet pet)
	{
		base.SkillCast(pet);
		HideFinger();
	}
    #endregion

	protected internal void PlayVoice(string key)
	{
	}

    public IEnumerator GoToRegisterScene(string cause="")
	{
		var waste = new WaitForEndOfFrame();
		// With no player pets, player is null and the death-animation wait is skipped.
		Pet player = Extensions.First<Pet>(core._playerPets, null);
		while (player!=null&&player.isDyingAnimating)
		{
			yield return waste;
		}

		// The flash starts fully opaque at 0.01 scale and grows to 80 times its size over one
		// second.
		white.gameObject.SetActive(true);
		white.alpha = 1f;
		white.transform.localScale = Vector3.one * 0.01f;
		TweenScale.Begin(white.gameObject,1f, Vector3.one * 80f);

        Hashtable data = new Hashtable();
        // Logs the tutorial end step as "993-end" before the scene changes.
        data ["action"] = "tutorial-step";
        data ["data"] = "993-end";

		APIRequest.APICall(APIPath.GuideLog, NetworkHandler.HTTP_METHOD_POST, data);


		// The two-second pause lets the flash finish before RegisterScene loads.
		yield return new WaitForSeconds(2f);
		yield return  UnityEngine.Application.LoadLevelAsync ("RegisterScene");
	}
}
