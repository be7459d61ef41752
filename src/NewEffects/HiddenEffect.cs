/*
 * Hides a player while this negative, non-dispellable effect lasts. Applying it sets the Hidden
 * flag on the player's custom record and removing it clears that flag. The writes happen only
 * where the effect has state authority.
 */
using UnityEngine;
using Fusion;

namespace LycansNewRoles.NewEffects {
    public class HiddenEffect : CustomEffect {
        public override string CustomEffectName => "LycansNewRoles.EffectHidden";

        public override string TranslateKey => "ZENLERA_EFFECT_HIDDEN";

        public override Color Color => Color.cyan;

        public override EffectType CustomEffectType => EffectType.Negative;
        
        public override bool CanBeDispelled => false;

        /// <summary>
        /// If the player is absent from PlayerRegistry, no flag is set; Remove uses the same guard,
        /// so it is skipped there too.
        /// </summary>
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Hidden = true;
            }
        }
        
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Hidden = false;
            }
        }
    }
}
