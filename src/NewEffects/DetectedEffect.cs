/*
 * Sets the Detected flag in the target player's custom registry entry when the effect is applied,
 * and clears it when the effect is removed. Both writes run only on the peer with state authority,
 * and only when the base player registry returns a controller for the target. The effect is
 * negative and dispellable, and it does not override ReducedByResilience.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class DetectedEffect : CustomEffect
    {
        public override string CustomEffectName => $"{nameof(LycansNewRoles)}.EffectDetected";
        public override string TranslateKey => "ZENLERA_EFFECT_DETECTED";
        public override Color Color => Color.red;
        public override EffectType CustomEffectType => EffectType.Negative;
        public override bool CanBeDispelled => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Without state authority nothing is written, so a call on any other peer leaves the
            // flag unchanged.
            if (HasStateAuthority)
            {
                PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
                if (playerController != null)
                {
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Detected = true;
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
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Detected = false;
                }
            }
        }
    }
}
