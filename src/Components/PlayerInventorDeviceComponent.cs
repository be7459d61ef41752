using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The inventor's device placed on a player.</summary>
    public class PlayerInventorDeviceComponent : MonoBehaviour
    {
        private PlayerCustom player;

        public PlayerRef DevicePlacedBy { get; private set; } = PlayerRef.None;

        public void Init(PlayerCustom player) => this.player = player;

        public void PlaceDevice(PlayerRef inventor) => DevicePlacedBy = inventor;
    }
}
