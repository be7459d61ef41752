/*
 * Holds a pet's owner and pet index as networked properties, so every peer reads the same pair;
 * Init writes both together.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>A player's pet.</summary>
    public class PlayerPetComponent : NetworkBehaviour
    {
        [Networked] public PlayerRef OwnerRef { get; set; }

        [Networked] public int PetIndex { get; set; }

        public void Init(PlayerRef owner, int petIndex)
        {
            OwnerRef = owner;
            PetIndex = petIndex;
        }

        public void UpdateVisibility()
        {
        }
    }
}
