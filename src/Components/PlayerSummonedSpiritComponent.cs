/*
 * Holds a summoned spirit's networked state: its player, a focus flag that Shift flips, and attack
 * and spell cooldown timers.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The spirit the specter summons.</summary>
    public class PlayerSummonedSpiritComponent : NetworkBehaviour
    {
        [Networked] public PlayerRef Ref { get; set; }
        [Networked] public NetworkBool HasFocus { get; set; }
        [Networked] public TickTimer AttackCooldown { get; set; }
        [Networked] public TickTimer SpellCooldown { get; set; }
        /// <summary>
        /// Not networked, so each peer keeps its own value; it starts true.
        /// </summary>
        public bool Visible { get; private set; } = true;

        public void SetVisible(bool visible) => Visible = visible;

        public void Shift() => HasFocus = !HasFocus;
    }
}
