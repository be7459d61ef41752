/*
 * Negative yellow effect with the fixed name LycansNewRoles.EffectStinking that sets the player's
 * Stinking flag when applied and clears it when removed, on the state authority only.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class StinkingEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectStinking";
        public override string TranslateKey => "ZENLERA_EFFECT_STINKING";
        public override Color Color => Color.yellow;
        public override EffectType CustomEffectType => EffectType.Negative;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // A peer without state authority returns without writing, leaving the flag at the
            // value the authority set.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Stinking = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Stinking = false;
        }
    }
}
