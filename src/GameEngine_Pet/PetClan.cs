/*
 * Gives each clan id a shared name object that is built once and cached in a global mapping. It
 * also adds an extension that looks up a localized description for a clan enum value.
 */
using System;

namespace GameEngine_Pet
{
    public class PetClan
    {
        private int id;

        private string clan;

        public PetClan(int id, string clan)
        {
            this.id = id;
            this.clan = clan;
        }
        public int ID
        {
            get
            {
                return id;
            }
        }
        public string Clan
        {
            get
            {
                return clan;
            }
        }

        public override string ToString()
        {
            return clan;
        }

        /// <summary>
        /// Caches on first request, so repeated calls with the same id return the same instance.
        /// When localization has no entry, Localization.Get returns the key itself, and that case
        /// falls back to a fixed default name instead of showing the raw key.
        /// </summary>
        public static PetClan Get(int id)
        {
            var mapping = ServerSetingDefaultValue.PetClanMapping;
            if (!mapping.ContainsKey(id))
            {
                var key = "PetClan" + id;
                var name = Localization.Get(key);
                if (name.Equals(key))
                    name = "星靈";

                mapping[id] = new PetClan(id, name);
            }
            return mapping[id];
        }
    }


    public static class SomeThingHelper
    {
        /// <summary>
        /// Builds the key from the enum's integer value, so enum value 3 looks up
        /// "pet_clan_clan_3".
        /// </summary>
        public static string GetDescription(this PetClanEnum clan)
        {
            return Localization.Get("pet_clan_clan_" + (int)clan);
        }
    }
}
