using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The astral spirit of a player who leaves their body.</summary>
    public class PlayerAstralSpiritComponent : NetworkBehaviour
    {
        [Networked] public PlayerRef Ref { get; set; }
        [Networked] public NetworkBool HasFocus { get; set; }

        public void Shift() => HasFocus = !HasFocus;
    }
}
