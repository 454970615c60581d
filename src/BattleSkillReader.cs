/*
 * Reads a JSON array of skill records into Skill objects. Each Skill holds the casting pet's
 * serial, the skill id, and lists of Attack and Affect entries parsed from its attack and affect
 * arrays. BattleSkillReader and Skill clear their lists on each Read, so a reader can be reused.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class BattleSkillReader : BattleReader
{
    public List<Skill> list = new List<Skill>();

    public override void Read(JSONNode node)
    {
        // Cleared before reading so repeated reads do not accumulate. A node that is not an array
        // leaves the list empty.
        this.list.Clear();

        base.Read(node);

        var it = node.AsArray;
        if (it != null)
        {
            foreach (JSONNode t in it)
            {

                var skill = new Skill();
                skill.Read(t);

                this.list.Add(skill);
            }
        }
    }

    public class Attack : BattleReader
    {
        public Int32 damage;                        // 寵物傷害
        public PetDamageType type;                  // 寵物傷害是否為特殊傷害
        public BlockType rune;
        public List<String> targets = new List<String>();

        public override void Read(JSONNode node)
        {
            if (node["dmg"] != null) { damage = node["dmg"].AsInt; }
            // type and rune are cast directly from integers to their enums; a number outside the
            // enum still casts.
            if (node["type"] != null) { type = (PetDamageType)node["type"].AsInt; }
            if (node["rune"] != null) { rune = (BlockType)node["rune"].AsInt; }

            // Every element of the who array is added as a target serial. targets is not cleared
            // here, but Skill.Read creates each Attack fresh.
            var target = node["who"].AsArray;
            foreach (JSONNode t in target)
            {
                targets.Add(t.Value);
            }
        }
    }

    public class Affect : BattleReader
    {
        public string id = string.Empty;

        public override void Read(JSONNode node)
        {
            if (node["id"] != null) { id = node["id"]; }
        }
    }

    public class Skill : BattleReader
    {
        public String serial;                    // 哪隻寵物發出的技能
        public Int32 id;                         // 目前發動的技能

        // 寵物傷害來源
        public List<Attack> attack = new List<Attack>();
        // 狀態附加
        public List<Affect> affect = new List<Affect>();

        public override void Read(JSONNode node)
        {
            this.attack.Clear();
            this.affect.Clear();

            if (node["serial"] != null) { serial = node["serial"]; }
            if (node["id"] != null) { id = node["id"].AsInt; }

            // A missing attack or affect array leaves its list empty after the Clear calls above.
            var a = node["attack"].AsArray;
            if (a != null)
            foreach (JSONNode t in a)
            {
                var node2 = new Attack();
                node2.Read(t);
                this.attack.Add(node2);
            }

            var b = node["affect"].AsArray;
            if (b != null)
            foreach (JSONNode t in b)
            {
                var node3 = new Affect();
                node3.Read(t);
                this.affect.Add(node3);
            }
        }
    }
}
