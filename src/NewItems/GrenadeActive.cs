using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewItems
{
    /// <summary>A grenade in flight.</summary>
    public class GrenadeActive : NetworkBehaviour
    {
        [Networked] public Vector3 Velocity { get; set; }

        /// <summary>Set when a chaos effect made it rather than a player.</summary>
        public bool CreatedByChaosEffect;

        public void Init(Vector3 velocity) => Velocity = velocity;
    }
}
