using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using Newtonsoft.Json;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
#if UNIFIED_ANALYTIC
using UnifiedAnalytcsHelper;
#endif
using SimpleJSON;
public partial class CoreGameSystem : MonoBehaviour
{
	//Subclass Should overrided this method.
	protected virtual void SetWaveFromData ()
	{
		_waves = _currentBattle.Waves;
	}

    protected virtual void loadBattleData()
    {
        BattleObject po = _currentBattle;
        //create team
        if (po.IsExplore)
            _myTeam = MainGameController.RunningGame.exploreTeam;
        if (_myTeam == null)
            _myTeam = me.battleTeams[me.localSetting.NormalTeamID];

        if (!isGuide)
        {
            GodSerializedData godData = _myTeam.GodList.First(null);
            if (IsCoopBattle)   godData = po.coopGod;
            if (godData != null)
            {
                createGodPanelObject(godData, true, (PetPanel value) =>
                {
                    PetPanel petPanel = value;
                petPanel.gameObject.SetActive(false);
                petPanel.setStandByPostion(new Vector3(0, 0, 50.0f));
                _godPet = petPanel._petObject.GetComponent<Pet>();
                Utility.ResetRenderOrder(_godPet.gameObject, 10, true);
                });
            }
        }

        if (!IsPVP) {
            bool canEmpower = _godPet != null && _godPet.runtimeSkill.HasSkill;
            if(canEmpower)	{

                if (!m_IsQuickPVPMode)
                    godball.godLoader.LoadTex(string.Format("/pet_gods/PetGod{0}/Battle_Icon.png", _godPet.GodData.pet_id));
                godball.IsEnabled = true;
                godball.PrimarySkillBranch.SetupSkill(_godPet.runtimeSkill);
                godball.IsEnabled = true;
            }else 	godball.IsEnabled = false;
        }

        //Etc states
        _isCoopMode = po.IsCoopBattle;
        SetWaveFromData();
        Mode.waveTotal.Value = _waves.Count;
        Mode.SetWave(0);
        if (IsNormalBattle || isGuide) {
            preStoryNode = preStoryNode ?? po.preStoryNode;
            preBossStory = preBossStory ?? po.preBossStory;
            postStoryNode = postStoryNode ?? po.postStoryNode;
            postBattleStory = postBattleStory ?? po.postBattleStory;
        }else {
            preStoryNode = null;
            preBossStory = null;
            postStoryNode = null;
            postBattleStory = null;
        }
        //preload full battle sounds 
        if( m_PlaySndPVPMode )
            SoundManger.Instance.PreloadBattleUse();
        OnbattleDataFinishedLoading();

        if (_isCoopMode && chatMessager != null)
            ChatSocket.Instance[ChatSocket.ChatType.Battle].handle.AddListener(chatMessager.ReceivceChat);
    }

    protected virtual void OnbattleDataFinishedLoading()
    {
        StartCoroutine(StartBattle(1f));
    }

	#region coop commands
    // Older version kept out of the build: the kept StartBattle is in CoreGameSystem.StartBattle.cs.
#if REPEAT_KEPT_OUT
    protected virtual IEnumerator StartBattle(float delay = 0)
    {
        //Initialize the Object Pool.
            yield return StartCoroutine(InitPool());
        /***player add new team force for battle*/
        MainGameController.team = _myTeam;

        if (IsGenPVPResult)
        {
            while (MainGameController.matchData == null)    yield return null;
            me.ModuleBattle.brated = false;
            //setup OUR battle character first
            MatchData data = MainGameController.matchData;

            //player team
            PlayerBattleTeam team = new PlayerBattleTeam();
            team.CreateFromMatchData(MatchData.DataType.POSITIVE, data, playerIDs[0], null);
            _myTeam = team;

            //enemy team
            PlayerBattleTeam enemyTeam = new PlayerBattleTeam();

            enemyTeam.CreateFromMatchData(MatchData.DataType.POSITIVE,data, playerIDs[0], monsterDeckName);

            transBlocks = new GameObject().transform;
            transBlocks.parent = transform;
            transBlocks.localPosition = new Vector3(-600, 1152, 0);
            transBlocks.localScale = Vector3.one;
            fillBlocks();
            destroyBlocks(
                Mode.Mode.CountStack_AtkType_All(
                    MatchBattle.LocalCoreGame.EncodeBlocks(MatchBattle.battleInstance.me),
                    blocks.BlocksInBoard()
                ),
                MainGameController.GetBattleUUID(),
            1, 
            0,
            "BlocksInBoard",
            true
            );
            yield break;
        }
        if (_isCoopMode)
        {
            switchToSingle = false;
            createCoopAlliesPanel();
        }
		
        foreach(SkillActorHelper k in gameObject.GetComponentsInChildren<SkillActorHelper>(true))	k.CheckIfUnnesscery();

        if ((IsPVP && !m_IsQuickPVPMode) || IsNormalBattle || isGuide)
        {
            waveStoryPlay(preStoryNode, 0.0f);
            yield return StartCoroutine(WaitNormalFPS());
            yield return StartCoroutine(createPlayerPets());
            if (IsPVP)	    yield return null;
            yield return StartCoroutine(createEnemyPets());
            BattleMode.Current = BattleMode.Idle;
            ui.SetBattleComponent(true);
            
            if (IsPVP)
            {
                JoinBattle();
            }
            else
            {
                StartCoroutine(LateJoinBattle());
            }
        }
    }
#endif

    public virtual void JoinBattle()
    {

    }

	//Initlize the all object create method in pool.
    protected virtual IEnumerator InitPool()
    {
		float startTime = Time.realtimeSinceStartup;
		InitPoolData.InitPoolFromResource("");
		yield return InitPoolData.BuildPoolFromCreateQueue(
			delegate(float persent )
		                                                                   {
		});
		Utility.Trace(" Init persent timeCost = "+ (Time.realtimeSinceStartup - startTime));
    }

	// Repeat kept out of the build: the kept copy of WaitNormalFPS is in CoreGameSystem.StartBattle.cs.
#if REPEAT_KEPT_OUT
	protected IEnumerator WaitNormalFPS()
	{
		while(FPSController.Instance.DoSlide)
			yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();
	}
#endif

	// Older version kept out of the build: it picks the battle mode by constructing new mode
	// objects, which SetGameMode (CoreGameSystem.cs) now does at Start with the scene's modes; the
	// kept StartBattle2 is in CoreGameSystem.StartBattle.cs.
#if REPEAT_KEPT_OUT
	protected IEnumerator StartBattle2() //setting before StartBattle but for synchronized PVP session
    {
        if (isGuide || CheckIfNeedPlayPVPResultTutorial())
        {
			Utility.Trace("Guide initialzation");
	        if(CheckIfNeedPlayPVPResultTutorial())
	            BattleMode.Current = new BattleMode_Tutorial_PVP_Result(this);
            else
            {
			    if(MainGameController.RunningGame.CheckIfBattleSceneGuideDone(BattleGuideScene.TUTORIAL_BATTLE))
				    BattleMode.Current = new BattleMode_Guide(this);
			    else
				    BattleMode.Current = new BattleMode_Tutorial(this);
            }


            if(blockBalancer != null )
            {
                blockBalancer.SetRandomMode(BlockBalancer.RandomType.FIXED);
            }	
			modeLinkGame = Mode as BattleMode_LinkGame;
			modeTutorialGuide = Mode as BattleMode_Guide;
		}
		else
		{
			//if no current battle, instantiate our own battle.
			if (IsNormalBattle) {
				BattleMode.Current = new BattleMode_LinkGame(this);
				if(blockBalancer != null )
				{
					blockBalancer.SetRandomMode(BlockBalancer.RandomType.FIXED);
				}
                modeLinkGame = Mode as BattleMode_LinkGame;
                modeTutorialGuide = null;
            } else {
                BattleMode.Current = new BattleMode_PVP(this);
				if(blockBalancer != null )
				{
					blockBalancer.SetRandomMode(BlockBalancer.RandomType.FROMSERVER);
				}
				modeLinkGame = Mode as BattleMode_LinkGame;
                modeTutorialGuide = null;
            }
		}
        ui.StageRewards.Clear();

		//should create the battle data first
		yield return StartCoroutine(createBattleData());
	}
#endif

    protected void CheckAllEntered()
    {
        coopAllEntered = true;
        foreach (AdmissionPet item in ui.AdmissionUI.pets)
        {
            string who = item.who;
            if (coopMembers.ContainsKey(who))
            {
                    if (coopMembers[who] == BattleUserState.DISCONNECTED)
                    {
                        item.Disconnect();
                    }
                    else
                    {
                        bool ok = coopMembers[who] == BattleUserState.JOINED;
                        if (ok) {
                            item.Ready();
                            UnityEngine.Debug.Log(who + " online");
                        } else {
                            item.Connecting();
                        }
                        coopAllEntered &= ok;
                    }
            }
        }
    }

    protected void HostStart(bool timeover)
    {
        //check if we have to kick someone and take over his/her position

        List<string> players = new List<string>(coopMembers.Keys);
        List<string> kicklist = new List<string>();
        string pn = string.Empty;
        foreach(string i in players)
        {
            if(!i.Equals(me.UserID) && (coopMembers[i] != BattleUserState.JOINED || switchToSingle ))
            {
                if (string.IsNullOrEmpty(pn) && _currentBattle.coopNames.ContainsKey(i))
                {
                    pn = _currentBattle.coopNames[i];
                }
                Coop_Kick(i, me.UserID);
                TakeOver(i, me.UserID);
                kicklist.Add(i);
            }
        }
        foreach (string k in kicklist)
        {
            coopMembers.Remove(k);
            _currentBattle.coopNames[k] = _currentBattle.coopNames[me.UserID];
        }

        if (kicklist.Count > 0 && !switchToSingle)
        {
            //messagebox information here
            showMsgBox=Utility.ShowAlertMessageBox(string.Empty, Localization.Format("coop_battle_change", pn, me.PlayerName), string.Empty);
            showMsgBox.panel.transform.parent = ui.drawAfter;
            showMsgBox.panel.gameObject.layer = LayerMask.NameToLayer("UI");
        }
        coopAllEntered = true;

        if (timeover || coopAllEntered) Coop_PlayTurn();
    }
    #endregion

    protected void pauseAllChildrenOnGameObject(GameObject parent,bool flag)
    {
        float fScale = flag ? 0 : 1;
        foreach (SkeletonAnimation temp in parent.GetComponentsInChildren<SkeletonAnimation>())
        {
            if (temp != null && temp.state != null)
            {
                temp.state.TimeScale = fScale;
            }
        }
        foreach (UITweener temp in parent.GetComponentsInChildren<UITweener>())
        {
            if (temp != null && !(temp is TweenAlpha))
            {
                temp.enabled = !flag;
            }
        }
        foreach (Pet temp in parent.GetComponentsInChildren<Pet>())
        {
            if (temp != null)
            {
                temp.IsPaused = flag;
                if (temp.soundManager != null)
                {
                    if (flag)
                        temp.soundManager.PauseAll();
                    else
                        temp.soundManager.ResumeAll();
                }
            }
        }
    }
    #region object creation, destroy, register
    public GameObject MakeBlockDestroyParticle()
    {
        return Instantiate(Resources.Load("Prefabs/PuzzleGame/particle/NGUI Pro/BlockDestroyParticle")) as GameObject;
    }

    public GameObject MakePlayerAttackParticle()
    {
        return Instantiate(Resources.Load("Prefabs/PuzzleGame/particle/NGUI Pro/PlayerAttackParticle")) as GameObject;
    }
	
    protected void PushIntoGroup(Block block, int col)
    {
        block.transform.parent = groupBlocks.transform;
        block.transform.localPosition = blocks.GetStartPosition(col);
        block.transform.localScale = Vector3.one;
        block.StackReset();
        block.setEnabled(false, false);
        //init block value
        block._sprite = block.GetComponent<UISprite>();
        block._sprite.alpha = 0;
        block._sprite.depth = 1;
        block._sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        //resize block sprite
        block.SetSize(86, 86);
        block.onBoard = true;
    }
    
    protected virtual Block pushNewItem(int r, int x, bool checkEmpty = true)
    {
        if (r < 0 || r >= _blocksPrefab.Length) r = 0;
        GameObject obj = null; //pop from pool :D
        if (poolBlocks.ContainsKey(r) && poolBlocks[r].Count > 0)
            obj = poolBlocks[r].Dequeue();
        if (obj == null)
            obj = Instantiate(_blocksPrefab[r]);
        Block bInfo = obj.GetComponent<Block>();
        bInfo.pool = r;
        bInfo._type = r + 1;
        bInfo.firstDrop = true;
        PushIntoGroup(bInfo, x);
        return bInfo;
    }

    /// <summary>
    /// is creats probaility hit
    /// </summary>
    protected bool IsProbabilityHit(float prob)
    {
        if (_arcR.Next(10000, RandomTable.RT_KEY_HIT) < prob * 10000.0f)
            return true;
        else
            return false;
    }

    #endregion

    protected virtual bool isBlocksMoveToAnim()
    {
        //遍历块
        int row = _tiles.GetLength(0);
        int col = _tiles.GetLength(1);
        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < col; j++)
            {
                var block = _tiles[i, j];
                if (block == null || block.isAnimation()) return true;
            }
        }
        return false;
    }

    protected Vector2 findIntersectBlock(Vector3 pos)
    {
        for (int i = 0; i < 7; ++i)
        {
            for (int j = 0; j < 5; ++j)
            {
                if (_tiles[i, j] != null && intersectNodeToPoint(_tiles[i, j].gameObject, pos))
                    return new Vector2(i, j);
            }
        }
        return new Vector2(-1, -1);
    }

    /// <summary>
    /// trigger是爆破的那一颗砖
    /// </summary>
    protected virtual void destroyBlocks(List<Block> v, Block trigger = null, bool callRefill = true)
    {
        if (isGuide)
            modeTutorialGuide.HideFinger();
        SoundManger.
			PlaySound(SoundManger.SoundEffectType.battle_remove_rune);
        _pushingNewSpeialBlocks.Clear();
        var newRecordDestroy = modeLinkGame.destroyCount;
        newRecordDestroy.Clear();
        //v为销毁块
        if (v != null && v.Count > 0)
        {
            var eject = new List<int>();
            foreach (var buff in GetAllBuffs<BuffBlockReject>(true, true, true, true, true, true))
            {
                foreach (var ell in buff.RejectsDestroy(false,trigger != null))
                    eject.AddUnqiue((int)ell);
            }
            for (int i = 0; i < v.Count; i++)
            {
                var b = v[i];
                if (b == null || eject.Contains(b._type)) continue;
				BlockLock blockLock = blocks.appendage.GetLocker(b);
	            if (blockLock != null && !blockLock.AbleDestroy())
                    continue;
				destroyBlock(b);
                newRecordDestroy.Add(b);
            }
        }

        // need time to trigger after normal blocks destroyed
        if (trigger == null && modeLinkGame.SpecialPerBlocks > 0)
        {
            foreach (var x in newRecordDestroy.YieldBasic())
            {
                for (int i = x / modeLinkGame.SpecialPerBlocks; i-- > 0;)
                {
                    var s = (BlockType)blockBalancer.NextSpecial(null);
                    _pushingNewSpeialBlocks.Add(s);
                }
            }
        }
        var tr = modeLinkGame.destroyRecord ?? new BlockCounter.CountSet();
        tr.Add(newRecordDestroy);
        modeLinkGame.destroyRecord = tr;
        _onFinishedBlocksDropDown = newRecordDestroy.total <= 0;
        if (callRefill)
            FillBlocks(true);
    }

    protected virtual void destroyBlock(Block b)
    {
		destroyBlockEffect(b);
        var bc = (Mode as BattleMode_LinkGame).blocksThisMove;

        bc.Record(b);
        if (!godball.isPrimaryActive && godball.primaryBranch.Block(b))
        {
            godball.SetPrimarySkillActive(true);
        }
        //if block type is attack, use attack particle on enemy

        if (_enemyPets.Count > 0)
        {
			
			int bid = b._type;
            destroyBlockAttackParticle(b, bid);
            chargeAttackByType(bid);
            foreach (Pet p in GetPlayerTeam(true))
            {
                foreach (BuffBlockExtra buff in
                    p.GetAllBuffs<BuffBlockExtra>(true, true, true))
                {
                    if ((int)buff.block == bid)
                    {
                        chargeAttackByType((int)buff.extra, buff.percent / 100.0f);
                        destroyBlockAttackParticle(b, (int)buff.extra);
                    }
                }
            }
        }
        RecycleBlock(b);
    }

    protected void chargeAttackByType(int type, float percent = 1)
    {
        foreach (var p in _playerPets)
        {
            var ab = p.AcceptedBlocks();
            if (ab.Contains((BlockType)type))
            {
                p.DestroyedRune += percent;
            }
        }
    }

    protected virtual void RecycleBlock(Block b)
    {
        if (b != null)
        {
            b.BoomReady(false);
            b.transform.parent = transBlocks;
	        b.onBoard = false;
            int x = (int) b._posInBoard.x;
	        int y = (int)b._posInBoard.y;
	        _tiles[x,y] = null;
	        var blockLock = b.blockLock;
	        if(blockLock != null)
		        blockLock.SelfDestroy ();

            if (!Config.poolBlocks || b.pool < 0 || !poolBlocks.ContainsKey(b.pool))
                DestroyImmediate(b.gameObject);
            else
            {
                if (b.EditingIndicator != null)
                    b.EditingIndicator.gameObject.SetActive(false);
                poolBlocks[b.pool].Enqueue(b.gameObject);
            }
        }
    }

    protected virtual void destroyBlockAttackParticle(Block b, int blockType, bool immediate = true, Pet only = null, bool includeItem = false)
    {
        if (b == null || b.posGrid == null)
            return;
        List<Pet> players = new List<Pet>();
        if (only == null)
        {
            players.AddRange(_playerPets);
        }
        else
        {
            players.Add(only);
        }

        foreach (Pet player in players)
        {
            bool fireEffect = false;
            var p = player.AcceptedBlocks();
            if (p.Contains((BlockType)b._type)) fireEffect = true;
            else if (includeItem && b.isSpecialBlock()) fireEffect = true;
            if (fireEffect)
            {
                ParticleDot par = (Mode as BattleMode_LinkGame).GetAttackParticle();
                if (par != null)
                {

                    par.Reset();
                    par.transform.position = b.transform.position;
                    par.setColorByTypeInt(blockType);
                    par._moveTo = new Vector2(player._standbyPosition.x, player._standbyPosition.y);
                    par._colorTo = new Color(1, 1, 1, 0);
                    par._scaleTo = Vector2.one * 0.005f;
                    par.IsPaused = !immediate;
                    par.play();
                    if (par.IsPaused)
                        _createdParticle.Add(par);
                }
            }
        }
    }

    // Attack particles held on the board until OnAttackParticleArrived sends them on.
    protected List<ParticleDot> _createdParticle = new List<ParticleDot>();

    // Specials won during the move; fillSpecialItems queues them for the next refill.
    protected List<BlockType> _specialBlockToPush = new List<BlockType>();

    protected void fillSpecialItems(List<BlockType> items)
    {
        _pushingNewSpeialBlocks.AddRange(items);
        items.Clear();
    }

    protected IEnumerator OnAttackParticleArrived()
    {
        yield return new WaitForSeconds(2f / (2.0f + _createdParticle.Count));
        foreach (var p in _createdParticle)
        {
            p.MoveToTarget(Config.SPEED_ATTACK_MOVE_BASE + _createdParticle.Count);
        }
        yield return new WaitForSeconds(0.4f + _createdParticle.Count * 0.005f);
        _createdParticle.Clear();
    }

    protected void destroyBlockEffect(Block b)
    {
        if (b == null) return;
        GameObject Effect = (Mode as BattleMode_LinkGame).GetBlockDestroyParticle();
        Effect.transform.localPosition = b.transform.localPosition;
        Effect.transform.localScale = Vector3.one;
        SkeletonAnimation a = Effect.GetComponentInChildren<SkeletonAnimation>();
        if ((bool)a)
        {
            a.state.TimeScale = 1;
            a.state.SetAnimation(2, "Play", false);
            StartCoroutine(RecycleBlockDestroyEffect(Effect, 2.0f));
        }

        AudioSource s = Effect.GetComponentInChildren<AudioSource>();
        if ((bool)s)
        {
            s.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
            s.PlayOneShot(s.clip);
        }

        TweenScale tc = Effect.GetComponent<TweenScale>();
        if (tc != null)
        {
            tc.enabled = true;
            tc.ResetToBeginning();
            tc.PlayForward();
        }
    }

    protected IEnumerator RecycleBlockDestroyEffect(GameObject obj, float delay = 2.0f)
    {
        yield return new WaitForSeconds(delay);
        if (obj != null)
        {
            if (!Config.poolParticle)
                DestroyImmediate(obj);
            else
            {
                ResetGameObject reset = obj.GetOrAddComponent<ResetGameObject>();
                reset.new_prefab_path = ECoreGameComp.BLOCK_DESTROY_PARTICLE;
                reset.Reset();
                obj.SetActive(false);
            }
        }
    }

    #region screen to control touch?

    protected Vector3 screenTo2DPoint(Vector3 pos)
    {
        if (_camera == null)
        {
            Utility.Trace("You need set _camera value. recommand NGUI Camera");
            return new Vector3();
        }
        if (_panel == null)
        {
            Utility.Trace("You need set _panel value. recommand NGUI Panel");
            return new Vector3();
        }
        Vector3 screenPos = _camera.ScreenToWorldPoint(pos);
        Matrix4x4 m = _panel.transform.worldToLocalMatrix;
        return m.MultiplyPoint3x4(screenPos);
    }

    #endregion

    #region collider and object position
    protected bool intersectNodeToPoint(GameObject node, Vector3 pos)
    {
        float nx = 0;
        float ny = 0;
        UISprite sprite = node.GetComponent<UISprite>();
        UIWidget.Pivot pivot = sprite.pivot;
        switch (pivot)
        {
            case UIWidget.Pivot.TopLeft: // 左上
                nx = 0;
                ny = 1;
                break;
            case UIWidget.Pivot.Top:
                nx = 0.5f;
                ny = 1;
                break;
            case UIWidget.Pivot.TopRight: // 右上
                nx = 1;
                ny = 1;
                break;
            case UIWidget.Pivot.Left: // 左
                nx = 0;
                ny = 0.5f;
                break;
            case UIWidget.Pivot.Center: // 中
                nx = 0.5f;
                ny = 0.5f;
                break;
            case UIWidget.Pivot.Right: //右
                nx = 1;
                ny = 0.5f;
                break;
            case UIWidget.Pivot.BottomLeft: // 左下
                nx = 0;
                ny = 0;
                break;
            case UIWidget.Pivot.Bottom: //下
                nx = 0.5f;
                ny = 0;
                break;
            case UIWidget.Pivot.BottomRight: // 右下
                nx = 1;
                ny = 0;
                break;
        }
        
        float width = sprite.width * Math.Abs(node.transform.localScale.x);
        float height = sprite.height * Math.Abs(node.transform.localScale.y);
        Vector3 startPos = new Vector3(node.transform.localPosition.x - width * nx, node.transform.localPosition.y - height * ny, 0);
        
        if (pos.x > startPos.x && pos.y > startPos.y && pos.x < startPos.x + width && pos.y < startPos.y + height)
            return true;
        else
            return false;
    }
    #endregion
    
    #region preprocess init

    protected void initPetHolder(ref GameObject PetHolder, string ObjectName)
    {
        if (IsGenPVPResult)
        {
            PetHolder = new GameObject(ObjectName);
            PetHolder.transform.SetParent(_PetHoldPanel.transform);
            PetHolder.transform.localPosition = Vector3.zero;
            PetHolder.transform.localScale = Vector3.one;
            PetHolder.transform.localRotation = Quaternion.identity;
        }

        if (PetHolder == null)
        {
            PetHolder = new GameObject(ObjectName, typeof(UIWidget));
            PetHolder.layer = PET_HOLDER_LAYER;
            PetHolder.transform.SetParent(_PetHoldPanel.transform);
            PetHolder.transform.localPosition = Vector3.zero;
            PetHolder.transform.localRotation = Quaternion.identity;
            PetHolder.transform.localScale = Vector3.one;
        }
    }

    private void initEnemyPetHolder()
    {
        initPetHolder(ref _PetHoldEnemys, ECoreGameComp.PET_ENEMY_HOLDER_NAME);
    }

    private void initPetHolder()
    {
        initPetHolder(ref _PetHoldPlayers, ECoreGameComp.PET_HOLDER_NAME);
    }
    private void clearEnemyPets()
    {
        foreach (var obj in _enemyPets)
            Destroy(obj);
        _enemyPets.Clear();

        enemyMaxHP.Clear();
    }

    protected virtual bool checkWaveEnemyAlive(ref int waveNum, ref BattleWave wave)
    {
        return true;
    }
    protected virtual bool checkPetAlive(PetSerializedData_v2 petData)
    {
        return true;
    }

    // Older versions kept out of the build: the kept createEnemyPets is in CoreGameSystem.CreateEnemyPets.cs,
    // the kept createPlayerPets in CoreGameSystem.CreatePlayerPets.cs.
#if REPEAT_KEPT_OUT
    protected virtual IEnumerator createEnemyPets()
    {
        initEnemyPetHolder();

        for (int waveNum = 0; waveNum < _waves.Count; waveNum++)
        {
            var wave = _waves[waveNum];
            if (!checkWaveEnemyAlive(ref waveNum, ref wave))
                continue;
            wave.onLoad(this);
            GameObject prefab = null;
            PetPanel panel;
			
            foreach (BossSerializedData_v2 enemyData in wave.enemies)
            {
                int enemyCount = wave.enemyCount;
					for(; enemyCount > 0; --enemyCount)  createPetObject(enemyData, false, (PetPanel _p) =>
                    {
                        panel = _p;
                        prefab = panel._petObject;
						if(!Config.poolSkeleton)
                        	enemyData.InstantiateSkeletonAsset(prefab.GetComponent<getScreen>().skin.skeleton, prefab);

                        Pet pet = prefab.GetComponent<Pet>();
                        applyHPSetting(enemyData.DungeonHp, pet);
                        var thumb = Instantiate(enemyData.IconUnit.gameObject) as GameObject;
                        NGUITools.NormalizeDepths(thumb, 1);
                        thumb.SetActive(false);
                        enemyThumbs.Add(enemyData.petId, thumb);
                        StartCoroutine(pet.onJump(true));
                        if (((Mode as BattleMode_LinkGame).matchType == PVPType.MasterMind))
                        {
                            addHpEffect(true, pet);
                        }
                    });
			}
        }

        _enemyPets.Sort(new Comparison<Pet>(delegate(Pet p1, Pet p2)
            {   return p2.petIndexWave.CompareTo(p1.petIndexWave);   }
        ));
        yield break;
        
    }

    protected virtual IEnumerator createPlayerPets()
    {
        initPetHolder();
        _PetHoldPlayers.SetActive(false);
		yield return null;
        Pet firstPet = null;
        for (int i = 0; i < _myTeam.PetList.Count; i++)
        {
            var petData = _myTeam.PetList[i];   
            if (petData == null || !checkPetAlive(petData))
            {
                continue;
            }
            petData.temporaryExp = petData.skill_current_exp;
			petData.petEffectCurrentLevel = (MainGameController.RunningGame.exploreMode ? MainGameController.RunningGame.exploreTeam : _myTeam).PetSkillList[i].level;
            petData.level = petData.skillEffectMode == SkillEffectMode.EFFECT_TURNTIMER ? _myTeam.GetSkillLv(petData.petEffectCurrentLevel) : 0;
            SkillSerializedData_v2 skillData = Database.getSkillData(petData.skillID);
            skillData.nameKey = petData.petEffectName;
            skillData.descKey = petData.petEffectDescription;
            if (petData.basicInfo.HasSkillEffect((int)SkillEffectMode.EFFECT_TURNTIMER))
            {
                skillData.cd = petData.skillDefaultCD;
                skillData.cd1 = petData.skillDefaultCD;

                // Use pre-calculated value from server API
                skillData.skillRequiredExpPreCalculated = petData.skillRequiredExpPreCalculated;
            }
            ActivePetResult result;
            GeneratePetOption option = new GeneratePetOption();
            option.genOption = GeneratePetOption.GenOption.NO_POSITION_UPDATE;
            if (i > 0)
                option.activeOption = GeneratePetOption.ActiveOption.INITIALIZE_NO_SKILL_REACTIVE;
            else
                option.activeOption = GeneratePetOption.ActiveOption.INITIALIZE_JUST_ONCE;
            yield return StartCoroutine(activePet(petData, option, (_getResult) => result = _getResult));
            

            yield return null;
            _playerPets[i].setStandByPostion(new Vector3(0, 0, 50.0f));
            Logger.Log("0 Active petData.atk=" + petData.atk);
            if (i == 0)
            {
                firstPet = _playerPets[0];
                firstPet.DestroyedRune = 0.0f;
                firstPet.BoardRune = 0.5f;
            }

            Logger.Log("1 Active petData.atk=" + petData.atk);
        }
        //Only call Turn on Begin
        //	Wait for check result then enable it
        me.ModuleRank.CallUpdateTurnOnBegin(1, this);

        if (isGuide)
            PetGridMoveIn();
        else
            _PetHoldPlayers.SetActive(true);
    }
#endif

    protected virtual void SetPetIconMode(PetIconController_v2 iconController, PetSerializedData_v2 petData)
    {
        if (iconController != null)
        {
            iconController.setupIcon(petData, PetIconController_v2.Mode.BattleIcon, false, true, false);
            //PetIcon Skill Indicator Check
            // Add missing component to grid for SkillReady Light

            NGUITools.AddMissingComponent<SkillReadyLightControl>(_playerPetsGrid.gameObject).Add(iconController._petSkillReadyMask);
        }
    }
    protected virtual void PetGridMoveIn()
    {
        if (_playerPetsGrid != null)
        {
            _playerPetsGrid.enabled = false;
            for (int i = 0; i < _playerPetsGrid.transform.childCount; i++)
            {
                var child = _playerPetsGrid.transform.GetChild(i);
                child.localPosition = new Vector3(ECoreGameComp.PLAYER_PET_GRID_CHILD_X_POS * i, 0, 0);
            }
            _playerPetsGrid.gameObject.transform.localPosition = ECoreGameComp.PLAYER_PET_GRID_TWEEN_START_POS;
        }
    }
    #endregion

    #region Glyph Effect affects Pet
    /// <summary>
    /// apply glyph effect to pet
    /// 
    /// grade: rarity
    /// star: amplifer
    /// level: amplifer
    /// </summary>
    protected void applyGlyphAffect(Pet pet, GlyphEffect glyphEffect, float bounes, GlyphGrade grade, int star, int level, bool isPVP)
    {
        int statsup = 0; // avaiable for increase by rarity (level-rarity)
        GlyphLevelStatSetting gre = InfoManagerOf<GlyphLevelStatSetting>.instance.Get(GlyphLevelStatSetting.GenKey(grade, star, isPVP, glyphEffect.effectType));
        statsup = gre.statsUp;

        Status_Buff buff = null;
        switch (glyphEffect.effectType)
        {
            case GlyphEffectType.IncreaseAtk:
                pet.Ability.atk += (level * statsup + (statsup * (star - 1) * 10) + bounes + glyphEffect.baseValue);
                break;
            case GlyphEffectType.IncHp:
                pet.Ability.hpMax += (level * statsup + (statsup * (star - 1) * 10) + bounes + glyphEffect.baseValue);
                break;
            case GlyphEffectType.IncRHP:
                pet.Ability.rhp += (level * statsup + (statsup * (star - 1) * 10) + bounes + glyphEffect.baseValue);
                break;
            case GlyphEffectType.ReduceCD:
                pet.runtimeSkill.AddExtraCD(-(int)(glyphEffect.baseValue + bounes));
                break;
            case GlyphEffectType.IncSpeed: // actionturn
                pet.Ability.speed += (level * statsup + (statsup * (star - 1) * 10) + bounes + glyphEffect.baseValue);
                break;
            case GlyphEffectType.CriticalRate:
                pet.Ability.critRate += (level * statsup + (statsup * (star - 1) * 10) + bounes + glyphEffect.baseValue);
                break;
            case GlyphEffectType.CriticalPercent:
                pet.Ability.critDamage += (level * statsup + (statsup * (star - 1) * 10) + bounes + glyphEffect.baseValue);
                break;
            case GlyphEffectType.BlockPercent:
                pet.Ability.blockPercent += (level * statsup + (statsup * (star - 1) * 10) + bounes + glyphEffect.baseValue);
                break;
            case GlyphEffectType.BlockRate:
                pet.Ability.blockRate += (level * statsup + (statsup * (star - 1) * 10) + bounes + glyphEffect.baseValue);
                break;
            case GlyphEffectType.AdditionalAttack:
                pet.Ability.additionalDamage += (level * statsup + (statsup * (star - 1) * 10) + bounes + glyphEffect.baseValue);
                break;
            case GlyphEffectType.PropertyIncAtk:
                buff = new BuffAttackDamage.Up()
                {
                    p = (int)glyphEffect.effectParam,
                    v = glyphEffect.baseValue + bounes,
                    u = 1
                };
                break;
            case GlyphEffectType.ClanIncAttack:
                buff = new BuffAttackDamage.Up()
                {
                    c = (int)glyphEffect.effectParam,
                    v = glyphEffect.baseValue + bounes,
                    u = 1
                };
                break;
            case GlyphEffectType.AllDamage:
                buff = new BuffAttackDamage.Up()
                {
                    v = glyphEffect.baseValue + bounes,
                    u = 1
                };
                break;
            case GlyphEffectType.DmgReduction:
                buff = new BuffSelfDamage.Down()
                {
                    v = glyphEffect.baseValue + bounes,
                    u = 1
                };
                break;
            case GlyphEffectType.DmgReductionFromClan:
                buff = new BuffSelfDamageFromClan.Down()
                {
                    clanOnly = PetClan.Get((int)glyphEffect.effectParam),
                    v = glyphEffect.baseValue + bounes,
                };
                break;
            case GlyphEffectType.DmgReductionFromProperty:
                buff = new BuffSelfDamage.Down()
                {
                    v = glyphEffect.baseValue + bounes,
                    u = 1,
                    typeOnly = (BlockType)glyphEffect.effectParam
                };
                break;
        }
        if (buff != null)
        {
            buff.pet = pet;
            buff.showOnDetail = false;
            buff.isEffect = true;
            buff.isPassive = true;
            buff.dontRemove = true;
            buff.Setup(this, pet, true);
            pet.AddBuffPassive(buff);
        }
    }
    #endregion
}
