using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 94. 피격시 n리필
     */
    public class Buff94 : BuffDropHeal.Force // 버프 94. 피격시 n리필
    {
    }
}
