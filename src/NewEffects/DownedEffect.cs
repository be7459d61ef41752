/*
 * Sets the Downed flag in the target player's custom registry entry on apply and clears it on
 * remove. Both writes run only on the state-authority peer, and only when the base player registry
 * returns a controller. The effect is negative and dispellable, and it is reduced by resilience.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class DownedEffect : CustomEffect
    {
        public override string CustomEffectName => $"{nameof(LycansNewRoles)}.EffectDowned";
        public override string TranslateKey => "ZENLERA_EFFECT_DOWNED";
        public override Color Color => Color.red;
        public override EffectType CustomEffectType => EffectType.Negative;
        public override bool CanBeDispelled => true;
        public override bool ReducedByResilience => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority)
            {
                PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
                // The controller is only looked up to check that it exists; the flag itself lives
                // in PlayerCustomRegistry.
                if (playerController != null)
                {
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Downed = true;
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
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Downed = false;
                }
            }
        }
    }
}
