using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Follows the cultist of the game and the players it captured.</summary>
    public class CultistManager : NetworkBehaviour
    {
        public static CultistManager Instance { get; private set; }

        [Networked] public NetworkBool CultistActive { get; set; }

        [Networked] public int CultistCaptures { get; set; }

        public override void Spawned() => Instance = this;
    }
}
