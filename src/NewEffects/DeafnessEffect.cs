/*
 * Sets the Deaf flag in the target player's custom registry entry when the effect is applied, and
 * clears it when the effect is removed. Both steps run only on the state-authority peer, and only
 * for targets the base player registry resolves. The effect is negative and dispellable.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class DeafnessEffect : CustomEffect
    {
        public override string CustomEffectName => $"{nameof(LycansNewRoles)}.EffectDeafness";
        public override string TranslateKey => "ZENLERA_EFFECT_DEAFNESS";
        public override Color Color => Color.magenta;
        public override EffectType CustomEffectType => EffectType.Negative;
        public override bool CanBeDispelled => true;
        /// <summary>
        /// Deafness opts in to resilience reduction, like the disoriented and downed effects. The
        /// clairvoyance, detected and diseased effects do not override this property.
        /// </summary>
        public override bool ReducedByResilience => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // On peers without state authority this call does nothing, so only the authority ever
            // writes the flag.
            if (HasStateAuthority)
            {
                PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
                if (playerController != null)
                {
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Deaf = true;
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
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Deaf = false;
                }
            }
        }
    }
}
