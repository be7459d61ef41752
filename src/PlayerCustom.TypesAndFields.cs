using Fusion;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// None is the first member, so an unset field or default(PlayerPrimaryRolePower) is None.
        /// </summary>
        public enum PlayerPrimaryRolePower
        {
            None,
            Necromancer, Deceiver, Saboteur, Warlock, Possessor, Bomber, Ritualist, Predator, Sneak,
            Host, Acrobat, Tracker, Fartmaster, Exorcist, Investigator, Survivalist, Priest, Scout, Magician,
            Shadow, Hermit, Runemaster, Inventor, Avatar, Mole, Hunter, Alchemist, Spotter, Purifier, Angel,
            Ghost, Specter, Impostor
        }
        /// <summary>
        /// None is the last member here, so default(IconAbovePlayerType) is SurvivalistDyingIcon,
        /// not None.
        /// </summary>
        private enum IconAbovePlayerType
        {
            SurvivalistDyingIcon, BombIcon, MercenaryTargetIcon, HeldItem, AngelShield, AskForSpeech, None
        }

        public enum NewPrimaryRoleType
        {
            SoloRole, Traitor, Wolf
        }

        /// <summary>
        /// None is first, so the default value of this enum is None.
        /// </summary>
        public enum PlayerSecondaryRole
        {
            None, BothAlcoholic, BothSprinter, BothInfected, BothTeleporter, 
            BothEngineer, BothPolitician, BothMetabolic, BothIllusionist, 
            BothSherif, BothGambler, BothMedium, BothAstral, BothScavenger, 
            BothBlueMage, BothActor, BothScribe, BothCarabineer, BothForger, 
            BothImitator, BothMerchant, BothTinkerer, BothTelepath, Cannibal, Lycanthropist
        }

        /// <summary>
        /// None is first, so the default value of this enum is None.
        /// </summary>
        public enum PlayerNewPrimaryRole
        {
            None, VillageIdiot, Agent, Spy, Scientist, Lover, Beast, Voodoo,
            Mercenary, Kidnapper, Cultist, Zombie, Traitor
        }

        public enum ShaderType
        {
            Normal, Camouflage, Detected
        }

        public enum EffectOnPlayer
        {
            ShieldEffect, FlashScreenBlue, FlashScreenRed, FlashPlayerBlue, Megafart, HearHauntedSound,
            ChaosEffect, Shift, ParasiteExplosion, KilledByCrystalBallGuess, WolfAttack, BombExplosion, SoundSuccess,
            DiscipleAnchorActivation, HauntedLanternsFlicker, KidnapperKidnap, ForceTransform, InventorDeviceActivation,
            FlashScreenWhite
        }

        /// <summary>
        /// Null means no cooldown value is held for this player.
        /// </summary>
        public int? PrimaryRolePowerCooldownTimerTicksBeforeMeeting = null;
        public int? SecondaryRolePowerCooldownTimerTicksBeforeMeeting = null;
        private PlayerRef SurvivalistSaveTargetPlayerRef = PlayerRef.None;
        public float? ModVersion = null;
        public List<PlayerRef> PrimaryRolePowerPlayersList = new List<PlayerRef>();
        public List<PlayerSecondaryRole> ImitatorChoicesForToday = new List<PlayerSecondaryRole>();
        public List<MerchantOffer> CurrentMerchantOffers = new List<MerchantOffer>();
        public int MerchantDeliveryOfferIndex = 0;
        public List<PlayerDetectiveIntel> DetectiveIntelList = new List<PlayerDetectiveIntel>();
        public List<PlayerRef> MercenaryTargetsAlreadyHit = new List<PlayerRef>();
        public PlayerPrimaryRolePower NonDraftLastGamePower = PlayerPrimaryRolePower.None;
        public NewItems.SleepingGasPlaced PlacedSleepingGas = null;

        public bool HasZombieColor = false; //Variable present so that we don't have to iterate through all new primary roles with a list to check if it's a zombie role type and as such needing a zombie color when he changes
        //As soon as a player becomes a zombie, we set it to true. This way, in ChangeColors mostly, it won't matter to check if he was already a zombie, we keep this value to true since once he becomes one, he's always one

        public PlayerPrimaryRolePower InitialPower = PlayerPrimaryRolePower.None; //This is used when he loses the power, to restore it without restoring his new primary role

        /// <summary>
        /// A new Stopwatch starts stopped and must be started explicitly before it measures
        /// anything.
        /// </summary>
        public Stopwatch WolfRecuperateStopwatch = new Stopwatch();
        public int CamouflageLevelForPovPlayer = 0;
        public int LootCollectedTodayDuringDay = 0;
        public PlayerPetComponent CurrentPet = null;

        public bool Visible = true;
        public bool MoleWarningIssued = false;
        public int SpellstormSecondsWithoutEffect = 0;
        public List<PowerObjects.RunemasterRune> AssociatedRunes = new List<PowerObjects.RunemasterRune> { };

        public bool RecuperateDisabled = false;

        public Stopwatch TransformationTimer = new Stopwatch();

        public bool AskForSpeechActive = false;
        public bool AskForSpeechUsedThisMeeting = false;

        public bool DraftWantsSecondAgent = true;
        public bool DraftWantsSecondLover = true;


        // Skins
        public int CurrentSkinIndex = 0;
        public int? CurrentSkinColorIndex = null;


        /// <summary>
        /// This is the index of the name color in the LNR color list, to know how to color his name
        /// </summary>
        public int? CurrentColorIndex = null;
        /// <summary>
        /// Colours built with three arguments get alpha 1, so every colour here is opaque.
        /// </summary>
        public static Color NewPrimaryRoleVillageIdiotColor = new Color(0, 1, 0, 1), NewPrimaryRoleTraitorColor = new Color(1, 0.5f, 0, 1),
            NewPrimaryRoleAgentColor = new Color(0.5f, 0, 0.5f, 1), NewPrimaryRoleSpyColor = new Color(0.75f, 0.25f, 0.75f, 1),
            NewPrimaryRoleScientistColor = new Color(0.5f, 0.5f, 1, 1), NewPrimaryRoleLoverColor = new Color(1f, 0.5f, 1f, 1),
            NewPrimaryRoleBeastColor = new Color(0.5f, 0.5f, 0.5f, 1), NewPrimaryRoleMercenaryColor = new Color(0.5f, 0, 0.5f, 1),
            NewPrimaryRoleVoodooColor = new Color(0.65f, 0.15f, 1f, 1), NewPrimaryRoleKidnapperColor = new Color(0f, 0.5f, 0.5f, 1),
            NewPrimaryRoleCultistColor = new Color(0.75f, 0.55f, 0.25f, 1), NewPrimaryRoleWolfRoleColor = new Color(1f, 0f, 0f),
            EliteRoleColor = new Color(0, 1, 0.5f, 1), PrimaryRolePowerSpotterColor = new Color(0, 1, 0), PrimaryRolePowerPurifierColor = new Color(0, 1, 0.5f);

        /// <summary>
        /// PrimaryRole player list color
        /// </summary>
        public static Color PlayerColorInListForGenericSoloRole = new Color(1f, 0, 1f, 1);
        /// <summary>
        /// PrimaryRole player list color
        /// </summary>
        public static Color PlayerColorInListForSpy = new Color(1, 0, 0, 1);
        public static Color PlayerColorInListForBeast = new Color(1, 0, 0, 1);
        /// <summary>
        /// PrimaryRole player list color
        /// </summary>
        public static Color PlayerColorInListForMercenary = new Color(1, 0, 0, 1);
        /// <summary>
        /// PrimaryRole player list color
        /// </summary>
        public static Color PlayerColorInListForVoodoo = new Color(0.65f, 0.15f, 1f, 1);
        /// <summary>
        /// PrimaryRole player list color
        /// </summary>
        public static Color PlayerColorInListForKidnapper = new Color(1, 0, 0, 1);
        /// <summary>
        /// PrimaryRole player list color
        /// </summary>
        public static Color PlayerColorInListForLovers = new Color(1, 0.5f, 1, 1);
        /// <summary>
        /// Primary role player list color
        /// </summary>
        public static Color PlayerColorInListForInvestigator = new Color(1, 1, 0, 1);
        public static Color PlayerColorInListForDetective = new Color(1, 1, 0, 1);
        /// <summary>
        /// Primary role player list color
        /// </summary>
        public static Color PlayerColorInListForNecromancer = new Color(0.6f, 0.15f, 1f, 1);
        /// <summary>
        /// Primary role player list color
        /// </summary>
        public static Color PlayerColorInListForWarlock = new Color(1, 0, 0, 1);
        /// <summary>
        /// Primary role player list color
        /// </summary>
        public static Color PlayerColorInListForPredator = new Color(1, 0, 0, 1);
        /// <summary>
        /// Primary role player list color
        /// </summary>
        public static Color PlayerColorInListForHost = new Color(0, 1, 0, 1);
        /// <summary>
        /// Primary role player list color
        /// </summary>
        public static Color PlayerColorInListForTracker = new Color(0, 1, 0, 1);


        public static Color SkinColorZombieHuman = new Color(0.8f, 0f, 0.8f), SkinColorZombieWolf = new Color(0.5f, 0f, 0.5f), SkinColorPetrified = new Color(1f, 1f, 0f),
            SkinColorPoison = new Color(0f, 1f, 0f), BeastModelColor = new Color(1, 0.4f, 0.4f, 1);
        /// <summary>
        /// Set by special skins such as zombie, petrified or poison to keep their colour through
        /// skin updates.
        /// </summary>
        public bool HasSpecialSkinColor = false; // If true, we don't reset the color when skin is updated
        public Stopwatch FlashingTimer = new Stopwatch();
        public ShaderType CurrentShaderType = ShaderType.Normal;
        /// <summary>
        /// Health colours run from green at very high down to red at critical.
        /// </summary>
        public static Color HealthVeryHigh = Color.green, HealthHigh = new Color(0.6f, 0.8f, 0f), HealthMedium = Color.yellow,
            HealthLow = new Color(1, 0.5f, 0), HealthCritical = Color.red;

        /// <summary>
        /// This list is static, so one list is shared by every PlayerCustom instance.
        /// </summary>
        public static List<PlayerRef> PlayersWithSpecificColor = new List<PlayerRef>(); // For timekeeper

        [HarmonyPatch(typeof(PlayerEffectsManager), "GiantChanged")]
        private class GiantChangedPatch
        {
            /// <summary>
            /// Returning false from this Harmony prefix skips the game's own GiantChanged.
            /// UpdateScaleAndPitch must therefore do all the resizing. Wolves also get
            /// GrantResilience(14) on every size change.
            /// </summary>
            private static bool Prefix(Changed<PlayerEffectsManager> changed)
            {
                // Reads the private field "_playerController" by name through Traverse, so
                // renaming that field in the game breaks this lookup.
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(Traverse.Create(changed.Behaviour).Field<PlayerController>("_playerController").Value.Ref);
                playerCustom.UpdateScaleAndPitch();
                if (playerCustom.PlayerController.IsWolf)
                {
                    playerCustom.GrantResilience(14);
                }
                return false;
            }
        }

        [HarmonyPatch(typeof(PlayerEffectsManager), "InvisibleChanged")]
        private class InvisibleChangedPatch
        {
            /// <summary>
            /// Returning false skips the game's own InvisibleChanged, leaving UpdateVisibility as
            /// the only handler of the change.
            /// </summary>
            private static bool Prefix(Changed<PlayerEffectsManager> changed)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(Traverse.Create(changed.Behaviour).Field<PlayerController>("_playerController").Value.Ref);
                playerCustom.UpdateVisibility();
                return false;
            }
        }
        /// <summary>
        /// A static Fusion RPC takes the NetworkRunner as its first parameter. Each receiving
        /// client builds its own summary entry.
        /// </summary>
        [Rpc]
        public static void Rpc_Add_Game_Summary_Kill(NetworkRunner runner, int killerIndex, int victimIndex, int deathType)
        {
            try
            {
                // A killerIndex of -1 means there is no killer. The entry then gets a null killer
                // name and a black killer colour.
                PlayerCustom killer = killerIndex != -1 ? PlayerCustomRegistry.GetPlayer(killerIndex) : null;
                PlayerCustom victim = PlayerCustomRegistry.GetPlayer(victimIndex);
                Color killerColor = killer != null ? UILastGameSummaryKill.GetColorForPlayer(killer) : Color.black;
                Color victimColor = UILastGameSummaryKill.GetColorForPlayer(victim);
                LastGameSummaryKill.LastGameSummaryKillTiming timing;
                // Timing comes from the receiving client's own lighting and game state when the
                // call arrives. Night wins over Meeting, and Day is the fallback.
                if (GameManager.LightingManager.IsNight)
                {
                    timing = LastGameSummaryKill.LastGameSummaryKillTiming.Night;
                }
                else if (GameManager.LocalGameState == GameState.EGameState.Meeting)
                {
                    timing = LastGameSummaryKill.LastGameSummaryKillTiming.Meeting;
                }
                else
                {
                    timing = LastGameSummaryKill.LastGameSummaryKillTiming.Day;
                }
                // The day number is the receiver's CurrentDay at arrival, not when the kill was
                // sent. deathType is passed as an int and turned into text through
                // DeathTypeIntToString.
                UIManager.LastGameSummaryPanel.AddPlayerKill(new LastGameSummaryKill(timing, GameManagerCustom.Instance.CurrentDay, killer != null ? killer.PlayerController.PlayerData.Username.ToString() : null, killerColor, LycansNewRoles.Stats.PlayerStats.DeathTypeIntToString(deathType), victim.PlayerController.PlayerData.Username.ToString(), victimColor));
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so that kill is left out of the summary
                // instead of failing the RPC handler.
                Plugin.Logger.LogError("Rpc_Add_Game_Summary_Kill error: " + ex);
            }
        }

    }
}
