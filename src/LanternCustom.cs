/*
 * Counts a lantern's flicker down by one each network tick: StartFlicker sets the number of ticks,
 * and FixedUpdateNetwork lowers it to zero.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>A lantern that can be made to flicker.</summary>
    public class LanternCustom : NetworkBehaviour
    {
        [Networked] public int FlickerTicksLeft { get; set; }

        public void StartFlicker(int ticks) => FlickerTicksLeft = ticks;

        public override void FixedUpdateNetwork()
        {
            // The guard stops the count at zero rather than letting it go negative.
            if (FlickerTicksLeft > 0)
                FlickerTicksLeft--;
        }
    }
}
