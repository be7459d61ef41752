/*
 * Negative gray effect that, on the state authority, sets its player's Nearsighted flag when
 * applied and resets it to false when removed.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class NearsightedEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectNearsighted";
        public override string TranslateKey => "ZENLERA_EFFECT_NEARSIGHTED";
        public override Color Color => Color.gray;
        public override EffectType CustomEffectType => EffectType.Negative;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Same two-part guard as the removal: this peer must hold state authority and the
            // target must still resolve in PlayerRegistry.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Nearsighted = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Nearsighted = false;
        }
    }
}
