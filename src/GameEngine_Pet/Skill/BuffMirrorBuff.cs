using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 138. 아군 유닛 본인 제외 사망 시 생존자 전체에 해당 버프 추가 부여
     */
    public class BuffMirrorBuff : StatusLimit // 버프 138. 아군 유닛 본인 제외 사망 시 생존자 전체에 해당 버프 추가 부여
    {
        /// <summary>
        /// A mirror buff is used once: it is hidden when it fires and is not counted again.
        /// </summary>
        public bool visible = true;
    }
}
