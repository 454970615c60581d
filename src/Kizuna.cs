/*
 * Keeps per-pet bond ("kizuna") data loaded from server JSON and turns it into stat and skill
 * bonuses. KizunaManager is a lazily created singleton whose dict maps a pet ID to a Kizuna, and
 * each Kizuna maps partner IDs to a Pair of requirement, effect and per-level values. Reload fills
 * dict and, after the first load, logs level changes through an API call. GetActive resolves the
 * levels the player's partner pets currently reach, PetToJson and TeamToJson encode them as
 * compact "a"/"v" cards, and GetActive(JSONArray) decodes such cards back. KizunaAffect.FromID
 * builds the effect objects that apply or describe each bonus.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using GameEngine_Pet;

public class KizunaManager : MonoBehaviour
{

#region Static

    /// <summary>
    /// Backing field for Share; null until the first Share access creates the component.
    /// </summary>
    static KizunaManager _ptr;
    public bool firstLoad = true;

    /// <summary>
    /// share instance
    /// </summary>
    /// <value>The share.</value>
    public static KizunaManager Share
    {
        get
        {
            // Unity's overloaded == also treats a destroyed component as null, so a fresh "Kizuna"
            // GameObject is built whenever the old one is gone.
            if (_ptr == null)
            {
                GameObject obj = new GameObject("Kizuna");
                // Keeps the bond data alive across scene loads so dict is not rebuilt on every
                // scene change.
                GameObject.DontDestroyOnLoad(obj);
                _ptr = obj.AddComponent<KizunaManager>();
            }
            return _ptr;
        }
    }


    /// <summary>
    /// 是否开启羁绊系统
    /// </summary>
    /// <value><c>true</c> if opened; otherwise, <c>false</c>.</value>
    public static bool Opened
    {
        get
        {
            // Open only once the running player's level reaches Config.kizunaOpenRank; a level
            // equal to the threshold already counts.
            return MainGameController.RunningGame.playerInfo.Level >= Config.kizunaOpenRank;
        }
    }
    /// <summary>
    /// 判断是否有该宠物的羁绊信息
    /// </summary>
    /// <returns><c>true</c>, if has was ised, <c>false</c> otherwise.</returns>
    /// <param name="petID">Pet ID.</param>
    public static bool Has(string petID)
    {
        // Both Has and Get go through Share, so calling either one first creates the singleton if
        // needed.
        return Share.dict.ContainsKey(petID);
    }
    /// <summary>
    /// 获得宠物的羁绊信息
    /// </summary>
    /// <returns>The was ised, <c>null</c> otherwise </returns>
    /// <param name="petID">Pet ID.</param>
    public static Kizuna Get(string petID)
    {
        // Returns null instead of throwing when the pet has no bond entry, so callers must
        // null-check.
        if (Has(petID))
            return Share.dict[petID];
        return null;
    }

#endregion Static

    /// <summary>
    /// Keyed by pet ID, the same key later looked up through PlayerData.PetIdMap.
    /// </summary>
    public Dictionary<string,Kizuna> dict = new Dictionary<string, Kizuna>();

	/// <summary>
	/// Each top-level key of the JSON is a pet ID whose value is handed to Kizuna.Setup. Upgrade
	/// logging needs the previous dict contents, so the comparison happens before the entry is
	/// overwritten.
	/// </summary>
	public void Reload(string json)
    {
        JSONNode dat = JSONNode.Parse(json);
        // May be null; logging is then skipped but the data is still stored.
        PlayerData pdat = MainGameController.RunningGame.playerInfo;

        foreach (string key in dat.Keys)
        {//对每一只宠物数据进行处理
            Kizuna kz = new Kizuna();
            kz.whoIam = key;
            kz.Setup(dat[key]);//转化数据并更新羁绊信息

            // Logging runs only on reloads after the first and only when the pet is owned, i.e.
            // both PetIdMap and PetList resolve the key.
            if (!firstLoad && pdat != null && pdat.PetIdMap.ContainsKey(key) && pdat.PetList.ContainsKey(pdat.PetIdMap[key]))
            {//检查是否对玩家的宠物有升级
                PetSerializedData_v2 pet = pdat.PetList[pdat.PetIdMap[key]];
                foreach (var p in kz.pairs)
                {
                    int lev = -1;
                    int olev = -1;

                    // Scans from the highest level down and keeps the first index whose
                    // requirement passes; lev stays -1 when no level passes.
                    for (int i = p.Value.values.Count - 1; i >= 0; i--)
                    {
                        if (p.Value.require.IsPass(pet, p.Value.values[i].require))
                        {
                            lev = i;
                            break;
                        }
                    }
                    // Recomputes the level the same current pet reaches under the previous pair
                    // definition, so old and new levels differ only where the two definitions give
                    // different results.
                    if (dict.ContainsKey(kz.whoIam) && dict[kz.whoIam].pairs.ContainsKey(p.Key))
                    {
                        for (int i = dict[kz.whoIam].pairs[p.Key].values.Count - 1; i >= 0; i--)
                        {
                            if (dict[kz.whoIam].pairs[p.Key].require.IsPass(pet, dict[kz.whoIam].pairs[p.Key].values[i].require))
                            {
                                olev = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A pet or partner with no earlier entry counts as starting from level 0, so reaching
                        // any other level is logged as an upgrade.
                        olev = 0;
                    }

                    // Example: three levels with the pet passing indices 0 and 1 gives lev 1; with
                    // no previous entry olev is 0, so a log with fromlevel "0" and targetlev "1"
                    // is sent.
                    if (lev != olev)
                    {
                        Hashtable param = new Hashtable();
                        param["action"] = "upgrade";

                        JSONNode odat = JSONNode.Parse("{}");
                        odat.Add("card_yoke", key);
                        odat.Add("target_id", p.Key);

                        JSONNode opara = JSONNode.Parse("{}");
                        opara.Add("fromlevel", olev.ToString());
                        opara.Add("targetlev", lev.ToString());

                        odat.Add("param", opara);

                        param["data"] = odat;

                        // Fire-and-forget POST with no callbacks and a 10-second timeout; the
                        // reload does not wait for it.
                        APIRequest.APICall(APIPath.GuideLog, NetworkHandler.HTTP_METHOD_POST, param, null, null, 10f);
                    }
                }
            }

            // Replaces only the entry for this key; dict is never cleared, so pets missing from a
            // later JSON keep their earlier entry.
            dict[kz.whoIam] = kz;
        }

        // From here on every Reload compares against the stored data.
        if (firstLoad)
            firstLoad = false;
    }
    /// <summary>
    /// 取得该宠物的羁绊信息 （数据以为静态读取，与玩家拥有的不符合）
    /// </summary>
    /// <returns>The friends.</returns>
    /// <param name="pet_id">Pet I.</param>
    public static List<string> GetFriends(string pet_id)
    {
        List<string> result = new List<string>();
        PlayerData pdat = MainGameController.RunningGame.playerInfo;
        // Returns an empty list unless the pet is in the player's PetIdMap and has bond data; the
        // returned keys are the partner IDs of the pairs.
        if (pdat.PetIdMap.ContainsKey(pet_id) && Has(pet_id))
        {
            foreach (var pair in Get(pet_id).pairs)
            {
                result.Add(pair.Key);
            }
        }
        return result;
    }
    /// <summary>
    /// 取激活的羁绊信息
    /// </summary>
    /// <returns>The active.</returns>
    /// <param name="pet_id">Pet I.</param>
    public static List<Kizuna.Battle> GetActive(string pet_id)
    {
        List<Kizuna.Battle> result = new List<Kizuna.Battle>();
        PlayerData pdat = MainGameController.RunningGame.playerInfo;
        // Same owned-pet check as GetFriends; pairs whose partner is not owned are skipped.
        if (pdat.PetIdMap.ContainsKey(pet_id) && Has(pet_id))
        {
            foreach (var pair in Get(pet_id).pairs)
            {
                string friend_id = pair.Key;
                if (pdat.PetIdMap.ContainsKey(friend_id))
                {
                    string friend_pet = pdat.PetIdMap[friend_id];
                    if (pdat.PetList.ContainsKey(friend_pet))
                    {
                        // The requirement is tested against the partner pet's data, not the
                        // owner's, and Pair.Get yields the highest passing level or null.
                        var value = pair.Value.Get(pdat.PetList[friend_pet]);
                        if (value != null)
                        {//取得激活的羁绊信息
                            // The Battle shares the pair's affect object and that level's value
                            // list rather than copies.
                            result.Add(new Kizuna.Battle() { friend = friend_id, affect = pair.Value.affect, value = value.value });
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// 队伍信息转成可发送到服务器的数据
    /// </summary>
    /// <returns>The json.</returns>
    /// <param name="team">Team.</param>
    public static JSONNode TeamToJson(PlayerBattleTeam team)
    {
        JSONClass json = new JSONClass();

        // Produces an object keyed by pet_id; a pet_id appearing twice in the team keeps only the
        // last pet's cards.
        foreach (var pet in team.PetList)
        {
            json[pet.pet_id] = PetToJson(pet);
        }

        return json;
    }
    /// <summary>
    /// 宠物信息转成可发送到服务器的数据
    /// </summary>
    /// <returns>The json.</returns>
    /// <param name="pet">Pet.</param>
    public static JSONArray PetToJson(PetSerializedData_v2 pet)
    {
        JSONArray sets = new JSONArray();

        // A null pet yields an empty array rather than null.
        if (pet != null)
        {
            var actives = GetActive(pet.pet_id);
            foreach (var act in actives)
            {
                JSONClass card = new JSONClass();
                // Each card stores only the effect ID under "a" and the level values under "v";
                // the partner ID is not encoded.
                card["a"] = new JSONData(act.affect.id);

                JSONArray vals = new JSONArray();
                foreach (var val in act.value)
                {
                    vals.Add(new JSONData(val));
                }
                card["v"] = vals;

                sets.Add(card);
            }
        }

        return sets;
    }
    /// <summary>
    /// 取得激活的羁绊信息
    /// </summary>
    /// <returns>The active.</returns>
    /// <param name="id">Identifier.</param>
    /// <param name="json">Json.</param>
    public static List<Kizuna.Battle> GetActive(string id, JSONNode json)
    {
        List<Kizuna.Battle> result = new List<Kizuna.Battle>();
        // Returns an empty list when json is null or holds nothing under id.
        if (json != null)
        {
            if (json[id] != null)
            {
                result.AddRange(GetActive(json[id].AsArray));
            }
        }
        return result;
    }
    /// <summary>
    /// 取得激活的羁绊信息
    /// </summary>
    /// <returns>The active.</returns>
    /// <param name="json">Json.</param>
    public static List<Kizuna.Battle> GetActive(JSONArray json)
    {
        List<Kizuna.Battle> result = new List<Kizuna.Battle>();
        if (json != null)
        {
            foreach (JSONNode card in json)
            {
                // A card that throws while being read is skipped without affecting the other
                // cards.
                try
                {
                    Kizuna.Battle dat = new Kizuna.Battle();

                    // FromID returns null for unknown IDs, and such cards are filtered out by the
                    // check below.
                    dat.affect = KizunaAffect.FromID(card["a"].AsInt);
                    foreach (JSONNode node in card["v"].AsArray)
                    {
                        dat.value.Add(node.AsFloat);
                    }

                    // Also drops cards with an empty "v" array; decoded entries keep an empty
                    // friend field.
                    if (dat.affect != null && dat.value.Count > 0)
                        result.Add(dat);
                }
                catch { }
            }
        }
        return result;
    }
}

[System.Serializable]
public class Kizuna
{
    /// <summary>
    /// One bond with one partner: a requirement type, an effect, and an ordered list of level
    /// values indexed by level.
    /// </summary>
    public class Pair
    {
        public class Value
        {
            /// <summary>
            /// Threshold passed to KizunaRequire.IsPass for this level.
            /// </summary>
            public int require = 0;
            public List<float> value = new List<float>();
        }

        public string name = string.Empty;

        public KizunaRequire require;
        public KizunaAffect affect;
        public List<Value> values = new List<Value>();

        public string GetDesc(int i, bool isActive = false)
        {
            string s = string.Empty;
            // An index past the last level, or a null require or affect, gives an empty string.
            if (i < values.Count && require != null && affect != null)
            {
                string req = require.GetDesc(values[i].require);   // 要求信息
                string aff = this.affect.GetDesc(values[i].value); // affect信息
                // With isActive the text is wrapped in NGUI colour tags, with the requirement text
                // and effect text in separate tags; otherwise it is plain "requirement：effect"
                // text.
                if (string.IsNullOrEmpty(req))
                {
                    s = isActive ? "[008300]" + aff + "[-]" : aff;
                }
                else
                {
                    s = isActive ? "[000000]" + req + "：[-][008300]" + aff + "[-]" : req + "：" + aff;
                }
            }
            return s;
        }

        public Value Get(PetSerializedData_v2 pet)
        {
            if (require != null)
            {
                // Walks from the last level down and returns the first whose threshold passes,
                // i.e. the highest reached level; if IsPass succeeds for indices 0 and 1 but not
                // 2, values[1] is returned.
                var list = values.ListChildren(v => v.require);
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (require.IsPass(pet, list[i]))
                    {
                        return values[i];
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Checks a single given level instead of searching; returns null if it is beyond the last
        /// level or not passed.
        /// </summary>
        public Value Get(PetSerializedData_v2 pet, int level)
        {
            if (require != null && level < values.Count)
            {
                var val = values[level];
                if (require.IsPass(pet, val.require))
                    return val;
            }

            return null;
        }
		/// <summary>
		/// Applies the highest reached level's values to the pet itself, judged on pet.PetData;
		/// nothing happens when affect is null or no level passes.
		/// </summary>
		public void Add(Pet pet)
        {
            if (affect != null)
            {
                var val = Get(pet.PetData);
                if (val != null)
                {
                    affect.AffectTo(pet, val.value);
                }
            }
        }
    }
	/// <summary>
	/// One resolved active bond: the effect, the partner ID when known, and the values of the
	/// reached level.
	/// </summary>
	public class Battle
    {
        public KizunaAffect affect;
        public string friend = string.Empty;
        public List<float> value = new List<float>();
    }

    /// <summary>
    /// whoIam is the owning pet ID; pairs is keyed by partner ID.
    /// </summary>
    public string whoIam = string.Empty;
    public Dictionary<string, Pair> pairs = new Dictionary<string, Pair>();

    public void Setup(SimpleJSON.JSONNode node)
    {
        // Clearing first means a null node leaves an empty pair set rather than stale pairs.
        pairs.Clear();
        if (node == null) return;

        foreach (string key in node.Keys)
        {
            JSONNode pair = node[key];
            Pair p = new Pair();
            p.name = Localization.Get(pair["Name"].Value);
            p.require = KizunaRequire.CreateFromID((KizunaRequire.ID)pair["Condition"].AsInt);
            // Unlisted Affect IDs give a null affect, which GetDesc and Add treat as "nothing to
            // show or apply".
            p.affect = KizunaAffect.FromID(pair["Affect"].AsInt);

            // Each Bonus element becomes one level, in array order, so index 0 is the lowest
            // level.
            for (int i = 0; i < pair["Bonus"].Count; i++)
            {
                JSONNode Bonus = pair["Bonus"][i];
                Pair.Value val = new Pair.Value();
                val.require = Bonus["Require"].AsInt;
                for (int j = 0; j < Bonus["Value"].Count; j++)
                {
                    // Invariant culture makes "1.5" parse the same on any device locale;
                    // non-numeric text throws out of Setup.
                    val.value.Add(float.Parse(Bonus["Value"][j].Value, CultureInfo.InvariantCulture));
                }
                p.values.Add(val);
            }
            pairs[key] = p;
        }
    }
}

/// <summary>
/// Base for bond effects: GetDesc builds the localized text, AffectTo changes a pet's stats, and
/// FromID maps a numeric ID to a subclass with its percent flag set.
/// </summary>
[System.Serializable]
public abstract class KizunaAffect
{
    /// <summary>
    /// Skill-side effects only supply descriptions here; their numbers are read through GetBoost
    /// rather than AffectTo.
    /// </summary>
    public abstract class AffectSkill : KizunaAffect
    {
        protected AffectSkill() { }

        public class DamageUp : AffectSkill
        {
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_dmg_up", value.At(0));
            }
        }
        public class DamageReduce : AffectSkill
        {
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_dmg_down", value.At(0));
            }
        }
        public class DamageLimit : AffectSkill
        {
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_dmg_limit", value.At(0));
            }
        }
        public class AttackUp : AffectSkill
        {
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_atk_up", value.At(0));
            }
        }
        public class Heal : AffectSkill
        {
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_heal_up", value.At(0));
            }
        }
        public class ExtraMove : AffectSkill
        {
            /// <summary>
            /// Returns the bond value itself, ignoring v and inPercent.
            /// </summary>
            public override float Boost(float v, float boost = 1)
            {
                return boost;
            }
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_move_up", value.At(0));
            }
        }
        public class RemoveNegative : AffectSkill
        {
            public override float Boost(float v, float boost = 1)
            {
                return boost;
            }
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_remove", value.At(0));
            }
        }
        public class DefenceAttack : AffectSkill
        {
            public BlockType rune = BlockType.NONE;
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_hit", value.At(0));
            }

        }
        public class ComboHeal : AffectSkill
        {
            public int combo = 3;
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_combo_heal", value.At(0));
            }
        }
        public class SwapBlockCount : AffectSkill
        {
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_rune_exchange", value.At(0));
            }
        }
        public class BuffTiming : AffectSkill
        {
            public override string GetDesc(List<float> value)
            {
                return Localization.Format("buddy_ski_time", value.At(0));
            }
        }

        /// <summary>
        /// Example: v 200 with boost 15 and inPercent gives 200 × 0.15 = 30; without inPercent it
        /// gives 3000.
        /// </summary>
        public virtual float Boost(float v, float boost = 1)
        {
            if (inPercent) boost /= 100;
            return v * boost;
        }
        /// <summary>
        /// Sums Boost over each of the pet's bond entries whose affect is of type T, using each
        /// entry's first value; returns 0 when the pet's bonds are closed or none match.
        /// </summary>
        public static float GetBoost<T>(Pet pet, float v) where T : AffectSkill
        {
            float value = 0;

            if (pet.kizunaOpen)
            {
                foreach (var k in pet.kizuna)
                {
                    var aff = k.affect as T;
                    if (aff != null)
                        value += aff.Boost(v, k.value.First());
                }
            }

            return value;
        }
    }

    public class AffectHP : KizunaAffect
    {
        public override string GetDesc(List<float> value)
        {
            return Localization.Format("buddy_inc_hp", value.At(0), inPercent ? "%" : string.Empty);
        }
        public override void AffectTo(Pet pet, List<float> value)
        {
            base.AffectTo(pet, value);
            // The base HP is cast to int before scaling, so any fraction is dropped; the same
            // amount is added to both the ability and BubbyAbility.
            float v = GetAffect((int)pet.PetData.FullHP, value, inPercent);
            pet.Ability.hpMax += v;
            pet.BubbyAbility.hp += v;
        }

        /// <summary>
        /// Example: base 1000 and value 12 with inPercent gives 1000 × 12 / 100 = 120; without it
        /// the value 12 is a flat bonus.
        /// </summary>
        public static float GetAffect(int @base, List<float> value, bool inPercent = true)
        {
            float v = value.At(0);
            if (inPercent) v = @base * v / 100;
            return v;
        }

    }
    public class AffectATK : KizunaAffect
    {
        public override string GetDesc(List<float> value)
        {
            return Localization.Format("buddy_inc_atk", value.At(0), inPercent ? "%" : string.Empty);
        }
        public override void AffectTo(Pet pet, List<float> value)
        {
            base.AffectTo(pet, value);
            float v = GetAffect((int)pet.PetData.Attack, value, inPercent);
            pet.Ability.atk += v;
            pet.BubbyAbility.atk += v;
        }

        public static float GetAffect(int @base, List<float> value, bool inPercent = true)
        {
            float v = value.At(0);
            if (inPercent) v = @base * v / 100;
            return v;
        }
    }
    public class AffectRHP : KizunaAffect
    {
        public override string GetDesc(List<float> value)
        {
            return Localization.Format("buddy_inc_rev", value.At(0), inPercent ? "%" : string.Empty);
        }
        public override void AffectTo(Pet pet, List<float> value)
        {
            base.AffectTo(pet, value);
            float v = GetAffect((int)pet.PetData.RecoveryHP, value, inPercent);
            pet.Ability.rhp += v;
            pet.BubbyAbility.rhp += v;
        }

        public static float GetAffect(int @base, List<float> value, bool inPercent = true)
        {
            float v = value.At(0);
            if (inPercent) v = @base * v / 100;
            return v;
        }
    }
    public class Affect3Wei : KizunaAffect
    {
        public override string GetDesc(List<float> value)
        {
            return Localization.Format("buddy_inc_3wei", value.At(0), inPercent ? "%" : string.Empty);
        }
        public override void AffectTo(Pet pet, List<float> value)
        {
            base.AffectTo(pet, value);
            // The same percentage is applied to each of the three base stats separately.
            float getHP = GetAffect((int)pet.PetData.FullHP, value, inPercent);
            float getATK = GetAffect((int)pet.PetData.Attack, value, inPercent);
            float getRHP = GetAffect((int)pet.PetData.RecoveryHP, value, inPercent);

            pet.Ability.hpMax += getHP;
            pet.Ability.atk += getATK;
            pet.Ability.rhp += getRHP;

            pet.BubbyAbility.hp += getHP;
            pet.BubbyAbility.atk += getATK;
            pet.BubbyAbility.rhp += getRHP;
        }

        public static float GetAffect(int @base, List<float> value, bool inPercent = true)
        {
            float v = value.At(0);
            if (inPercent) v = @base * v / 100;
            return v;
        }
    }
    public class AffectCD : KizunaAffect
    {
        public override string GetDesc(List<float> value)
        {
            return Localization.Format("buddy_ski_cd", value.At(0));
        }
        public override void AffectTo(Pet pet, List<float> value)
        {
            base.AffectTo(pet, value);

            // Nothing changes when the pet has no runtime skill.
            if (pet.runtimeSkill != null)
            {
                var skill = pet.runtimeSkill.skill;
                int baseCD = (int)skill.cdMax;

                float addCD = value.At(0);
                if (inPercent) addCD = baseCD * addCD;
                // The amount is floored and passed negated, so a value of 2 calls AddExtraCD(-2)
                // and 1.7 calls AddExtraCD(-1).
                pet.runtimeSkill.AddExtraCD(-Mathf.FloorToInt(addCD));
            }
        }
    }

    /// <summary>
    /// Set by FromID per effect; decides whether values scale a base stat or are flat amounts.
    /// </summary>
    public bool inPercent = false;
    /// <summary>
    /// The protected setter is reached from FromID's object initializers because FromID is inside
    /// this class.
    /// </summary>
    public virtual int id { get; protected set; }

    protected KizunaAffect() { }

    public virtual string GetDesc(List<float> value)
    {
        return string.Empty;
    }
    public virtual void AffectTo(Pet pet, List<float> value)
    { }

    /// <summary>
    /// Each call returns a new instance, so effects are never shared between Setup calls.
    /// </summary>
    public static KizunaAffect FromID(int id)
    {
        switch (id)
        {
            case 5: return new AffectHP() { id = id, inPercent = true };
            case 6: return new AffectATK() { id = id, inPercent = true };
            case 7: return new AffectRHP() { id = id, inPercent = true };
            case 4: return new AffectCD() { id = id, inPercent = false };//魔法石冷却时间

            case 9: return new Affect3Wei() { id = id, inPercent = true };

            case 11: return new AffectSkill.DamageReduce() { id = id, inPercent = true };
            case 12: return new AffectSkill.Heal() { id = id, inPercent = false };
            case 14: return new AffectSkill.DamageLimit() { id = id, inPercent = false };
            case 15: return new AffectSkill.SwapBlockCount() { id = id, inPercent = false };
            case 17: return new AffectSkill.AttackUp() { id = id, inPercent = true };
            case 18: return new AffectSkill.ExtraMove() { id = id, inPercent = false };
            case 20: return new AffectSkill.DamageUp() { id = id, inPercent = false };
            case 21: return new AffectSkill.BuffTiming() { id = id, inPercent = false };
            case 22: return new AffectSkill.DefenceAttack() { id = id, inPercent = true };
            // IDs 16, 21 and 23 all build BuffTiming with the same settings and differ only in the
            // stored id.
            case 23: return new AffectSkill.BuffTiming() { id = id, inPercent = false };
            case 25: return new AffectSkill.RemoveNegative() { id = id, inPercent = false };
            case 16: return new AffectSkill.BuffTiming() { id = id, inPercent = false };

            case 10: return new AffectSkill.ComboHeal() { id = id, inPercent = true };
        }
        // Any ID not listed yields null.
        return null;
    }
    /// <summary>
    /// Colour block types map to fixed label strings; any other type gives an empty string.
    /// </summary>
    protected static string GetPropertyString(BlockType rune)
    {
        switch (rune)
        {
            case BlockType.COLOR_RED: return "火屬性";
            case BlockType.COLOR_BLUE: return "水屬性";
            case BlockType.COLOR_GREEN: return "風屬性";
            case BlockType.COLOR_YELLOW: return "雷屬性";
            case BlockType.COLOR_DARK: return "虛無屬性";
            case BlockType.ANY_COLOR: return "任何屬性";
        }
        return string.Empty;
    }
}
