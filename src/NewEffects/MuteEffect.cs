/*
 * Mutes a player for the effect's duration. The state-authority instance sets the Mute flag on
 * apply and clears it on remove. The effect is typed Both and can be dispelled.
 */
using UnityEngine;
using Fusion;

namespace LycansNewRoles.NewEffects {
    public class MuteEffect : CustomEffect {
        public override string CustomEffectName => "LycansNewRoles.EffectMute";

        public override string TranslateKey => "ZENLERA_EFFECT_MUTE";

        public override Color Color => Color.yellow;

        public override EffectType CustomEffectType => EffectType.Both;

        public override bool CanBeDispelled => true;

        /// <summary>
        /// Players not found in PlayerRegistry are skipped, and peers without state authority write
        /// nothing, so only one writer changes Mute.
        /// </summary>
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Mute = true;
            }
        }
        
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Mute = false;
            }
        }
    }
}
