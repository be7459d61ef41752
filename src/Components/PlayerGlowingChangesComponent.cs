/*
 * Init keeps the player, that player's effects manager and the light used for glowing. The class
 * reads them nowhere else, so they hold whatever the caller passes, null included.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Follows the glowing of a player.</summary>
    public class PlayerGlowingChangesComponent : MonoBehaviour
    {
        private PlayerCustom player;
        private PlayerEffectsManager effects;
        private Light glowingLight;

        public void Init(PlayerCustom player, PlayerEffectsManager effects, Light glowingLight)
        {
            this.player = player;
            this.effects = effects;
            this.glowingLight = glowingLight;
        }
    }
}
