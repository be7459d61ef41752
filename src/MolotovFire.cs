using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The fire a molotov leaves.</summary>
    public class MolotovFire : NetworkBehaviour
    {
        [Networked] public int DurationMilliseconds { get; set; }
        [Networked] public float Radius { get; set; }

        public void Init(int durationMilliseconds, float radius)
        {
            DurationMilliseconds = durationMilliseconds;
            Radius = radius;
        }
    }
}
