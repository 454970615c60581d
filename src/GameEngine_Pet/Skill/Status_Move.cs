/*
 * Changes the number of moves by extra, which GetExtraMove exposes. Setup and GetIcon treat only a
 * value above 0 as positive, and the description picks the increase or decrease text the same way.
 */
using UnityEngine;
using SimpleJSON;
using LitJson;

namespace GameEngine_Pet.Skill
{
    public class Status_Move : StatusLimit
    {
        /**
         * 增減的步數
         */
        public SecretInt extra = 0;

        public Status_Move()
        {
        }

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            // Zero counts as negative, so extra 0 gets the decrease icon and text.
            this.isPositive = extra > 0;
            this.isNegative = !this.isPositive;
            this.defaultIcon = this.isPositive ? "s3" : "s4";
        }

        public override string GetIcon()
        {
            // isPositive decides this on each call, not the stored defaultIcon.
            if (this.isPositive)
            {
                return "s3";
            }
            else
            {
                return "s4";
            }
        }

        public int GetExtraMove()
        {
            return extra;
        }

        public override string GetDescription()
        {
            if (extra > 0)
            {
                return Localization.Format("buff_move_inc", extra);
            }
            else
            {
                // The value keeps its sign, so -1 stays -1.
                return Localization.Format("buff_move_dec", extra);
            }
        }

        public override void WriteFull(BattleBuffWriter writer)
        {
            base.WriteFull(writer);
            writer["move"] = new JSONData(GetExtraMove());
        }
    }
}
