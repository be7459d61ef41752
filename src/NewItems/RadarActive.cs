using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewItems
{
    /// <summary>A radar placed on the ground.</summary>
    public class RadarActive : NetworkBehaviour
    {
        [Networked] public Vector3 Velocity { get; set; }

        /// <summary>Set when a chaos effect made it rather than a player.</summary>
        public bool CreatedByChaosEffect;
        [Networked] public NetworkBool DetectsWolves { get; set; }

        public void Init(Vector3 velocity, bool detectsWolves)
        {
            Velocity = velocity;
            DetectsWolves = detectsWolves;
        }
    }
}
