/*
 * Holds one pet restriction as a type plus two integers and renders it as localized text. ToString
 * looks up a template by the type's name, fills {1} with a localized description of value and
 * fills {2} with param.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace GameEngine_Battle
{
    public struct PetRestriction
    {
        public PetRestrictionType type;

        public int value;

        public int param;

        public PetRestriction(PetRestrictionType tpe)
        {
            this.type = tpe;
            this.value = 0;
            this.param = 0;
        }

        /// <summary>
        /// The int is cast to PetRestrictionType without a range check. An undefined number still
        /// becomes an enum value, and its ToString yields the digits, which are then used as the
        /// localization key.
        /// </summary>
        public PetRestriction(int type, int value, int param)
        {
            this.type = (PetRestrictionType)type;
            this.value = value;
            this.param = param;
        }

        public override string ToString()
        {
            string description = string.Empty;
            if (type == PetRestrictionType.None)
            {
            }
            else if (type == PetRestrictionType.ClanStatModify || type == PetRestrictionType.ClanCDModify || type == PetRestrictionType.ClanDisable)
            {
                // For the three clan types, value is read as a PetClanEnum, and that enum name is
                // the localization key. None leaves the description empty.
                description = Localization.Get(((GameEngine_Pet.PetClanEnum)value).ToString());
            }
            else
            {
                description = PetRestrictionHelper.getDescription((BlockType)value);
            }

            // The placeholders are filled by plain Replace. For example, param 3 turns "{2}" into
            // "3".
            return string.Format(Localization.Get(type.ToString()).Replace("{1}", description).Replace("{2}", param.ToString()));
        }
    }
}
