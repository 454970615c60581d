/*
 * Both reject lists yield only BlockType.NONE, for skill and non-skill sources alike.
 */
using System.Collections.Generic;

using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 99. 특수블록 생성 반사
     */
    public class Buff99 : BuffBlockReject // 버프 99. 특수블록 생성 반사
    {
        public override IEnumerable<BlockType> RejectsDevote(bool isSkill)
        {
            yield return BlockType.NONE;
        }

        public override IEnumerable<BlockType> RejectsExchange(bool isSkill)
        {
            yield return BlockType.NONE;
        }
    }
}
