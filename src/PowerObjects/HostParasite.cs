/*
 * A networked parasite whose only replicated state is its creator; every parasite shares the
 * static explosion particle prefab.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>A parasite the host puts in a player.</summary>
    public class HostParasite : NetworkBehaviour
    {
        public static GameObject ParasiteExplosionParticleSystemPrefab;

        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;
    }
}
