/*
 * A networked detector whose creator and integer radius are replicated state, set through
 * SetCreatorRef and Init; every detector shares the static activation prefab.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>The exorcist's detector of spirits.</summary>
    public class ExorcistDetector : NetworkBehaviour
    {
        public static GameObject ActivationParticleSystemPrefab;

        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;

        [Networked] public int Radius { get; set; }

        public void Init(int radius) => Radius = radius;
    }
}
