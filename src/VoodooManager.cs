using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Follows the voodoo of the game and the zombies it raised.</summary>
    public class VoodooManager : NetworkBehaviour
    {
        public static VoodooManager Instance { get; private set; }

        [Networked] public NetworkBool VoodooActive { get; set; }

        [Networked] public NetworkBool VoodooTriggered { get; set; }

        public override void Spawned() => Instance = this;
    }
}
