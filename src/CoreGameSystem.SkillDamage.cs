/*
 * Works out skill effects for pets from the affect lists of an EffectProperty_v2: target lists,
 * counts of runes consumed from the board, damage figures and a few heals and status effects, plus
 * the checks that end a battle. Most numbered skills come as a family: a _Target method picks pets
 * through SC_FindTargets, an optional _Devote method consumes runes and returns how many went, and
 * a _Damage method turns an ability value, an HP figure or a flat value into damage. Where a
 * _Damage method takes a devote count, the matching _Devote call has to run first, because its
 * return value is that argument. The PP_Where readers give defaults for short lists, while the
 * methods that index the lists directly need those entries to exist. The unit codes are read the
 * same way throughout: 1 scales by a percentage, 2 multiplies by the value, and in SDC_Damage 3
 * uses the value as a flat amount.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet.Skill;
using Spine.Unity;

using Random = UnityEngine.Random;

public partial class CoreGameSystem : MonoBehaviour {

	/// <summary>
	/// Reads the ID of rune entry i, or the default when the list has no entry i, so configured
	/// skills may leave trailing entries out.
	/// </summary>
	private int PP_WhereR( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, int @default = 0 ) {
		return ( pp.AffectRunes.Count <= i ) ? @default : pp.AffectRunes[i].ID;
	}

	private int PP_WhereS( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, int @default = 0 ) {
		return ( pp.AffectBuffs.Count <= i ) ? @default : pp.AffectBuffs[i].ID;
	}

	private int PP_WhereB( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, int @default = 0 ) {
		return ( pp.AffectAbilityValues.Count <= i ) ? @default : pp.AffectAbilityValues[i].ID;
	}

	private int PP_WhereL( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, int @default = 0 ) {
		return ( pp.AffectAttackType.Count <= i ) ? @default : pp.AffectAttackType[i].ID;
	}

	// The readers below follow PP_WhereR: entry i of one affect list, or the default when the
	// list is shorter.
	private float PP_WhereV( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, float @default = 0f ) {
		return ( pp.AffectValues.Count <= i ) ? @default : pp.AffectValues[i].Value;
	}

	private int PP_WhereU( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, int @default = 0 ) {
		return ( pp.AffectUnits.Count <= i ) ? @default : pp.AffectUnits[i].ID;
	}

	private int PP_WhereF( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, int @default = 0 ) {
		return ( pp.AffectFactions.Count <= i ) ? @default : pp.AffectFactions[i].ID;
	}

	private int PP_WhereM( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, int @default = 0 ) {
		return ( pp.AffectCharacteristics.Count <= i ) ? @default : pp.AffectCharacteristics[i].ID;
	}

	private int PP_WhereP( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, int @default = 0 ) {
		return ( pp.AffectPropertys.Count <= i ) ? @default : pp.AffectPropertys[i].ID;
	}

	private int PP_WhereC( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, int @default = 0 ) {
		return ( pp.AffectClans.Count <= i ) ? @default : pp.AffectClans[i].ID;
	}

	private int PP_WhereA( GameEngine_Pet.Skill.EffectProperty_v2 pp, int i = 0, int @default = 0 ) {
		return ( pp.AffectPlayerActions.Count <= i ) ? @default : pp.AffectPlayerActions[i].ID;
	}

	/// <summary>
	/// Unit u=3 returns v itself, floored. Otherwise the base is SC_PetAbility for `which`, scaled
	/// by u: 1 treats v as a percent and 2 as a factor, and any other unit leaves the base
	/// unscaled. For example, an attack of 200 with v=150 and u=1 gives 300, and with u=2 it gives
	/// 30000.
	/// </summary>
	private float SDC_Damage( Pet pet, float v, int u, GameEngine_Pet.Skill.BuffAbility.Which which = GameEngine_Pet.Skill.BuffAbility.Which.Attack ) {
		float damage = 0f;
		if ( u == 3 ) {
			damage = v;
		} else {
			damage = SC_PetAbility( pet, (int)which, true );
			if ( u == 1 ) {
				damage *= v / 100f;
			} else if ( u == 2 ) {
				damage *= v;
			}
		}
		return Mathf.Floor( damage );
	}

    /// <summary>
    /// Picks up to v runes of type r and consumes them through the list overload. When v is at
    /// least the number on the board, every one is taken. Otherwise the picks are fixed by the
    /// round counters, so the same board and round give the same picks.
    /// </summary>
    protected int SC_Devote( Pet pet, int r, int v ) {
        List<Block> list = this.SC_RunesInBoard( r, false );
        List<Block> picked = new List<Block>();
        if ( v >= list.Count ) {
            picked.AddRange( list );
        } else {
            // The seed steps by 7 and indexes the shrinking list modulo its count, so a rune is
            // never picked twice. For example, 5 runes with seed 10 pick index 0, then seed 17
            // picks index 1 of the remaining 4.
            int seed = (int)Mode.roundTotal + (int)Mode.moveRound;
            for ( int i = 0; i < v && list.Count > 0; i++ ) {
                int index = seed % list.Count;
                picked.Add( list[index] );
                list.RemoveAt( index );
                seed += 7;
            }
        }
        return SC_Devote( pet, picked );
    }

    /// <summary>
    /// Returns how many blocks were really consumed, which can be fewer than the list holds: null
    /// blocks, blocks whose type a BuffBlockReject rejects, and locked blocks that refuse devotion
    /// are all skipped and not counted.
    /// </summary>
    protected int SC_Devote( Pet pet, List<Block> list ) {
        List<int> rejectedTypes = new List<int>();
        // The rejected types from every BuffBlockReject are gathered first, with no duplicates, so
        // each block is then tested against one combined list.
        foreach (BuffBlockReject current in this.GetAllBuffs<BuffBlockReject>( true, true, true, true, true, true )) {
            foreach (BlockType rejectedType in current.RejectsDevote( true )) {
                rejectedTypes.AddUnqiue( (int)rejectedType );
            }
        }
        int consumed = 0;
        foreach (Block block in list) {
            if (block != null && !rejectedTypes.Contains( block._type )) {
                BlockLock locker = this.blocks.appendage.GetLocker( block );
                // A locked block is consumed only after its lock is broken, and only when the lock
                // allows devotion. A lock that refuses skips the block entirely, with no effect,
                // no particle and no count.
                if (locker != null) {
                    if (locker.AbleDevote()) {
                        locker.LockBreak();
                    } else {
                        continue;
                    }
                }
                this.destroyBlockEffect( block );
                this.destroyBlockAttackParticle( block, block._type, true, pet, true );
                // A consumed block that the godball's primary branch accepts turns the primary
                // skill on. This happens before the block is recycled.
                if (this.godball.primaryBranch.Block( block )) {
                    this.godball.SetPrimarySkillActive( true );
                }
                this.RecycleBlock( block );
                consumed++;
            }
        }
        return consumed;
    }

    /// <summary>
    /// Indexes the first faction and characteristic entries directly, so both lists must hold at
    /// least one entry. The other _Target methods that read [0] have the same precondition.
    /// </summary>
    protected List<Pet> SDC1_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        int which2 = pp.AffectCharacteristics[0].ID;
        return this.SC_FindTargets( pet, which, which2, 0, 0, true, false, false, false, null );
    }

    /// <summary>
    /// Scales ability aBID by the first value according to the first unit, then floors it. For
    /// example, an ability of 350 with value 40 and unit 1 gives 140.
    /// </summary>
    protected int SDC1( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int aBID = pp.AffectAbilityValues[0].ID;
        SecretFloat value = pp.AffectValues[0].Value;
        int id = pp.AffectUnits[0].ID;
        float damage = this.SC_PetAbility( pet, aBID, true );
        if (id == 1) {
            damage *= (float)value / 100f;
        } else if (id == 2) {
            damage *= (float)value;
        }
        return Mathf.FloorToInt( damage );
    }

    protected List<Pet> SDC3_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        int which2 = pp.AffectCharacteristics[0].ID;
        return this.SC_FindTargets( pet, which, which2, 0, 0, true, false, false, false, null );
    }

    protected int SDC3_Devote( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int r = pp.AffectRunes[0].ID;
        int v = (int)pp.AffectValues[0].Value;
        return this.SC_Devote( pet, r, v );
    }

    /// <summary>
    /// Always starts from ability 1. The second value and unit apply when at least one rune was
    /// devoted, and the third apply when none was. The result is not floored.
    /// </summary>
    protected float SDC3_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, int devote ) {
        float damage = this.SC_PetAbility( pet, 1, true );
        int unit = 2;
        float value = 1f;
        if (devote > 0) {
            value = pp.AffectValues[1].Value;
            unit = pp.AffectUnits[1].ID;
        } else {
            value = pp.AffectValues[2].Value;
            unit = pp.AffectUnits[2].ID;
        }
        if (unit == 1) {
            damage *= value / 100f;
        } else if (unit == 2) {
            damage *= value;
        }
        return damage;
    }

    protected List<Pet> SDC4_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        int which2 = pp.AffectCharacteristics[0].ID;
        return this.SC_FindTargets( pet, which, which2, 0, 0, true, false, false, false, null );
    }

    /// <summary>
    /// The HP source depends on the first faction: 1 uses the player's current HP; otherwise PvP
    /// uses the enemy's shared HP, and other modes use the target's own HP. After scaling, the
    /// result is limited by the second value when present, or else by a very large default cap.
    /// </summary>
    protected float SDC4_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target ) {
        int id = pp.AffectFactions[0].ID;
        SecretFloat value = pp.AffectValues[0].Value;
        int id2 = pp.AffectUnits[0].ID;
        float cap = 2.14748365E+09f;
        if (pp.AffectValues.Count > 1) {
            cap = pp.AffectValues[1].Value;
        }
        float damage = 0f;
        // For example, a target with 8000 HP, value 10 and unit 1 gives 800. With a second value
        // of 500, the result drops to 500.
        if (id == 1) {
            damage = this.currentMode.GetPlayerHP( false );
        } else if (this.IsPVP) {
            damage = this.currentMode.GetEnemyHP();
        } else {
            damage = (float)target.GetHP();
        }
        if (id2 == 1) {
            damage *= (float)value / 100f;
        } else if (id2 == 2) {
            damage *= (float)value;
        }
        if (( damage ).CompareTo( cap ) > 0) {
            damage = cap;
        }
        return damage;
    }

    protected List<Pet> SDC5_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        int which2 = pp.AffectCharacteristics[0].ID;
        return this.SC_FindTargets( pet, which, which2, 0, 0, true, false, false, false, null );
    }

    /// <summary>
    /// Damage is the sum of ability aBID over every pet found with the second faction and
    /// characteristic entries and the first property, scaled once by the first value and unit. With
    /// no pets found it is 0.
    /// </summary>
    protected float SDC5_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[1].ID;
        int which2 = pp.AffectCharacteristics[1].ID;
        int which3 = pp.AffectPropertys[0].ID;
        int aBID = pp.AffectAbilityValues[0].ID;
        SecretFloat value = pp.AffectValues[0].Value;
        int id = pp.AffectUnits[0].ID;
        List<Pet> list = this.SC_FindTargets( pet, which, which2, which3, 0, false, false, false, false, null );
        float damage = 0f;
        foreach (Pet current in list) {
            damage += (float)this.SC_PetAbility( current, aBID, true );
        }
        if (id == 1) {
            damage *= (float)value / 100f;
        } else if (id == 2) {
            damage *= (float)value;
        }
        return damage;
    }

    /// <summary>
    /// Turns the property entry at index into a rune type through SC_RuneSP. It falls back to the
    /// pet's own property when the list is null or empty, or when the result is NONE or ANY_COLOR.
    /// </summary>
    protected BlockType SDC_Rune( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, int index = 0 ) {
        BlockType blockType = BlockType.NONE;
        if (pp.AffectPropertys != null && pp.AffectPropertys.Count > 0) {
            blockType = this.SC_RuneSP( this.PP_WhereP( pp, index, 0 ) );
        }
        if (blockType == BlockType.NONE || blockType == BlockType.ANY_COLOR) {
            blockType = pet.GetProperty( true );
        }
        return blockType;
    }

    protected List<Pet> SDC15_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        // The characteristic is fixed at 1 here, and only the faction comes from the skill.
        return this.SC_FindTargets( pet, which, 1, 0, 0, true, false, false, false, null );
    }

    /// <summary>
    /// Works like SDC4_Damage but from maximum HP. The target's IsPlayer picks the player pool, PvP
    /// picks the enemy pool, and otherwise the target's own maximum is used, with the same optional
    /// cap from the second value.
    /// </summary>
    protected float SDC15_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target ) {
        SecretFloat value = pp.AffectValues[0].Value;
        int id = pp.AffectUnits[0].ID;
        float cap = 2.14748365E+09f;
        if (pp.AffectValues.Count > 1) {
            cap = pp.AffectValues[1].Value;
        }
        float damage = 0f;
        if (target.IsPlayer) {
            damage = this.currentMode.GetPlayerHPMax( true );
        } else if (this.IsPVP) {
            damage = this.currentMode.GetEnemyHPMax( true );
        } else {
            damage = target.GetMaxHP( true );
        }
        if (id == 1) {
            damage *= (float)value / 100f;
        } else if (id == 2) {
            damage *= (float)value;
        }
        if (( damage ).CompareTo( cap ) > 0) {
            damage = cap;
        }
        return damage;
    }

    /// <summary>
    /// Finds pets with the first faction and characteristic (defaults 3 and 2), shuffles them and
    /// keeps at most the first value's count (default 3). A shorter list is returned whole.
    /// </summary>
    protected List<Pet> SDC150_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        List<Pet> source = this.SC_FindTargets( pet, this.PP_WhereF( pp, 0, 3 ), this.PP_WhereM( pp, 0, 2 ), 0, 0, true, false, false, false, null );
        int count = (int)this.PP_WhereV( pp, 0, 3f );
        return this.ShuffleList<Pet>( source, string.Empty, 0 ).Take( count ).ToList<Pet>();
    }

    /// <summary>
    /// The damage is the flat third value (default 5), and the caster and target do not change it.
    /// </summary>
    protected float SDC150_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target ) {
        return this.PP_WhereV( pp, 2, 5f );
    }

    /// <summary>
    /// Heals the target by the second value as a percent (default 5), through the player or pet
    /// heal path depending on IsPlayer, and then calls Remove140 on the target.
    /// </summary>
    protected void SDC150_Heal( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target ) {
        float percent = this.PP_WhereV( pp, 1, 5f );
        int hp, maxHp;
        this.GetHP( target, out hp, out maxHp );
        // The heal is a percent of the second value returned by GetHP. For example, 1000 with
        // percent=5 heals 50, floored.
        int v = Mathf.FloorToInt( (float)maxHp * percent / 100f );
        if (target.IsPlayer) {
            healOnPlayer( v, target );
        } else {
            healOnPet( v, target, true, true );
        }
        this.Remove140( target );
    }

    protected List<Pet> SDC200_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        int which2 = pp.AffectCharacteristics[0].ID;
        return this.SC_FindTargets( pet, which, which2, 0, 0, true, false, false, false, null );
    }

    /// <summary>
    /// Always asks SC_Devote for 35 runes of the first rune type. The board count and the lock and
    /// reject rules decide how many are really consumed.
    /// </summary>
    protected int SDC200_Devote( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int r = pp.AffectRunes[0].ID;
        int v = 35;
        return this.SC_Devote( pet, r, v );
    }

    /// <summary>
    /// Integer division: only whole groups of groupSize consumed runes count. For example, groupSize=5 and
    /// devote=12 give 2 groups, so the damage is 2 × value.
    /// </summary>
    protected float SDC200_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, int devote ) {
        // The first value is the group size and the second is the damage per group.
        int groupSize = Mathf.FloorToInt( pp.AffectValues[0].Value );
        SecretFloat value = pp.AffectValues[1].Value;
        float damage = (float)value;
        devote /= groupSize;
        damage *= (float)devote;
        // The product is floored and then returned as a float.
        return Mathf.FloorToInt( damage );
    }

    protected List<Pet> SDC201_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        int which2 = pp.AffectCharacteristics[0].ID;
        return this.SC_FindTargets( pet, which, which2, 0, 0, true, false, false, false, null );
    }

    protected int SDC201( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[1].ID;
        int which2 = pp.AffectCharacteristics[1].ID;
        int aBID = pp.AffectAbilityValues[0].ID;
        SecretFloat value = pp.AffectValues[0].Value;
        int id = pp.AffectUnits[0].ID;
        float damage = 0f;
        foreach (Pet current in this.SC_FindTargets( pet, which, which2, 0, 0, false, false, false, false, null )) {
            damage += (float)this.SC_PetAbility( current, aBID, true );
        }
        if (id == 1) {
            damage *= (float)value / 100f;
        } else if (id == 2) {
            damage *= (float)value;
        }
        return Mathf.FloorToInt( damage );
    }

    protected List<Pet> SDC203_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        int which2 = pp.AffectCharacteristics[0].ID;
        return this.SC_FindTargets( pet, which, which2, 0, 0, true, false, false, false, null );
    }

    protected int SDC203_Devote( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int r = pp.AffectRunes[0].ID;
        int v = 35;
        return this.SC_Devote( pet, r, v );
    }

    protected int SDC203_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, int devote ) {
        // Value layout: [0] is the group size, [1] is the damage per group and [2] is the cap.
        int groupSize = Mathf.FloorToInt( pp.AffectValues[0].Value );
        SecretFloat value = pp.AffectValues[1].Value;
        SecretFloat value2 = pp.AffectValues[2].Value;

        // With kizunaOpen, the cap is raised by the DamageLimit boost computed from the cap
        // itself, so only the limit grows and the per-group damage stays the same.
        if (pet.kizunaOpen) value2 = (SecretFloat)((float)value2 + KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DamageLimit>(pet, (float)value2));

        float damage = (float)value;
        // A group size of 0 or less counts as exactly one group, whatever the devote count.
        if (groupSize > 0) {
            devote /= groupSize;
        } else {
            devote = 1;
        }
        damage *= (float)devote;
        // The grouped damage is capped at value2. For example, devote=9 with groupSize=3 and value=100
        // gives 300, and a cap of 250 returns 250.
        if (damage.CompareTo( (float)value2 ) > 0) {
            damage = (float)value2;
        }
        return Mathf.FloorToInt( damage );
    }

    protected List<Pet> SDC204_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        int which2 = pp.AffectCharacteristics[0].ID;
        return this.SC_FindTargets( pet, which, which2, 0, 0, true, false, false, false, null );
    }

    protected int SDC204_Devote( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int r = pp.AffectRunes[0].ID;
        int v = 35;
        return this.SC_Devote( pet, r, v );
    }

    /// <summary>
    /// The ability is multiplied by a multiplier, and the units read here play no part. The
    /// multiplier is the first value, times devote × second value when any rune was devoted, and is
    /// capped by the third value. The kizuna boost raises only that cap.
    /// </summary>
    protected int SDC204_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, int devote ) {
        int aBID = pp.AffectAbilityValues[0].ID;
        SecretFloat value = pp.AffectValues[0].Value;
        int id = pp.AffectUnits[0].ID;
        SecretFloat value2 = pp.AffectValues[1].Value;
        int id2 = pp.AffectUnits[1].ID;
        SecretFloat value3 = pp.AffectValues[2].Value;
        int id3 = pp.AffectUnits[2].ID;

        if (pet.kizunaOpen) value3 = (SecretFloat)((float)value3 + KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DamageLimit>(pet, (float)value3));

        float damage = this.SC_PetAbility( pet, aBID, true );
        float multiplier = (float)value;
        // For example, value=1, value2=0.2 and devote=10 give a multiplier of 2. With a cap of 1.5
        // and an ability of 400, the damage is 600.
        if (devote > 0) {
            multiplier *= devote * (float)value2;
        }
        if (multiplier.CompareTo( (float)value3 ) > 0) {
            multiplier = (float)value3;
        }
        damage *= multiplier;
        return Mathf.FloorToInt( damage );
    }

    protected List<Pet> SDC217_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        int which2 = pp.AffectCharacteristics[0].ID;
        return this.SC_FindTargets( pet, which, which2, 0, 0, true, false, false, false, null );
    }

    /// <summary>
    /// Sums ability aBID over the pets found with the second faction and characteristic entries,
    /// scales the sum by the first value and unit, and floors it, although the return type is
    /// float.
    /// </summary>
    protected float SDC217_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[1].ID;
        int which2 = pp.AffectCharacteristics[1].ID;
        int aBID = pp.AffectAbilityValues[0].ID;
        SecretFloat value = pp.AffectValues[0].Value;
        int id = pp.AffectUnits[0].ID;
        float damage = 0f;
        foreach (Pet current in this.SC_FindTargets( pet, which, which2, 0, 0, false, false, false, false, null )) {
            damage += this.SC_PetAbility( current, aBID, true );
        }
        if (id == 1) {
            damage *= (float)value / 100f;
        } else if (id == 2) {
            damage *= (float)value;
        }
        return Mathf.FloorToInt( damage );
    }

    /// <summary>
    /// The first search passes the property and clan filters along with extra flags. Characteristic
    /// defaults to 1, and property and clan default to 0.
    /// </summary>
    protected List<Pet> SDC71_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int characteristic = this.PP_WhereM( pp, 0, 1 );
        int iD = this.PP_WhereP( pp, 0, 0 );
        int iD2 = this.PP_WhereC( pp, 0, 0 );
        List<Pet> list = this.SC_FindTargets( pet, 2, characteristic, iD, iD2, true, true, true, false, null );
        // Falls back to an unfiltered search when the filtered one finds nothing, and always when
        // characteristic is 2.
        if (list.Count <= 0 || characteristic == 2) {
            return this.SC_FindTargets( pet, 2, characteristic, 0, 0, true, false, false, false, null );
        }
        List<Pet> targets = new List<Pet>();
        // Only characteristic values 1, 3 and 4 add targets. Any other characteristic returns an empty list.
        if (characteristic == 1) {
            // Characteristic 1 keeps only the first pet found. Characteristics 3 and 4 pass the
            // list with 2 or 3 to the AddRange overload.
            targets.Add( list[0] );
        } else if (characteristic == 3) {
            targets.AddRange( list, 2, 0 );
        } else if (characteristic == 4) {
            targets.AddRange( list, 3, 0 );
        }
        return targets;
    }

    /// <summary>
    /// The ability id comes from the second ability entry, not the first, and defaults to 1. With
    /// every default in place (value 1, unit 2), the damage equals that ability, floored.
    /// </summary>
    protected float SDC71_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int aBID = this.PP_WhereB( pp, 1, 1 );
        float v = this.PP_WhereV( pp, 0, 1f );
        int u = this.PP_WhereU( pp, 0, 2 );
        float damage = this.SC_PetAbility( pet, aBID, true );
        if (u == 1) {
            damage *= v / 100f;
        } else if (u == 2) {
            damage *= v;
        }
        return Mathf.FloorToInt( damage );
    }

    protected List<Pet> SDC123_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int characteristic = this.PP_WhereM( pp, 0, 1 );
        int iD = this.PP_WhereP( pp, 0, 0 );
        int iD2 = this.PP_WhereC( pp, 0, 0 );
        // Searches with faction 2 and the skill's characteristic, property and clan, which default
        // to 1, 0 and 0.
        return this.SC_FindTargets( pet, 2, characteristic, iD, iD2, true, false, false, false, null );
    }

    protected float SDC123_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        float v = this.PP_WhereV( pp, 0, 1f );
        int u = this.PP_WhereU( pp, 0, 2 );
        // Defaults are value 1 and unit 2, so an empty property gives damage equal to the caster's
        // attack.
        return this.SDC_Damage( pet, v, u, BuffAbility.Which.Attack );
    }

    protected List<Pet> SDC124_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        // Uses faction 2 and characteristic 2, and passes the first value (default 1) to the
        // single-argument GetRange overload.
        return this.SC_FindTargets( pet, 2, 2, 0, 0, true, false, false, false, null ).GetRange( (int)this.PP_WhereV( pp, 0, 1f ) );
    }

    protected float SDC124_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        float v = this.PP_WhereV( pp, 1, 1f );
        int u = this.PP_WhereU( pp, 0, 2 );
        int iD = this.PP_WhereP( pp, 0, 0 );
        return this.SDC_Damage( pet, v, u, BuffAbility.Which.Attack );
    }

    /// <summary>
    /// Extra damage against one target, paid only when the target matches the second property entry
    /// by type and the first clan entry by clan. A 0 in either entry means that test passes. The
    /// bonus uses the third value and the second unit, based on attack.
    /// </summary>
    protected float SDC124_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target ) {
        float bonus = 0f;
        int iD = this.PP_WhereP( pp, 1, 0 );
        int iD2 = this.PP_WhereC( pp, 0, 0 );
        if (iD == 0 || this.SC_FindTypePet( target, iD )) {
            if (iD2 == 0 || this.SC_FindClanPet( target, iD2 )) {
                float v = this.PP_WhereV( pp, 2, 1f );
                int u = this.PP_WhereU( pp, 1, 2 );
                int iD3 = this.PP_WhereP( pp, 2, 0 );
                bonus += this.SDC_Damage( pet, v, u, BuffAbility.Which.Attack );
            }
        }
        return bonus;
    }

    /// <summary>
    /// Attack scaled by the first value and unit (defaults 1 and 2), through SDC_Damage.
    /// </summary>
    protected float SDC128_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        float v = this.PP_WhereV( pp, 0, 1f );
        int u = this.PP_WhereU( pp, 0, 2 );
        int iD = this.PP_WhereP( pp, 0, 0 );
        return this.SDC_Damage( pet, v, u, BuffAbility.Which.Attack );
    }

    /// <summary>
    /// Damage is built from HP already lost, and targets come from the skill-wide SC_FindTargets
    /// overload. The second faction entry (default 1) chooses whose losses count: 1 the caster's
    /// side, 2 the other side, 3 both, and 4 only the caster's own. Sums are kept in a long while
    /// adding.
    /// </summary>
    protected void SDC152_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, out List<Pet> targets, out float damage ) {
        targets = this.SC_FindTargets( pet, pp, true, false, false );
        damage = 0f;
        int hp = 0;
        int maxHp = 0;
        long lostHp = 0L;
        int faction = this.PP_WhereF( pp, 1, 1 );
        int characteristic = this.PP_WhereM( pp, 1, 2 );
        float v = this.PP_WhereV( pp, 0, 25f );
        int u = this.PP_WhereU( pp, 0, 1 );
        bool countOwnSide = faction == 1 || faction == 3;
        bool countOtherSide = faction == 2 || faction == 3;
        if (faction == 4) {
            this.GetHP( pet, out hp, out maxHp );
            lostHp += (long)( maxHp - hp );
        } else if (this.IsPVP) {
            if (pet.IsPlayer) {
                if (countOwnSide) {
                    lostHp += (long)( this.Mode.GetPlayerHPMax( true ) - this.Mode.GetPlayerHP( false ) );
                }
                if (countOtherSide) {
                    lostHp += (long)( this.Mode.GetEnemyHPMax( true ) - this.Mode.GetEnemyHP() );
                }
            } else {
                if (countOtherSide) {
                    lostHp += (long)( this.Mode.GetPlayerHPMax( true ) - this.Mode.GetPlayerHP( false ) );
                }
                if (countOwnSide) {
                    lostHp += (long)( this.Mode.GetEnemyHPMax( true ) - this.Mode.GetEnemyHP() );
                }
            }
        } else {
            // In other modes the player's side is one pool, while the enemy side is added up pet
            // by pet below.
            if ((pet.IsPlayer && countOwnSide) || (!pet.IsPlayer && countOtherSide)) {
                lostHp += (long)( this.Mode.GetPlayerHPMax( true ) - this.Mode.GetPlayerHP( false ) );
            }
            // In PVE the opposing side is summed per pet found with the faction/characteristic filter.
            if ((pet.IsPlayer && countOtherSide) || (!pet.IsPlayer && countOwnSide)) {
                foreach (Pet current in this.SC_FindTargets( pet, faction, characteristic, 0, 0, true, false, false, false, null )) {
                    this.GetHP( current, out hp, out maxHp );
                    lostHp += (long)( maxHp - hp );
                }
            }
        }
        // For example, in PvE with faction 3 and a player pet: a player pool at 3000 of 5000 plus
        // two enemies each down 500 gives 3000 lost. With v=25 and u=1 that is 750. Any unit other
        // than 1, 2 or 3 leaves the damage at 0.
        if (u == 1) {
            damage = (float)lostHp * v / 100f;
        } else if (u == 2) {
            damage = (float)lostHp * v;
        } else if (u == 3) {
            damage = (float)lostHp;
        }
    }

    /// <summary>
    /// Targets use faction 2 and characteristic 1 with the fourth search flag set. The damage is
    /// attack scaled by the first value and unit, with defaults of 10 and 1 (10%).
    /// </summary>
    protected void SDC164_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, out List<Pet> targets, out float damage ) {
        targets = this.SC_FindTargets( pet, 2, 1, 0, 0, true, false, false, true, null );
        float v = this.PP_WhereV( pp, 0, 10f );
        int u = this.PP_WhereU( pp, 0, 1 );
        damage = this.SDC_Damage( pet, v, u, BuffAbility.Which.Attack );
    }

    /// <summary>
    /// Same damage as SDC164_Damage, but targets come from the skill's own faction and
    /// characteristic through the EffectProperty_v2 search overload.
    /// </summary>
    protected void SDC166_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, out List<Pet> targets, out float damage ) {
        targets = this.SC_FindTargets( pet, pp, true, false, false );
        float v = this.PP_WhereV( pp, 0, 10f );
        int u = this.PP_WhereU( pp, 0, 1 );
        damage = this.SDC_Damage( pet, v, u, BuffAbility.Which.Attack );
    }

    /// <summary>
    /// Candidates are values 1 to 4. A missing entry reads as 0 and still passes the non-negative
    /// test, so it joins as a zero candidate, while negative values are left out. _arcR.Next picks
    /// one candidate, which is then applied as attack damage with the second unit (default 2).
    /// </summary>
    protected float SDC169_ExtraDamage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target ) {
        List<float> list = new List<float>();
        for (int i = 1; i < 5; i++) {
            float candidate = this.PP_WhereV( pp, i, 0f );
            if (candidate >= 0f) {
                list.Add( candidate );
            }
        }
        float v = this._arcR.Next( list, "SDC168_Extra", 0f );
        return this.SDC_Damage( pet, v, this.PP_WhereU( pp, 1, 2 ), BuffAbility.Which.Attack );
    }

    /// <summary>
    /// Scales ability aBID by the first value and unit, floors the result, and calls SDC433_Effect
    /// for the same skill before returning.
    /// </summary>
    protected int SDC433_Damage( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int aBID = pp.AffectAbilityValues[0].ID;
        SecretFloat value = pp.AffectValues[0].Value;
        int id = pp.AffectUnits[0].ID;
        float damage = this.SC_PetAbility( pet, aBID, true );
        if (id == 1) {
            damage *= (float)value / 100f;
        } else if (id == 2) {
            damage *= (float)value;
        }
        SDC433_Effect( pet, pp );
        return Mathf.FloorToInt( damage );
    }

    /// <summary>
    /// Builds a SlienceAttack from the third value and then the second, both floored and passed in
    /// that order, and sets its remaining count to 1.
    /// </summary>
    protected GameEngine_Pet.Skill.StatusLimit SDC433_Effect( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        SecretFloat value = pp.AffectValues[1].Value;
        SecretFloat value2 = pp.AffectValues[2].Value;
        SlienceAttack slienceAttack = new SlienceAttack( Mathf.FloorToInt( (float)value2 ), Mathf.FloorToInt( (float)value ) );
        slienceAttack.SetRemain( 1 );
        return slienceAttack;
    }

    protected List<Pet> SDC433_Target( Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp ) {
        int which = pp.AffectFactions[0].ID;
        int which2 = pp.AffectCharacteristics[0].ID;
        return this.SC_FindTargets( pet, which, which2, 0, 0, true, false, false, false, null );
    }

    /// <summary>
    /// Whether the player's side has fallen; if so the loss flow (GameOver) is started, which
    /// ignores a second start while _gameEnd is set. In PvP, whose teams take turns until one
    /// side's shared HP is gone, the enemy's gone ends the battle too, as a clear (GameClear).
    /// </summary>
    public bool CheckLose() {
        // The PvP clear is tested first, and only when the player is still alive, so when both
        // sides are dead the method falls through to GameOver.
        if (IsPVP && Mode.IsEnemyDead && !Mode.IsPlayerDead) {
            StartCoroutine( GameClear() );
            return true;
        }
        if (!Mode.IsPlayerDead) {
            return false;
        }
        StartCoroutine( GameOver( SocketReason.LoseZero ) );
        return true;
    }

    /// <summary>
    /// Whether no enemy pet is alive on stage; withHidden also counts the hidden ones that wait to
    /// come on stage.
    /// </summary>
    public bool isAllEnemyDead( bool withHidden = false ) {
        // Null entries do not count as alive, so an empty or all-null list reports every enemy as
        // dead.
        return !_enemyPets.Any( p => p != null && p.IsAlive() && ( withHidden || !p.IsHidden ) );
    }

    /// <summary>
    /// As isAllEnemyDead, for the player's pets.
    /// </summary>
    public bool isAllPlayerDead( bool withHidden = false ) {
        return !_playerPets.Any( p => p != null && p.IsAlive() && ( withHidden || !p.IsHidden ) );
    }
}
