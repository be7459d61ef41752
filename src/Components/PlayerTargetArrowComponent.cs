using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The arrow that points a player to their target.</summary>
    public class PlayerTargetArrowComponent : MonoBehaviour
    {
        private PlayerController playerController;
        private PlayerCustom player;

        public bool Shown { get; private set; }

        public void Init(PlayerController playerController, PlayerCustom player)
        {
            this.playerController = playerController;
            this.player = player;
        }

        /// <summary>The arrow points to the player's target while the player is played or watched.</summary>
        public void UpdateState(bool observed) => Shown = observed && player != null && !player.PrimaryRoleTargetRef.IsNone;
    }
}
