using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class BurningEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectBurning";
        public override string TranslateKey => "ZENLERA_EFFECT_BURNING";
        public override Color Color => Color.red;
        public override Effect.EffectType CustomEffectType => Effect.EffectType.Negative;
        public override bool CanBeDispelled => true;
        /// <summary>
        /// Marked as reducible by resilience, as Banished is.
        /// </summary>
        public override bool ReducedByResilience => true;
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Non-authority peers return early so only the host writes the flag.
            if (HasStateAuthority == false) return;
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player == null) return;
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
            customPlayer.Burning = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            // Same guards as applying, so removal on a client or for an unregistered player does
            // nothing.
            if (HasStateAuthority == false) return;
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player == null) return;
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
            customPlayer.Burning = false;
        }
    }
}
