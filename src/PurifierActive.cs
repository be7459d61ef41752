using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The purifier's flask in flight.</summary>
    public class PurifierActive : NetworkBehaviour
    {
        [Networked] public Vector3 Velocity { get; set; }
        [Networked] public NetworkBool Enhanced { get; set; }

        public void Init(Vector3 velocity, bool enhanced)
        {
            Velocity = velocity;
            Enhanced = enhanced;
        }
    }
}
