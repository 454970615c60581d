using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Security.Cryptography;
using SimpleJSON;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;
using GameEngine_Battle;

using UniRx;

using LitJson;

public partial class CoreGameSystem : MonoBehaviour {

	// In PVP the enemy side lives on while its shared HP is above zero.
	bool StillHaveEnemy() {
		return !currentMode.IsEnemyDead;
	}

	// The battle is cleared: enemies die out, the co-op host reports the end, the story plays and
	// the win is reported. force runs it again even after _gameEnd was set.
	internal virtual IEnumerator GameClear( bool force = false ) {

        GlobalSocket.Reason = SocketReason.GameWin;

        // force lets this run again even after _gameEnd was already set.
        if( !_gameEnd || force ){

            if( IsPVP ) {
                if( ! StillHaveEnemy() ) {
                    _gameEnd = true;
                    _gameWin = true;
                }
            }
            else {
                if( isAllEnemyDead() == true && Mode.IsAllWaveClear() == true ) {
                    // On a clear that went past the round limit, the round total is clamped to the
                    // limit before the result is reported.
                    if(IsNormalBattle && modeLinkGame.IsOverRoundLimit()){
                        modeLinkGame.roundTotal.Value = (int)modeLinkGame.roundLimit;
                    }
                    _gameEnd = true;
                    _gameWin = true;
                    // This reports the result with no callback as soon as the win is detected. The
                    // branches below may call battleEnd a second time.
                    if( IsGenPVPResult ) {
                        battleEnd( null, string.Empty );
                    }                
                }
            }
            if( _gameEnd ) {
                
                if( IsPVP == false || m_IsQuickPVPMode ) {
                    yield return new WaitForSeconds(1);
                }
                
                bool hasBoss = false;
                foreach( var p in GetEnemyTeam(true) ){
                    if(p != null){
                        p.DiePlay();
                        hasBoss |= p.PetData.IsBoss;
                    }
                }
                // Death animations get 3 seconds, or 5 seconds when any enemy is a boss. Quick PVP
                // skips the wait.
                float endTime = Time.time + ( hasBoss ? 5.0f : 3.0f);
                var eof = new WaitForEndOfFrame();
        
                var needWait = true && !m_IsQuickPVPMode;
                while(
                    needWait &&
                    Time.time < endTime
                ){
                    yield return eof;
                }
        
                changeGameState( GameState.GAME_WORKING );
                displayAvailableBlocks();
                
                // The co-op host tells the server the battle has ended, then everyone waits up to
                // 30 seconds for the server to clear waitBattleEndPassToServer. Dropping to single
                // play also ends the wait.
                if( IsCoopBattle && !switchToSingle ) {
                    float duration = Time.time + 30.0f;
                    Utility.showLoadingIndicator(false, 0.5f);
                    
                    if(isHost){
                        /// wait client battle end
                        var o = SimpleJSON.JSON.Parse( @"{}" );
                        var player = new List<string>();
                        player.AddUnqiue(coopQueue);
                        o["player_count"] = new JSONData( player.Count );

                        waitBattleEndPassToServer = true;
                        GlobalSocket.Socket.Emit("battle_end", o);
                    }

                    while(!switchToSingle && waitBattleEndPassToServer && Time.time < duration){
                        yield return null;
                    }

                    Coop_BattleEndSent();
                }

                var all_dead = true;
                foreach( Pet p in _enemyPets ) {
                    // The extra half-second UI pause happens only when every enemy slot holds a
                    // real pet. A null or iAmHollowMan entry skips it.
                    all_dead &= ( p != null && !p.iAmHollowMan );
                }
                
                yield return new WaitForEndOfFrame();
                var waitUI = true && !m_IsQuickPVPMode;
                if( all_dead && waitUI ) {
                    for( float f = 0.0f; f < 0.5f; f+= Time.deltaTime) {
                        yield return new WaitForEndOfFrame();
                    }
                }

            }

            if( IsNormalBattle ) {
                MainGameController.postBattleStory = postBattleStory;
            }
            else {
                MainGameController.postBattleStory = null;
            }

            if( postStoryNode != null ) {
                
                var bEnd = false;
                battleClearCloseAutoBattle();
                // The story end callback sends the result. The coroutine keeps polling bEnd so
                // that GameClear only runs after the story has closed.
                ui.Story.Show( postStoryNode, inBattle:true, fn:( ()=>{
                    bEnd = true;
                    battleEnd( afterBattleWin, string.Empty );
                } ) );
                
                while( !bEnd ) {
                    yield return null;
                }
                
                yield return StartCoroutine( Mode.GameClear() );

            }
            else if( IsDeathMatch ){
                DeathMatchBattleEnd();
            }
            else if(IsPVPBattle&&IsPVPReplay){
                // In a PVP replay, the viewer counts as the loser when they were the recorded
                // opponent.
                if(_currentBattle.Meta.OpponentData.UserID!=null&&_currentBattle.Meta.OpponentData.UserID.Equals(me.UserID)){
                    battleEnd( afterGameLost, string.Empty );}
                else{
                    battleEnd( afterBattleWin, string.Empty ); }
            }
            else {
                if(!switchToSingle){
                    // This waits for the round log to be sent, which is signalled by
                    // signalLogSent. Unlike the battle_end wait above, this loop has no timeout.
                    while(waitRoundEndPassToServer){
                        if(signalLogSent != null){
                            waitRoundEndPassToServer = false;
                            signalLogSent = null;
                            break;
                        }

                        yield return null;
                    }

                    if(isHost){
                        Coop_RoundLogSent();
                    }
                }

                UserActivityStream.Instance.CompleteBattle(_currentBattle);

                battleEnd( afterBattleWin, string.Empty );
            }
        }

    }

    // Repeat kept out of the build: the kept copy of battleEnd is in CoreGameSystem.BattleEnd.cs.
#if REPEAT_KEPT_OUT
    void battleEnd( System.Action<JSONNode> callback, string reason ){

        JSONNode request = new JSONData( JSONData.DataType.Object );

        JSONNode results = new JSONData( JSONData.DataType.Array );

        // Friendly entries are appended before enemy ones. Each entry is an object, and the next
        // loop transposes them into one array per key.
        foreach( KeyValuePair< string, int > p in ( from x in _player_pets where isPetFriendly( x.Key ) select x.Value ) ) {
            results[ string.Empty ] = new JSONData( p );
        }
        
        //send all enemies back
        foreach( KeyValuePair< string, int > p in (from x in _player_pets where isPetFriendly(x.Key)==false select x.Value)) {
            results[ string.Empty ] = new JSONData( p );
        }

        JSONData request_results = new JSONData( JSONData.DataType.Object );
        foreach( JSONNode p in results.Childs ) {
            foreach( KeyValuePair< string, JSONNode > o in p.Object ) {
                if( request_results[ o.Key ] == null ) {
                    request_results[ o.Key ] = new JSONData( JSONData.DataType.Array );
                }
                request_results[ o.Key ].Add( o.Value );
            }
        }

        if( IsPVPTutorial ) {
            request[ "result" ] = new JSONData( JSONData.DataType.Object );
            request[ "delta_hp_dealt" ] = new JSONData( _full_damage.DamageAmount );
            request[ "tutorial" ] = new JSONData( true );

            if( callback != null ) {
                StartCoroutine(
                    onBattleEnd( () => {
                        SoundManger.Instance.StopVoice();
                        GuideDialog.DismissGuideText();
                        callback( null );
                    } ) );
            }
        }
        else {
            if( GameCacheData.CommissionSupport.IsCommissionSupported == true ) {
                // One user is picked at random among those whose commission entry's SerialId is
                // not in the support pet list. Nothing is sent when the list is empty.
                var commission_pets = GameCacheData.CommissionSupport.SupportpetList;
                
                List<string> supportPlayerList = me.CommissionData.CommissionList
                    .Where(x => commission_pets.Contains(x.SerialId) == false)
                    .Select(x => x.UserId)
                    .ToList();

                if(supportPlayerList.Count > 0){
                    request[ "support_user" ] = _GetRandomElementFronList(supportPlayerList);
                }
            }

            request[ battleEndResultTxt() ] = request_results;

            var squads = new List<string>();
            if(activeDeck != null){
                foreach( DeckPosition deckPos in activeDeck.GetDeckPositions() ) {
                    if( deckPos.getPetData() != null ) {
                        var pet = me.GetPetbyPetData(deckPos.getPetData());
                        if(pet != null && pet.IsDead == false){
                            squads.Add(pet.SerialId);
                        }
                    }
                }
            }

            // When fewer living deck pets than deck slots were found, the squad is padded with
            // living battle pets up to 5. After that, slots are filled from the server support id;
            // a negative id stops the padding.
            if(activeDeck != null && squads.Count < activeDeck.GetDecks().Count){
                var pets = GetTeam(false);
                pets = pets.Where(x=> x!=null && x.iAmHollowMan == false && x.IsDead == false).ToList();
                if(activeDeck.GetDecks().Count - squads.Count > 0 && pets.Count> 0){
                    Pet pet = null;
                    
                    while(pets.Count > 0 &&squads.Count < activeDeck.GetDecks().Count){
                        if(squads.Count < 5){
                            pet = GetRandomElementFromList<Pet>(pets);
                            squads.Add(pet.SerialId);
                            pets.Remove(pet);
                        }else{
                            var id = ServerSettingManager.Instance.GetSupportId();
                            if(id >= 0){
                                pet = me.GetPetData(id);
                                if(pet!=null){
                                    squads.Add(pet.SerialId);
                                }else{
                                    pet = pets.GetRandomElement();
                                    squads.Add(pet.SerialId);
                                    pets.Remove(pet);
                                }
                            }else{
                                break;
                            }
                        }
                    }
                }
            }
            

            foreach (string idx in squads)
            {                                                    
                // Each squad serial id is appended to the squad_pets array.
                request["squad_pets"][""] = idx;
            }

            System.Action<JSONNode> onResponse = ( responseObject ) => {

                Utility.hideHalfLoadingIndicator();
                var battle_done = new List<string>();
                if(missionBefore != null){
                    foreach(var b in missionBefore){
                        battle_done.Add(b);
                    }
                }
                // Any mission of this battle that was not already done before the battle is
                // recorded as newly completed.
                foreach(var m in _currentBattle.Meta.Missions){
                    if(!battle_done.Contains(m.SerialId)){
                        _newCompletionMissions[m.MissionId] = 1;
                    }
                }

				var battlePetList = responseObject["battle_pet_list"];
                if( battlePetList != null ) {
                    foreach( JSONNode j in battlePetList.AsObject.Childs ) {
                        var petId = Convert.ToInt32(j["pet_id"].Value);
                        // Updates from the reply are applied only for pet ids known to the base
                        // info table. The player's own pet copy is updated too when its serial id
                        // is in PetList.
                        if(ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(petId)){
                            ServerSettingManager.Instance.dict_AllPetBaseInfo[petId].setupData(j);
                            if(me.PetList.ContainsKey(j["serial_id"])){
                                me.PetList[j["serial_id"]].setupData(j);
                            }
                        }
                    }
                }

                if( IsSubspaceBoss && responseObject[ "user_boss_record" ] != null ) {
                    SubspaceManager.Instance.UpdateUserBossRecord( responseObject[ "user_boss_record" ] );
                }

                if( callback != null ) {
                    callback( responseObject );
                }

                // The stored BattleLogId is cleared only after the server reply has been handled.
                PlayerPrefs.DeleteKey( "BattleLogId" );
                PlayerPrefs.Save();
            };

            if(GlobalSocket.USE_SOCKETIO){
                EmitSocket("battle_end", request, onResponse);
            }
            else{
                GlobalSocket.Emit("battle_end", request, onResponse);
            }
        }

        if( !Debug.isDebugBuild ) {
            JSONClass log = new JSONClass();
            log[ "request" ] = request;
            Debug.Log( log.ToJSONString() );
        }
    }
#endif
    IEnumerator onBattleEnd( System.Action onReady ) {

        // The tutorial callback is held back until GameSettingManager reports ready, polling every
        // 0.1 seconds.
        while( GameSettingManager.Instance.isReady() == false ) {
            yield return new WaitForSeconds(0.1f);
        }
        
        onReady();
        
        yield break;
    }
    IEnumerator showResult( JSONNode responseObject, GameObject obj, bool isWin ) {

        if( !m_IsQuickPVPMode ) {
            Time.timeScale = 1.0f;
        }

        if( IsCoopBattle ) {
            ChatSocket.Instance[ ChatSocket.ChatType.Battle ].Clear();
        }

        // A null response means there is no server result to show. The code instead sets the
        // restore page and returns to the main scene, or stays put in the guide.
        if( responseObject != null ) {
            yield return new WaitForSeconds(1);
        }
        else {
            if( obj != null ) {
                GameObject win_lose = obj.GetComponentInChildren< UISprite >().gameObject;
                if( win_lose != null ) {
                    win_lose.transform.localScale = new Vector3(0.7f,0.7f);
                    win_lose.transform.localPosition = new Vector3(0,310,0);
                }
            }

            if( IsPVPTower ) {
                MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.PVP_Tower;
                if( MainGameController.RunningGame.RestorePageAction.Info == null ) {
                    MainGameController.RunningGame.RestorePageAction.Info = new Hashtable();
                }
            }
            else if( IsPVP ) {
                MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.PVP;
                if( MainGameController.RunningGame.RestorePageAction.Info == null ) {
                    MainGameController.RunningGame.RestorePageAction.Info = new Hashtable();
                }
                MainGameController.RunningGame.RestorePageAction.Info[ "isReplay" ] = IsPVPReplay;
                
                // A PVP dry play hands control to its finish callback and skips the scene change.
                if(_currentBattle.Meta.DryPlay && _currentBattle.Meta.DryPlayFinish != null){
                    _currentBattle.Meta.DryPlayFinish();
                    yield break;
                }
            }else if(IsSubspaceBoss){
                MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.SubspaceBoss;
                if( MainGameController.RunningGame.RestorePageAction.Info == null ) {
                    MainGameController.RunningGame.RestorePageAction.Info = new Hashtable();
                }
            }
            Utility.showLoadingIndicator(false, 0);

            yield return new WaitForSeconds(2f);

            if( isGuide ) {
                Utility.hideFullLoadingIndicator();
                yield return new WaitForSeconds(0.5f);
            }
            else {
                Utility.hideFullLoadingIndicator();
                yield return new WaitForSeconds(0.2f);
                initMainSceneAndUnloadCaches();
            }
            yield break;
        }

        if( ! _currentBattle.IsPVPTower ){
            // For non-PVP battles that were lost or have no missions, the win/lose sprite is
            // shrunk and moved up. In other cases the banner is hidden before the result page
            // opens.
            if( _currentBattle != null && _currentBattle.IsPVPBattle == false && ( !isWin || _currentBattle.Meta.Missions.Count == 0 ) ) {
                GameObject win_lose = obj.GetComponentInChildren< UISprite >().gameObject;
                if( win_lose != null ) {
                    win_lose.transform.localScale = new Vector3(0.7f,0.7f);
                    win_lose.transform.localPosition = new Vector3(0,310,0);
                }
            }
            else {
                var obj_skelton = obj.GetComponentInChildren< SkeletonAnimation >( );

                if( obj_skelton ) {
                    obj_skelton.gameObject.SetActive(false);
                }
                else {
                    yield return new WaitForSeconds(1);
                    obj.GetComponentInChildren< UISprite >().gameObject.SetActive(false);
                }
            }
        }

        showResultPage( responseObject, obj, isWin );
    }

    IEnumerator refillBlocks(bool willEndMove = false) {
        // Only one refill coroutine runs at a time. A second caller waits on the same handle. In
        // PVP no refill is started here, and the yield is on whatever handle is already stored.
        if( coRefillBlocks == null ) {
            if (IsPVP == false) {
                coRefillBlocks = StartCoroutine(updateEmptyFill(willEndMove));
            }
        }
        yield return coRefillBlocks;
    }

    IEnumerator reassignTilesRoutine()
    {		     
        yield return new WaitForEndOfFrame();
        
        for (int c = 0; c < 7; c++) {
            // Bottom-up scan per column (row 4 is the bottom, row 0 the top). _tiles is rebuilt
            // from the Block children so that grid state matches what is actually parented under
            // groupBlocks.
            for (int r = 4; r >= 0; r--) {
                _tiles[c, r] = null;
            }
        }

        bool exceptionHappened = false;
        var children = groupBlocks.transform.GetComponentsInChildren< Block >();
        // Every child is detached first so that only blocks that pass the checks below get
        // reparented. A block whose cell is already taken, or that has no posGrid or sprite, is
        // destroyed at once rather than left orphaned.
        groupBlocks.transform.DetachChildren();
        foreach (var child in children) {
            exceptionHappened = false;
            if(child == null || child.posGrid == null || child._sprite == null) {
                exceptionHappened = true;
            } else {
                int x = child.posGrid.x;
                int y = child.posGrid.y;
                if (_tiles[x, y] == null) {
                    _tiles[x, y] = child;
                } else {
                    exceptionHappened = true;
                }
                child.transform.parent = groupBlocks.transform;
                child.transform.localPosition = blocks.GetPosition(x, y);
                child._sprite.alpha = 1.0f;
            }
            if (exceptionHappened) {
                child.transform.parent = null;
                DestroyImmediate(child.gameObject);
            }
        }
        coReassignTiles = null;
    }
    
    IEnumerator updateEmptyFill(bool willEndMove = false) {        
        refillingBlocks = true;
        refillTime = Time.time;
        yield return new WaitForSeconds(0.07f);
        var WaitForRefillInterval = new WaitForSeconds(Config.Data.dropInterval);
   
        var dropSpeed = drowDownSpeedMultiple();

        Block b = null;
        ReassignTiles();
        Action< Block, int, int > setPostion = (_b, c, r ) => {
            _b.moveToY( blocks.GetPosition( c, r ).y, dropSpeed );
            _b.SetPosition( c, r );
            _tiles[ c, r ] = _b;
        };
        for (int c = 0; c < 7; c++) {
            int r = 4;
            int emptyTile = 4;
            while (r >= 0) {
                b = _tiles[c, r];
                if (b != null) {
                    // Compaction pass. emptyTile tracks the lowest free row in this column. For
                    // example, if rows 4 and 2 hold blocks and row 3 is empty, the block at row 2
                    // moves to row 3 and emptyTile becomes 2.
                    if (r < emptyTile) {
                        setPostion(b,c,emptyTile);
                        _tiles[c, r] = null;
                        emptyTile--;
                    }
                    else {
                        // A block already sitting at or below emptyTile stays put, so the next
                        // free row is the one just above it.
                        emptyTile = r - 1;
                    }
                }
                r--;
            }
        }

        _lastDropDownBlock = null;
        // The very first drop of a battle never rolls a heal block; only later refills can.
        bool isHeal = !firstDrop;
        firstDrop = false;
        hpStatusCheck();

        var isDrop = false;
        // Rows are walked from bottom to top, but each new block goes into the lowest empty cell
        // at or above r. For example, with rows 4 and 3 filled and r = 4, the search walks up to
        // row 2. When row 0 is reached, emptyRow stops at 0 even if it is occupied, which is why
        // the null check follows.
        for (int r = 4; r >= 0; r--) {
            for (int c = 0; c < 7; c++) {
                int emptyRow = r;
                while (emptyRow > 0 && _tiles[c, emptyRow] != null) {
                    emptyRow--;
                }
                if (_tiles[c, emptyRow] == null) {
                    b = null;
                    if (isGuide) {
                        BlockType guideBlockType = modeTutorialGuide.NextDrop();
                        if (guideBlockType != BlockType.NONE) {
                            int blockColor = (int)guideBlockType;
                            if( guideBlockType == BlockType.COLOR_RED || guideBlockType == BlockType.COLOR_BLUE || guideBlockType == BlockType.COLOR_GREEN
                            || guideBlockType == BlockType.COLOR_YELLOW) { 
                                // The four COLOR_* guide types are one above the color index that
                                // pushNewItem expects, so they are shifted down by one. Other
                                // guide types pass through unchanged.
                                blockColor--;
                            }
                            b = pushNewItem(blockColor, c, true);
                        }
                    }
                    if (b == null) {
                        // A heal drop uses type 231 and counts as special. It also bumps
                        // blockBalancer.dropHeal, so the balancer can factor in the heals already
                        // dropped.
                        if(isHeal && blockBalancer.ShouldHeal()){
                            blockBalancer.dropHeal++;
                            b = pushNewItem(231, c, true);
                            totalSpecial++;
                        }else{
                            List<Skill.BuffDropBlocks> BuffDropBlocks = new List<Skill.BuffDropBlocks>();
                            // Drop-rate buffs from every team member currently in battle are
                            // gathered, so that NextBase can weight the next base color.
                            foreach(var team in GetTeam(true, true, true, true)){
                                if(team != null && team.InBattle()){
                                    var dropRatesList = team.GetAllBuffs<Skill.BuffDropBlocks>(true,true,true);
                                    BuffDropBlocks.AddRange(dropRatesList);
                                }
                            }

                            int nextBaseType = blockBalancer.NextBase(BuffDropBlocks);

                            b = pushNewItem(nextBaseType, c, true);
                            totalBasic++;
                        }
                        
                    } 

                    if (b != null) {
                        _lastDropDownBlock = b;
                        isDrop = true;
                        setPostion( b, c, emptyRow );
                    }
                }
            }
        }

        if(isDrop) {
            yield return WaitForRefillInterval;
        }

        if(willEndMove){
            Block.OnDropDownFinished CallBack_OnDropDownFinished = () =>
            {
                bool hasEnemyLeft = false;
                for(int x = 0; x < 7; ++x) {
                    Block block = _tiles[x, 4];
                    if(block != null && block is EnemyBlock) {
                        EnemyBlock enemy = block as EnemyBlock;
                        if ( enemy.DestructionType == DestructionType.ReachBottom) {
                            enemy.DestroyThisBlock();
                            hasEnemyLeft = true;
                        }
                    }
                }
                if(hasEnemyLeft) {
                    refillingBlocks = false;
                    // Enemies that reached the bottom row were destroyed, which leaves holes. This
                    // coroutine is stopped and its handle cleared before FillBlocks, so a fresh
                    // refill can start instead of joining this one.
                    StopCoroutine(coRefillBlocks);
                    coRefillBlocks = null;
                    FillBlocks(true);
                } else {
                    onBlockDropDownFinished();
                }
            };

            // When the last dropped block is still animating, the end-of-move check is deferred
            // until its drop finishes. Otherwise it runs immediately.
            if( _lastDropDownBlock != null && _lastDropDownBlock.isAnimation() ) {
                _lastDropDownBlock.OnDropDown = CallBack_OnDropDownFinished;
            }
            else {
                CallBack_OnDropDownFinished();
            }
        }


        // A refill that ends a move waits until the end of its drop (onBlockDropDownFinished, then
        // the combo check) clears _lastDropDownBlock. One that does not end a move (a skill's, a
        // purified death rune's) sets up no such end, so it does not wait.
        while( willEndMove && _lastDropDownBlock != null ) {
            yield return WaitForRefillInterval;
        }

        if (_gameState == GameState.GAME_ENTRY) {
            changeGameState(GameState.GAME_WORK);
        }

        refillingBlocks = false;
        coRefillBlocks = null;

        CheckNoMoreMove(false);

        displayAvailableBlocks();
    }
}
