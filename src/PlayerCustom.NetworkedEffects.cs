/*
 * Declares the per-player state for role effects and powers that Photon Fusion replicates across
 * peers: boolean flags, player references, tick timers and integer counters. Properties whose
 * attribute sets OnChanged name a handler that Fusion calls when it sees the replicated value
 * change. This lets writes made during simulation drive follow-up reactions on each peer. The
 * remaining properties are only replicated and are read wherever the role logic needs them.
 */
using Fusion;
using System.Security.Cryptography;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour {
        /// <summary>
        /// NetworkBool is used instead of bool because Fusion networked properties need blittable
        /// network types.
        /// </summary>
        [Networked(OnChanged = nameof(StinkingChanged))]
        public NetworkBool Stinking { get; set; }
        [Networked]
        public NetworkBool Nauseated { get; set; }
        [Networked]
        public NetworkBool Mute { get; set; }
        [Networked]
        public NetworkBool SurvivalistBuff { get; set; }
        [Networked(OnChanged = nameof(PhasingChanged))]
        public NetworkBool Phasing { get; set; }
        [Networked(OnChanged = nameof(DyingChanged))]
        public NetworkBool Dying { get; set; }
        [Networked]
        public NetworkBool Scavenged { get; set; }
        [Networked]
        public PlayerRef SecondaryRoleTargetRef { get; set; }
        [Networked]
        public TickTimer PrimaryRolePowerCooldownTimer { get; set; }
        [Networked(OnChanged = nameof(UpdatePlayerVisibility))]
        public NetworkBool BombDormant { get; set; }
        [Networked(OnChanged = nameof(BombActiveChanged))]
        public NetworkBool BombActive { get; set; }
        [Networked]
        public NetworkBool Panic { get; set; }
        [Networked]
        public NetworkBool Fleeing { get; set; }
        [Networked]
        public TickTimer BombTimer { get; set; }
        [Networked(OnChanged = nameof(PrimaryRolePowerCurrentMaterialsChanged))]
        public int PrimaryRolePowerCurrentMaterials { get; set; }
        [Networked]
        public NetworkBool ProtectedPriest { get; set; }
        [Networked]
        public NetworkBool Endurance { get; set; }
        [Networked(OnChanged = nameof(AngelChanged))]
        public NetworkBool Angel { get; set; }
        [Networked]
        public NetworkBool Sleepy { get; set; }
        [Networked]
        public NetworkBool Predator { get; set; }
        [Networked]
        public NetworkBool BeastMark { get; set; }
        [Networked]
        public NetworkBool DeceiverTrickThisMeeting { get; set; }
        [Networked]
        public NetworkBool DeceiverTrickAllTime { get; set; }
        [Networked]
        public int DraftPosition { get; set; }
        [Networked]
        public NetworkBool Sneaky { get; set; }
        [Networked]
        public NetworkBool IsImitator { get; set; }
        /// <summary>
        /// Clairvoyance and Isolation name the same handler, so a change to either flag reruns
        /// UpdateOthersVisibility.
        /// </summary>
        [Networked(OnChanged = nameof(UpdateOthersVisibility))]
        public NetworkBool Clairvoyance { get; set; }
        [Networked(OnChanged = nameof(ConfusedChanged))]
        public NetworkBool Confused { get; set; }
        [Networked]
        public PlayerRef MayorVoteTarget { get; set; }
        [Networked]
        public float ForcedRotationY { get; set; }
        [Networked(OnChanged = nameof(UpdateOthersVisibility))]
        public NetworkBool Isolation { get; set; }

        /// <summary>
        /// new TickTimer() is the default, non-running timer, so this one starts out stopped.
        /// </summary>
        [Networked]
        public TickTimer LootCorpseTimer { get; set; } = new TickTimer();
        [Networked]
        public NetworkBool Portal { get; set; }
        [Networked]
        public NetworkBool Weakened { get; set; }
    }

}
