/*
 * A networked rune whose only state is the replicated ref of the player who placed it.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>A rune the runemaster places.</summary>
    public class RunemasterRune : NetworkBehaviour
    {
        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;
    }
}
