/*
 * Sets the Disease flag in the target player's custom registry entry on apply and clears it on
 * remove. Both steps are limited to the state-authority peer and to targets found in the base
 * player registry. The effect is negative and dispellable.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class DiseasedEffect : CustomEffect
    {
        /// <summary>
        /// The components (1, 0, 1) give full red and blue, which is magenta. Color reads this
        /// field on every call, so reassigning the static field recolours every DiseasedEffect.
        /// </summary>
        public static Color EffectColor = new Color(1, 0, 1);
        public override string CustomEffectName => $"{nameof(LycansNewRoles)}.EffectDiseased";
        public override string TranslateKey => "ZENLERA_EFFECT_DISEASED";
        public override Color Color => EffectColor;
        public override EffectType CustomEffectType => EffectType.Negative;
        public override bool CanBeDispelled => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority)
            {
                PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
                // A player missing from PlayerRegistry is skipped, even if PlayerCustomRegistry
                // has an entry for them.
                if (playerController != null)
                {
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Disease = true;
                }
            }
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority)
            {
                PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
                if (playerController != null)
                {
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Disease = false;
                }
            }
        }
    }
}
