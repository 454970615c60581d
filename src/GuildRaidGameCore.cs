/*
 * Runs the guild raid boss battle on top of the co-op link match, overriding its hooks to use
 * shared boss waves from CoopBossSocket, apply raid buffs from modeGuildBoss to turns, damage and
 * healing, and report boss damage and heal events. Damage and heal on enemies is logged by enemy
 * index, and the round-end log is sent at each round end, on wave change and on game clear. The
 * socket lifecycle is guild-specific: pausing, resuming, lost packages and leaving single play can
 * drop, rejoin or abandon the shared session. The battle-end request is tagged as a guild battle
 * and counts the human players still in the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using UnityEngine;

public class GuildRaidGameCore : Coop_LinkMatch
{
    protected override void SetGameMode()
    {
        this.currentMode = this.modeLinkGame = this.modeGuildBoss;
    }

    /// <summary>
    /// Marks the global socket as in a guild battle before the base setup runs, then empties the
    /// battle chat channel once setup finishes.
    /// </summary>
    protected override IEnumerator Start()
    {
        GlobalSocket.State = SocketState.InBattleGuild;
        yield return StartCoroutine(base.Start());
        ChatSocket.Instance[ChatSocket.ChatType.Battle].Clear();
        yield break;
    }

    /// <summary>
    /// Skips every fully dead wave, leaving waveNum at the index of the wave now loaded and
    /// Mode.wave one past it. If that clears all waves, the clear sequence starts and false is
    /// returned without consulting the base check.
    /// </summary>
    protected override bool checkWaveEnemyAlive(ref int waveNum, ref global::GameEngine_Battle.BattleWave wave)
    {
        while (wave.IsAllDead() && Mode.wave < _waves.Count)
        {
            waveNum = Mode.wave;
            Mode.wave++;
            wave = _waves[waveNum];
        }
        if (Mode.IsAllWaveClear())
        {
            StartCoroutine(GameClear(false));
            return false;
        }
        return base.checkWaveEnemyAlive(ref waveNum, ref wave);
    }

    /// <summary>
    /// A pet at zero or negative HP counts as dead here without asking the base check.
    /// </summary>
    protected override bool checkPetAlive(GameEngine_Pet.PetSerializedData_v2 petData)
    {
        if (petData.CurrentHP <= 0)
        {
            return false;
        }
        return base.checkPetAlive(petData);
    }

    protected override void SetWaveFromData()
    {
        // Waves are taken from the boss socket's list rather than built from local battle data.
        _waves = CoopBossSocket.Instance.waves;
    }

    /// <summary>
    /// The base turn countdown runs only when no RaidFreeze.Attack buff is active; one such buff is
    /// enough to skip it.
    /// </summary>
    protected internal override void decreaseTurn()
    {
        bool cant_decrease_enemy_turn = true;
        var buffs = this.modeGuildBoss.GetRaidBuffs<RaidFreeze>();
        foreach (RaidFreeze b in buffs)
        {
            if (b is RaidFreeze.Attack)
            {
                cant_decrease_enemy_turn = false;
                break;
            }
        }
        if (cant_decrease_enemy_turn)
            base.decreaseTurn();
    }

    /// <summary>
    /// Same rule as decreaseTurn, but keyed on RaidFreeze.Skill buffs and the enemy skill
    /// countdown.
    /// </summary>
    internal override void descreaseEnemyPetsSkillTurn()
    {
        bool cant_decrease_enemy_skill = true;
        var buffs = this.modeGuildBoss.GetRaidBuffs<RaidFreeze>();
        foreach (RaidFreeze b in buffs)
        {
            if (b is RaidFreeze.Skill)
            {
                cant_decrease_enemy_skill = false;
                break;
            }
        }
        if (cant_decrease_enemy_skill)
            base.descreaseEnemyPetsSkillTurn();
    }

    protected override void roundEnd(int roundNumber)
    {
        base.roundEnd(roundNumber);
        sendRoundEndLogData();
    }

    protected override void hpStatusCheck()
    {
        base.hpStatusCheck();
        // Each call adds every Heart buff's extra on top of the current healExtraChance, so the
        // value accumulates across calls rather than being reset.
        var buffs = this.modeGuildBoss.GetRaidBuffs<RaidBlock.Heart>();
        foreach (RaidBlock.Heart heart in buffs)
        {
            blockBalancer.healExtraChance += heart.extra;
        }
    }

    /// <summary>
    /// Only positive damage goes through the base calculation; zero or negative values are passed
    /// on unchanged, but they are still logged and still added to the mission total.
    /// </summary>
    public override float damageOnPet(Pet attacker, Pet victim, float damage, bool couldSpread = true, bool log = true)
    {
        if (damage > 0f)
        {
            damage = base.damageOnPet(attacker, victim, damage, couldSpread, log);
        }
        if (victim.IsEnemy)
        {
            if (attacker != null && attacker.IsPlayer)
            {
                // Only player hits on enemies count toward the guild mission; the float is
                // truncated toward zero by the cast.
                this.modeGuildBoss.missionMarker.totalDamage += (long)damage;
            }
            if (log)
            {
                int index = this._enemyPets.IndexOf(victim);
                insertLog("damage", index, damage);
            }
        }
        return damage;
    }

    public override void healOnPet(float heal, Pet pet, bool withBuff = true, bool log = true)                                         
    {
        base.healOnPet(heal, pet, withBuff, log);
        if (pet.IsEnemy)
        {
            if (log)
            {
                int index = this._enemyPets.IndexOf(pet);
                insertLog("heal", index, heal);
            }
        }
    }

    /// <summary>
    /// The hit record is always dropped when calling the base. Positive reflect onto an enemy is
    /// also reported as boss damage.
    /// </summary>
    protected override void ReflectDamage(Pet pet, int reflect, BattleHitWriter.Attack hit = null)
    {
        base.ReflectDamage(pet, reflect, null);
        if (reflect > 0 && pet.IsEnemy)
        {
            Boss_Damage(new JSONNode[]
            {
                Boss_DamageJson(pet, reflect, false)
            });
        }
    }

    protected override string GetQuitGameMessage(bool hostQuit = false)
    {
        return Localization.Get("guild_raid_discon");
    }

    /// <summary>
    /// Not an iterator itself, so the round-end log is sent the moment this is called, before the
    /// base clear routine is run.
    /// </summary>
    internal override IEnumerator GameClear(bool force = false)
    {
        sendRoundEndLogData();
        return base.GameClear(force);
    }

    /// <summary>
    /// For the round-limit cause, the caller's callback is deferred until the player dismisses an
    /// alert shown after the server responds; other causes pass straight through.
    /// </summary>
    protected override void battleEnd(Action<JSONNode> callback, string cause = "")
    {
        if (cause != null && cause == "Over Round Limit")
        {
            Action<JSONNode> newCallback = delegate (JSONNode response)
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("overRoundLimit"), string.Empty, delegate ()
                {
                    if (callback != null)
                    {
                        callback(response);
                    }
                }, NGUIText.Alignment.Center, 0);
            };
            base.battleEnd(newCallback, cause);
            return;
        }
        base.battleEnd(callback, cause);
    }

    /// <summary>
    /// Adds the server countdown time, the co-op battle id and a single-play flag, then counts
    /// human players: uids starting with "BOT" are skipped, and the queue is ignored entirely if
    /// this client was kicked or switched to single play. The count never drops below 1, e.g. a
    /// queue of "p1", "BOT_a", "p2" gives "2", while a kicked client sends "1".
    /// </summary>
    protected override string setBattleEndApi(JSONNode postNode)
    {
        postNode["t"] = new JSONData(GameTime.Instance.ServerUnixForCountDown);

        postNode["battle_coop_id"] = _currentBattle.Meta.BattleCoopId;
        postNode["single_play"] = switchToSingle.ToString();
        List<string> uids = new List<string>();
        if (!isKickedMe && !switchToSingle)
        {
            foreach (string uid in coopQueue)
            {
                if (!uid.StartsWith("BOT"))
                {
                    uids.AddUnqiue(uid);
                }
            }
        }
        postNode["player_count"] = Mathf.Max(1, uids.Count).ToString();
        postNode.Add("is_guild_battle", "1");
        return APIPath.CoopBattleEnd.Replace("%BATTLE_COOP_ID%", _currentBattle.Meta.BattleCoopId);
    }

    /// <summary>
    /// On every wave after the first, the previous wave's damage log is adjusted and then sent
    /// before the base advances the wave.
    /// </summary>
    protected override IEnumerator NextWave()
    {
        if (Mode.wave > 0)
        {
            if (_damageLogProtectionData != null)
            {
                // Entries are matched to enemies by array position, which is also used as the key
                // into enemyMaxHP.
                JSONArray node = _damageLogProtectionData[Mode.wave - 1].AsArray;
                if (node != null)
                {
                    for (int i = 0; i < node.Count; i++)
                    {
                        if (this.enemyMaxHP.ContainsKey(i))
                        {
                            int damage = node[i]["damage"].AsInt;
                            int heal = node[i]["totalHeal"].AsInt;
                            int currentDamage = node[i]["totalDamage"].AsInt;
                            // Remaining HP plus one, floored at zero: max 1000, total damage 950,
                            // heal 20 gives 71. If the logged damage is only 60 it is raised to
                            // 71; a logged damage of 80 is left alone.
                            int protection = this.enemyMaxHP[i] - currentDamage + heal + 1;
                            if (protection < 0)
                            {
                                protection = 0;
                            }
                            if (protection > damage)
                            {
                                node[i]["damage"] = new JSONData(protection);
                            }
                        }

                    }
                }
            }

            this.sendRoundEndLogData();
        }
        return base.NextWave();
    }

    protected override bool checkPetMoveClear()
    {
        // The move phase ends once no moves remain, including when the remaining count is
        // negative.
        return this.MoveGetRemain() <= 0;
    }

    /// <summary>
    /// A non-player pet adds nothing to the list, so the overload is still called, with an empty
    /// array. Damage values are floored to whole numbers.
    /// </summary>
    public override void Boss_Damage(Pet pet)
    {
        List<JSONNode> list = new List<JSONNode>();
        foreach (KeyValuePair<Pet, DamageContainer> keyValuePair in pet.AttackOnTarget)
        {
            if (pet.IsPlayer)
            {
                list.Add(Boss_DamageJson(keyValuePair.Key, Mathf.FloorToInt(keyValuePair.Value.damage), false));
            }
        }
        Boss_Damage(list.ToArray());
    }

    protected override void GameModeExtraAbility(ref Pet pet)
    {
        // Attack is scaled by the mode's player HP max taken as a percentage, e.g. 150 gives atk ×
        // 1.5, before the base adjustments apply.
        pet.Ability.atk = pet.Ability.atk * (base.Mode.GetPlayerHPMax(false) / 100f);
        base.GameModeExtraAbility(ref pet);
    }

    protected override void TeamHPCalculate(Pet pet, ref float petHP, ref float petMaxHP, ref float teamHP, ref float teamMaxHP)
    {
        // Raises the pet's HP to at least 1 before the base adds it to the team totals.
        petHP = Mathf.Max(1f, pet.GetHP());
        base.TeamHPCalculate(pet, ref petHP, ref petMaxHP, ref teamHP, ref teamMaxHP);
    }

    protected override void GuildRaidSendDamage(Pet sender)
    {
        if (sender.IsPlayer)
        {
            Boss_Damage(sender);
        }
    }

    /// <summary>
    /// Heal events on enemies are reported through the boss damage channel only when logging is on;
    /// isHeal marks the entry as a heal.
    /// </summary>
    protected override void GuildRaidEnemyHeal(Pet target, float heal, bool log, bool isHeal = false)
    {
        if (target.IsEnemy)
        {
            if (log)
            {
                Boss_Damage(new JSONNode[]
                {
                    Boss_DamageJson(target, Mathf.FloorToInt(heal), isHeal)
                });
            }
        }
    }

    protected override void SendBattleSocket()
    {
        if (hasSocket)
        {
            // The end signal carries an empty JSON object; it is only emitted when a socket
            // exists.
            JSONNode node = JSONNode.Parse("{}");
            GlobalSocket.Socket.Emit("boss_battle_end", node);
        }
    }

    /// <summary>
    /// Each RaidAbility.Attack buff computes its addon from the unmodified damage, since the sum is
    /// added only after the loop; the addon depends on the pet's clan id and property.
    /// </summary>
    protected override void GuildBuffTurnCalculate(ref float buffedDamage, Pet pet)
    {
        if (pet.IsPlayer)
        {
            BattleMode_GuildBoss mode = modeGuildBoss;
            float raidAbilityBoost = 0f;
            var buffs = mode.GetRaidBuffs<RaidAbility>();
            foreach (RaidAbility a in buffs)
            {
                if (a is RaidAbility.Attack)
                {
                    raidAbilityBoost += a.GetAddon(buffedDamage, pet.GetClan(true).ID, (int)pet.GetProperty(true));
                }
            }
            buffedDamage += raidAbilityBoost;
        }
    }

    /// <summary>
    /// Appends one delta per buff rather than applying it: positive entries for player attackers
    /// with Up buffs, negative entries for Down buffs when a player is hit. Both can apply to the
    /// same hit.
    /// </summary>
    protected override void GuildBuffDamageCalculate(ref List<float> buffedDamage, Pet sender, Pet target, float oriDamage, BlockType blockType)
    {
        if (sender.IsPlayer)
        {
            var damageUp = modeGuildBoss.GetRaidBuffs<RaidDamage.Up>();
            foreach (RaidDamage.Up buff in damageUp)
            {
                float enhanced = buff.GetDelta(oriDamage, blockType);
                buffedDamage.Add(enhanced);
            }
        }
        if (target.IsPlayer)
        {
            var damageDown = modeGuildBoss.GetRaidBuffs<RaidDamage.Down>();
            foreach (RaidDamage.Down buff in damageDown)
            {
                float enhanced = buff.GetDelta(oriDamage, blockType);
                buffedDamage.Add(-enhanced);
            }
        }
    }

    protected override void SetupRestorePageID()
    {
        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.GuildBoss;
    }

    public override void CheckGuildMission()
    {
        // The mission progress marker is sent before the base mission check runs.
        modeGuildBoss.missionMarker.SendComplete();
        base.CheckGuildMission();
    }

    public override IEnumerator OnNewPlayerJoined(JSONObject json)
    {
        if (json["total_user"] != null)
        {
            // The raid UI member count follows the server's total_user value whenever it is
            // present.
            modeGuildBoss.raidUi.memberCount.text = json["total_user"].ToString();
        }
        yield return StartCoroutine(base.OnNewPlayerJoined(json));
        yield break;
    }

    /// <summary>
    /// Registers the global socket with slient cleared if needed; cached boss damage is applied
    /// only while the game is playing.
    /// </summary>
    public override void DamageFromSocket()
    {
        GlobalSocket instance = GlobalSocket.Instance;
        if (!instance.isRegistered)
        {
            instance.slient = false;
            instance.Register();
        }
        if (_gameState == GameState.GAME_PLAYING)
        {
            BossDamageFromCache();
        }
    }

    /// <summary>
    /// Any disconnect before the game ends forces a quit; the me flag is not used.
    /// </summary>
    public override void Disconnect(bool me = true, bool hostQuit = false)
    {
        if (!_gameEnd)
        {
            ForceQuitGame(hostQuit, true);
        }
    }

    /// <summary>
    /// A joined client drops its socket and rejoins the guild session before the base switch runs.
    /// </summary>
    protected override IEnumerator SwitchSingle(bool slient)
    {
        if (isJoined)
        {
            DestroySocketImmediate();
            yield return StartCoroutine(GuildReJoin());
        }
        yield return StartCoroutine(base.SwitchSingle(slient));
        yield break;
    }

    /// <summary>
    /// After the base rejoin, the socket is rejoined under a loading indicator unless the game has
    /// already ended.
    /// </summary>
    public override IEnumerator GuildReJoin()
    {
        yield return StartCoroutine(base.GuildReJoin());
        if (!_gameEnd)
        {
            Utility.showLoadingIndicator(false, 0f);
            yield return StartCoroutine(SocketReJoin(1));
            Utility.hideHalfLoadingIndicator();
        }
        yield break;
    }

    /// <summary>
    /// On resume, a timed-out raid quits the game; otherwise the socket is destroyed at once.
    /// </summary>
    public override void GuildRaidPauseApp(bool pause)
    {
        base.GuildRaidPauseApp(pause);
        if (!pause)
        {
            if (modeGuildBoss.CheckTimeout())
            {
                TimeoutQuitGame();
            }
            else
            {
                DestroySocketImmediate();
            }
        }
    }

    public override void GuildCheckPackageLost(int targetPackage, int recivePackage)
    {
        // Falls back to single play when the received count lags the target by more than the
        // configured limit, e.g. a limit of 5 with 20 expected and 14 received gives 6 and
        // switches.
        if (targetPackage - recivePackage > Config.Data.coopLostToSingle)
        {
            SwitchToCoopSingle(false);
        }
    }

    public override string GetDisconnectMessage()
    {
        return Localization.Get("guild_raid_discon");
    }

    /// <summary>
    /// Waits frame by frame until any open message box is gone, then ends the game with the
    /// not-synced reason.
    /// </summary>
    public override IEnumerator WaveDataNotSync()
    {
        while (showMsgBox != null)
        {
            yield return null;
        }
        yield return StartCoroutine(GameOver(SocketReason.GuildNotSync, false, false));
        yield break;
    }
}
