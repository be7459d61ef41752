/*
 * A networked illusion that despawns itself when its replicated tick timer expires. Init needs the
 * object's Runner, so it must run after spawning.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>An illusion of a wolf that vanishes after a while.</summary>
    public class WolfIllusion : NetworkBehaviour
    {
        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;

        [Networked] public TickTimer LifeTimer { get; set; }

        public void Init(float seconds) => LifeTimer = TickTimer.CreateFromSeconds(Runner, seconds);

        public override void FixedUpdateNetwork()
        {
            // A TickTimer that was never started does not report expired, so an illusion without
            // Init stays spawned.
            if (HasStateAuthority && LifeTimer.Expired(Runner))
                Runner.Despawn(Object);
        }
    }
}
