using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The local player's timer that runs each second.</summary>
    public class PlayerLocalEachSecondTimerComponent : MonoBehaviour
    {
        private PlayerCustom player;

        public void Init(PlayerCustom player) => this.player = player;
    }
}
