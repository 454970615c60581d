/*
 * Per-round block exchange whose locks can be bombs. When a lock is a LockBomb, LockIt copies
 * bombTime, v and u into it after the base lock. WriteFull stores those three values under bomb, v
 * and u.
 */
using SimpleJSON;
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 95. 전투중 무작위 블럭 볼트화 / 폭탄화
     */
    public class Buff95 : BuffBlockExchange.Round
    {
        public SecretInt bombTime = 1;
        public SecretFloat v = 1f;
        public SecretInt u = 1;

        protected override void LockIt(BlockLock locker)
        {
            base.LockIt(locker);
            // Other lock kinds keep the settings the base lock gave them.
            if (locker is LockBomb)
            {
                var bomb = locker as LockBomb;
                bomb.times = this.bombTime;
                bomb.v = this.v;
                bomb.u = this.u;
            }
        }

        public override void WriteFull(BattleBuffWriter writer)
        {
            base.WriteFull(writer);
            writer["bomb"] = new JSONData(bombTime.Value);
            writer["v"] = new JSONData(v.Value.ToString("0.0##"));
            writer["u"] = new JSONData(u.Value);
        }
    }
}
