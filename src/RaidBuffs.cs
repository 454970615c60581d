/*
 * Defines the live raid buff types and builds them from server skill settings. Create looks up the
 * setting for a boost id and maps its buffType to a buff object, and the subclasses compute their
 * effects from the stored numbers. Create returns null for an unknown id or for a buffType outside
 * 1 to 10, and it does not set endTime.
 */
using UnityEngine;
using System;

public abstract class RaidBuff
{
	public string id = string.Empty;
	public string belong = string.Empty;
	public bool toEnemy = false;
	public bool toPlayer = true;
	public bool allMembers = true;
	public long endTime;
	/// <summary>
	/// Gives the seconds from the server countdown time to endTime, which become negative once the
	/// buff has ended.
	/// </summary>
	public TimeSpan Remain
	{
		get
		{
			return TimeSpan.FromSeconds(endTime - GameTime.Instance.ServerUnixForCountDown);
		}
	}
    public bool InTime { get { return GameTime.Instance.ServerUnixForCountDown < endTime; } }

	public int limitProperty = 0;
	public int limitClan = 0;
	/// <summary>
	/// Each concrete class returns a fixed code from 1 to 7. These codes do not follow the same
	/// numbering as the setting's buffType.
	/// </summary>
	public abstract int type { get; }

	protected RaidBuff ()
	{
	}

    internal static RaidBuff Create(CoopBossSocket.RaidBoost boost)
    {
		if(ServerSettingManager.Instance.dict_AllGuildRaidSkillSetting.ContainsKey(boost.id))
		{
            var setting         = ServerSettingManager.Instance.dict_AllGuildRaidSkillSetting[boost.id];

            var type            = setting.buffType;
            RaidAbility.Attack attack;
			// Types 1 to 6 become attack buffs with multiple = value + 1, so a value of 0.25 gives
			// 1.25. Odd types apply to all members; even types do not.
			switch (type)
			{
            case 1:
                attack        = new RaidAbility.Attack() { id = boost.id,
					allMembers      = true,
					multiple        = setting.value + 1
				};
				return attack;

            case 2:
                attack        = new RaidAbility.Attack() { id = boost.id,
					allMembers  = false,
					multiple    = setting.value + 1
				};
				return attack;

			case 3:
				attack        = new RaidAbility.Attack() { id = boost.id,
					allMembers      = true,
					multiple        = setting.value + 1
				};
				// Types 3 and 4 limit the bonus to the property in param, and types 5 and 6 limit
				// it to the clan in param.
				attack.limitProperty = setting.param;
				return attack;

			case 4:
				attack        = new RaidAbility.Attack() { id = boost.id,
					allMembers  = false,
					multiple    = setting.value + 1
				};
				attack.limitProperty = setting.param;
				return attack;

			case 5:
				attack        = new RaidAbility.Attack() { id = boost.id,
					allMembers      = true,
					multiple        = setting.value + 1
				};
				attack.limitClan = setting.param;
				return attack;

			case 6:
				attack        = new RaidAbility.Attack() { id = boost.id,
					allMembers  = false,
					multiple    = setting.value + 1
				};
				attack.limitClan = setting.param;
				return attack;

			case 7:
				// Type 7 becomes a damage-down buff. Its percent is the value fraction, and its
				// rune is param read as a block type.
				var damageDown      = new RaidDamage.Down();
				damageDown.id       = boost.id;
				damageDown.allMembers  = true;
				damageDown.percent  = setting.value;
                damageDown.rune     = (BlockType)setting.param;
				return damageDown;

			case 8:
				// Type 8 stores the value as extra, while types 9 and 10 carry only the id.
				var blockHeart      = new RaidBlock.Heart();
				blockHeart.id       = boost.id;
				blockHeart.allMembers  = true;
				blockHeart.extra    = setting.value;
				return blockHeart;

			case 9:
				var freezeSkill     = new RaidFreeze.Skill();
				freezeSkill.id      = boost.id;
				freezeSkill.allMembers  = true;
				return freezeSkill;

			case 10:
				var freezeAttack    = new RaidFreeze.Attack();
				freezeAttack.id     = boost.id;
				freezeAttack.allMembers  = true;
				return freezeAttack;
			}
		}
		return null;
    }
}

public abstract class RaidAbility : RaidBuff
{
	public float multiple = 1f;
	protected RaidAbility ()
	{
	}

	public class Attack : RaidAbility
	{
		public override int type { get { return 1; } }

		/// <summary>
		/// Returns only the extra attack. With multiple 1.25 and atk 1000 the addon is 250; it is 0
		/// when the clan or property check fails.
		/// </summary>
		public override float GetAddon (float atk, int clan, int property)
		{
			atk = base.GetAddon(atk, clan, property);
			return atk * (multiple - 1f);
		}
	}

	public class RHP : RaidAbility
	{
		public override int type { get { return 2; } }

		public override float GetAddon (float rhp, int clan, int property)
		{
			rhp = base.GetAddon(rhp, clan, property);
			return rhp * (multiple - 1f);
		}
	}

	/// <summary>
	/// A limit of zero or less lets every value pass.
	/// </summary>
	protected bool IsPassProperty (int p)
	{
		return limitProperty <= 0 || p == limitProperty;
	}

	protected bool IsPassClan (int c)
	{
		return limitClan <= 0 || c == limitClan;
	}

	public virtual float GetAddon (float v,int clan, int property)
	{
		if(IsPassClan(clan) && IsPassProperty(property))
		{
			return v;
		}
		return 0f;
	}
}

public abstract class RaidDamage : RaidBuff
{
	public float percent = 0.0f;
	public BlockType rune = BlockType.ANY_COLOR;
	protected RaidDamage ()
	{
	}
    public class Up : RaidDamage
    {
        public override int type { get { return 3; } }        
    }

    public class Down : RaidDamage
    {
        public override int type { get { return 4; } }        
    }

	public virtual float GetDelta(float dmg,BlockType atkType)
	{
        // ANY_COLOR matches every attack type. With percent 0.2, a damage of 500 gives a delta of
        // 100.
        if (rune == BlockType.ANY_COLOR || rune == atkType)
        {
            return dmg * percent;
        }
		return 0f;
    }
}

public abstract class RaidBlock : RaidBuff
{
	public float extra = 0f;
	public BlockType rune = BlockType.NONE;
	protected RaidBlock ()
	{
	}

	public class Heart : RaidBlock
	{
		public override int type { get { return 5; } }
	}
}

public abstract class RaidFreeze : RaidBuff
{
	protected RaidFreeze ()
	{
	}

	public class Attack : RaidFreeze
	{
		public override int type { get { return 6; } }
	}

	public class Skill : RaidFreeze
	{
		public override int type { get { return 7; } }
	}
}
