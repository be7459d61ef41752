using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class CapturedEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectCaptured";
        public override string TranslateKey => "ZENLERA_EFFECT_CAPTURED";
        public override Color Color => Color.red;
        /// <summary>
        /// No dispel or resilience override, so both come from the base class defaults, unlike the
        /// other negative effects.
        /// </summary>
        public override Effect.EffectType CustomEffectType => Effect.EffectType.Negative;
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Only the state-authority instance writes the flag, matching the other effects.
            if (HasStateAuthority == false) return;
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player == null) return;
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
            customPlayer.CapturedByCultist = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority == false) return;
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player == null) return;
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
            customPlayer.CapturedByCultist = false;
        }
    }
}
