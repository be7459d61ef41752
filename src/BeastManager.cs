using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Follows the beast of the game: whether it is active.</summary>
    public class BeastManager : NetworkBehaviour
    {
        public static BeastManager Instance { get; private set; }

        [Networked] public NetworkBool BeastActive { get; set; }

        [Networked] public int BeastKills { get; set; }

        public override void Spawned() => Instance = this;
    }
}
