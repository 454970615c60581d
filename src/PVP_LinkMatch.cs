/*
 * Runs the PvP variant of the link-match battle screen on top of GameSystem_LinkMatch, filling in
 * names, rank icons, god icons and enemy pet icons and driving the intro and speed control.
 * Control goes from loadBattleData to the base loader, then OnbattleDataFinishedLoading starts
 * StartBattle, which builds enemy pets before their icons and then hands off to the base
 * StartBattle. Once OnFinishedWorking runs, quick mode attacks at once and other modes first play
 * the ReadyGo animation. The enemy icon dictionary, keyed by SerialId, is shared by icon creation
 * and both cooldown updaters, and the speed choice persists through the "PVPSpeedUp" player
 * preference.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class PVP_LinkMatch : GameSystem_LinkMatch
{
    /// <summary>
    /// Guards the seed so a repeated loadBattleData call keeps the first seed instead of drawing a
    /// new one.
    /// </summary>
    private bool _didSimulatBattle = false;
    public static string SeedKey = "98uy23ghv3qwdrjjkfop";
    public Dictionary<string, PetIconController_v2> _enemyPetIcons;

    [SerializeField]
    private UILabel _playerName;
    [SerializeField]
    private UILabel _opponentName;
    [SerializeField]
    private RankIconModule _playerNameRankIcon;
    [SerializeField]
    private RankIconModule _opponentNameRankIcon;

    [SerializeField]
    private UI2DSprite _playerGodIcon;
    [SerializeField]
    private UI2DSprite _enemyGodIcon;
    
    [SerializeField]
    private UILabel playerBattlePower;
    [SerializeField]
    private UILabel enemyBattlePower;

    public UISprite speed_up_btn;

    public SkeletonAnimation readyGo;

	/// <summary>
	/// Base icon slots for up to four enemy pets; createEnemyPetIcons mirrors each across the board
	/// by negating x, so slot 0 lands at (113, 25, 0).
	/// </summary>
	protected Vector3[] _petIconPostions = new Vector3[4];
	protected override IEnumerator Start()
	{
		// The slots are filled before base.Start runs, so they are ready whenever enemy icons are
		// created later.
		_petIconPostions[0] = new Vector3(-113, 25, 0);
		_petIconPostions[1] = new Vector3(-113, -109, 0);
		_petIconPostions[2] = new Vector3(-222, 72, 0);
		_petIconPostions[3] = new Vector3(-222, -160, 0);
		
		if(_stageLabel != null)
			_stageLabel.gameObject.SetActive(false);

		yield return StartCoroutine( base.Start() );
	}

    protected override void loadBattleData()
    {
        var battle = _currentBattle;

        // Quick mode skips every label and rank assignment here, and a live battle is the only
        // branch that draws a seed.
        if (!IsPVPReplay && !m_IsQuickPVPMode)
        {
            // A live battle draws its seed once and plays from it, as a replay of its record does:
            // the action sheet that its end sends as pvp_data.
            if (!_didSimulatBattle)
            {
                _didSimulatBattle = true;
                simulateBattle();
                // Reseeds the random table from the stored seed value with a start of 0, so the
                // battle's draws follow from that one seed.
                _arcR.RenewTable(_actionSheet[SeedKey].Value, 0);
            }
            _playerName.text = me.PlayerName;
            _opponentName.text = battle.Meta.OpponentData.PlayerName;

            // Tower and death-match battles show no rank, while ranked battles derive each rank
            // from its player's ELO score.
            if (IsPVPTower || IsDeathMatch)
            {
                _playerNameRankIcon.Rank = PvPData.ERank.NONE;
                _opponentNameRankIcon.Rank = PvPData.ERank.NONE;
            }
            else
            {
                _playerNameRankIcon.Rank = Converter.EloScoreToRank(me.PvPInfo.ELOScore);
                _opponentNameRankIcon.Rank = Converter.EloScoreToRank(battle.Meta.OpponentData.PvPInfo.ELOScore);
            }
        }
		else if( !m_IsQuickPVPMode )
        {
            if (IsDeathMatch)
            {
                _playerName.text = me.PlayerName;
                _opponentName.text = battle.Meta.OpponentData.PlayerName;

                _playerNameRankIcon.Rank = PvPData.ERank.NONE;
                _opponentNameRankIcon.Rank = PvPData.ERank.NONE;
            }
            else if (battle.Meta.OpponentData.UserID == null)
            {
                _playerName.text = me.PlayerName;
                _opponentName.text = battle.Meta.OpponentData.PlayerName;

                _playerNameRankIcon.Rank = Converter.EloScoreToRank(me.PvPInfo.ELOScore);
                _opponentNameRankIcon.Rank = Converter.EloScoreToRank(battle.Meta.OpponentData.PvPInfo.ELOScore);
            }
            else if (battle.Meta.OpponentData.UserID.Equals(me.UserID))
            {
                _playerName.text = battle.Meta.OpponentReplay != null ? battle.Meta.OpponentReplay.PlayerName : string.Empty;
                _opponentName.text = me.PlayerName;

                _playerNameRankIcon.Rank = Converter.EloScoreToRank(battle.Meta.OpponentData != null ? battle.Meta.OpponentData.PvPInfo.ELOScore : -1);
                _opponentNameRankIcon.Rank = Converter.EloScoreToRank(me.PvPInfo.ELOScore);
            }
        }

        base.loadBattleData();
    }

    protected override void OnbattleDataFinishedLoading()
    {
		if(!IsGenPVPResult) // 결과 리플레이 생성시 mute
		{
			Mode.PlayBGM();
		}

		// The drop-down flag is set before the battle coroutine starts.
		_onFinishedBlocksDropDown = true;
        StartCoroutine(StartBattle());
    }

    protected override IEnumerator StartBattle(float delay = 0.0f)
    {
		// Every player pet and every enemy in every wave goes back to its initial stats, so the
		// match starts from unmodified values.
		Mode.team.PetList.ForEach( p => {
			p.ResetInitialStat();
		});
		
		Mode.battle.Meta.Waves.ForEach( w => {
			w.Enemies.ForEach( p => {
				p.ResetInitialStat();
			});
		});
		
		// 상대 펫 데이터 셋팅 ( 스텟 설정 등 )
		yield return StartCoroutine( createEnemyPets() );

		// Runs only after createEnemyPets has finished, because the icons are built from
		// _enemyPets.
		createEnemyPetIcons();

        if (_godPet != null && _playerGodIcon != null && !m_IsQuickPVPMode)
        {
            var godIcon = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/GodIconPrefab") as GameObject)
										 .GetComponent<GodIcon>();
			godIcon.transform.parent = _playerGodIcon.transform;
			godIcon.transform.localPosition = Vector3.zero;
			godIcon.transform.localScale = Vector3.one;
			godIcon.SetGodIcon(_godPet.GodData);
        }

        shouldStart = true;
        yield return StartCoroutine( base.StartBattle(delay) );
    }

    protected override bool petSkillPlay( Pet pet )
    {
        if (base.petSkillPlay(pet))
        {
            if (pet.runtimeSkill.HasSkill)
            {
                var skill = pet.runtimeSkill.skill;
                int skillCD = pet.GetSkillMaxCD();

                // After a skill fires, its icon is reset to a full cooldown, with current and max
                // both equal to the max value.
                if (_enemyPetIcons != null && _petIconControllers != null && !m_IsQuickPVPMode)
                {
                    if (pet.IsEnemy)
                        _enemyPetIcons[pet.PetData.SerialId].SetSkillCDValue(skillCD, skillCD);
                    else
                        _petIconControllers[pet.PetData.SerialId].SetSkillCDValue(skillCD, skillCD);
                }
            }
            return true;
        }

        return false;
    }

    internal override void descreaseEnemyPetsSkillTurn()
    {
        // The base call updates the enemy skill turns first; the icons then show each enemy's
        // current and max cooldown. Pets without an icon entry are skipped.
        base.descreaseEnemyPetsSkillTurn();

        foreach (var pet in _enemyPets)
        {
            if (pet != null && pet.runtimeSkill.HasSkill)
            {
                int cd = pet.GetSkillCD();
                int maxCD = pet.GetSkillMaxCD();

                if (_enemyPetIcons != null && _enemyPetIcons.ContainsKey(pet.PetData.SerialId) && !m_IsQuickPVPMode)
                    _enemyPetIcons[pet.PetData.SerialId].SetSkillCDValue(cd, maxCD);
            }
        }
    }

    public override void OnFinishedWorking()
    {
        base.OnFinishedWorking();        

        changeGameState(GameState.GAME_ATTACKING);

        // Any non-empty saved value calls ToggleSpeedup, which switches a Normal speed to Double.
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("PVPSpeedUp")))
        {
            ToggleSpeedup();
        }
        if (m_IsQuickPVPMode)
        {
            GoAttack();
        }
        else
        {
            StartCoroutine(ReadyGo());
        }
    }

    public IEnumerator ReadyGo()
    {
        // One WaitForEndOfFrame instance is reused on every pass of the wait loop below.
        WaitForEndOfFrame w = new WaitForEndOfFrame();
        yield return new WaitForSeconds(1.0f);

        foreach (var pet in _playerPets)
        {
            pet.IdlePlay();
        }

        foreach (var pet in _enemyPets)
        {
            pet.IdlePlay();
        }

		bool wait = true;
        readyGo.state.SetAnimation(0, "play", false);
        // The handler clears the wait flag and sets alreadyEntry, which makes MoveInPetsOnFinished
        // skip its move-in tween later.
        readyGo.state.End += (Spine.AnimationState state, int index) =>
        {
			wait = false;
            this.alreadyEntry = true;
        };

		while( wait )
			yield return w;
		
		// After the intro ends, a further 0.1 s passes before the attack starts.
		yield return new WaitForSeconds(0.1f);
        GoAttack();
    }

    private void simulateBattle()
    {
        // The seed is the server clock's second (0 to 59) times a random integer from 1 to 999;
        // second 30 with a roll of 7 gives 210, and second 0 always gives 0.
        var seed = GameTime.Instance.ServerTime.Second * UnityEngine.Random.Range(1, 1000);
        // The seed is stored under SeedKey in a fresh JSON object that becomes the action sheet,
        // and loadBattleData reads it back from there.
        SimpleJSON.JSONNode battleData = SimpleJSON.JSON.Parse("{}");
        battleData[PVP_LinkMatch.SeedKey] = new SimpleJSON.JSONData(seed);
        _actionSheet = battleData;
    }

    protected override void SetPetIconMode(PetIconController_v2 iconController, GameEngine_Pet.PetSerializedData_v2 petData)
    {
        if (iconController != null)
        {
            iconController.setupIcon(petData, PetIconController_v2.Mode.BattleIconPVP);
        }
    }

    protected override void SetPetIdleForm(Pet pet)
    {
        if (pet != null)
        {
            pet.IdlePlay();
            // The pet's parent is activated with its HP bar hidden, so idle pets appear without
            // health bars.
            pet.transform.parent.gameObject.SetActive(true);
            pet.HPBarObject.SetActive(false);
        }
    }

    protected override void MoveInPetsOnFinished()
    {
        // Both sides walk in and their holders tween to the origin over the configured time.
        if (!alreadyEntry && Config.battlePetMoveIn && _PetHoldPlayers != null)
        {
            PlayWalkingAnimation(_playerPets, true);
            PlayWalkingAnimation(_enemyPets, true);
            TweenPosition.Begin(_PetHoldPlayers, Config.battlePetMoveInTime, Vector3.zero);
            TweenPosition tween = TweenPosition.Begin(_PetHoldEnemys, Config.battlePetMoveInTime, Vector3.zero);
            // Only the enemy tween gets a finish callback; it snaps both holders to zero and
            // removes its own tween component.
            tween.SetOnFinished(() =>
            {
                _PetHoldPlayers.transform.localPosition = Vector3.zero;
                _PetHoldEnemys.transform.localPosition = Vector3.zero;
                Destroy(tween);
            });
        }
    }

    private void createEnemyPetIcons()
    {
        if (m_IsQuickPVPMode) return;

        // Icons are built only once, because the dictionary being null is the signal to create
        // them.
        if (_enemyPetIcons == null)
        {
            _enemyPetIcons = new Dictionary<string, PetIconController_v2>();
            int i = 0;
            foreach (var pet in _enemyPets)
            {
                GameObject obj = GameObject.Instantiate(_petIconPrefab) as GameObject;
                obj.name = "e_" + pet.PetData.pet_id;
                obj.transform.parent = _boardSprite.transform;
                obj.transform.localPosition = new Vector3(-_petIconPostions[i].x, _petIconPostions[i].y, _petIconPostions[i].z);
                obj.transform.localScale = Vector3.one;
                // Enemy icons are sized to 85 units, with a collider of the same size, and shown
                // without rarity or level.
                obj.GetComponent<UIWidget>().width = 85;
                obj.GetComponent<BoxCollider>().size = new Vector3(85, 85, 0);

                var iconController = obj.GetComponent<PetIconController_v2>();
				iconController.setupIcon(pet.PetData, PetIconController_v2.Mode.BattleIconPVP);
                iconController.SetAttackChargeValue(0);
                iconController.rarity.gameObject.SetActive(false);
                iconController.lb_level.gameObject.SetActive(false);
                // Dictionary.Add throws if two enemy pets share a SerialId.
                _enemyPetIcons.Add(pet.PetData.SerialId, iconController);

                // The pet keeps a reference to its icon, and the dictionary holds the same
                // controller.
                pet.battleIcon = iconController;
                i++;
            }

            if (_enemyGodPet != null && _enemyGodIcon != null)
            {
                var godIcon = GameObject.Instantiate(Resources.Load("Prefabs/Common/GodIconPrefab") as GameObject).GetComponent<GodIcon>();
			    godIcon.transform.parent = _enemyGodIcon.transform;
			    godIcon.transform.localPosition = Vector3.zero;
			    godIcon.transform.localScale = Vector3.one;
			    godIcon.SetGodIcon(_enemyGodPet.GodData);
            }
        }
    }

    public void ToggleSpeedup()
    {
        if (m_IsQuickPVPMode) return;

        // Each call flips between Normal and Double and stores the choice so the next match
        // restores it.
        if (speed_mode == SpeedUpMode.Normal)
        {
            speed_mode = SpeedUpMode.Double;
            PlayerPrefs.SetString("PVPSpeedUp", "true");
        }
        else
        {
            speed_mode = SpeedUpMode.Normal;
            PlayerPrefs.DeleteKey("PVPSpeedUp");
        }

        switch (speed_mode)
        {
            case SpeedUpMode.Normal:
                speed_up_btn.spriteName = "PVP_Speed_x1";
                _current_game_speed = 1.0f;
                break;
            case SpeedUpMode.Double:
                speed_up_btn.spriteName = "PVP_Speed_x2";
                _current_game_speed = 2.0f;
                break;
        }

        // Setting Time.timeScale to 2 runs all scaled time twice as fast, including the
        // WaitForSeconds delays in ReadyGo.
        Time.timeScale = _current_game_speed;
    }
}
