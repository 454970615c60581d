/*
 * Raises a pet's maximum HP: GetExtraHP returns max times extraPercent, so max 2000 and
 * extraPercent 0.1 give 200, and the description formats extraPercent into the percent text.
 */
using SimpleJSON;
using LitJson;

namespace GameEngine_Pet.Skill
{
    public class StatusHPMax : StatusLimit
    {
        /**
         * 增加的比例
         */
        public float extraPercent;
        protected string defaultIcon = "s3";

        public StatusHPMax()
        {
        }

        internal float GetExtraHP(float max)
        {
            return max * extraPercent;
        }

        public override string GetDescription()
        {
            return string.Format(Localization.Get("buff_hp") + Localization.Get("buff_inc") + Localization.Get("buff_percent"), extraPercent);
        }
    }
}
