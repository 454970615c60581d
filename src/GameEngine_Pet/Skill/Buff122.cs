using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 122. 이동할 때마다 해당 속성 이번 라운드 한정 공격력 시전 단계에 x% 증가
     */
    public class Buff122 : BuffAbility.Up // 버프 122. 이동할 때마다 해당 속성 이번 라운드 한정 공격력 시전 단계에 x% 증가
    {
    }
}
