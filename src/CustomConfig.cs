using System.Collections.Generic;

namespace LycansNewRoles
{
    /// <summary>
    /// The host's settings for the mod: how many of each role are given and which gadgets,
    /// accessories and potions may appear (a key missing from a table is available).
    /// </summary>
    public class CustomConfig
    {
        public int TraitorsCount = 1;
        public int WolfPupsCount;
        public int SoloRolesCount = 1;
        public int VillagerPowersChance = 50;
        public int ElitesCount = 1;
        public int AvatarChance = 25;
        public int MoleChance = 25;
        public int WolfPowersCount = 1;
        public int SecondaryRolesCount = 2;
        public int MercenaryPercentage = 50;
        public bool ChangeWolfHunger = true;
        public Availability GadgetsAvailability = new Availability();
        public Availability AccessoriesAvailability = new Availability();
        public Availability PotionsAvailability = new Availability();

        public class Availability : Dictionary<string, bool>
        {
            public new bool this[string key]
            {
                get => key == null || !TryGetValue(key, out bool available) || available;
                set => base[key] = value;
            }
        }
    }

    /// <summary>A villager skin: its shader and its colour variants.</summary>
    public class Skin
    {
        public UnityEngine.Shader DefaultShader = UnityEngine.Shader.Find("Standard");
        public List<UnityEngine.Texture> SkinTextures = new List<UnityEngine.Texture> { new UnityEngine.Texture() };
    }
}
