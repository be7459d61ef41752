/*
 * A networked beacon that replicates its creator; IllusionsCreated is a plain counter that
 * CreateIllusion raises by one.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>A beacon of the magician, where illusions appear.</summary>
    public class MagicianBeacon : NetworkBehaviour
    {
        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;

        /// <summary>
        /// This counter is not [Networked], so each peer counts only the calls made on it.
        /// </summary>
        public int IllusionsCreated { get; private set; }

        public void CreateIllusion() => IllusionsCreated++;
    }
}
