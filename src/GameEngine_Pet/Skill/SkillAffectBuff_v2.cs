/*
 * Loads the description and icon id for one buff effect id, once, in the constructor. It first
 * takes values from the running game's skill_affect_buffs setting. An encrypted per-id data file
 * then replaces both values when the file is present and holds an entry "1".
 */
using System;
using UnityEngine;
using SimpleJSON;
using LitJson;

namespace GameEngine_Pet.Skill
{
    public class SkillAffectBuff_v2 : SkillTypeParameter_v2
    {
        public int ID;

        public SkillAffectBuff_v2(int id)
            : base()
        {
            ID = id;
            if (MainGameController.RunningGame.SkillSetting != null &&
                MainGameController.RunningGame.SkillSetting["skill_affect_buffs"] != null &&
                MainGameController.RunningGame.SkillSetting["skill_affect_buffs"][id.ToString()] != null)
            {
                JSONNode data = MainGameController.RunningGame.SkillSetting["skill_affect_buffs"][id.ToString()];
                if (data["description"] != null)
                {
                    description = data["description"].Value;
                }
                if (data["s_icon_id"] != null)
                {
                    IconId = data["s_icon_id"].Value;
                }
            }

            // The file sits under persistentDataPath, so id 9 maps to Assets/skill/data/dat_9.rpg
            // there.
            String path = string.Format("{0}/Assets/skill/data/dat_{1}.rpg", Application.persistentDataPath, id);

            String jdata = AssetsManager.LoadEncryptedJsonFile(path, ThreadSave._key, ThreadSave._iv);

            if(!String.IsNullOrEmpty(jdata))
            {
                JSONNode node = JSONNode.Parse(jdata);
                if(node != null)
                {
                     node = node["1"];
                }

                if(node != null)
                {
                    // The file entry wins over the setting, and its icon key is icon_id where the
                    // setting uses s_icon_id.
                    description = node["description"].Value;
                    IconId = node["icon_id"].Value;
                }


            }

        }

        private string description;

        public string IconId;

        public override string Description
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// Returns the description, which stays null if neither source set it.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }

    }
}
