/*
 * Marks a player as fleeing while this negative, non-dispellable effect lasts. Applying it sets
 * the Fleeing flag on the player's custom record and removing it clears that flag. Only the
 * instance holding state authority writes the flag.
 */
using UnityEngine;
using Fusion;

namespace LycansNewRoles.NewEffects {
    public class FleeingEffect : CustomEffect {
        public override string CustomEffectName => "LycansNewRoles.EffectFleeing";

        public override string TranslateKey => "ZENLERA_EFFECT_FLEEING";

        public override Color Color => Color.green;

        public override EffectType CustomEffectType => EffectType.Negative;
        
        public override bool CanBeDispelled => false;

        /// <summary>
        /// The target must still be in PlayerRegistry before PlayerCustomRegistry is used; if it is
        /// not, or this peer lacks state authority, nothing changes.
        /// </summary>
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Fleeing = true;
            }
        }
        
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Fleeing = false;
            }
        }
    }
}
