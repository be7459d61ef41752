/*
 * A networked radar that keeps a static list of live radars through its spawn callbacks. It
 * reports the wolves standing within its replicated radius of its own position.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>The scout's radar, which shows the wolves around it.</summary>
    public class ScoutRadar : NetworkBehaviour
    {
        public static List<ScoutRadar> AssociatedRadars = new List<ScoutRadar>();

        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;

        /// <summary>
        /// The check is inclusive against straight-line distance: with Radius 10, a wolf exactly 10
        /// units away counts.
        /// </summary>
        [Networked] public int Radius { get; set; }

        /// <summary>The wolves within the radar's radius.</summary>
        public List<PlayerRef> WolvesInRange => PlayerRegistry.Where(o => o.IsWolf && Vector3.Distance(o.transform.position, transform.position) <= Radius)
            .Select(o => o.Ref).ToList();

        /// <summary>
        /// Until Init runs, Radius is 0, so only a wolf at the radar's exact position would be in
        /// range.
        /// </summary>
        public void Init(int radius) => Radius = radius;

        public override void Spawned() => AssociatedRadars.Add(this);

        public override void Despawned(NetworkRunner runner, bool hasState) => AssociatedRadars.Remove(this);
    }
}
