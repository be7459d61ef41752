/*
 * Positive green effect, named by GlobalManager.SprintingEffectName, that sets the player's
 * Sprinting flag on apply and clears it on removal, each only on the state authority.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class SprintingEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.SprintingEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_SPRINTING";
        public override Color Color => Color.green;
        public override EffectType CustomEffectType => EffectType.Positive;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Sprinting = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            // Despawned calls this before UpdateMoveSpeed, so the flag is already false by the
            // time the speed is recomputed.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Sprinting = false;
        }
    }
}
