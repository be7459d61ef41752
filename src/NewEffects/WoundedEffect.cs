/*
 * Defines a dispellable negative wounded effect, reduced by resilience. It flashes red when
 * spawned and mirrors its presence into PlayerCustom.Wounded under state authority.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class WoundedEffect : CustomEffect
    {
        /// <summary>
        /// This field is static and mutable, so every instance shares one value. Color reads it
        /// each time, so changing it recolors all wounded effects.
        /// </summary>
        public static Color EffectColor = new Color(1f, 0.2f, 0.2f);
        public override string CustomEffectName => GlobalManager.WoundedEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_WOUNDED";
        public override Color Color => EffectColor;
        public override CustomEffect.EffectType CustomEffectType => CustomEffect.EffectType.Negative;
        public override bool CanBeDispelled => true;
        public override bool ReducedByResilience => true;

        public override void Spawned()
        {
            base.Spawned();
            // If the affected player is the one this client's camera is viewing, the whole screen
            // flashes. Otherwise the affected player's model flashes, so a spectating client sees
            // the hit on their screen rather than on a model.
            if (EffectPlayer == PlayerController.Local.LocalCameraHandler.PovPlayer.Ref)
            {
                ColorAdjustmentManager.FlashScreen(Color.red);
            }
            else
            {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(EffectPlayer);
                player.FlashPlayer(Color.red);
            }
        }

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // As in the other flag-setting effects, only the state authority sets Wounded, and
            // only for players with a registered controller.
            if (HasStateAuthority)
            {
                PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
                if (player != null)
                {
                    PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
                    customPlayer.Wounded = true;
                }
            }
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority)
            {
                PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
                if (player != null)
                {
                    PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
                    customPlayer.Wounded = false;
                }
            }
        }
    }
}
