/*
 * Negative yellow effect, named by GlobalManager.PetrifiedEffectName, that sets the player's
 * Petrified flag on apply and clears it on removal, writing only on the state authority.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class PetrifiedEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.PetrifiedEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_PETRIFIED";
        public override Color Color => Color.yellow;
        public override EffectType CustomEffectType => EffectType.Negative;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // InitWithSpecificDuration calls UpdateMoveSpeed right after this, so Petrified is
            // already set when the player's speed is recomputed.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Petrified = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Petrified = false;
        }
    }
}
