/*
 * Networked record of a gas's placer and whether it went off, which the static finder uses to pick
 * a player's unexploded gas.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewItems
{
    /// <summary>A sleeping gas a player placed, which they can set off.</summary>
    public class SleepingGasPlaced : NetworkBehaviour
    {
        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;

        [Networked] public NetworkBool Detonated { get; set; }

        /// <summary>
        /// Scans all active objects on each call; returns null when the player has no gas left
        /// undetonated.
        /// </summary>
        public static SleepingGasPlaced FindPlayerPlacedSleepingGas(PlayerRef player) =>
            FindObjectsOfType<SleepingGasPlaced>().FirstOrDefault(o => o.CreatorRef == player && !o.Detonated);

        public void Detonate() => Detonated = true;
    }
}
