/*
 * Changes the element a pet fights with. GetProperty returns the element it is given unchanged,
 * and Replace returns its stored property instead.
 */
using SimpleJSON;
using LitJson;

namespace GameEngine_Pet.Skill
{
    public class StatusPetProperty : StatusLimit
    {

        public class Replace : StatusPetProperty
        {
            public BlockType property;

            public Replace()
            {
            }

            /// <summary>
            /// Makes Setup mark a replacement as negative.
            /// </summary>
            public override bool checkIsPositive()
            {
                return false;
            }

            public override BlockType GetProperty(Pet pet, BlockType type)
            {
                // Ignores both pet and type, so every query reports the stored element.
                return property;
            }

            public override string GetDescription()
            {
                return Localization.Format("buff_rune_change", Block.GetBlockName(property));
            }

            public override string GetIcon()
            {
                return "s4";
            }

            public override void WriteFull(BattleBuffWriter writer)
            {
                base.WriteFull(writer);
                // Stored under "p" as the int value of the enum.
                writer["p"] = new JSONData((int)property);
            }
        }

        public StatusPetProperty()
        {
        }

        /**
         * 目前所帶的元素
         * pet, 持有者
         * type, 目前的屬性
         */
        public virtual BlockType GetProperty(Pet pet, BlockType type)
        {
            return type;
        }


    }
}
