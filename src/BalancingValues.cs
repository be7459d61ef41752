/*
 * Holds the mod's fixed balancing numbers and the lookups that turn them into seconds, counts or
 * multipliers. Per-role data sits in private dictionaries; each public Get method looks a role up
 * and returns null when it has no entry, so callers must handle a missing value. Cooldowns kept as
 * a share of the cycle are multiplied by the cycle length the caller passes and rounded to whole
 * seconds. The per-map helpers treat map id 1 as the base and scale every other id alike. The
 * chance tables and the spot and ghost tables are public, mutable statics shared by all readers.
 */
using System.Collections.Generic;
using LycansNewRoles.NewEffects;
using UnityEngine;
using static LycansNewRoles.PlayerCustom;

namespace LycansNewRoles
{
    /// <summary>
    /// The mod's balancing table: cooldowns, cast times, chances and per-map multipliers of the
    /// roles and their powers. Cooldowns given as a share of a day-and-night cycle scale with the
    /// length the host set for the cycle.
    /// </summary>
    public static class BalancingValues
    {
        /// <summary>What an effect's duration and cost become for the mod's roles.</summary>
        public class ModifiedEffectData
        {
            /// <summary>
            /// The index EffectManager.GetEffectIndex gives for the effect, filled in by
            /// GetModifiedEffectData.
            /// </summary>
            public int RealIndex;
            /// <summary>
            /// Null unless the effect is Negative; then a third of its duration.
            /// </summary>
            public float? DurationOnTransformedWolf;
            /// <summary>
            /// Zero for a Negative effect and null for any other.
            /// </summary>
            public float? DurationOnZombie;
            /// <summary>
            /// Set for every effect, whatever its type: four times its duration, rounded.
            /// </summary>
            public int? BlueMageCooldownSeconds;
        }

        /// <summary>
        /// Fixed cooldowns that, unlike the cycle-share tables below, stay the same whatever cycle
        /// length the host sets.
        /// </summary>
        public const float BeastMarkCooldown = 60f;
        public const float VillageIdiotCurseCooldown = 90f;
        public const float VillageIdiotBombCooldown = 120f;
        public const float VillageIdiotTrapItemCooldown = 60f;

        /// <summary>The places on each map (by id) from which an acrobat can jump.</summary>
        public static Dictionary<int, List<Vector3>> AcrobatSpotsByMapId = new Dictionary<int, List<Vector3>>
        {
            { 1, new List<Vector3> { new Vector3(10, 0, 10), new Vector3(-10, 0, -10) } }
        };

        /// <summary>
        /// The values are integers, not shares of a whole: they add up to 17 here, so Sound holds 3
        /// of 17. Editing this public table changes it for every later reader.
        /// </summary>
        public static Dictionary<HauntedEffect.HauntedPossibleEffect, int> HauntedChanceByEffect = new Dictionary<HauntedEffect.HauntedPossibleEffect, int>
        {
            { HauntedEffect.HauntedPossibleEffect.HealthGain, 2 },
            { HauntedEffect.HauntedPossibleEffect.HealthLoss, 2 },
            { HauntedEffect.HauntedPossibleEffect.Sound, 3 },
            { HauntedEffect.HauntedPossibleEffect.OpenDoors, 2 },
            { HauntedEffect.HauntedPossibleEffect.CloseDoors, 2 },
            { HauntedEffect.HauntedPossibleEffect.FlickerLanterns, 2 },
            { HauntedEffect.HauntedPossibleEffect.ForcedRotation, 1 },
            { HauntedEffect.HauntedPossibleEffect.GainItem, 1 },
            { HauntedEffect.HauntedPossibleEffect.RandomEffect, 1 },
            { HauntedEffect.HauntedPossibleEffect.Teleport, 1 }
        };

        /// <summary>
        /// These values add up to 12; each Create and door entry holds 2 of them.
        /// </summary>
        public static Dictionary<ChaosEffect.ChaosPossibleEffect, int> ChaosChanceByEffect = new Dictionary<ChaosEffect.ChaosPossibleEffect, int>
        {
            { ChaosEffect.ChaosPossibleEffect.CreateGrenade, 1 },
            { ChaosEffect.ChaosPossibleEffect.CreateRadar, 1 },
            { ChaosEffect.ChaosPossibleEffect.CreateSmoke, 2 },
            { ChaosEffect.ChaosPossibleEffect.CreateTraps, 2 },
            { ChaosEffect.ChaosPossibleEffect.LockNearbyDoor, 2 },
            { ChaosEffect.ChaosPossibleEffect.UnlockNearbyDoor, 2 },
            { ChaosEffect.ChaosPossibleEffect.UseDiamondOnNearbyPlayer, 1 },
            { ChaosEffect.ChaosPossibleEffect.UseScrollOnNearbyPlayer, 1 }
        };

        /// <summary>
        /// These values add up to 9, with NotWolf at 3 of them.
        /// </summary>
        public static Dictionary<PlayerDetectiveIntel.PlayerDetectiveIntelType, int> InvestigatorChanceByIntelType = new Dictionary<PlayerDetectiveIntel.PlayerDetectiveIntelType, int>
        {
            { PlayerDetectiveIntel.PlayerDetectiveIntelType.NotWolf, 3 },
            { PlayerDetectiveIntel.PlayerDetectiveIntelType.OneIsEvil, 2 },
            { PlayerDetectiveIntel.PlayerDetectiveIntelType.DifferentSides, 2 },
            { PlayerDetectiveIntel.PlayerDetectiveIntelType.TransformationsAndDetransformations, 1 },
            { PlayerDetectiveIntel.PlayerDetectiveIntelType.WolvesAndSoloRolesRemaining, 1 }
        };

        /// <summary>The effects a ghost may give, each with its duration in seconds.</summary>
        public static Dictionary<string, float> GhostBuffPossibleEffectsAndDuration = new Dictionary<string, float>
        {
            { GlobalManager.ResistanceEffectName, 30f },
            { GlobalManager.SneakyEffectName, 30f },
            { GlobalManager.StrengthenedEffectName, 20f }
        };

        /// <summary>
        /// A power missing from this table, such as Hunter, gets a null cooldown. For example,
        /// Warlock at 0.75 with a 240-second cycle gives 180 seconds.
        /// </summary>
        private static readonly Dictionary<PlayerPrimaryRolePower, float> primaryRolePowerCycleShare = new Dictionary<PlayerPrimaryRolePower, float>
        {
            { PlayerPrimaryRolePower.Deceiver, 0.5f }, { PlayerPrimaryRolePower.Saboteur, 0.5f }, { PlayerPrimaryRolePower.Warlock, 0.75f },
            { PlayerPrimaryRolePower.Possessor, 1f }, { PlayerPrimaryRolePower.Bomber, 1f }, { PlayerPrimaryRolePower.Ritualist, 1f },
            { PlayerPrimaryRolePower.Predator, 0.5f }, { PlayerPrimaryRolePower.Sneak, 0.5f }, { PlayerPrimaryRolePower.Host, 1f },
            { PlayerPrimaryRolePower.Acrobat, 0.25f }, { PlayerPrimaryRolePower.Tracker, 1f }, { PlayerPrimaryRolePower.Fartmaster, 0.5f },
            { PlayerPrimaryRolePower.Exorcist, 0.75f }, { PlayerPrimaryRolePower.Priest, 1f }, { PlayerPrimaryRolePower.Scout, 0.5f },
            { PlayerPrimaryRolePower.Magician, 0.5f }, { PlayerPrimaryRolePower.Shadow, 0.5f }, { PlayerPrimaryRolePower.Runemaster, 0.5f },
            { PlayerPrimaryRolePower.Inventor, 0.75f }, { PlayerPrimaryRolePower.Angel, 1f }, { PlayerPrimaryRolePower.Ghost, 0.5f },
            { PlayerPrimaryRolePower.Specter, 0.5f }, { PlayerPrimaryRolePower.Impostor, 1f }
        };

        /// <summary>
        /// Shares of the cycle for the secondary roles. BothInfected at 0.5 with a 300-second cycle
        /// comes back after 150 seconds.
        /// </summary>
        private static readonly Dictionary<PlayerSecondaryRole, float> secondaryRoleCycleShare = new Dictionary<PlayerSecondaryRole, float>
        {
            { PlayerSecondaryRole.BothTeleporter, 0.5f }, { PlayerSecondaryRole.BothIllusionist, 0.5f }, { PlayerSecondaryRole.BothSherif, 1f },
            { PlayerSecondaryRole.BothMedium, 1f }, { PlayerSecondaryRole.BothAstral, 0.5f }, { PlayerSecondaryRole.BothScavenger, 0.5f },
            { PlayerSecondaryRole.BothActor, 0.5f }, { PlayerSecondaryRole.BothScribe, 1f }, { PlayerSecondaryRole.BothCarabineer, 1f },
            { PlayerSecondaryRole.BothForger, 1f }, { PlayerSecondaryRole.BothImitator, 1f }, { PlayerSecondaryRole.BothMerchant, 1f },
            { PlayerSecondaryRole.BothTelepath, 0.5f }, { PlayerSecondaryRole.BothAlcoholic, 0.5f }, { PlayerSecondaryRole.BothInfected, 0.5f },
            { PlayerSecondaryRole.BothSprinter, 0.5f }, { PlayerSecondaryRole.BothGambler, 1f }, { PlayerSecondaryRole.BothEngineer, 1f },
            { PlayerSecondaryRole.BothMetabolic, 1f }
        };

        /// <summary>
        /// Cast times in whole seconds, held for only five roles; any other role gets null from
        /// GetCastTimeForSecondaryRole.
        /// </summary>
        private static readonly Dictionary<PlayerSecondaryRole, int> secondaryRoleCastTime = new Dictionary<PlayerSecondaryRole, int>
        {
            { PlayerSecondaryRole.BothMedium, 5 }, { PlayerSecondaryRole.BothScavenger, 4 }, { PlayerSecondaryRole.BothScribe, 3 },
            { PlayerSecondaryRole.BothForger, 3 }, { PlayerSecondaryRole.BothTeleporter, 2 }
        };

        /// <summary>
        /// A power not listed here gets null from GetMaterialsInfoForPrimaryRolePower. The same
        /// instance is returned on every lookup, so a caller that edits it changes it for all later
        /// callers.
        /// </summary>
        private static readonly Dictionary<PlayerPrimaryRolePower, PowerMaterialsInfo> materialsInfo = new Dictionary<PlayerPrimaryRolePower, PowerMaterialsInfo>
        {
            { PlayerPrimaryRolePower.Investigator, new PowerMaterialsInfo { RequiredMaterials = 100, StartingMaterialsPercentage = 0.5f, MaximumMaterialsPercentage = 2f } },
            { PlayerPrimaryRolePower.Survivalist, new PowerMaterialsInfo { RequiredMaterials = 100, StartingMaterialsPercentage = 0.25f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Inventor, new PowerMaterialsInfo { RequiredMaterials = 60, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Alchemist, new PowerMaterialsInfo { RequiredMaterials = 80, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Purifier, new PowerMaterialsInfo { RequiredMaterials = 80, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Saboteur, new PowerMaterialsInfo { RequiredMaterials = 60, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Magician, new PowerMaterialsInfo { RequiredMaterials = 80, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Hermit, new PowerMaterialsInfo { RequiredMaterials = 60, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Spotter, new PowerMaterialsInfo { RequiredMaterials = 80, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Necromancer, new PowerMaterialsInfo { RequiredMaterials = 100, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Possessor, new PowerMaterialsInfo { RequiredMaterials = 100, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Host, new PowerMaterialsInfo { RequiredMaterials = 80, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Bomber, new PowerMaterialsInfo { RequiredMaterials = 100, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Priest, new PowerMaterialsInfo { RequiredMaterials = 100, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Ritualist, new PowerMaterialsInfo { RequiredMaterials = 100, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Exorcist, new PowerMaterialsInfo { RequiredMaterials = 80, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            { PlayerPrimaryRolePower.Scout, new PowerMaterialsInfo { RequiredMaterials = 60, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 1f } },
            // A shadow's materials come from kills near it (10000, up to the cap) and are spent by
            // its invisibility: 2000 to start it, then 1500 a second.
            { PlayerPrimaryRolePower.Shadow, new PowerMaterialsInfo { RequiredMaterials = 2000, StartingMaterialsPercentage = 0f, MaximumMaterialsPercentage = 5f } }
        };

        /// <summary>The cooldown of a power in seconds, a share of the cycle; null for a power without one.</summary>
        public static int? GetCooldownForPrimaryRolePower(PlayerPrimaryRolePower power, float cycleSeconds) =>
            primaryRolePowerCycleShare.TryGetValue(power, out float share) ? Mathf.RoundToInt(share * cycleSeconds) : (int?)null;

        /// <summary>
        /// Rounds with Mathf.RoundToInt, which sends a .5 to the even integer: a 0.5 share of a
        /// 301-second cycle is 150.5 and becomes 150.
        /// </summary>
        public static int? GetCooldownForSecondaryRole(PlayerSecondaryRole role, float cycleSeconds) =>
            secondaryRoleCycleShare.TryGetValue(role, out float share) ? Mathf.RoundToInt(share * cycleSeconds) : (int?)null;

        /// <summary>The second power of the scribe and the forger comes back twice as fast as the first.</summary>
        public static int? GetSecondCooldownForSecondaryRole(PlayerSecondaryRole role, float cycleSeconds) =>
            GetCooldownForSecondaryRole(role, cycleSeconds / 2);

        /// <summary>
        /// Null for every role outside the cast-time table, BothInfected among them.
        /// </summary>
        public static int? GetCastTimeForSecondaryRole(PlayerSecondaryRole role) =>
            secondaryRoleCastTime.TryGetValue(role, out int seconds) ? seconds : (int?)null;

        /// <summary>
        /// Returns the shared table entry itself, or null for a power with none.
        /// </summary>
        public static PowerMaterialsInfo GetMaterialsInfoForPrimaryRolePower(PlayerPrimaryRolePower power) =>
            materialsInfo.TryGetValue(power, out PowerMaterialsInfo info) ? info : null;

        /// <summary>
        /// Wolves shake off a negative effect in a third of its time; zombies are not slowed by
        /// one; the blue mage can cast an effect again after four times its duration.
        /// </summary>
        public static ModifiedEffectData GetModifiedEffectData(Effect effect)
        {
            // Reads the effect's "duration" field by name through Traverse, so that name must
            // match the field in Effect.
            float duration = HarmonyLib.Traverse.Create(effect).Field<float>("duration").Value;
            // Only a Negative effect gets the wolf and zombie durations. A 9-second negative
            // effect gives 3 for the wolf, 0 for the zombie and 36 for the blue mage; a 9-second
            // positive one gives null, null and 36.
            bool negative = effect.GetEffectType() == Effect.EffectType.Negative;
            return new ModifiedEffectData
            {
                RealIndex = EffectManager.GetEffectIndex(effect),
                DurationOnTransformedWolf = negative ? duration / 3 : (float?)null,
                DurationOnZombie = negative ? 0f : (float?)null,
                BlueMageCooldownSeconds = Mathf.RoundToInt(duration * 4)
            };
        }

        /// <summary>
        /// Any id other than 1, including one with no entry anywhere, gets 1.25.
        /// </summary>
        public static float DistanceMultiplierByMap(int mapId) => mapId == 1 ? 1f : 1.25f;

        /// <summary>
        /// Follows the distance multiplier: 1 on map 1 and 1.25 elsewhere.
        /// </summary>
        public static float ScoutRadarRadiusMultiplierByMap(int mapId) => DistanceMultiplierByMap(mapId);

        /// <summary>
        /// This gives 40 on map 1 and 50 on any other map.
        /// </summary>
        public static float WolfKillSoundRangeByMap(int mapId) => 40f * DistanceMultiplierByMap(mapId);

        /// <summary>
        /// The same 1 on every map id.
        /// </summary>
        public static float GravityMultiplier(int mapId) => 1f;

        /// <summary>
        /// Arrows are hidden only on map 1.
        /// </summary>
        public static bool ShowMinimapArrowsOnMap(int mapId) => mapId != 1;

        /// <summary>
        /// Grows linearly with the skull's number: the first waits 30, the third 90.
        /// </summary>
        public static float CultistSkullCreationCooldown(int skullNumber) => 30f * skullNumber;

        /// <summary>
        /// Eight or more living players add 2; fewer add 1.
        /// </summary>
        public static int DetectiveOneIsEvilPlayersToAdd(int alivePlayers) => alivePlayers >= 8 ? 2 : 1;

        /// <summary>
        /// The same threshold as the detective: 2 at eight or more living players, 1 below.
        /// </summary>
        public static int MediumAdditionalPlayersToAdd(int alivePlayers) => alivePlayers >= 8 ? 2 : 1;

        /// <summary>
        /// Integer division sets the target, with a floor of 2: 9 players give 2, 12 give 3 and 17
        /// give 4.
        /// </summary>
        public static int KidnapperTargetAmount(int players) => Mathf.Max(2, players / 4);

        /// <summary>The kidnapper waits longer as they near their goal and as fewer players live.</summary>
        public static float KidnapperFinalCooldown(int kidnapped, int target, int alivePlayers, int players) =>
            60f * (1 + (float)kidnapped / Mathf.Max(1, target)) * players / Mathf.Max(1, alivePlayers);

        /// <summary>
        /// Two zombies among 8 players give 60 + 120 × 2 / 8 = 90. Max guards against a division by
        /// zero when players is 0.
        /// </summary>
        public static float VoodooReanimationCooldown(int zombies, int players) => 60f + 120f * zombies / Mathf.Max(1, players);

        /// <summary>The loot a mercenary must gather: a share of what the map yields over two cycles, harder with the difficulty.</summary>
        public static int MercenaryTotalObjective(float lootSpawnRate, float share, float cycleSeconds, float difficulty) =>
            Mathf.Max(1, Mathf.RoundToInt(lootSpawnRate * share * cycleSeconds * 2 / 60f * (1 + difficulty)));
    }

    /// <summary>The materials a power gathers before it can be used.</summary>
    public class PowerMaterialsInfo
    {
        /// <summary>
        /// The amount the power needs, and the base that the two share fields below are paired
        /// with.
        /// </summary>
        public int RequiredMaterials;
        /// <summary>
        /// The materials a holder begins with, as a share; zero for most powers.
        /// </summary>
        public float StartingMaterialsPercentage;
        /// <summary>
        /// The cap, as a share. It goes above 1 only for the investigator at 2 and the shadow at 5.
        /// </summary>
        public float MaximumMaterialsPercentage;
    }
}
