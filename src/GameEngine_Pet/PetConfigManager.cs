/*
 * Keeps a single, lazily created registry of pet configs keyed by pet id. AddRecord inserts or
 * overwrites entries, and GetPetConfigData reads them.
 */
using System.Collections.Generic;


using GameEngine_Pet.Skill;
using SimpleJSON;
using GameEngine_Pet;

namespace GameEngine_Pet
{
    public class PetConfigManager
    {
        public Dictionary<string, PetConfigData> petConfigMap = new Dictionary<string, PetConfigData>();
        private static PetConfigManager _instance;

        private PetConfigManager()
        {
        }

        /// <summary>
        /// Creates the instance on first access, so all callers share one map.
        /// </summary>
        public static PetConfigManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PetConfigManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A second record with the same pet_id replaces the first, so the last one added wins.
        /// </summary>
        public void AddRecord(PetConfigData petConfigData)
        {
            if (petConfigMap.ContainsKey(petConfigData.pet_id))
            {
                petConfigMap[petConfigData.pet_id] = petConfigData;
            }
            else
            {
                petConfigMap.Add(petConfigData.pet_id, petConfigData);
            }


        }

        /// <summary>
        /// Returns null instead of throwing when the id is unknown.
        /// </summary>
        public PetConfigData GetPetConfigData(string id)
        {
            if (petConfigMap.ContainsKey(id))
            {
                return petConfigMap[id];
            }
            return null;
        }
    }


}
