/*
 * Positive red effect, named through GlobalManager.EmpoweredEffectName, that raises the player's
 * Empowered flag on apply and lowers it on removal, both only on the state authority.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class EmpoweredEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.EmpoweredEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_EMPOWERED";
        public override Color Color => Color.red;
        public override EffectType CustomEffectType => EffectType.Positive;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Empowered = true;
        }

        /// <summary>
        /// CustomEffect.Despawned calls this and then UpdateMoveSpeed, so the flag is already false
        /// when the speed is worked out again.
        /// </summary>
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Empowered = false;
        }
    }
}
