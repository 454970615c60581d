/*
 * Reads one battle round from JSON into per-topic readers and checks that the reported results add
 * up. Read copies the basic fields, passes the PvP flag to each child reader before each one reads
 * its subnode, and collects per-move combo multipliers and keep-combo flags. Validation records
 * pet HP by serial, recomputes player pets' charge from destroyed blocks, then replays traps,
 * heals, hits and reflects to compare expected and reported team HP. All failures are OR-ed into
 * one error code. ValidateDamage reads the pets and charger maps filled before it, so that order
 * is required.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class BattleRoundReader : BattleReader
{
    // 进入戰鬥
    public String build = String.Empty;
    public String user = String.Empty;
    public String battle = String.Empty;
    public int wave;
    public int move;
    public int round;

    /// <summary>
    /// isPlayer is set here because BattleTeamReader.Read copies it onto every pet it creates.
    /// </summary>
    public BattleTeamReader player = new BattleTeamReader() { isPlayer = true };
    public BattleTeamReader enemy = new BattleTeamReader() { isPlayer = false };

    // 技能觸發
    public BattleSkillReader skill = new BattleSkillReader();

    // 符石消除
    public BattleBlocksReader blocks = new BattleBlocksReader();
    public BattleComboReader combo = new BattleComboReader();

    // 寵物攻擊
    public BattleHitReader hits = new BattleHitReader();

    // 寵物治療
    public BattleHealReader heal = new BattleHealReader();

    public BattleTrapsReader traps = new BattleTrapsReader();

    // get combo multipler
    public Dictionary<String, Single> roundExtraComboMuliplier = new Dictionary<string, float>();
    /// <summary>
    /// Both maps use the same keys as blocks.round, and ValidateChargeDamage looks them up by those
    /// keys.
    /// </summary>
    public Dictionary<String, Boolean> roundIsKeepCombo = new Dictionary<string, bool>();

    //enemy record support.
    private Dictionary<String, PetData> pets = new Dictionary<String, PetData>();
    private class PetData
    {
        public Boolean isPlayer;
        public Int32 p;       //屬性
        public Int32 c;       //職業
        public Single max;
        public Single hpBefore;
        public Single hpAfter;
    }
    //for pet defesne after charged
    private Dictionary<String, PetCharger> charger = new Dictionary<String, PetCharger>();
    private class PetCharger
    {
        public Boolean isPlayer;
        public BattlePetReader before;
        public BattlePetReader after;
        public Single charged;
    }

    public override void Read(JSONNode node)
    {
        // 可以直接整筆讀入也可以拆開
        base.Read(node);

        // basic
        if (node["build"] != null) { build = node["build"]; }
        if (node["user"] != null) { user = node["user"]; }
        if (node["battle"] != null) { battle = node["battle"]; }
        if (node["isPVP"] != null) { isPvp = node["isPVP"].AsBool; }

        if (node["wave"] != null) { wave = node["wave"].AsInt; }
        if (node["move"] != null) { move = node["move"].AsInt; }
        if (node["round"] != null) { round = node["round"].AsInt; }

        // player
        player.isPvp = isPvp;
        enemy.isPvp = isPvp;
        blocks.isPvp = isPvp;
        combo.isPvp = isPvp;
        traps.isPvp = isPvp;
        skill.isPvp = isPvp;
        hits.isPvp = isPvp;
        heal.isPvp = isPvp;
        // Player 輸入
        player.Read(node["player"]);
        // Enemy 輸入
        enemy.Read(node["enemy"]);
        // 符石權限給-> Player 
        blocks.Read(node["blocks"]);
        // 符石權限給-> Player 
        combo.Read(node["combo"]);
        traps.Read(node["traps"]);
        // 技能 ->player or enemy
        skill.Read(node["skill"]);
        // 攻擊輸入 -> Player or Enemy
        hits.Read(node["hits"]);
        // 寵物治療-> Player or Enemy
        heal.Read(node["heal"]);

        //extraComboMultiplier
        if (node["extraComboMultiplier"] != null)
        {
            // Each array element is an object of key-to-string pairs. Values that fail
            // float.TryParse become 0, and a later element with the same key overwrites an earlier
            // one, e.g. [{"0":"0.5"},{"1":"x"}] gives "0"→0.5 and "1"→0.
            JSONArray ja = node["extraComboMultiplier"].AsArray;
            foreach (JSONNode jn in ja)
            {
                foreach (var item in jn.JSONDict)
                {
                    string key = item.Key;
                    string val = item.Value;
                    float fval = 0f;
                    float.TryParse(val, out fval);
                    roundExtraComboMuliplier[key] = fval;
                }
            }
        }
        //keepCombo
        if (node["keepCombo"] != null)
        {
            // Parsed like the multipliers: only strings that bool.TryParse reads as true store
            // true, and anything else stores false.
            JSONArray ja = node["keepCombo"].AsArray;
            foreach (JSONNode jn in ja)
            {
                foreach (var item in jn.JSONDict)
                {
                    string key = item.Key;
                    string val = item.Value;
                    bool flag = false;
                    bool.TryParse(val, out flag);
                    roundIsKeepCombo[key] = flag;
                }
            }
        }
    }

    public override BattleValidation.ErrorCode Validation()
    {
        BattleValidation.ErrorCode errorCode = BattleValidation.ErrorCode.Passed;

        // 先把自己的東西檢查一次
        errorCode |= base.Validation();

        // hpSum is the floored total of the after pets' current HP, so a side whose after pets are
        // all at 0 HP, or absent, skips its team validation.
        if (player.hpSum.hp > 0)
        {
            errorCode |= player.Validation();
        }
        if (enemy.hpSum.hp > 0)
        {
            errorCode |= enemy.Validation();
        }

        //==================records for enemy==================
        foreach (BattlePetReader bpr in Extensions.ForEach<BattlePetReader>(player.before, enemy.before))
        {
            // Assigning by indexer overwrites any entry with the same serial, so a repeated serial
            // keeps the last pet seen.
            this.pets[bpr.serial] = new PetData()
            {
                isPlayer = bpr.isPlayer,
                p = bpr.p,
                c = bpr.c,
                max = bpr.@base.hp,
                hpBefore = bpr.curr.hp
            };
        }
        // Pets found only in the after lists get no record. A pet found only before keeps hpAfter
        // at 0.
        foreach (BattlePetReader bpr in Extensions.ForEach<BattlePetReader>(player.after, enemy.after))
        {
            if (pets.ContainsKey(bpr.serial))
                pets[bpr.serial].hpAfter = bpr.curr.hp;
        }
        //check charger damage...
        errorCode |= this.ValidateChargeDamage();

        // 各個攻擊確認，傷害計算，以及死亡判定
        errorCode |= this.ValidateDamage();

        return errorCode;
    }

    private BattleValidation.ErrorCode ValidateChargeDamage()
    {
        BattleValidation.ErrorCode errorCode = BattleValidation.ErrorCode.Passed;

        var move = this.blocks.round;

        #region records
        foreach (BattlePetReader bpr in Extensions.ForEach<BattlePetReader>(player.before, enemy.before))
        {
            this.charger[bpr.serial] = new PetCharger()
            {
                isPlayer = bpr.isPlayer,
                before = bpr
            };
        }
        foreach (BattlePetReader bpr in Extensions.ForEach<BattlePetReader>(player.after, enemy.after))
        {
            if (charger.ContainsKey(bpr.serial))
                charger[bpr.serial].after = bpr;
        }
        #endregion

        // Only pets present both before and after are checked. The starting charge is last.atk,
        // which is replaced per move by after.roundAttackData when that move has an entry.
        foreach (var kv in charger)
        {
            if (kv.Value.before != null && kv.Value.after != null)
            {
                var bf = kv.Value.before;

                var charge = bf.last.atk;
                Single oldDmg = 0f;

                if (kv.Value.isPlayer)
                {
                    // The accepted elements select which colour counts add to lit for each
                    // destroyed set.
                    var red = bf.accept.Contains(Element.Red);
                    var blu = bf.accept.Contains(Element.Blue);
                    var gre = bf.accept.Contains(Element.Green);
                    var yel = bf.accept.Contains(Element.Yellow);

                    var turn = 0;

                    foreach (var kvs in move)
                    {
                        var total = kvs.Value;
                        // count holds the combo number of each set in the move. One set gives [1];
                        // three sets give [2,3,4], and then the last becomes 3, so [2,3,3].
                        var count = new int[total.Count];


                        if (count.Length == 1)
                        {
                            count[0] = 1;
                        }
                        else if (count.Length > 0)
                        {
                            for (var i = 0; i < count.Length; i++)
                            {
                                count[i] = i + 2;
                            }
                            count[count.Length - 1] = count.Length;
                        }

                        // With keep-combo on for this move, every combo number is raised by the
                        // set count of the move keyed by the previous loop position, e.g. two sets
                        // there turn [2,3,3] into [4,5,5]. turn counts loop iterations, not key
                        // values.
                        if (roundIsKeepCombo.ContainsKey(kvs.Key) && roundIsKeepCombo[kvs.Key])
                        {
                            var prevTurn = turn - 1;
                            if (prevTurn >= 0)
                            {
                                var prevTurnKey = prevTurn.ToString();
                                if (move.ContainsKey(prevTurnKey))
                                {
                                    List<BattleBlocksReader.BlocksReader> prevTotals = move[prevTurnKey];
                                    for (int i = 0; i < count.Length; i++)
                                    {
                                        count[i] += prevTotals.Count;
                                    }
                                }
                            }
                        }

                        if (kv.Value.after.roundAttackData.ContainsKey(kvs.Key))
                            charge = kv.Value.after.roundAttackData[kvs.Key];


                        for (var i = 0; i < total.Count; i++)
                        {
                            var lit = 0;
                            var arg = total[i];

                            BlockCounter.CountSet record = arg.record;
                            if (red) lit += record.r;
                            if (blu) lit += record.b;
                            if (gre) lit += record.g;
                            if (yel) lit += record.y;

                            if (lit > 0)
                            {
                                float increase = 0f;
                                float boost = charge;

                                // A pet whose p equals 5 has its charge scaled by
                                // ECoreGame.DARK_PET_DAMAGE_FACTOR before the formula.
                                if (bf.p == 5) boost *= ECoreGame.DARK_PET_DAMAGE_FACTOR;

                                float currMuiltipler = 0f;
                                if (roundExtraComboMuliplier.ContainsKey(kvs.Key))
                                {
                                    currMuiltipler = roundExtraComboMuliplier[kvs.Key];
                                }
                                // The multiplier is the configured base plus this move's extra
                                // multiplier, or plus 0 when the move has none.
                                var comboMultipliler = Config.comboDamageMultiple + currMuiltipler;

                                // The formula takes the matched block count, the scaled charge,
                                // this set's combo number and the multiplier. The results add up
                                // over all sets and moves into oldDmg.
                                boost = BattleFormula.CalculatePetDamage(lit, boost, count[i], comboMultipliler);
                                increase += boost;


                                oldDmg += increase;
                            }

                            var burst = false;
                            burst |= record.line > 0;
                            burst |= record.bomb > 0;
                            burst |= record.thunder > 0;

                            // A line, bomb or thunder count in the final set of a move sets
                            // ComboError.
                            if (burst && i >= total.Count - 1)
                            {
                                errorCode |= BattleValidation.ErrorCode.ComboError;
                            }
                        }

                        turn++;
                    }
                }
                else
                {
                    // Non-player pets are not recomputed; their reported after.charged is taken as
                    // the charge.
                    oldDmg = kv.Value.after.charged;
                }

                kv.Value.charged = oldDmg;

                // The stored value is compared with the reported after.charged through
                // Utility.Between, with 2 as the third argument. A mismatch sets ChargeError.
                if (!Utility.Between(kv.Value.charged, kv.Value.after.charged, 2))
                    errorCode |= BattleValidation.ErrorCode.ChargeError;
            }
        }
        return errorCode;
    }

    private BattleValidation.ErrorCode ValidateDamage()
    {

        BattleValidation.ErrorCode errorCode = BattleValidation.ErrorCode.Passed;

        // 從結果算初始
        Single playerHp = player.hpLast.hp;
        Single enemyHp = enemy.hpLast.hp;

        #region pets damage
        foreach (var kv in traps.dict)
        {
            foreach (var dmg in kv.Value.list)
            {
                playerHp -= dmg;
            }
        }

        foreach (var v in heal.player)
        {
            playerHp += v;
        }

        //暫時解決 塞傷害的bug
        if (playerHp.CompareTo(player.hpCurr.max) > 0)
            playerHp = player.hpCurr.max;

        // left tracks each pet's HP from hpBefore. In PVE, enemy HP is later rebuilt from it.
        var left = new Dictionary<String, Single>();
        foreach (var kv in pets) { left[kv.Key] = kv.Value.hpBefore; }

        // 加總傷害
        var attack = (Action<string, float>)((id, hp) =>
        {
            var isPlayer = this.pets[id].isPlayer;
            // A player-side target lowers playerHp, and in PvP an enemy target lowers enemyHp
            // directly. In PVE an enemy pet loses at most what it has left, e.g. 50 damage to a
            // pet with 30 left takes 30 and leaves 0.
            var part = (!isPvp && !isPlayer) ? Mathf.Min(hp, left[id]) : hp;

            if (isPlayer) playerHp -= part;
            else if (isPvp) enemyHp -= part;
            else left[id] -= part;
        });

        // 寵物傷害來源
        // 先驗證，再結算攻擊
        foreach (var skill in hits.list)
        {
            // input validation
            var key = skill.serial;
            // An attacker with no record, or with zero or less HP before the round, sets
            // AttackAliveError, but its hits are still applied.
            if (!pets.ContainsKey(key) || pets[key].hpBefore.CompareTo(0) <= 0)
            {
                errorCode |= BattleValidation.ErrorCode.AttackAliveError;
            }

            if (!isPvp)
            {
                // In PVE a non-skill attack needs a positive recomputed charge. The reported
                // skill.charged is then compared with that charge using 50 as the Between
                // argument.
                if (!charger.ContainsKey(key) || charger[key].charged.CompareTo(0) <= 0)
                {
                    if (skill.isSkill == 0)
                        errorCode |= BattleValidation.ErrorCode.AttackPetError;
                }

                // charger[key] is read only when the key is present; an unknown serial is
                // already flagged above.
                if (charger.ContainsKey(key) && !Utility.Between(charger[key].charged, skill.charged, 50))
                {
                    errorCode |= BattleValidation.ErrorCode.AttackPowerError;
                }
            }

            // 結算傷害
            var attackTotal = 0f;

            foreach (var hit in skill.hits)
            {
                // 目標錯誤
                if (!left.ContainsKey(hit.who))
                {
                    // Targets absent from left are skipped, so they change no HP.
                    errorCode |= BattleValidation.ErrorCode.AttackTargetError;
                    continue;
                }

                // attackTotal is reset for each hit, not accumulated: damage 100 with crit
                // multiplier 1.5 gives 150, and then block 0.2 gives 150 × 0.8 = 120.
                attackTotal = hit.damage;

                if (hit.isCritical == 1)
                    attackTotal *= hit.critMultiplier;

                if (hit.isBlock == 1)
                    attackTotal *= 1f - hit.blockPercent;

                //multi target
                attack(hit.who, attackTotal);
            }

            // 反彈傷害
            if (pets.ContainsKey(key))
                attack(key, skill.reflect);
        }
        //==============================================================

        if (isPvp)
        {
            // 治療結算-> player and enemy
            foreach (int val in heal.enemy)
                enemyHp += val;

            //暫時解決 塞傷害的bug
            if (enemyHp.CompareTo(enemy.hpCurr.max) > 0)
                enemyHp = enemy.hpCurr.max;
        }
        else
        {
            // PVE

            // heal by skill
            foreach (var kv in heal.pets)
            {
                // Skill heals apply only to tracked pets. Each pet's total is capped at its base
                // max HP after all its heals are added.
                if (left.ContainsKey(kv.Key))
                {
                    foreach (var val in kv.Value) left[kv.Key] += val;
                    left[kv.Key] = Mathf.Min(left[kv.Key], pets[kv.Key].max);
                }
            }

            // PVE enemy HP is rebuilt as the sum of the remaining HP of every non-player pet,
            // dropping the running enemyHp value.
            enemyHp = 0f;

            // 結算剩血
            foreach (var kv in pets)
            {
                if (!kv.Value.isPlayer && left.ContainsKey(kv.Key))
                {
                    enemyHp += left[kv.Key];
                }
            }
        }
        #endregion


        // limit each side to at least 0
        if (playerHp < 0) playerHp = 0f;
        // Both sides are floored at 0 and then compared with the reported next HP through
        // Utility.Between, with 100 as the third argument. Each side's mismatch sets its own flag.
        if (enemyHp < 0) enemyHp = 0f;

        // hp validation
        if (!Utility.Between(playerHp, player.hpCurr.hp, 100))
        {
            errorCode |= BattleValidation.ErrorCode.PlayerLeftDoubt;
        }

        if (!Utility.Between(enemyHp, enemy.hpCurr.hp, 100))
        {
            errorCode |= BattleValidation.ErrorCode.EnemyLeftDoubt;
        }

        return errorCode;
    }
}
