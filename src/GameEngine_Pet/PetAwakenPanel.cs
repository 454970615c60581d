/*
 * Fills the awaken panel's passive-skill cells from a skill list and destroys the panel when it is
 * exited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameEngine_Pet.Skill;

namespace GameEngine_Pet
{
    public class PetAwakenPanel : MonoBehaviour
    {
        public List<PassiveSkillCell> Cells;

        #region UI methods

        /// <summary>
        /// Pairs skills with cells by index and ignores any skills beyond the number of cells.
        /// Index 0 is treated as the solid skill, so its refresh button is hidden while every other
        /// filled cell keeps the refresh button state it already had.
        /// </summary>
        public void ImportSkills(List<SkillInfo_v2> skills, string petSerialId)
        {
            for (int i = 0; i < skills.Count; ++i)
            {
                if (i < Cells.Count)
                {
                    PassiveSkillCell cell = Cells[i];
                    cell.ImportSkillInfo(skills[i], petSerialId, i);
                    if (i == 0)
                    {
                        // disable random skill update button for solid skill
                        cell.RefreshBtn.gameObject.SetActive(false);
                    }
                }
            }
        }

        public void OnExit()
        {
            Destroy(this.gameObject);
        }
        #endregion
    }
}
