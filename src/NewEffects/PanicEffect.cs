/*
 * Negative orange effect, named by GlobalManager.PanicEffectName, that raises the player's Panic
 * flag on apply and drops it on removal, each only on the state authority.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class PanicEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.PanicEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_PANIC";
        public override Color Color => new Color(1f, 0.5f, 0f);
        public override EffectType CustomEffectType => EffectType.Negative;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Panic = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            // Called from Despawned, which afterwards calls UpdateMoveSpeed behind a null check,
            // so the flag is cleared before the speed is recomputed.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Panic = false;
        }
    }
}
