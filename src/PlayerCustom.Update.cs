/*
 * Declares the networked per-player state that Fusion keeps in sync across the session, mostly
 * boolean flags along with a few indices, player references and a progress value. Changes to
 * Kidnapped, Hidden and Parasite trigger handlers on this class. Each frame the class refreshes
 * the player model, and it reports where the player is, or is about to be teleported to.
 */
using Fusion;
using LycansNewRoles.NewItems.Accessories;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        [Networked] public int UnusedInt { get; set; }
        [Networked] public NetworkBool Banished { get; set; }
        [Networked] public NetworkBool TournamentWinner { get; set; } = false;
        [Networked] public NetworkBool Energized { get; set; }
        [Networked] public NetworkBool DiedFromNotBeingSaved { get; set; }
        [Networked] public NetworkBool Resilience { get; set; }
        [Networked] public NetworkBool Escaping { get; set; }
        [Networked] public NetworkBool Recuperating { get; set; }

        [Networked] public NetworkBool Tracked { get; set; }
        [Networked] public NetworkBool Tenacity { get; set; }
        [Networked] public NetworkBool Hubris { get; set; }
        [Networked] public Accessory Accessory { get; set; }
        [Networked] public NetworkBool Spotter { get; set; }
        [Networked] public NetworkBool PurifierBurn { get; set; }
        [Networked] public PlayerRef LootCorpseTarget { get; set; }
        [Networked] public NetworkBool Detected { get; set; }
        /// <summary>
        /// Fusion invokes KidnappedChanged whenever this value changes.
        /// </summary>
        [Networked(OnChanged = nameof(KidnappedChanged))] public NetworkBool Kidnapped { get; set; }
        /// <summary>
        /// Hidden and Parasite share one change handler, so a change to either flag reruns the
        /// visibility update.
        /// </summary>
        [Networked(OnChanged = nameof(UpdatePlayerVisibility))] public NetworkBool Hidden { get; set; }
        [Networked(OnChanged = nameof(UpdatePlayerVisibility))] public NetworkBool Parasite { get; set; }
        /// <summary>
        /// Starts at 99999 rather than zero until something assigns it.
        /// </summary>
        [Networked] public float SoloRoleHalfDayProgress { get; set; } = 99999;
        [Networked] public NetworkBool Jump { get; set; }
        [Networked] public NetworkBool Strengthened { get; set; }
        [Networked] public PlayerRef InventorDeviceRef { get; set; }
        [Networked] public int SkinIndex { get; set; }
        [Networked] public int SkinColorIndex { get; set; }
        [Networked] public NetworkBool Sanctuary { get; set; }

        
        /// <summary>
        /// Unity calls this once per rendered frame. It only delegates to the model check.
        /// </summary>
        public void Update()
        {
            UpdateModelIfNeeded();
        }
        /// <summary>
        /// When TeleportData holds a teleport, the method returns that target position instead of
        /// the transform's position. Callers then get the destination even before the controller
        /// has been moved there.
        /// </summary>
        public Vector3 ActualPositionIncludingTeleport()
        {
            if (PlayerController.CharacterMovementHandler.TeleportData.IsNone) 
                return PlayerController.transform.position;
            else 
                return PlayerController.CharacterMovementHandler.TeleportData.Position;
        }
    }
}
