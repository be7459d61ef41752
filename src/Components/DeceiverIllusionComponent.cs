/*
 * Stores which player created the illusion, as a networked field that SetCreatorRef writes.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>An illusion of the deceiver.</summary>
    public class DeceiverIllusionComponent : NetworkBehaviour
    {
        [Networked] public PlayerRef CreatorRef { get; set; }

        public void SetCreatorRef(PlayerRef creator) => CreatorRef = creator;
    }
}
