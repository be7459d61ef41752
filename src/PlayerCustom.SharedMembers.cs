using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Fusion;

namespace LycansNewRoles
{
    /// <summary>
    /// Members the other parts of PlayerCustom use: speech and sprint timers, the spectator flag,
    /// the villager powers a seer can name, and the secondary roles a side may draw.
    /// </summary>
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>Every power, in the order the guesses of a seer index them.</summary>
        public static readonly List<PlayerPrimaryRolePower> AllJobs = System.Enum.GetValues(typeof(PlayerPrimaryRolePower))
            .Cast<PlayerPrimaryRolePower>()
            .ToList();

        public Stopwatch AskForSpeechTimer = new Stopwatch();
        public Stopwatch WolfPreventSprintingTimer = new Stopwatch();
        public int WolfDaysWithoutTransformation;
        public bool Tired;
        public bool ForcedTransformation;

        [Networked]
        public NetworkBool IsSpectator { get; set; }

        /// <summary>The powers given to elite villagers, which are announced at the start of the game.</summary>
        public static bool IsPrimaryRolePowerForEliteVillagers(PlayerPrimaryRolePower primaryRolePower) =>
            primaryRolePower == PlayerPrimaryRolePower.Hunter || primaryRolePower == PlayerPrimaryRolePower.Alchemist
            || primaryRolePower == PlayerPrimaryRolePower.Spotter || primaryRolePower == PlayerPrimaryRolePower.Purifier;

        /// <summary>
        /// The secondary roles a player may draw: the shared ("Both") roles that are enabled, the
        /// wolf-only ones for wolves, and none refused to traitors when the player is one.
        /// </summary>
        public static List<PlayerSecondaryRole> GetAvailableSecondaryRoles(PlayerController.PlayerRole role, PlayerNewPrimaryRole newPrimaryRole, PlayerPrimaryRolePower primaryRolePower)
        {
            return System.Enum.GetValues(typeof(PlayerSecondaryRole))
                .Cast<PlayerSecondaryRole>()
                .Where(o => o != PlayerSecondaryRole.None && !IsSecondaryRoleDisabled(o))
                .Where(o => o.ToString().StartsWith("Both") || role == PlayerController.PlayerRole.Wolf)
                .Where(o => newPrimaryRole != PlayerNewPrimaryRole.Traitor || !IsSecondaryRoleDisabledForTraitor(o))
                .ToList();
        }
    }
}
