/*
 * Records that the target is captured by setting CapturedByCultist in its custom state, and resets
 * the flag when the effect is removed. Only the state authority writes it. Unlike the other
 * effects here, it overrides neither CanBeDispelled nor ReducedByResilience, so both keep whatever
 * values CustomEffect gives them.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    [NetworkBehaviourWeaved(3)]
    public class CapturedEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectCaptured";
        public override string TranslateKey => "ZENLERA_EFFECT_CAPTURED";
        public override Color Color => Color.red;
        public override Effect.EffectType CustomEffectType => Effect.EffectType.Negative;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (!HasStateAuthority) return;
            
            PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
            if (playerController != null)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.CapturedByCultist = true;
            }
        }

        /// <summary>
        /// Removal clears the same flag that apply set, so the capture ends as soon as the effect
        /// is taken off.
        /// </summary>
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (!HasStateAuthority) return;
            
            PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
            if (playerController != null)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.CapturedByCultist = false;
            }
        }
    }
}
