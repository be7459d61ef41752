/*
 * Records which inventor's device sits on a player by writing InventorDeviceRef on that player.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The inventor's device placed on a player.</summary>
    public class PlayerInventorDeviceComponent : MonoBehaviour
    {
        private PlayerCustom player;

        public void Init(PlayerCustom player) => this.player = player;

        /// <summary>
        /// Init must come first; without it, player is null and this throws.
        /// </summary>
        public void PlaceDevice(PlayerRef inventor) => player.InventorDeviceRef = inventor;
    }
}
