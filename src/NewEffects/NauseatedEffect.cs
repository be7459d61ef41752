/*
 * Makes a player nauseated for the effect's duration. Applying it sets the Nauseated flag on the
 * player's custom record and removing it clears that flag. The effect is typed Both, can be
 * dispelled, and is written only under state authority.
 */
using UnityEngine;
using Fusion;

namespace LycansNewRoles.NewEffects {
    public class NauseatedEffect : CustomEffect {
        public override string CustomEffectName => "LycansNewRoles.EffectNauseated";

        public override string TranslateKey => "ZENLERA_EFFECT_NAUSEATED";

        public override Color Color => Color.green;

        public override EffectType CustomEffectType => EffectType.Both;

        public override bool CanBeDispelled => true;
        
        /// <summary>
        /// If the target is missing from PlayerRegistry the call returns without change; Remove
        /// keeps the same guard.
        /// </summary>
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Nauseated = true;
            }
        }
        
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Nauseated = false;
            }
        }
    }
}
