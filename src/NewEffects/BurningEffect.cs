/*
 * Flags the target player as burning in its custom state for as long as the effect lasts. Apply
 * writes true and remove writes false, both on the state authority only, after confirming the
 * player is in the registry.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    [NetworkBehaviourWeaved(3)]
    public class BurningEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectBurning";
        public override string TranslateKey => "ZENLERA_EFFECT_BURNING";
        public override Color Color => Color.red;
        public override Effect.EffectType CustomEffectType => Effect.EffectType.Negative;
        public override bool CanBeDispelled => true;
        /// <summary>
        /// Burning has the same settings as banished: red, negative, dispellable and reduced by
        /// resilience.
        /// </summary>
        public override bool ReducedByResilience => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (!HasStateAuthority) return;
            
            PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
            if (playerController != null)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.Burning = true;
            }
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            // Removal repeats the authority guard, so a remove call on a client leaves the flag as
            // the authority last set it.
            if (!HasStateAuthority) return;
            
            PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
            if (playerController != null)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.Burning = false;
            }
        }
    }
}
