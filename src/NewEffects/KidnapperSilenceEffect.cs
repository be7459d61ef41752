/*
 * Applies a negative, non-dispellable effect whose only state change is the target's
 * NewPrimaryRoleUniqueBool. The flag is set to true on apply and false on remove, by the
 * state-authority instance alone.
 */
using UnityEngine;
using LycansNewRoles;
using Fusion;

namespace LycansNewRoles.NewEffects {
    public class KidnapperSilenceEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectKidnapperSilence";
        public override string TranslateKey => "ZENLERA_EFFECT_KIDNAPPER_SILENCE";
        public override Color Color => Color.red;
        public override EffectType CustomEffectType => EffectType.Negative;

        public override bool CanBeDispelled => false;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).NewPrimaryRoleUniqueBool = true;
            }
        }

        /// <summary>
        /// Removal writes false rather than restoring an earlier value, so a true set in this field
        /// by anything else is lost when the effect ends.
        /// </summary>
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).NewPrimaryRoleUniqueBool = false;
            }
        }
    }
}   
