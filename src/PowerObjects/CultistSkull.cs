/*
 * A networked skull that records who placed it and keeps itself in the static AllSkulls list from
 * Spawned to Despawned, so live skulls can be enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>A skull the cultist places.</summary>
    public class CultistSkull : NetworkBehaviour
    {
        /// <summary>
        /// This is shared by every instance on this peer, and only the spawn callbacks below change
        /// it.
        /// </summary>
        public static List<CultistSkull> AllSkulls = new List<CultistSkull>();

        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;

        public override void Spawned() => AllSkulls.Add(this);

        public override void Despawned(NetworkRunner runner, bool hasState) => AllSkulls.Remove(this);
    }
}
