/*
 * Declares the per-player state that Photon Fusion replicates across the network for the partial
 * PlayerCustom behaviour. Properties marked only [Networked] are plain synchronized values read
 * elsewhere. Those with OnChanged name a handler that Fusion invokes when the replicated value
 * changes, so reactions can follow a state change on the peers that receive it. Timers are
 * TickTimer values, which count simulation ticks rather than seconds.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Fusion networked properties must stay empty auto-properties, because Fusion stores their
        /// values in the networked state buffer; adding a body or a backing field would stop the
        /// value from replicating.
        /// </summary>
        [Networked] public int PetIndex { get; set; }
        [Networked(OnChanged = nameof(AsleepChanged))] public NetworkBool Asleep { get; set; }
        [Networked(OnChanged = nameof(ParalyzedChanged))] public NetworkBool Paralyzed { get; set; }
        [Networked] public int SleepStacks { get; set; }
        [Networked] public NetworkBool Midas { get; set; }
        [Networked] public NetworkBool Vampire { get; set; }
        [Networked(OnChanged = nameof(TinyChanged))] public NetworkBool Tiny { get; set; }
        [Networked(OnChanged = nameof(ResurrectedChanged))] public NetworkBool ResurrectedByNecromancer { get; set; }
        [Networked(OnChanged = nameof(SecondaryRolePowerActiveChanged))] public NetworkBool SecondaryRolePowerActive { get; set; }
        /// <summary>
        /// A default TickTimer is unset and reports neither running nor expired, so "no timer
        /// started" stays distinct from a timer that has already finished.
        /// </summary>
        [Networked(OnChanged = nameof(SabotageTimerChanged))] public TickTimer SabotageTimer { get; set; }
        [Networked] public int SabotageObjectIndexTarget { get; set; }
        [Networked] public NetworkBool Disease { get; set; }
        [Networked] public NetworkBool NoDeadRole { get; set; }
        [Networked] public NetworkBool CurseDormant { get; set; }
        [Networked] public TickTimer CurseTimer { get; set; }
        [Networked(OnChanged = nameof(SecondaryRoleActionTimerChanged))] public TickTimer SecondaryRoleActionTimer { get; set; }
        [Networked(OnChanged = nameof(SecondaryRoleTeleportDataChanged))] public NetworkTeleportData SecondaryRoleTeleportData { get; set; }
        [Networked(OnChanged = nameof(NewPrimaryRoleUniqueBoolChanged))] public NetworkBool NewPrimaryRoleUniqueBool { get; set; }
        [Networked] public NetworkBool Undetected { get; set; }

        [Networked(OnChanged = nameof(PossessedChanged))] public NetworkBool Possessed { get; set; }
        [Networked] public TickTimer HauntedTimer { get; set; }
        [Networked] public TickTimer ChaosTimer { get; set; }

        [Networked] public NetworkBool Nearsighted { get; set; }
        [Networked] public NetworkBool Assassin { get; set; }

        [Networked(OnChanged = nameof(DownedChanged))] public NetworkBool Downed { get; set; }
        [Networked] public NetworkBool Wounded { get; set; }
        [Networked] public NetworkBool Poison { get; set; }
        [Networked(OnChanged = nameof(PrimaryRolePowerChanged))] public PlayerPrimaryRolePower PrimaryRolePower { get; set; }
        [Networked] public NetworkBool Empowered { get; set; }

        [Networked(OnChanged = nameof(PetrifiedChanged))] public NetworkBool Petrified { get; set; }
        /// <summary>
        /// Holds PlayerRef.None until a player is assigned.
        /// </summary>
        [Networked] public PlayerRef Exorciser { get; set; }
        [Networked(OnChanged = nameof(ExorcisedChanged))] public NetworkBool Exorcised { get; set; }

        [Networked(OnChanged = nameof(QuickSabotagingChanged))] public NetworkBool QuickSabotaging { get; set; }
    }
}
