/*
 * Sets the target's Midas flag while this dispellable negative effect is active and clears it on
 * removal. Writes happen only where the effect has state authority and the target is still in
 * PlayerRegistry.
 */
using UnityEngine;
using Fusion;

namespace LycansNewRoles.NewEffects {
    public class MidasEffect : CustomEffect {
        public override string CustomEffectName => "LycansNewRoles.EffectMidas";

        public override string TranslateKey => "ZENLERA_EFFECT_MIDAS";

        public override Color Color => Color.yellow;

        public override EffectType CustomEffectType => EffectType.Negative;

        public override bool CanBeDispelled => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Midas = true;
            }
        }
        
        /// <summary>
        /// Writes a plain false, so removal does not account for any other reason Midas might be
        /// true.
        /// </summary>
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Midas = false;
            }
        }
    }
}
