/*
 * Puts a player into a phasing state during this negative, non-dispellable effect. Applying it
 * sets the Phasing flag on the player's custom record and removing it clears that flag. Only the
 * state-authority instance performs the writes.
 */
using UnityEngine;
using Fusion;

namespace LycansNewRoles.NewEffects {
    public class PhasingEffect : CustomEffect {
        public override string CustomEffectName => "LycansNewRoles.EffectPhasing";

        public override string TranslateKey => "ZENLERA_EFFECT_PHASING";

        public override Color Color => Color.gray;

        public override EffectType CustomEffectType => EffectType.Negative;
        
        public override bool CanBeDispelled => false;

        /// <summary>
        /// The flag is written only after confirming the target is still in PlayerRegistry, so a
        /// player who is no longer there is ignored.
        /// </summary>
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Phasing = true;
            }
        }
        
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Phasing = false;
            }
        }
    }
}
