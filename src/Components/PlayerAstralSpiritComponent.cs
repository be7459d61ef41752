using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The astral spirit of a player who leaves their body.</summary>
    public class PlayerAstralSpiritComponent : NetworkBehaviour
    {
        [Networked(OnChanged = nameof(RefChanged))] public PlayerRef Ref { get; set; }
        [Networked] public NetworkBool HasFocus { get; set; }

        public void Shift() => HasFocus = !HasFocus;

        /// <summary>The spirit is its owner's AstralSpirit from the moment it knows its owner until it is despawned.</summary>
        public static void RefChanged(Changed<PlayerAstralSpiritComponent> changed)
        {
            if (PlayerCustomRegistry.HasPlayer(changed.Behaviour.Ref))
                PlayerCustomRegistry.GetPlayer(changed.Behaviour.Ref).AstralSpirit = changed.Behaviour;
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (PlayerCustomRegistry.HasPlayer(Ref) && PlayerCustomRegistry.GetPlayer(Ref).AstralSpirit == this)
                PlayerCustomRegistry.GetPlayer(Ref).AstralSpirit = null;
        }
    }
}
