/*
 * Negative magenta effect that, on the state authority, switches its player's Confused flag on
 * when applied and off again when removed, through the two hooks CustomEffect calls.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class ConfusedEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectConfused";
        public override string TranslateKey => "ZENLERA_EFFECT_CONFUSED";
        public override Color Color => Color.magenta;
        public override EffectType CustomEffectType => EffectType.Negative;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Peers without state authority skip the write, as does a target PlayerRegistry no
            // longer resolves, so only the authority changes the flag.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Confused = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Confused = false;
        }
    }
}
