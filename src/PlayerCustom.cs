/*
 * Stores one player's effect objects, helper components and state flags on a Photon Fusion network
 * component, and provides static lookups that turn role enum values into localization keys and
 * display colors. The static prefab and shader fields hold a single reference shared by every
 * instance. The instance fields hold this player's own effect objects and components. Key lookups
 * fall back to "NONE" and color lookups fall back to white for unmatched values. Only the Lover
 * key reads live player state. GetAvailableSecondaryRoles reduces a drafted main role to a
 * Villager or Wolf side before handing off to the overload that takes a PlayerRole.
 */
using System;
using System.Collections.Generic;
using LycansNewRoles.NewMaps;
using LycansNewRoles.Stats;
using Fusion;
using TMPro;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// The static fields from here through the shaders each hold one reference that every
        /// PlayerCustom instance shares, so assigning a new prefab or shader replaces it for all
        /// players at once rather than for this one.
        /// </summary>
        public static GameObject PlayerCustomColliderPrefab;
        public static GameObject StinkingParticleSystemPrefab;
        public static GameObject BombExplosionParticleSystemPrefab;
        public static GameObject DownedParticleSystemPrefab;
        public static GameObject ChaosParticleSystemPrefab;
        public static GameObject ExorcisedParticleSystemPrefab;
        public static GameObject PriestShieldParticleSystemPrefab;
        public static GameObject MegaFartParticleSystemPrefab;
        public static GameObject TruesightParticleSystemPrefab;
        public static GameObject KilledByCrystalBallGuessParticleSystemPrefab;
        public static GameObject MidasParticleSystemPrefab;
        public static GameObject VampireParticleSystemPrefab;
        public static GameObject SpeedParticleSystemPrefab;
        public static GameObject HauntedParticleSystemPrefab;
        public static GameObject AsleepParticleSystemPrefab;
        public static GameObject TrappedItemExplosionParticleSystemPrefab;
        public static GameObject MayorParticleSystemPrefab;
        public static GameObject TeleportParticleSystemPrefab;
        public static GameObject AlchemistTransformParticleSystemPrefab;
        public static GameObject MolotovBurnParticleSystemPrefab;
        public static GameObject PurifierBurnParticleSystemPrefab;
        public static GameObject BanishedParticleSystemPrefab;
        public static GameObject KidnapperKidnapParticleSystemPrefab;
        public static GameObject ConfusedParticleSystemPrefab;
        public static GameObject ForcedTransformParticleSystemPrefab;
        /// <summary>
        /// These shaders are static like the prefabs above, so every instance reads the same shader
        /// objects.
        /// </summary>
        public static Shader HatShader;
        public static Shader RegularWolfShader;
        public static Shader SeeThroughShaderHuman;
        public static Shader SeeThroughShaderWolf;
        public static Shader CamouflageLevel1Shader;
        public static Shader CamouflageLevel2Shader;
        public static Shader CamouflageLevel3Shader;
        public static Shader AstralShader;

        /// <summary>
        /// This is a private cached controller. The Lover key lookup below reads the
        /// PlayerController property instead, so changing this field alone does not change that
        /// lookup.
        /// </summary>
        private PlayerController _playerController;

        /// <summary>
        /// From here on the fields are per instance. Each player's own effect objects and
        /// components are kept apart from the shared static prefabs above.
        /// </summary>
        public GameObject PlayerCustomCollider;
        public GameObject StinkingParticleSystem;
        public GameObject DownedParticleSystem;
        public PlayerCustomAudioComponent CustomAudio;
        private MinimapPlayerComponent MinimapObject;
        public KnockbackComponent Knockback;
        public ForcedRotationComponent ForcedRotation;
        public GameObject ChaosParticleSystem;
        public GameObject ExorcisedParticleSystem;
        public GameObject PriestShieldParticleSystem;
        public GameObject TruesightParticleSystem;
        /// <summary>
        /// The class has two Midas fields, one for each hand, but only the single static Midas
        /// prefab field.
        /// </summary>
        public GameObject MidasParticleSystemHandLeft;
        public GameObject MidasParticleSystemHandRight;
        public GameObject VampireParticleSystem;
        public GameObject SpeedParticleSystem;
        public GameObject HauntedParticleSystem;
        public GameObject AsleepParticleSystem;
        public GameObject BanishedParticleSystem;
        public GameObject MolotovBurnParticleSystem;
        public GameObject PurifierBurnParticleSystem;
        public GameObject ConfusedParticleSystem;
        public GameObject ForcedTransformParticleSystem;
        public PlayerAstralSpiritComponent AstralSpirit;
        public PlayerSummonedSpiritComponent SummonedSpirit;
        public PlayerStats Stats;
        /// <summary>
        /// These flags are plain fields with no Networked attribute, so Fusion does not replicate
        /// them. Each peer holds and changes its own copy.
        /// </summary>
        public bool StarvationDormant;
        public bool StarvationActive;
        public bool AlreadyPossessed;
        public bool AlreadyAngeledToday;
        public bool GainEmpoweredOnEachTransformation;
        public PlayerLocalEachSecondTimerComponent PersonalComponent;
        public PlayerInventorDeviceComponent InventorDeviceInfo;
        public PlayerNewAnimationsComponent PlayerAnimations;
        /// <summary>
        /// This field is static, so it is one slot shared by all instances, not a per-player value.
        /// </summary>
        private static PlayerCustom _local;
        public Trap TrapToDisarm;

        /// <summary>
        /// Get NewPrimaryRole type to apply correctly the target.
        /// </summary>
        /// <param name="newPrimaryRole">A NewPrimaryRole of the player</param>
        /// <returns>NewPrimaryRoleType Enum type</returns>
        public static NewPrimaryRoleType GetPrimaryRoleTarget(PlayerNewPrimaryRole newPrimaryRole)
        {
            // Only Traitor maps to the Traitor target type. The listed solo roles and the default
            // branch both return SoloRole. Any value not in the list, including a newly added enum
            // member, therefore still comes back as SoloRole.
            switch (newPrimaryRole)
            {
                case PlayerNewPrimaryRole.VillageIdiot:
                case PlayerNewPrimaryRole.Beast:
                case PlayerNewPrimaryRole.Agent:
                case PlayerNewPrimaryRole.Spy:
                case PlayerNewPrimaryRole.Scientist:
                case PlayerNewPrimaryRole.Mercenary:
                case PlayerNewPrimaryRole.Kidnapper:
                case PlayerNewPrimaryRole.Voodoo:
                case PlayerNewPrimaryRole.Cultist:
                case PlayerNewPrimaryRole.Lover:
                case PlayerNewPrimaryRole.Zombie:
                    return NewPrimaryRoleType.SoloRole;
                case PlayerNewPrimaryRole.Traitor:
                    return NewPrimaryRoleType.Traitor;
                // The default gives the same result as the explicit solo list, so the list above
                // does not change the outcome.
                default:
                    return NewPrimaryRoleType.SoloRole;

            }
        }

        /// <summary>
        /// Get string key from PlayerCustom NewPrimaryRole
        /// </summary>
        /// <param name="playerCustom"></param>
        /// <returns>A string reference id</returns>
        public static string GetNewPrimaryRoleString(PlayerCustom playerCustom)
        {
            // The generic overload builds the base key first. The side suffix is appended only
            // afterwards, and only for lovers.
            var strResult = GetNewPrimaryRoleString(playerCustom.NewPrimaryRole);
            if (playerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Lover)
            {
                // Wolf yields "_WOLF". Every other controller role, not just Villager, yields
                // "_VILLAGER". A lover on the wolf side therefore gets "LOVER_WOLF", and any other
                // lover gets "LOVER_VILLAGER". Only this branch touches the PlayerController
                // property, so non-lover roles never read it.
                strResult += (playerCustom.PlayerController.Role == PlayerController.PlayerRole.Wolf ? "_WOLF" : "_VILLAGER");
            }
            return strResult;
        }

        /// <summary>
        /// Get string key from any NewPrimaryRole
        /// </summary>
        /// <param name="newPrimaryRole"></param>
        /// <returns>A string reference id</returns>
        public static string GetNewPrimaryRoleString(PlayerNewPrimaryRole newPrimaryRole)
        {
            // Keys are upper case with underscores between words, so VillageIdiot becomes
            // "VILLAGE_IDIOT". Lover returns a bare "LOVER" here. Callers that hold a PlayerCustom
            // should use the other overload to get the side-specific key.
            switch (newPrimaryRole)
            {
                case PlayerNewPrimaryRole.VillageIdiot:
                    return "VILLAGE_IDIOT";
                case PlayerNewPrimaryRole.Agent:
                    return "AGENT";
                case PlayerNewPrimaryRole.Spy:
                    return "SPY";
                case PlayerNewPrimaryRole.Scientist:
                    return "SCIENTIST";
                case PlayerNewPrimaryRole.Lover:
                    return "LOVER";
                case PlayerNewPrimaryRole.Beast:
                    return "BEAST";
                case PlayerNewPrimaryRole.Mercenary:
                    return "MERCENARY";
                case PlayerNewPrimaryRole.Voodoo:
                    return "VOODOO";
                case PlayerNewPrimaryRole.Kidnapper:
                    return "KIDNAPPER";
                case PlayerNewPrimaryRole.Cultist:
                    return "CULTIST";
                case PlayerNewPrimaryRole.Zombie:
                    return "ZOMBIE";
                case PlayerNewPrimaryRole.Traitor:
                    return "TRAITOR";
                // Any value without a case, such as a none member, returns "NONE". A missing case
                // therefore looks the same as having no new primary role.
                default:
                    return "NONE";
            }
        }

        /// <summary>
        /// Get string key from any primaryRolePower
        /// </summary>
        /// <param name="primaryRolePower"></param>
        /// <returns>A string reference id</returns>
        public static string GetPrimaryRolePowerString(PlayerPrimaryRolePower primaryRolePower)
        {
            // Each listed power maps to its name in upper case. Unlisted values fall through to
            // "NONE", so a caller cannot tell a power without a case apart from having no power.
            switch (primaryRolePower)
            {
                case PlayerPrimaryRolePower.Necromancer:
                    return "NECROMANCER";
                case PlayerPrimaryRolePower.Deceiver:
                    return "DECEIVER";
                case PlayerPrimaryRolePower.Saboteur:
                    return "SABOTEUR";
                case PlayerPrimaryRolePower.Warlock:
                    return "WARLOCK";
                case PlayerPrimaryRolePower.Possessor:
                    return "POSSESSOR";
                case PlayerPrimaryRolePower.Bomber:
                    return "BOMBER";
                case PlayerPrimaryRolePower.Ritualist:
                    return "RITUALIST";
                case PlayerPrimaryRolePower.Predator:
                    return "PREDATOR";
                case PlayerPrimaryRolePower.Sneak:
                    return "SNEAK";
                case PlayerPrimaryRolePower.Host:
                    return "HOST";
                case PlayerPrimaryRolePower.Acrobat:
                    return "ACROBAT";
                case PlayerPrimaryRolePower.Tracker:
                    return "TRACKER";
                case PlayerPrimaryRolePower.Fartmaster:
                    return "FARTMASTER";
                case PlayerPrimaryRolePower.Impostor:
                    return "IMPOSTOR";
                case PlayerPrimaryRolePower.Exorcist:
                    return "EXORCIST";
                case PlayerPrimaryRolePower.Investigator:
                    return "INVESTIGATOR";
                case PlayerPrimaryRolePower.Survivalist:
                    return "SURVIVALIST";
                case PlayerPrimaryRolePower.Priest:
                    return "PRIEST";
                case PlayerPrimaryRolePower.Angel:
                    return "ANGEL";
                case PlayerPrimaryRolePower.Ghost:
                    return "GHOST";
                case PlayerPrimaryRolePower.Specter:
                    return "SPECTER";
                case PlayerPrimaryRolePower.Scout:
                    return "SCOUT";
                case PlayerPrimaryRolePower.Magician:
                    return "MAGICIAN";
                case PlayerPrimaryRolePower.Shadow:
                    return "SHADOW";
                case PlayerPrimaryRolePower.Hermit:
                    return "HERMIT";
                case PlayerPrimaryRolePower.Runemaster:
                    return "RUNEMASTER";
                case PlayerPrimaryRolePower.Inventor:
                    return "INVENTOR";
                case PlayerPrimaryRolePower.Avatar:
                    return "AVATAR";
                case PlayerPrimaryRolePower.Mole:
                    return "MOLE";
                case PlayerPrimaryRolePower.Hunter:
                    return "HUNTER";
                case PlayerPrimaryRolePower.Alchemist:
                    return "ALCHEMIST";
                case PlayerPrimaryRolePower.Spotter:
                    return "SPOTTER";
                case PlayerPrimaryRolePower.Purifier:
                    return "PURIFIER";
                // This fallback is the only place "NONE" comes from in this lookup.
                default:
                    return "NONE";
            }
        }


        /// <summary>
        /// Get string key from secondary role
        /// </summary>
        /// <param name="secondaryRole"></param>
        /// <returns>A string reference id</returns>
        public static string GetSecondaryRoleString(PlayerSecondaryRole secondaryRole)
        {
            // The "Both" prefix of the enum names is dropped from the key, and multiword names get
            // underscores. For example, BothBlueMage becomes "BLUE_MAGE" and BothAlcoholic becomes
            // "ALCOHOLIC".
            switch (secondaryRole)
            {
                // None is matched explicitly but returns the same "NONE" as the default branch, so
                // both paths produce one key.
                case PlayerSecondaryRole.None:
                    return "NONE";
                case PlayerSecondaryRole.BothAlcoholic:
                    return "ALCOHOLIC";
                case PlayerSecondaryRole.BothSprinter:
                    return "SPRINTER";
                case PlayerSecondaryRole.BothInfected:
                    return "INFECTED";
                case PlayerSecondaryRole.BothTeleporter:
                    return "TELEPORTER";
                case PlayerSecondaryRole.BothEngineer:
                    return "ENGINEER";
                case PlayerSecondaryRole.BothPolitician:
                    return "POLITICIAN";
                case PlayerSecondaryRole.BothMetabolic:
                    return "METABOLIC";
                case PlayerSecondaryRole.BothIllusionist:
                    return "ILLUSIONIST";
                case PlayerSecondaryRole.BothSherif:
                    return "SHERIF";
                case PlayerSecondaryRole.BothGambler:
                    return "GAMBLER";
                case PlayerSecondaryRole.BothMedium:
                    return "MEDIUM";
                case PlayerSecondaryRole.BothAstral:
                    return "ASTRAL";
                case PlayerSecondaryRole.BothScavenger:
                    return "SCAVENGER";
                case PlayerSecondaryRole.BothBlueMage:
                    return "BLUE_MAGE";
                case PlayerSecondaryRole.BothActor:
                    return "ACTOR";
                case PlayerSecondaryRole.BothScribe:
                    return "SCRIBE";
                case PlayerSecondaryRole.BothCarabineer:
                    return "CARABINEER";
                case PlayerSecondaryRole.BothForger:
                    return "FORGER";
                case PlayerSecondaryRole.BothImitator:
                    return "IMITATOR";
                case PlayerSecondaryRole.BothMerchant:
                    return "MERCHANT";
                case PlayerSecondaryRole.BothTinkerer:
                    return "TINKERER";
                case PlayerSecondaryRole.BothTelepath:
                    return "TELEPATH";
                default:
                    return "NONE";
            }
        }

        /// <summary>
        /// Get color by primary role power
        /// </summary>
        /// <param name="primaryRolePower"></param>
        /// <returns>A color</returns>
        public static Color GetPrimaryRolePowerColor(PlayerPrimaryRolePower primaryRolePower)
        {
            // Only four powers get their own color. Hunter and Alchemist read theirs from GameUI,
            // and Spotter and Purifier read static color members of this class. Every other power,
            // including those that have a string key above, is drawn in white.
            switch (primaryRolePower)
            {
                case PlayerPrimaryRolePower.Hunter:
                    return GameUI.HunterColor;
                case PlayerPrimaryRolePower.Alchemist:
                    return GameUI.AlchemistColor;
                case PlayerPrimaryRolePower.Spotter:
                    return PrimaryRolePowerSpotterColor;
                case PlayerPrimaryRolePower.Purifier:
                    return PrimaryRolePowerPurifierColor;
                default:
                    // White is the fallback for every power not listed above.
                    return Color.white;
            }
        }

        /// <summary>
        /// Get color by new primary role
        /// </summary>
        /// <param name="newPrimaryRole"></param>
        /// <returns>A color</returns>
        public static Color GetNewPrimaryRoleColor(PlayerNewPrimaryRole newPrimaryRole)
        {
            // Each listed new primary role returns a color member of this class. A role added to
            // the enum without a case here is shown in white.
            switch (newPrimaryRole)
            {
                case PlayerNewPrimaryRole.VillageIdiot:
                    return NewPrimaryRoleVillageIdiotColor;
                case PlayerNewPrimaryRole.Agent:
                    return NewPrimaryRoleAgentColor;
                case PlayerNewPrimaryRole.Spy:
                    return NewPrimaryRoleSpyColor;
                case PlayerNewPrimaryRole.Scientist:
                    return NewPrimaryRoleScientistColor;
                case PlayerNewPrimaryRole.Lover:
                    return NewPrimaryRoleLoverColor;
                case PlayerNewPrimaryRole.Beast:
                    return NewPrimaryRoleBeastColor;
                case PlayerNewPrimaryRole.Mercenary:
                    return NewPrimaryRoleMercenaryColor;
                case PlayerNewPrimaryRole.Voodoo:
                    return NewPrimaryRoleVoodooColor;
                case PlayerNewPrimaryRole.Kidnapper:
                    return NewPrimaryRoleKidnapperColor;
                case PlayerNewPrimaryRole.Cultist:
                    return NewPrimaryRoleCultistColor;
                case PlayerNewPrimaryRole.Zombie:
                    return NewPrimaryRoleVoodooColor;
                case PlayerNewPrimaryRole.Traitor:
                    return NewPrimaryRoleTraitorColor;
                default:
                    // White is also what any unmatched or none value returns.
                    return Color.white;
            }
        }

        /// <summary>
        /// Get the available secondary roles by the drafted main role
        /// </summary>
        /// <param name="draftPrimaryRole"></param>
        /// <param name="newPrimaryRole"></param>
        /// <param name="primaryRolePower"></param>
        /// <returns>A list of available secondary roles</returns>
        public static List<PlayerSecondaryRole> GetAvailableSecondaryRoles(DraftManager.DraftPlayerMainRole draftPrimaryRole, PlayerNewPrimaryRole newPrimaryRole, PlayerPrimaryRolePower primaryRolePower)
        {
            // The switch reduces the draft role to one of two sides. NormalVillager, Traitor and
            // EliteVillager become Villager. Wolf and WolfPup become Wolf. Any other draft value
            // also falls to Villager. For example, a drafted WolfPup becomes PlayerRole.Wolf, and
            // a drafted Traitor becomes PlayerRole.Villager.
            var role = draftPrimaryRole switch
            {
                DraftManager.DraftPlayerMainRole.NormalVillager or DraftManager.DraftPlayerMainRole.Traitor or
                    DraftManager.DraftPlayerMainRole.EliteVillager => PlayerController.PlayerRole.Villager,
                DraftManager.DraftPlayerMainRole.Wolf or DraftManager.DraftPlayerMainRole.WolfPup =>
                    PlayerController.PlayerRole.Wolf,
                _ => PlayerController.PlayerRole.Villager
            };
            // The work is delegated to the overload that takes a PlayerRole, passing the new
            // primary role and the power through unchanged. Available secondary roles therefore
            // depend only on the side, role and power, not on draft-only distinctions such as
            // Traitor versus NormalVillager or WolfPup versus Wolf.
            return GetAvailableSecondaryRoles(role, newPrimaryRole, primaryRolePower);
        }
    }
}
