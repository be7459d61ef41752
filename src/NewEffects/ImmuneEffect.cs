/*
 * Grants immunity as a positive, non-dispellable effect. The state-authority instance sets the
 * Immune flag on apply and clears it on remove. When the effect object spawns, it also gives a
 * magenta flash.
 */
using UnityEngine;
using Fusion;

namespace LycansNewRoles.NewEffects {
    public class ImmuneEffect : CustomEffect {
        public override string CustomEffectName => "LycansNewRoles.EffectImmune";

        public override string TranslateKey => "ZENLERA_EFFECT_IMMUNE";

        public override Color Color => new Color(1f, 0f, 1f);

        public override EffectType CustomEffectType => EffectType.Positive;
        
        public override bool CanBeDispelled => false;

        /// <summary>
        /// Calls base.Spawned first. If the affected player is the one the local camera is viewing,
        /// it flashes the whole screen; otherwise it flashes that player's model in the effect
        /// colour.
        /// </summary>
        public override void Spawned() {
            base.Spawned();
            if (EffectPlayer == PlayerController.Local.LocalCameraHandler.PovPlayer.Ref) {
                ColorAdjustmentManager.FlashScreen(Color);
            } else {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(EffectPlayer);
                player.FlashPlayer(Color);
            }
        }

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Immune = true;
            }
        }
        
        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer) {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null) {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Immune = false;
            }
        }
    }
}
