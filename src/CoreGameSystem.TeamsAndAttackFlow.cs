using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet;
using GameEngine_Battle;
using GameEngine_Pet.Skill;
using LitJson;
using Spine;
using SimpleJSON;

/// <summary>
/// 核心系統，主要為製作Board，以及與接收遊戲算法以及將其算法視覺化
/// </summary>
public partial class CoreGameSystem : MonoBehaviour
{

    private void AddBlockDestroyBuff(BlockDestroyTrigger buff, bool isPassive)
    {
        if (buff != null)
        {
            buff.isPassive = isPassive;
            // isPassive is stored on the buff and also picks which list it goes into, so both must
            // agree.
            if (isPassive)
            {
                blockDestroyPassive.Add(buff);
            }
            else
            {
                blockDestroyActives.Add(buff);
            }
        }
    }

    /// <summary>
    /// 產生存活於Runtime的蟲物件
    /// </summary>
    /// <param name="petData"></param>
    /// <param name="isPlayer"></param>
    /// <param name="result"></param>
    protected virtual void createDumpPetObject(PetSerializedData_v2 petData, bool isPlayer, Action<PetPanel> result)
    {
        GameObject objPet = new GameObject("Pet-" + petData.pet_id);
        objPet.transform.parent = this.transform;

        PetPanel petPanel = objPet.AddComponent<PetPanel>();
        petPanel._petObject = objPet;

        Pet pet = objPet.AddComponent<Pet>();
        pet.IsPlayer = isPlayer;
        pet.core = this;
        pet.PetData = petData;
        pet.SetupSkill();
        pet.Finish = OnFinishedPetAnim;
        pet.ShouldResumeIdlePlay = PetShouldResumeIdlePlay;
        pet.WillDie = WillDie;
        pet.OnPetSkillCDChanged = OnPetSkillCDChanged;
        pet.HPBarObject = new GameObject("PetHPBar");
        pet.HPBarObject.transform.parent = objPet.transform;
        pet.HPBarObject.transform.localPosition = Vector3.zero;
        result(petPanel);
    }

    /// <summary>
    /// 製作蟲隻物件
    /// </summary>
    /// <param name="petData"></param>
    /// <param name="isPlayer"></param>
    /// <param name="result"></param>
    protected virtual void createPetPanelObject(PetSerializedData_v2 petData, bool isPlayer, Action<PetPanel> result)
    {
        // Quick PVP makes bare runtime objects without loading assets, so logic can run with no
        // visuals.
        if (m_IsQuickPVPMode)
        {
            createDumpPetObject(petData, isPlayer, result);
            return;
        }
        AssetsManager.CreatePetPanelObject(petData, _PetHoldPanel, delegate(PetPanel value)
        {
            PetPanel petPanel = value;
            petPanel.setIsPlayer(isPlayer);
            Pet pet = petPanel._petObject.GetComponent<Pet>();
            pet.core = this;
            pet.PetData = petData;
            pet.SetupSkill();
            pet.Finish = OnFinishedPetAnim;
            pet.ShouldResumeIdlePlay = PetShouldResumeIdlePlay;
            pet.WillDie = WillDie;
            pet.OnPetSkillCDChanged = OnPetSkillCDChanged;
            result(value);
        });
    }

    /// <summary>
    /// 製作dump上場神獸的物件
    /// </summary>
    /// <param name="godData"></param>
    /// <param name="isPlayer"></param>
    /// <param name="result"></param>
    private void createDumpGodPanel(GodSerializedData godData, bool isPlayer, Action<PetPanel> result)
    {
        GameObject objPet = new GameObject("God-" + godData.pet_id);
        objPet.transform.parent = this.transform;

        PetPanel petPanel = objPet.AddComponent<PetPanel>();
        petPanel._petObject = objPet;

        Pet pet = objPet.AddComponent<Pet>();
        pet.GodData = godData;

        petPanel.setIsPlayer(isPlayer);
        pet.core = this;
        pet.IsPlayer = isPlayer;
        pet.IsEnemy = !isPlayer;
        pet.Finish = OnFinishedPetAnim;
        pet.ShouldResumeIdlePlay = PetShouldResumeIdlePlay;
        pet.WillDie = WillDie;
        pet.HPBarObject = new GameObject("PetHPBar");
        pet.HPBarObject.transform.parent = objPet.transform;
        pet.HPBarObject.transform.localPosition = Vector3.zero;
        result(petPanel);
    }

    /// <summary>
    /// 製作神獸物件
    /// </summary>
    /// <param name="godData"></param>
    /// <param name="isPlayer"></param>
    /// <param name="result"></param>
    internal protected virtual void createGodPanelObject(GodSerializedData godData, bool isPlayer, Action<PetPanel> result)
    {
        if (m_IsQuickPVPMode)
        {
            createDumpGodPanel(godData, isPlayer, result);
            return;
        }
        AssetsManager.CreateGodPanelObject(godData, isPlayer, _PetHoldPanel, delegate(PetPanel value)
        {
            PetPanel petPanel = value;
            Pet pet = petPanel._petObject.GetComponent<Pet>();
            pet.core = this;
            pet.IsPlayer = isPlayer;
            pet.IsEnemy = !isPlayer;
            pet.Finish = OnFinishedPetAnim;
            pet.ShouldResumeIdlePlay = PetShouldResumeIdlePlay;
            pet.WillDie = WillDie;
            // The guardian's skeleton is set to SkillCast but its renderer is hidden, so it shows
            // only when something turns the renderer back on.
            pet.SkeletonAnim.AnimationName = "SkillCast";
            pet.SkeletonAnim.GetComponent<MeshRenderer>().enabled = false;
            result(value);
        });
    }

    protected void OnPetSkillCDChanged(Pet pet)
    {
        // Only player pets with pet data have icon controllers; enemies and guardians are skipped.
        if (pet.PetData != null && !pet.IsEnemy)
        {
            var value = pet.GetSkillCD();
            var max = pet.GetSkillMaxCD();
            if (!m_IsQuickPVPMode) 
            {
                _petIconControllers[pet.PetData.SerialId].SetSkillCDValue(value, max);
            }
        }
    }

    /// <summary>
    /// Get Current existed pets by creating the temp runtime.
    /// 取得存活於Runtime的蟲隻，是存活的注意！
    /// </summary>
    /// <returns></returns>
    public IEnumerable<Pet> GetPlayerTeam(bool aliveOnly = true)
    {
        // The team's pets as createPlayerPets keeps them (no Pet_0..Pet_5 slots hold them).
        foreach (Pet pet in _playerPets)
        {
            if (pet == null)
            {
                continue;
            }
            if (aliveOnly && !pet.IsAlive())
            {
                continue;
            }
            yield return pet;
        }
    }

    /// <summary>
    /// 取得上場敵方蟲蟲
    /// </summary>
    /// <param name="aliveOnly"></param>
    /// <returns></returns>
    public IEnumerable<Pet> GetEnemyTeam(bool aliveOnly = true)
    {
        foreach (Pet pet in _enemyPets)
        {
            if (pet == null)
            {
                continue;
            }
            if (aliveOnly && !pet.IsAlive())
            {
                continue;
            }
            yield return pet;
        }
    }

    public IEnumerable<Pet> GetTeam(bool player = true, bool enemy = true, bool aliveOnly = true)
    {
        if (player)
        {
            foreach (Pet pet in GetPlayerTeam(aliveOnly))
            {
                yield return pet;
            }
        }
        if (enemy)
        {
            foreach (Pet pet in GetEnemyTeam(aliveOnly))
            {
                yield return pet;
            }
        }
    }

    /// <summary>
    /// The teams as GetTeam gives them, followed by each chosen side's god when withGod is set.
    /// </summary>
    public IEnumerable<Pet> GetTeam(bool player, bool enemy, bool aliveOnly, bool withGod)
    {
        foreach (Pet pet in GetTeam(player, enemy, aliveOnly))
        {
            yield return pet;
        }
        if (withGod)
        {
            if (player && _godPet != null)
            {
                yield return _godPet;
            }
            if (enemy && _enemyGodPet != null)
            {
                yield return _enemyGodPet;
            }
        }
    }

    public List<T> GetAllBuffs<T>(bool player = true, bool enemy = true, bool aliveOnly = true, bool withPassive = true, bool withActive = true, bool effectingOnly = true, bool ignoreFaintingBuff = false) where T : Status_Buff
    {
        List<T> buffs = new List<T>();
        foreach (Pet pet in GetTeam(player, enemy, aliveOnly))
        {
            foreach (T buff in pet.GetAllBuffs<T>(withPassive, withActive, effectingOnly, ignoreFaintingBuff: ignoreFaintingBuff))
            {
                buffs.Add(buff);
            }
        }
        return buffs;
    }

    /// <summary>
    /// 取得左邊第幾位蟲隻
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public Pet GetPlayer(int idx)
    {
        // idx counts only living pets, so index 0 is the first pet still alive, not slot Pet_0.
        int count = 0;
        foreach (Pet pet in GetPlayerTeam(true))
        {
            if (count == idx)
            {
                return pet;
            }
            count++;
        }
        return null;
    }

    /// <summary>
    /// 取得右邊蟲隻的第幾位蟲蟲
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public Pet GetEnemy(int idx)
    {
        int count = 0;
        foreach (Pet pet in GetEnemyTeam(true))
        {
            if (count == idx)
            {
                return pet;
            }
            count++;
        }
        return null;
    }

    protected List<Pet> randomTargetPets(List<Pet> pets, int count)
    {
        int availableCount = 0;
        List<Pet> targets = new List<Pet>();
        foreach (Pet p in pets)
        {
            if (p != null && p.InBattle())
            {
                availableCount++;
                targets.Add(p);
            }
        }
        // When count covers every pet still in battle, all of them are returned unshuffled and the
        // random draw below is skipped.
        if (count >= availableCount)
        {
            return targets;
        }
        // random without repeat, using untils don't works cause it will make the game hangs up if all the values are repeat.
        targets.Clear();
        foreach (Pet target in pets)
        {
            if (target != null && target.InBattle())
            {
                if (target.negative.Taunt)
                {
                    targets.Add(target);
                }
                if (targets.Count >= count)
                {
                    break;
                }
            }
        }
        // Fills the remaining slots by random draw. A failed draw (null, dead or already picked)
        // does i-- and retries, so the loop only ends once enough distinct live pets exist; this
        // holds here because count is below availableCount.
        for (int i = targets.Count; i < count; i++)
        {
            //poorly algorithm.
            int rand = _arcR.Next(pets.Count, RandomTable.RT_KEY_ATTACK);
            Pet p = pets[rand];
            // This check tests IsAlive while the passes above test InBattle, so a pet that is
            // alive but not in battle can still be drawn here.
            if (p != null && p.IsAlive())
            {
                if (!targets.Contains(p))
                {
                    targets.Add(p);
                    continue;
                }
            }
            i--;
            continue;
        }
        return targets;
    }

    /// <summary>
    /// Update the UI about Attack Turns.
    /// 更新蟲隻的攻擊回合UI
    /// </summary>
    internal void updateTurnUI()
    {
        foreach (Pet pet in _enemyPets)
        {
            if (pet != null && pet._turnLabel != null)
            {
                if (pet.runtimeSkill.HasSkill)
                {
                    pet._skillTurnLabel.text = pet.GetSkillCD().ToString();
                }
                pet._turnLabel.text = pet.AttackCD + "";
            }
        }
    }

    /// <summary>
    /// 減少蟲隻本身的回數cd
    /// </summary>
    internal protected virtual void decreaseTurn()
    {
        foreach (Pet pet in _enemyPets)
        {
            if (pet != null && pet.InBattle())
            {
                // Attack cooldown stops at 0 and never goes negative, so AttackCD == 0 means ready
                // to attack.
                int attack_cd = pet.AttackCD - 1;
                if (attack_cd < 0)
                {
                    attack_cd = 0;
                }
                pet.AttackCD.Value = attack_cd;
            }
        }
    }

    protected void decreaseSkillCdTurn()
    {
        descreasePlayerPetsSkillTurn();
        descreaseEnemyPetsSkillTurn();
    }

    protected virtual void descreasePlayerPetsSkillTurn() {
        foreach (Pet pet in _playerPets)
        {
            if (pet != null)
            {
                if (pet.runtimeSkill.HasSkill && !pet.skipRoundCD)
                {
                    // Outside PVP and death match the step is -100, which sends the skill cooldown
                    // straight to its floor each round; in PVP it drops by 1.
                    int value = pet.IncSkillCD(IsPVP || IsDeathMatch ? -1 : -100, false);
                    int max = pet.GetSkillMaxCD();
                    if (_petIconControllers != null && _petIconControllers.ContainsKey(pet.PetData.SerialId) && !m_IsQuickPVPMode)
                    {
                        _petIconControllers[pet.PetData.SerialId].SetSkillCDValue(value, max);
                    }
                }
                // skipRoundCD skips one decrement only and is always cleared, even for pets with
                // no skill, so it never carries over to the next round.
                pet.skipRoundCD = false;
            }
        }
    }

    internal virtual void descreaseEnemyPetsSkillTurn()
    {
        foreach (Pet pet in _enemyPets)
        {
            if (pet != null)
            {
                if (pet.InBattle() && !pet.skipRoundCD)
                {
                    pet.IncSkillCD(-1, false);
                }
                pet.skipRoundCD = false;
            }
        }
        // The enemy guardian counts down only outside PVP, using the same one-round skip flag.
        if (!IsPVP && _enemyGodPet != null)
        {
            if (!_enemyGodPet.skipRoundCD)
            {
                _enemyGodPet.IncSkillCD(-1, false);
            }
            _enemyGodPet.skipRoundCD = false;
        }
    }

    public void purifyBlock(Block block, bool coopSignal, int blockType1, int blockType2)
    {
        if (block == null) return;
        // Both types are cleared on this block before the coop signal and the refresh of available
        // moves, so the peer and the move highlight see the final state.
        purifyBlock(block, blockType1);
        purifyBlock(block, blockType2);
        int x = (int)block._posInBoard.x;
        int y = (int)block._posInBoard.y;

        block.EditingIndicator.gameObject.SetActive(false);

        if (coopSignal) Coop_PurifyBlock(x, y, blockType1, blockType2);
        displayAvailableBlocks();
    }

    private void purifyBlock(Block block, int blockType)
    {
        BlockType t = (BlockType)blockType;
        switch (t)
        {
            case BlockType.ALL_TRAP:
                {
                    if (block is EnemyBlock)
                    {
                        EnemyBlock enemyBlock = block as EnemyBlock;
                        enemyBlock.DestroyThisBlock();
                        // The block is destroyed first, then refilling happens only if it was a
                        // death block itself or one grown from a death block (root_type), so other
                        // holes stay until the normal fill.
                        if (block.isDeath() || (BlockType)enemyBlock.CustomInfo["root_type"] == BlockType.DEATH_BLOCK)
                        {
                            FillBlocks(false);
                        }
                    }
                    // ALL_TRAP clears all three: the enemy block, any flame hole on the cell, and
                    // any lock of any kind. The other cases each clear just one matching kind.
                    HoleAppend hole = blocks.appendage.hole.Find(h => h != null && h.x == block.x && h.y == block.y);
                    if (hole != null && hole is HoleFlame)
                    {
                        hole.SelfDestroy();
                        blocks.appendage.hole.Remove(hole);
                    }
                    if (block.blockLock != null)
                    {
                        // The lock leaves the appendage dict before SelfDestroy so the dict never
                        // holds a destroyed lock.
                        blocks.appendage.dict.Remove(block.blockLock.GetInstanceID());
                        block.blockLock.SelfDestroy();
                    }
                    break;
                }

            case BlockType.DEATH_BLOCK:
            case BlockType.ICE_BLOCK:
                if (block is EnemyBlock)
                {
                    EnemyBlock enemyBlock = block as EnemyBlock;
                    enemyBlock.DestroyThisBlock();
                    if (block.isDeath() || (BlockType)enemyBlock.CustomInfo["root_type"] == BlockType.DEATH_BLOCK)
                    {
                        FillBlocks(false);
                    }
                }
                break;

            case BlockType.FIRE_TRAP:
                {
                    HoleAppend hole = blocks.appendage.hole.Find(h => h != null && h.x == block.x && h.y == block.y);
                    if (hole != null && hole is HoleFlame)
                    {
                        hole.SelfDestroy();
                        blocks.appendage.hole.Remove(hole);
                    }
                }
                break;

            case BlockType.THORNS_TRAP:
                if (block.blockLock != null && block.blockLock is LockThorns)
                {
                    blocks.appendage.dict.Remove(block.blockLock.GetInstanceID());
                    block.blockLock.SelfDestroy();
                }
                break;

            case BlockType.BOMB_TRAP:
                if (block.blockLock != null && block.blockLock is LockBomb)
                {
                    blocks.appendage.dict.Remove(block.blockLock.GetInstanceID());
                    block.blockLock.SelfDestroy();
                }
                break;

            case BlockType.ROCK_TRAP:
                if (block.blockLock != null && block.blockLock is LockRock)
                {
                    blocks.appendage.dict.Remove(block.blockLock.GetInstanceID());
                    block.blockLock.SelfDestroy();
                }
                break;

            case BlockType.HIDE_TRAP:
                if (block.blockLock != null && block.blockLock is LockHide)
                {
                    blocks.appendage.dict.Remove(block.blockLock.GetInstanceID());
                    block.blockLock.SelfDestroy();
                }
                break;

            case BlockType.TRAP:
                if (block.blockLock != null && block.blockLock is LockTrap)
                {
                    blocks.appendage.dict.Remove(block.blockLock.GetInstanceID());
                    block.blockLock.SelfDestroy();
                }
                break;
        }
    }

    /// <summary>
    /// 把cell頂換成其他新的物件
    /// </summary>
    /// <param name="blockObj"></param>
    /// <param name="fromBlock"></param>
    public void replaceWithBlock(GameObject blockObj, Block fromBlock, bool shouldShowDestroyEffect = true, float destroyDelay = 0f, bool coopSignal = false)
    {
        if (blockObj != null && fromBlock != null)
        {
            blockObj.transform.localPosition = fromBlock._moveTo;
            Block block = blockObj.GetComponent<Block>();
            block.SetPosition(fromBlock.x, fromBlock.y);
            block._moveTo = fromBlock._moveTo;
            block.setEnabled(true);
            block.StackReset();
            if (block.isEnemyBlock())
            {
                (block as EnemyBlock).OnTriggerBlock = triggerEnemyBlockEffect;
                (block as EnemyBlock).OnDestroyBlock = destroyEnemyBlock;
                (block as EnemyBlock).OnDestructBlock = destructEnemyBlock;
            }
            // A death block takes over the old block's look and plays Entry on track 1; when that
            // track ends it loops Idle on track 0. An ice block passes its CustomInfo on; any
            // other block stores its own type as root_type so purifying can later tell it came
            // from a death block.
            if (block._type == (int)BlockType.DEATH_BLOCK)
            {
                block._sprite.atlas = fromBlock._sprite.atlas;
                block._sprite.spriteName = block.spriteName = fromBlock.spriteName;
                SkeletonAnimation deathSkelAnim = block.GetComponentInChildren<SkeletonAnimation>();
                if (deathSkelAnim)
                {
                    deathSkelAnim.state.SetAnimation(1, "Entry", false);
                    deathSkelAnim.state.Event += Event;
                    deathSkelAnim.state.End += (Spine.AnimationState state, int trackIndex) =>
                        {
                            if (trackIndex == 1)
                            {
                                deathSkelAnim.state.SetAnimation(0, "Idle", true);
                            }
                        };
                }
                if (fromBlock.isIce())
                {
                    (block as EnemyBlock).CustomInfo = (fromBlock as EnemyBlock).CustomInfo;
                }
                else
                {
                    (block as EnemyBlock).CustomInfo.Add("root_type", (BlockType)fromBlock._type);
                }
            }
            else
            {
                if (shouldShowDestroyEffect)
                {
                    destroyBlockEffect(fromBlock);
                }
            }
            // The old block goes back under transBlocks and into the pool before the new one is
            // written into _tiles at the same cell.
            fromBlock.transform.parent = transBlocks;
            RecycleBlock(fromBlock);
            int x = (int)block._posInBoard.x;
            int y = (int)block._posInBoard.y;
            _tiles[x, y] = block;
            if (coopSignal) Coop_ReplaceBlock(x, y, block._type, shouldShowDestroyEffect, destroyDelay);
            displayAvailableBlocks();
        }
    }

    public void replaceWithSpecialBlockType(BlockType t, Block b, bool shouldShowDestroyEffect = true, float destroyDelay = 0f)
    {
        GameObject blockObj = pushNewSpecialBlockObjectForType(t);
        replaceWithBlock(blockObj, b, shouldShowDestroyEffect, destroyDelay);
    }

    protected void replaceWithNewBlockType(BlockType t, Block b, bool shouldShowDestroyEffect = true, float destroyDelay = 0f, bool coopSignal = false)
    {
        GameObject blockObj;
        // Type values below 200 are color blocks built from the color prefab pool; 200 and above
        // go through the special block path.
        if ((int)t < 200)
        {
            blockObj = pushNewColorBlock((int)t);
        }
        else
        {
            blockObj = pushNewSpecialBlockObjectForType(t);
        }
        replaceWithBlock(blockObj, b, shouldShowDestroyEffect, destroyDelay, coopSignal);
    }

    /// <summary>
    /// 製作特別的blockObject
    /// </summary>
    /// <param name="t"></param>
    /// <param name="sbg"></param>
    /// <param name="forceNew"></param>
    /// <returns></returns>
    public GameObject pushNewSpecialBlockObjectForType(BlockType t, BlockItemGroup sbg = BlockItemGroup.SBG_UNKNOWN, bool forceNew = false)
    {
        if (sbg == BlockItemGroup.SBG_UNKNOWN)
        {
            sbg = findItemGrounpWithBlockType(t);
        }
        GameObject blockObj = specialBlockObject(t, sbg, forceNew);
        if (blockObj != null)
        {
            Block b = blockObj.GetComponent<Block>();
            b._type = (int)t;
            b._specialBlockGroup = sbg;
            PushIntoGroup(b, -1);
            totalSpecial++;
        }
        return blockObj;
    }

    /// <summary>
    /// 製作新的物件
    /// </summary>
    /// <param name="blockTypeInt"></param>
    /// <returns></returns>
    public GameObject pushNewColorBlock(int blockTypeInt, bool forceNew = false)
    {
        // An out-of-range color falls back to color 1 instead of throwing, so a bad type value
        // shows up as color 1 on the board.
        if (blockTypeInt < 1 || blockTypeInt > _blocksPrefab.Length)
        {
            blockTypeInt = 1;
        }
        int pool_idx = blockTypeInt - 1;
        GameObject blockObj = null;
        // Pooled objects are reused unless forceNew; the block starts disabled and
        // replaceWithBlock enables it once it is placed.
        if (poolBlocks[pool_idx].Count > 0 && !forceNew)
        {
            blockObj = poolBlocks[pool_idx].Dequeue();
        }
        else
        {
            blockObj = Instantiate(_blocksPrefab[pool_idx]);
        }
        blockObj.transform.parent = groupBlocks.transform;
        blockObj.transform.localScale = new Vector2(1, 1);
        Block block = blockObj.GetComponent<Block>();
        block.setEnabled(false);
        block.pool = pool_idx;
        block._type = blockTypeInt;
        block._sprite = block.GetComponent<UISprite>();
        block._sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        block.SetSize(86, 86);
        block._sprite.depth = 1;
        if (block.grow != null)
        {
            block.grow.gameObject.SetActive(false);
        }
        totalBasic++;
        return blockObj;
    }

    /// <summary>
    /// 利用各項判斷算式來製造對應的基本物件
    /// </summary>
    /// <param name="type"></param>
    /// <param name="group"></param>
    /// <param name="forceNew"></param>
    /// <returns></returns>
    public virtual GameObject specialBlockObject(BlockType type, BlockItemGroup group, bool forceNew = false)
    {
        return null;
    }

    private BlockItemGroup findItemGrounpWithBlockType(BlockType t)
    {
        if (t == BlockType.MATCHED_1LINE || t == BlockType.MATCHED_2LINES || t == BlockType.MATCHED_3LINES)
        {
            return BlockItemGroup.SBG_LINE;
        }
        else if (t == BlockType.MATCHED_BOMB1 || t == BlockType.MATCHED_BOMB2 || t == BlockType.MATCHED_BOMB3)
        {
            return BlockItemGroup.SBG_BOMB;
        }
        else if (t == BlockType.MATCHED_THUNDER1 || t == BlockType.MATCHED_THUNDER2 || t == BlockType.MATCHED_THUNDER3)
        {
            return BlockItemGroup.SBG_THUNDER;
        }
        else if (t == BlockType.MATCHED_HEAL1 || t == BlockType.MATCHED_HEAL2 || t == BlockType.MATCHED_HEAL3)
        {
            return BlockItemGroup.SBG_HEAL;
        }
        else if (t == BlockType.COLOR_SWITCHER)
        {
            return BlockItemGroup.SBG_COLORSWITCHER;
        }
        return BlockItemGroup.SBG_UNKNOWN;
    }

    public virtual void OnFinishedWorking()
    {
        ActivatePetPanels(true);
        // The boss entry blocks input after panels are turned on, until something else sets
        // _canPlay again.
        if (isBossEntry)
        {
            _canPlay = false;
        }
        if (!IsCoopBattle || switchToSingle)
        {
            changeGameState(GameState.GAME_PLAYING);
        }
        //進入下次wave前的動作
        PrepareEnemyPetsOnFinishedWorking();

        //進入下次wave時判定
        MoveInPetsOnFinished();
        // Boss waves outside coop apply buff movement before the round step; all other waves go
        // straight to the round step.
        if (!_isBossWave || IsCoopBattle)
        {
            StepPlayRound();
            Mode.justNextWave = false;
        }
        else
        {
            BuffMoveStart();
            StepPlayRound();
            Mode.justNextWave = false;
        }
        displayAvailableBlocks();
        StartCoroutine(ShowAnyPassiveAfterMoveIn());
    }

    /// <summary>
    /// Show any passive of players pet.
    /// 顯示蟲被動的效果。
    /// </summary>
    /// <returns></returns>
    IEnumerator ShowAnyPassiveAfterMoveIn()
    {
        yield return new WaitForSeconds(2.0f);
    }

    /// <summary>
    /// Ends the entry once: with move-in on, the player holder (parked off screen by
    /// createPlayerPets) walks the team in.
    /// </summary>
    protected virtual void MoveInPetsOnFinished()
    {
        if (alreadyEntry)
        {
            return;
        }
        alreadyEntry = true;
        if (Config.battlePetMoveIn && _PetHoldPlayers != null)
        {
            PlayWalkingAnimation(_playerPets, true);
            TweenPosition tween = TweenPosition.Begin(_PetHoldPlayers, Config.battlePetMoveInTime, Vector3.zero);
            tween.SetOnFinished(() =>
            {
                Destroy(tween);
            });
        }
    }

    protected void PlayWalkingAnimation(List<Pet> pets, bool isEntry)
    {
        foreach (Pet pet in pets)
        {
            if (pet != null)
            {
                pet.WalkingPlay(isEntry);
            }
        }
    }

    protected virtual void SetPetIdleForm(Pet pet)
    {
        if (pet != null)
        {
            pet.IdlePlay();
        }
    }

    /// <summary>
    /// Shuffle list with InstanceRandom.Next(key)
    /// 透過 InstanceRandom.Next(key)來打亂list的順序
    /// </summary>
    /// <param name="count"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    internal List<int> ShuffleIndex(int count, string key = "")
    {
        // Seeded from Mode.actionTotal, which grows after every pet action, so each action gets a
        // different but repeatable shuffle.
        return ShuffleList<int>(new List<int>(Utility.Range(0, count)), key, (int)Mode.actionTotal);
    }

    internal List<T> ShuffleList<T>(List<T> list, string key = "", int seed = 0)
    {
        // A seed of zero or less falls back to the current action count. The ×9413 spreads
        // consecutive action counts apart before they reach the generator.
        if (seed <= 0)
        {
            seed = (int)Mode.actionTotal;
        }
        seed *= 9413;
        int rand = 0;
        for (int n = list.Count - 1; n >= 1; --n)
        {
            // Each swap draws from _arcR with the key and seed*n, so the same key, seed and list
            // length always give the same order. Abs keeps a seed*n overflow from producing a
            // negative index.
            rand = Mathf.Abs(_arcR.Next(key, Mathf.Abs(seed * n)));
            // rand % (n + 1) picks from [0, n], so a slot may keep its own value in a step. With 3
            // items: n=2 swaps slot 2 with 0, 1 or itself, then n=1 swaps slot 1 with slot 0 or
            // itself.
            rand = rand % (n + 1);
            var value = list[rand];
            list[rand] = list[n];
            list[n] = value;
        }
        return list;
    }

    internal List<T> RandomFromList<T>(List<T> list, string key = "", int count = 1)
    {
        if (list.Count <= count)
        {
            return list;
        }
        // Always shuffles with RT_KEY_TARGET; the key parameter is not passed on. When the list
        // holds no more than count items, the same list instance comes back unshuffled.
        List<int> indexes = ShuffleIndex(list.Count, RandomTable.RT_KEY_TARGET);
        List<T> outList = new List<T>();
        for (int k = 0; k < count; k++)
        {
            outList.Add(list[indexes[k]]);
        }
        return outList;
    }

    /// <summary>
    /// 初始化進入遊戲畫面的第一輪
    /// </summary>
    protected virtual void StepPlayRound()
    {
        _canPlay = true;
        _onFinishedBlocksDropDown = true;
        Mode.StepRound();
        // Once past the round limit, the mode decides whether this counts as a loss or a clear;
        // the targeting and turn UI refresh is skipped.
        if (Mode.IsOverRoundLimit())
        {
            if (Mode.LostIfOverRoundLimit())
            {
                StartCoroutine(GameOver(SocketReason.RoundOver));
            }
            else
            {
                StartCoroutine(GameClear());
            }
        }
        else
        {
            updateTurnUI();
            if (targetedPets != null && targetedPets.Count > 0)
            {
                SelectedTargets(new List<Pet>(targetedPets));
            }
            WillDeadThisRound();
        }
        // Runs whether or not the round limit ended the game. The 2.6 s delay waits until the
        // round's flow has settled before the skill cooldowns count down a turn.
        StartCoroutine(CanCastSkillWithDelay(2.6f)); // for last work flow.
    }

    IEnumerator CanCastSkillWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        foreach (Pet pet in GetPlayerTeam())
        {
            if (pet.InBattle() && pet.IsAlive() && pet.runtimeSkill.HasSkill)
            {
                if (_petIconControllers != null && _petIconControllers.ContainsKey(pet.PetData.SerialId))
                {
                    pet.IncSkillCD();
                    var now = pet.GetSkillCD();
                    var max = pet.GetSkillMaxCD();
                    _petIconControllers[pet.PetData.SerialId].SetSkillCDValue(now, max);
                }
            }
        }
        // The wait that NextWave stops (autoSkillCastWaitCorountine): skills may be cast again.
        _petCanCastSkill = true;
    }

    /// <summary>
    /// 第一回合
    /// </summary>
    protected internal virtual void StepFirstRound()
    {
        if (!IsCoopBattle)
        {
            displayAvailableBlocks();
            checkPlayerPetsSkillReady();
        }
        if (IsPVPBattle)
        {
            currentMode.PlayerEndTurn();
            currentMode.EnemyEndTurn();
        }
        else
        {
            // 更新敵人的目標
            foreach (Pet pet in GetEnemyTeam())
            {
                pet.RenewTargets(8);
            }
            if (_godPet != null)
            {
                _godPet.RenewTargets(8);
            }
            if (_enemyGodPet != null)
            {
                _enemyGodPet.RenewTargets(8);
            }
        }
        // Movement or otherwise.
        if (!IsPVP)
        {
            blocks.appendage.NextRound();
        }
        BuffRoundEnd();
        // by passive skills, start up some buffs before battle has started.
        CheckPassiveSkills();
    }

    /// <summary>
    /// 判斷是否有敵人的砲台方塊，如果有則會將場景的子彈丟向玩家
    /// </summary>
    protected void checkEnemyBlocks()
    {
        //根據敵人的攻擊回合，發動砲台子彈
        Block b;
        for (int i = 0; i < _tiles.GetLength(0); i++)
        {
            for (int j = 0; j < _tiles.GetLength(1); j++)
            {
                b = _tiles[i, j];
                if (b != null && b is EnemyBlock)
                {
                    EnemyBlock eb = b as EnemyBlock;
                    // Only the first ready turret found in row-major order fires, then the method
                    // returns. Player charging waits until no enemy block is ready or still
                    // triggering, so this is expected to run again once that trigger ends.
                    if (eb.AutoFireCD == 0)
                    {
                        eb.TriggerThisBlock();
                        return;
                    }
                    else if (eb._isTriggerring)
                    {
                        return;
                    }
                }
            }
        }
        chargePlayerPetsAttack();
        StartCoroutine(OnFinishedChargingPlayerPetsAttack(0.5f, (int)Mode.round));
    }

    internal protected void chargePlayerPetsAttack()
    {
        foreach (Pet pet in _playerPets)
        {
            UpdateAttackCharger(pet);
        }
    }

    internal protected void chargeFirstPlayerAttack()
    {
        // Only the first player pet is charged. Charging more would use more random draws, since
        // the seed is fixed.
        foreach (Pet pet in _playerPets) //only foreach once cause srand is fixed.
        {
            UpdateAttackCharger(pet);
            break;
        }
    }

    private void UpdateAttackCharger(Pet pet)
    {
        // Damage is recalculated only when runes were destroyed this round; otherwise the previous
        // CurrentNormalAttack is shown again.
        if (pet.DestroyedRune > 0)
        {
            pet.CurrentNormalAttack = calculateCurrentTurnNormalDamage(pet);
        }
        if (pet.CurrentNormalAttack == null)
        {
            SetPlayerAttackCharge(pet.PetData.SerialId, 0, true);
        }
        else
        {
            SetPlayerAttackCharge(pet.PetData.SerialId, Mathf.FloorToInt(pet.CurrentNormalAttack.x), true);
        }
        // Guardians always get a charge of 0, whatever their attack.
        pet.charger = !pet.IsGod && pet.CurrentNormalAttack != null ? pet.CurrentNormalAttack.x.Value : 0f;
        // Reset after charging so the next round's charge counts only runes destroyed from here
        // on.
        pet.DestroyedRune.Value = 0f;
    }

    /// <summary>
    /// 在消除玩家方塊完成後，玩家或敵人的蟲子準備攻擊方式
    /// </summary>
    /// <param name="delay"></param>
    /// <param name="roundNumber"></param>
    /// <returns></returns>
    internal IEnumerator OnFinishedChargingPlayerPetsAttack(float delay, int roundNumber)
    {
        if (currentMode.IsPlayerDead)
        {
            yield return new WaitForSeconds(delay * _current_game_speed);
            StartCoroutine(GameOver(SocketReason.OwnTeamInvinsible));
            yield break;
        }

		// Only the PVP scene can give the enemy the first move; every other scene has the player
		// attack right away.
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == GameSceneLevel.Game_PVP.ToString()
		){
			if (IsPlayerAttackFirstAtPVP()) {
				GoAttack();
			} else {
				DisableAttackButton();
				StartCoroutine(CollectingEnemyPetsAttack(delay));
			}
		} else {
			GoAttack();
		}

    }

    /// <summary>
    /// 開始攻擊
    /// </summary>
    protected void GoAttack()
    {
        m_IsPvPSimulation = false;
        // coAttack acts as a re-entry guard. Quick mode never assigns it, so repeated calls there
        // start more AttackFlowNoWait runs.
        if (coAttack == null)
        {
            if (_skillAlert != null)
            {
                _skillAlert.OnClick_Cancel();
            }
            if (_petBattleDetailPopup != null)
            {
                Destroy(_petBattleDetailPopup.gameObject);
                _petBattleDetailPopup = null;
            }
            Mode.isEasterRound = false;
            if (m_IsQuickPVPMode)
            {
                m_IsPvPSimulation = true;
                StartCoroutine(AttackFlowNoWait());
            }
            else
            {
                coAttack = StartCoroutine(AttackTurn());
            }
        }
    }

    public Pet PickPetFrom(List<Pet> list, int startAt, bool aliveOnly = true)
    {
        Pet pet = null;
        // startAt wraps with modulo, so any non-negative start is valid; an empty list throws
        // divide-by-zero here.
        int idx = startAt % list.Count;
        int times = 0;
        // Walks at most Count+1 entries in a ring from startAt. If none is both in battle and
        // alive, the last entry looked at comes back, which may be null or dead, so callers must
        // check the result.
        do
        {
            pet = list[idx];
            // Moves the index forward before the null and alive checks, so a continue still moves
            // on and cannot loop forever on one slot.
            if (++idx >= list.Count) idx = 0;
            times++;
            if (pet == null) continue;
            if (pet.InBattle() && pet.IsAlive()) break;
        } while (times <= list.Count);
        return pet;
    }

    /// <summary>
    /// The Function of Logic 整個攻擊飛的流程判斷
    /// </summary>
    /// <returns></returns>
    protected IEnumerator AttackFlowNoWait()
    {
        float dmgOnEnemy = 0f;
        // order attack 01. 先攻技
        foreach (Pet pet in GetPlayerTeam())
        {
            pet.OnTeamStartAttack();
        }
        foreach (Pet pet in GetEnemyTeam())
        {
            pet.OnTeamStartAttack();
        }
        AttackStartUI();
        // order attack 02. 共鳴技
        foreach (Pet pet in GetPlayerTeam())
        {
            pet.DamageReportOnTeamHit = 0;
            pet.PreDamageCounterOnTeamHit = 0;
            pet.OnTeamAttackHit();
            // Read before the inner loop because the loop below adds GetTakeDamageChance to this
            // pet's own report; the even split uses only the damage from OnTeamAttackHit.
            dmgOnEnemy = pet.DamageReportOnTeamHit;
            foreach (Pet enemy in GetEnemyTeam())
            {
                enemy.DamageReportOnTeamHit = 0;
                enemy.PreDamageCounterOnTeamHit = 0;
                enemy.OnTeamAttackHit();
                pet.DamageReportOnTeamHit += GetTakeDamageChance(enemy);
            }
            // Divides the player pet's team-hit damage evenly across living enemies. With 30
            // damage and 3 enemies alive, each gets 10 added. With no living enemy this divides by
            // zero and gives Infinity or NaN for float.
            dmgOnEnemy /= (float)GetEnemyTeam().Count();
            foreach (Pet enemy in GetEnemyTeam())
            {
                enemy.DamageReportOnTeamHit += dmgOnEnemy;
            }
        }
        AttackEndUI();
        // Recover board. 場地回復
        yield return 0;
        // Wall-clock timing of the board refresh: the wait below tops it up so this phase lasts at
        // least 2 seconds. If the refresh took 0.5 s, the wait is 1.5 s.
        TimeSpan dtBeforeAttackEnd = new TimeSpan(DateTime.Now.Ticks);
        List<Block> preBlocks = new List<Block>();
        HashSet<UISprite> preBlocksRan = new HashSet<UISprite>();
        foreach (Block b in blocks.Tiles())
        {
            // preBlocksRan is keyed on the sprite, so a block whose sprite was already changed
            // this pass is skipped and gets only one random type.
            if (b == null || !b.IsEnabled || preBlocksRan.Contains(b._sprite)) continue;
            preBlocks.Add(b);
            preBlocksRan.Add(b._sprite);
            // Next(12)+1 gives a value in 1..12 for BlockTypeForInt. This draw uses _arcR with no
            // key, so it advances that generator between the team-hit step and the attack order.
            int ran = _arcR.Next(12) + 1;
            BlockType t = GameDataManager.BlockTypeForInt(ran);
            b.SetSpriteAsBlock(t);
        }
        // Contents refresh only after every sprite has a new type, so RefreshContents sees the
        // finished board.
        foreach (Block b in preBlocks)
        {
            b.RefreshContents();
        }
        SwapUp();
        TimeSpan dtAfterAttackEnd = new TimeSpan(DateTime.Now.Ticks);
        TimeSpan dtDiffAttackEnd = dtAfterAttackEnd - dtBeforeAttackEnd;
        if (dtDiffAttackEnd.TotalSeconds < 2)
        {
            yield return new WaitForSeconds((float)(2 - dtDiffAttackEnd.TotalSeconds));
        }
        ActivatePetPanels(true);
        isPlayersBuffed = false;
        isEnemyBuffed = false;
        // order attack 03. 普攻技
        if (IsPlayerAttackFirstAtPVP())
        {
            AttackTurnPlayerNoWait();
            // Check verdict state after player every pet's attack.
            if (checkVerdict())
            {
                yield break;
            }
        }
        else
        {
            AttackTurnEnemyNoWait(true);
            // Check verdict state after enemy every pet's attack.
            if (checkVerdict())
            {
                yield break;
            }
        }

        // Displaying attack ended.
        AttackEndUI();
        if (_gameEnd)
        {
            if (isAllEnemyDead(true) && isAllPlayerDead(true))
            {
                if (IsPVPBattle)
                {
                    StartCoroutine(GameOverAtPVP());
                }
                else
                {
                    _battlePanel.DisableClickEvent();
                    StartCoroutine(GameClear());
                }
            }
            yield break;
        }
        // order attack 04. 反擊技
        while (_counterAttack != null)
        {
            yield return StartCoroutine(_counterAttack);
        }
        _counterAttack = null;
        // order attack 05. 回復技
        yield return StartCoroutine(PerformPassiveSkillAfterEachPet());
        yield return StartCoroutine(PerformTeamTypeRoundEnd());
        yield return null;
        if (IsPVPBattle)
        {
            currentMode.PlayerEndTurn();
            currentMode.EnemyEndTurn();
            checkEnemyFirstPlay();
        }
        else
        {
            // Passes false, unlike AttackFlow. Quick mode also skips decreaseRoundLimitTurn, so
            // the round limit does not count down here.
            executeChargingPlayerPetsAttack(false);
        }
        yield return 0;
    }

    private bool IsPlayerAttackFirstAtPVP()
    {
        // Despite the Max names these are sums of speed over every entry in the lists; a null
        // entry throws here. Ties go to the player.
        float playerMaxSpeed = _playerPets.Sum(x => x.GetAbility().speed);
        float enemyMaxSpeed = _enemyPets.Sum(x => x.GetAbility().speed);
        var deathMatchInfo = _currentBattle.deathMatchInfo;
        if (IsDeathMatch && _currentBattle.deathMatchInfo != null)
        {
            // Death-match types below 5 always let the player go first. Above that, with no
            // earlier challenge result, the better rank decides. Otherwise the player goes first
            // only after losing the first recorded challenge.
            if ((int)deathMatchInfo.deathMatchType < 5)
            {
                return true;
            }
            if (deathMatchInfo.challengeResult.Count == 0)
            {
                return deathMatchInfo.playerRank > deathMatchInfo.enemyRank;
            }
            else
            {
                return !deathMatchInfo.challengeResult[0].isWin;
            }
        }
        else
        {
            return playerMaxSpeed >= enemyMaxSpeed;
        }
    }

    /// <summary>
    /// The Function of Logic 整個攻擊飛的流程判斷
    /// </summary>
    /// <returns></returns>
    protected IEnumerator AttackFlow()
    {
        float dmgOnEnemy = 0f;
        // order attack 01. 先攻技
        foreach (Pet pet in GetPlayerTeam())
        {
            pet.OnTeamStartAttack();
        }
        foreach (Pet pet in GetEnemyTeam())
        {
            pet.OnTeamStartAttack();
        }
        AttackStartUI();
        // order attack 02. 共鳴技
        foreach (Pet pet in GetPlayerTeam())
        {
            pet.DamageReportOnTeamHit = 0;
            pet.PreDamageCounterOnTeamHit = 0;
            pet.OnTeamAttackHit();
            dmgOnEnemy = pet.DamageReportOnTeamHit;
            foreach (Pet enemy in GetEnemyTeam())
            {
                enemy.DamageReportOnTeamHit = 0;
                enemy.PreDamageCounterOnTeamHit = 0;
                enemy.OnTeamAttackHit();
                pet.DamageReportOnTeamHit += GetTakeDamageChance(enemy);
            }
            dmgOnEnemy /= (float)GetEnemyTeam().Count();
            foreach (Pet enemy in GetEnemyTeam())
            {
                enemy.DamageReportOnTeamHit += dmgOnEnemy;
            }
        }
        AttackEndUI();
        // Recover board. 場地回復
        yield return 0;
        TimeSpan dtBeforeAttackEnd = new TimeSpan(DateTime.Now.Ticks);
        List<Block> preBlocks = new List<Block>();
        HashSet<UISprite> preBlocksRan = new HashSet<UISprite>();
        foreach (Block b in blocks.Tiles())
        {
            if (b == null || !b.IsEnabled || preBlocksRan.Contains(b._sprite)) continue;
            preBlocks.Add(b);
            preBlocksRan.Add(b._sprite);
            int ran = _arcR.Next(12) + 1;
            BlockType t = GameDataManager.BlockTypeForInt(ran);
            b.SetSpriteAsBlock(t);
        }
        foreach (Block b in preBlocks)
        {
            b.RefreshContents();
        }
        SwapUp();
        TimeSpan dtAfterAttackEnd = new TimeSpan(DateTime.Now.Ticks);
        TimeSpan dtDiffAttackEnd = dtAfterAttackEnd - dtBeforeAttackEnd;
        if (dtDiffAttackEnd.TotalSeconds < 2)
        {
            yield return new WaitForSeconds((float)(2 - dtDiffAttackEnd.TotalSeconds));
        }
        ActivatePetPanels(true);
        isPlayersBuffed = false;
        isEnemyBuffed = false;
        // order attack 03. 普攻技
        if (Mode.randMap.Next(2) > 0)
        {
            // A verdict is checked after each side, so the second side never attacks once the
            // battle is decided.
            yield return StartCoroutine(AttackTurnPlayer());
            // Check verdict state after player every pet's attack.
            if (checkVerdict())
            {
                yield break;
            }
            yield return StartCoroutine(AttackTurnEnemy());
            // Check verdict state after enemy every pet's attack.
            if (checkVerdict())
            {
                yield break;
            }
        }
        else
        {
            yield return StartCoroutine(AttackTurnEnemy());
            // Check verdict state after enemy every pet's attack.
            if (checkVerdict())
            {
                yield break;
            }
            yield return StartCoroutine(AttackTurnPlayer());
            // Check verdict state after player every pet's attack.
            if (checkVerdict())
            {
                yield break;
            }
        }

        // Displaying attack ended.
        AttackEndUI();
        // Both teams wiped out at once ends the game here, as a PVP loss or a stage clear. Any
        // other end returns with no scene change, since checkVerdict has already handled it.
        if (_gameEnd)
        {
            if (isAllEnemyDead(true) && isAllPlayerDead(true))
            {
                if (IsPVPBattle)
                {
                    StartCoroutine(GameOverAtPVP());
                }
                else
                {
                    _battlePanel.DisableClickEvent();
                    StartCoroutine(GameClear());
                }
            }
            yield break;
        }

        // order attack 04. 反擊技
        while (_counterAttack != null)
        {
            yield return StartCoroutine(_counterAttack);
        }
        _counterAttack = null;
        // order attack 05. 回復技
        yield return StartCoroutine(PerformPassiveSkillAfterEachPet());
        yield return StartCoroutine(PerformTeamTypeRoundEnd());
        // Counts the round limit down only after counters and round-end passives, so effects in
        // the last allowed round still apply.
        decreaseRoundLimitTurn();
        yield return null;
        if (IsPVPBattle)
        {
            currentMode.PlayerEndTurn();
            currentMode.EnemyEndTurn();
            checkEnemyFirstPlay();
        }
        else
        {
            executeChargingPlayerPetsAttack();
        }
        yield return 0;
    }

    public virtual void AttackStartUI() { }
    public virtual void AttackEndUI() { }

    // Whether each side's round buffs have been given this round; a new attack flow clears both.
    protected bool isPlayersBuffed;
    protected bool isEnemyBuffed;

    // A counter attack queued during the attacks (order 04), run before the recovery step.
    protected IEnumerator _counterAttack;

    /// <summary>
    /// A pet asks whether it may go back to idle after a hit or a move: only while it is alive and
    /// not casting its skill.
    /// </summary>
    protected bool PetShouldResumeIdlePlay(Pet sender)
    {
        return sender != null && sender.IsAlive() && !sender.IsSkillPlaying;
    }

    /// <summary>
    /// A pet's death animation is over. Once every enemy is gone this is noted for the move.
    /// </summary>
    protected void WillDie(Pet sender)
    {
        if (sender != null && sender.IsEnemy && !checkAllEnemyDead && isAllEnemyDead(true))
        {
            checkAllEnemyDead = true;
            allEnemyDead = true;
        }
    }

    /// <summary>
    /// Before the next wave plays: the living enemies are shown and pick their targets.
    /// </summary>
    protected virtual void PrepareEnemyPetsOnFinishedWorking()
    {
        foreach (Pet pet in _enemyPets)
        {
            if (pet == null || !pet.IsAlive())
            {
                continue;
            }
            pet.gameObject.SetActive(true);
            pet.RenewTargets(8);
        }
    }

    /// <summary>
    /// The player cannot act while the enemy attacks first.
    /// </summary>
    protected void DisableAttackButton()
    {
        if (ui == null)
        {
            return;
        }
        if (ui.btnAuto != null) ui.btnAuto.Disable(true);
        if (ui.btnSemiAuto != null) ui.btnSemiAuto.Disable(true);
        if (ui.btnPass != null) ui.btnPass.Disable(true);
    }

    /// <summary>
    /// The enemy moves first: after the delay the attack flow starts with the enemy's charge.
    /// </summary>
    protected IEnumerator CollectingEnemyPetsAttack(float delay)
    {
        yield return new WaitForSeconds(delay);
        GoAttack();
    }

    /// <summary>
    /// The share of an enemy's team-hit damage that gets through: its damage times the chance
    /// that the enemy's hit is not blocked (no random draw, so the attack order stays the same).
    /// </summary>
    protected float GetTakeDamageChance(Pet enemy)
    {
        float blockRate = Mathf.Clamp(enemy.Ability.blockRate, 0f, 100f);
        return enemy.DamageReportOnTeamHit * (100f - blockRate) / 100f;
    }

    /// <summary>
    /// The refreshed board is shown again with its playable blocks marked.
    /// </summary>
    protected void SwapUp()
    {
        displayAvailableBlocks();
    }

    /// <summary>
    /// Checks after one side's attacks whether the battle is decided. One side down ends it here
    /// (PVP result, loss or clear) and returns true. Both sides down only marks the end and returns
    /// false: the attack flow then ends it itself.
    /// </summary>
    protected bool checkVerdict()
    {
        if (_gameEnd)
        {
            return true;
        }
        bool enemyDead = isAllEnemyDead(true);
        bool playerDead = currentMode.IsPlayerDead || isAllPlayerDead(true);
        if (!enemyDead && !playerDead)
        {
            return false;
        }
        _gameEnd = true;
        if (enemyDead && playerDead)
        {
            return false;
        }
        AttackEndUI();
        if (IsPVPBattle)
        {
            StartCoroutine(GameOverAtPVP());
        }
        else if (playerDead)
        {
            StartCoroutine(GameOver(SocketReason.LoseDeath, currentMode.HasEaster));
        }
        else
        {
            if (_battlePanel != null)
            {
                _battlePanel.DisableClickEvent();
            }
            StartCoroutine(GameClear());
        }
        return true;
    }

    /// <summary>
    /// A PVP battle is over: after a second the result is reported, a win when the player is
    /// alive with more HP than the enemy within the round limit.
    /// </summary>
    protected IEnumerator GameOverAtPVP()
    {
        _gameEnd = true;
        if (!m_IsQuickPVPMode)
        {
            yield return new WaitForSeconds(1f);
        }
        _gameWin = currentMode.GetPlayerHP() > 0 && currentMode.GetPlayerHP() > currentMode.GetEnemyHP() && !currentMode.IsOverRoundLimit();
        if (_gameWin)
        {
            battleEnd(afterBattleWin);
        }
        else
        {
            battleEnd(afterGameLost);
        }
    }

    /// <summary>
    /// Recovery step (order 05): each pet in battle, one after another, runs its passive skills.
    /// </summary>
    protected IEnumerator PerformPassiveSkillAfterEachPet()
    {
        foreach (Pet pet in new List<Pet>(GetTeam(true, true, true)))
        {
            CheckPassiveSkills(new List<Pet> { pet });
            if (!m_IsQuickPVPMode)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// The team-wide end of the round: a fallen team may be brought back by its revive buffs.
    /// </summary>
    protected IEnumerator PerformTeamTypeRoundEnd()
    {
        if (m_IsQuickPVPMode)
        {
            AttackEndReviveNoWait();
        }
        else
        {
            yield return StartCoroutine(AttackEndRevive());
        }
    }

    /// <summary>
    /// In PVP the next round may open with the enemy: then the player's buttons stay off and the
    /// enemy attacks first.
    /// </summary>
    protected void checkEnemyFirstPlay()
    {
        if (_gameEnd || IsPlayerAttackFirstAtPVP())
        {
            return;
        }
        DisableAttackButton();
        StartCoroutine(CollectingEnemyPetsAttack(0.5f));
    }

    /// <summary>
    /// Starts the next charge of the player's pets. With fireEnemyBlocks the enemy's turret blocks
    /// fire first (they charge themselves once none is ready); quick play charges at once.
    /// </summary>
    protected void executeChargingPlayerPetsAttack(bool fireEnemyBlocks = true)
    {
        if (fireEnemyBlocks)
        {
            checkEnemyBlocks();
        }
        else
        {
            chargePlayerPetsAttack();
            StartCoroutine(OnFinishedChargingPlayerPetsAttack(0f, (int)Mode.round));
        }
    }

    /// <summary>
    /// One more round is used up, counted against the round limit and shown.
    /// </summary>
    protected void decreaseRoundLimitTurn()
    {
        Mode.round++;
        Mode.roundTotal++;
        Mode.StepRound();
    }

    private void AttackTurnPlayerNoWait()
    {
        Pet pet = null;
        int i = 0;
        while (i >= 0 && i < _playerPets.Count)
        {
            if (_gameEnd || currentMode.IsPlayerDead) break;
            if (IsPVP && isAllEnemyDead(true)) break;
            pet = _playerPets[i];
            if (pet != null)
            {
                var battleLogLine = AttackTurnLogStart(pet);
                battleLog.Add(battleLogLine);
                battleLogLine["action"] = new JSONData("normal");
                AttackTurnNormalNoWait(pet);
                Mode.actionTotal++;
                AttackTurnLogEnd(battleLogLine);
            }
            i++;
        }
    }

    // Repeat kept out of the build: the kept copy of AttackTurnPlayer is in CoreGameSystem_BattleFlow.cs.
#if REPEAT_KEPT_OUT
    /// <summary>
    /// 模擬玩家攻擊一次流程
    /// </summary>
    /// <returns></returns>
    private IEnumerator AttackTurnPlayer()
    {
        Pet pet = null;
        int i = 0;
        while (i >= 0 && i < _playerPets.Count)
        {
            if (_gameEnd || currentMode.IsPlayerDead) break;
            if (IsPVP && isAllEnemyDead(true)) break;
            pet = _playerPets[i];
            if (pet != null)
            {
                var battleLogLine = AttackTurnLogStart(pet);
                battleLog.Add(battleLogLine);
                battleLogLine["action"] = new JSONData("normal");
                yield return StartCoroutine(AttackTurnNormal(pet));
                Mode.actionTotal++;
                AttackTurnLogEnd(battleLogLine);
            }
            i++;
        }
    }
#endif
}
