/*
 * Reads one side of a battle: HP blocks, an optional team god, and the pets before and after the
 * round. The after pets are then totalled into hpSum. Validation checks HP limits and that at
 * least one pet entered. It also checks the god's percentage against Config.godInTeamPercent and
 * each pet's abilities against the god bonus it computes. isPlayer must be set before Read, since
 * every pet created copies it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class BattleTeamReader : BattleReader
{
    public class TeamHpReader : BattleReader
    {
        public Int32 hp;
        public Int32 max;

        public override void Read(JSONNode node)
        {
            base.Read(node);

            if (node["hp"] != null) { hp = node["hp"].AsInt; }
            if (node["max"] != null) { max = node["max"].AsInt; }
        }
    }

    public class TeamGodReader : BattleReader
    {
        public String id;
        public Int32 lv;
        public Single pc;
        public Single hp;
        public Single atk;
        public Single rhp;
        public String skill;

        public override void Read(JSONNode node)
        {
            base.Read(node);

            if (node != null)
            {
                if (node["id"] != null) { id = node["id"]; }
                if (node["lv"] != null) { lv = node["lv"].AsInt; }
                if (node["pc"] != null) { pc = node["pc"].AsFloat; }
                if (node["hp"] != null) { hp = node["hp"].AsFloat; }
                if (node["atk"] != null) { atk = node["atk"].AsFloat; }
                if (node["rhp"] != null) { rhp = node["rhp"].AsFloat; }
                if (node["skill"] != null) { skill = node["skill"].Value; }
            }
        }
    }

    public bool isPlayer;
    public TeamHpReader hpBase = new TeamHpReader();
    /// <summary>
    /// hpLast is read from "last" and hpCurr from "next". BattleRoundReader replays damage from
    /// hpLast and compares the result with hpCurr.
    /// </summary>
    public TeamHpReader hpLast = new TeamHpReader();
    public TeamHpReader hpCurr = new TeamHpReader();
    /// <summary>
    /// Not read from JSON; Read recomputes it from the after pets.
    /// </summary>
    public TeamHpReader hpSum = new TeamHpReader();
    public TeamGodReader god = new TeamGodReader();
    public List<BattlePetReader> before = new List<BattlePetReader>();
    public List<BattlePetReader> after = new List<BattlePetReader>();
    public Dictionary<String, GuildBuildingItem> building = new Dictionary<string, GuildBuildingItem>();

    public override void Read(JSONNode node)
    {
        base.Read(node);

        // 資訊更新
        hpBase.Read(node["base"]);
        hpLast.Read(node["last"]);
        hpCurr.Read(node["next"]);

        // Team God
        god.Read(node["god"]);

        // Team Pet
        if (node["team"] != null)
        {
            before.Clear();
            before.AddRange(ReadPets(node["team"]["before"]));

            after.Clear();
            after.AddRange(ReadPets(node["team"]["after"]));
        }


        // Sums the after pets' float HP and floors the totals, e.g. current 10.6 and 20.7 give
        // 31.3, stored as 31.
        var f = 0f;
        var m = 0f;

        foreach (var pet in after)
        {
            f += pet.curr.hp;
            m += pet.@base.hp;
        }

        hpSum.hp = Mathf.FloorToInt(f);
        hpSum.max = Mathf.FloorToInt(m);
    }

    private IEnumerable<BattlePetReader> ReadPets(JSONNode node)
    {
        // Each key of the node is a pet serial. Pets are created lazily as AddRange enumerates.
        foreach (String key in node.Keys)
        {
            var p = new BattlePetReader
            {
                isPlayer = this.isPlayer,
                serial = key
            };

            p.Read(node[key]);

            yield return p;
        }
    }

    public override BattleValidation.ErrorCode Validation()
    {
        BattleValidation.ErrorCode errorCode = BattleValidation.ErrorCode.Passed;

        // 基本認證
        errorCode |= base.Validation();

        // 子系統認證
        if (this.hpLast.max <= 0 || this.hpCurr.max <= 0)
        {
            errorCode |= BattleValidation.ErrorCode.PlayerHpDoubt;
        }

        // 血量須小於等於最大血量
        if (this.hpCurr.max < this.hpCurr.hp)
        {
            errorCode |= BattleValidation.ErrorCode.PlayerHpDoubt;
        }

        // 進場寵物至少需要一隻
        if (this.before.Count <= 0)
        {
            errorCode |= BattleValidation.ErrorCode.MissingPlayer;
        }

        // 上陣地獄神計算驗證
        PetAbility added = new PetAbility();

        if (!String.IsNullOrEmpty(this.god.id))
        {
            // 計算倍數
            var x = Config.godInTeamPercent(this.god.lv);
            // Utility.Between compares the configured percentage with the reported pc, with 0.1 as
            // its third argument.
            if (!Utility.Between(x, this.god.pc, 0.1f))
            {
                errorCode |= BattleValidation.ErrorCode.GodAdditional;
            }

            // Pvp 補正
            if (isPvp)
            {
                // The PvP scaling changes the stored god values, so they remain scaled after this
                // call.
                this.god.hp *= Config.pvpHpMultiple;
                this.god.atk *= Config.pvpAtkMultiple;
                this.god.rhp *= Config.pvpRhpMultiple;
            }

            // 計算疊加
            if (Config.godHPInTeam) added.hp += this.god.hp * x;
            if (Config.godATKInTeam) added.atk += this.god.atk * x;
            if (Config.godRecoverInTeam) added.rhp += this.god.rhp * x;

            // 計算實際值給底下比對
            var g_hp = .0f;
            var g_atk = .0f;
            var g_rhp = .0f;

            BattleFormula.CalculateAddPetGodAbility(this.god.hp, this.god.atk, this.god.rhp, x, isPvp, out g_hp, out g_atk, out g_rhp);
        }

        // 寵物資料認證
        foreach (BattlePetReader bpr in this.before)
        {
            // Both the before and after pets are checked against the same added bonus and against
            // their own abilities.
            if (!bpr.god.ValidateAbility(added)) { errorCode |= BattleValidation.ErrorCode.GodAdditional; }
            if (!bpr.ValidateAbility()) { errorCode |= BattleValidation.ErrorCode.PetAdditional; }
        }

        foreach (BattlePetReader bpr in this.after)
        {
            if (!bpr.god.ValidateAbility(added)) { errorCode |= BattleValidation.ErrorCode.GodAdditional; }
            if (!bpr.ValidateAbility()) { errorCode |= BattleValidation.ErrorCode.PetAdditional; }
        }

        return errorCode;
    }
}
