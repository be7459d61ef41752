/*
 * Positive cyan effect, named by GlobalManager.ResilienceEffectName, that sets the player's
 * Resilience flag while it lasts; its own ReducedByResilience keeps the base value false.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class ResilienceEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.ResilienceEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_RESILIENCE";
        public override Color Color => Color.cyan;
        public override EffectType CustomEffectType => EffectType.Positive;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Resilience = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            // Both the authority check and the PlayerRegistry check must pass, otherwise
            // despawning leaves Resilience as it stood.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Resilience = false;
        }
    }
}
