/*
 * Marks a player as lit when the registry gives them the Spotter primary power; Lit changes only
 * when UpdateState is called.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The spotter's light around a player.</summary>
    public class PlayerSpotterLightComponent : MonoBehaviour
    {
        public bool Lit { get; private set; }

        /// <summary>
        /// A player missing from the registry gives null, which never equals Spotter, so Lit
        /// becomes false.
        /// </summary>
        public void UpdateState() => Lit = PlayerCustomRegistry.GetPlayer(GetComponent<PlayerController>().Ref)?.PrimaryRolePower == PlayerCustom.PlayerPrimaryRolePower.Spotter;
    }
}
