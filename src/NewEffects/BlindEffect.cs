/*
 * A negative grey effect. The state authority raises the target's Blind flag on apply and lowers
 * it on removal, skipping targets absent from PlayerRegistry.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class BlindEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.BlindEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_BLIND";
        public override Color Color => Color.gray;
        public override EffectType CustomEffectType => EffectType.Negative;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Passing the PlayerRegistry check assumes the matching entry in PlayerCustomRegistry
            // exists, since its result is used without a null check.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Blind = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Blind = false;
        }
    }
}
