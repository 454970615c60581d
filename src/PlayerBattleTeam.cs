/*
 * Holds the pets and gods of one battle team and sums their stats. A team is built either from one
 * JSON node that holds full pet and god records, or through UpdateTeam, which looks up ID strings
 * in dictionaries the caller passes in, so the team shares those objects. Every pet added by
 * either path gets TeamData set to this team; gods get no such link. The lookup and total members
 * only read the two lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet;
using UnityEngine;

public class PlayerBattleTeam
{
    public List<PetSerializedData_v2> PetList = new List<PetSerializedData_v2>();
    public List<GodSerializedData> GodList = new List<GodSerializedData>();

	public PlayerBattleTeam ()
	{
	}

    public PlayerBattleTeam (SimpleJSON.JSONNode teamNode)
    {
        // Runs only when the node has a pets key; each array element becomes a new pet record.
        if (teamNode["pets"] != null)
        {
            foreach(var node in teamNode["pets"].AsArray)
            {
                var petSerialData_V2 = new PetSerializedData_v2(node);
                PetList.Add(petSerialData_V2);
                petSerialData_V2.TeamData = this;
            }
        }

        if (teamNode["pet_gods"] != null)
        {
            foreach(var node in teamNode["pet_gods"].AsArray)
            {
                var petGod = new GodSerializedData(node);
                GodList.Add(petGod);
            }
        }
    }

    public PlayerBattleTeam(SimpleJSON.JSONNode petsDataNode, SimpleJSON.JSONNode godsDataNode, Dictionary<string, PetSerializedData_v2> petList = null, Dictionary<string, GodSerializedData> godList = null)
    {
        UpdateTeam(petsDataNode, godsDataNode, petList, godList);
    }

    public void UpdateTeam(SimpleJSON.JSONNode petsDataNode, SimpleJSON.JSONNode godsDataNode, Dictionary<string, PetSerializedData_v2> petList = null, Dictionary<string, GodSerializedData> godList = null)
    {
        // Clearing first makes each call a full replacement; pets dropped from the team keep the
        // TeamData they already had.
        PetList.Clear();
        GodList.Clear();

        // Both the ID array and the dictionary are needed, and if either is null the list stays
        // empty. IDs not found in the dictionary are skipped, and the pets keep the order of the
        // array.
        if (petList != null && petsDataNode != null)
        {
            foreach(var node in petsDataNode.AsArray)
            {
                if (petList.ContainsKey(node.Value))
                {
                    var pet = petList[node.Value];
                    PetList.Add(pet);
                    pet.TeamData = this;
                }
            }
        }

        if (godList != null && godsDataNode != null)
        {
            foreach(var node in godsDataNode.AsArray)
            {
                if (godList.ContainsKey(node.Value))
                {
                    var god = godList[node.Value];
                    GodList.Add(god);
                }
            }
        }
    }

    /// <summary>
    /// Matches on SerialId; a null or empty serial returns false without scanning the list.
    /// </summary>
    public bool HasPet(string serial)
    {
        if (!string.IsNullOrEmpty(serial))
        {
            foreach (var data in PetList)
            {
                if (data.SerialId.Equals(serial))
                {
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Matches on pet_id instead of SerialId.
    /// </summary>
    public bool HasPetWithId(string pet_id)
    {
        if (!string.IsNullOrEmpty(pet_id))
        {
            foreach (var data in PetList)
            {
                if (data.pet_id.Equals(pet_id))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Searches only the god list, matching on pet_id.
    /// </summary>
    public bool HasGod(string pet_id)
    {
        if (!string.IsNullOrEmpty(pet_id))
        {
            foreach (var data in GodList)
            {
                if (data.pet_id.Equals(pet_id))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public int TotalHP
    {
        get
        {
            int total = 0;
            foreach (var petData in PetList)
            {
                // Each value is cast to int before it is added, so any fraction is dropped per
                // pet: two pets at 10.7 give 20, not 21.
                total += (int)petData.FullHP;
            }

            return total;
        }
    }

    public int totalRHP
    {
        get
        {
            int total = 0;
            foreach (var petData in PetList)
            {
                total += (int)petData.RecoveryHP;
            }
            return total;
        }
    }

    public int GetBattlePower
    {
        get
        {
            int result = 0;
            foreach (var petData in PetList)
            {
                // Adds the ability of every pet and every god.
                result += petData.ability;
            }
            foreach (var petData in GodList)
            {
                result += petData.ability;
            }

            return result;
        }
    }

    public int GetTotalSpeed
    {
        get
        {
            int result = 0;
            foreach (var pet in PetList)
            {
                // For each pet, the speeds of its equipped glyphs are summed and then floored:
                // glyph speeds 1.5 and 2.2 add 3 for that pet.
                result += Mathf.FloorToInt(GlyphHelper.GetEquipedGlyph(pet).Sum(x => GlyphHelper.BattleAbility(x).speed));
            }

            return result;
        }
    }
}
