/*
 * Negative magenta effect that arms the player's HauntedTimer when applied and disarms it when
 * removed; it holds no outcome logic itself and only starts and stops that per-player timer on the
 * state authority.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class HauntedEffect : CustomEffect
    {
        /// <summary>
        /// The kinds of outcome a haunting can produce; nothing in this class picks among them.
        /// </summary>
        public enum HauntedPossibleEffect
        {
            HealthGain, HealthLoss, Sound, OpenDoors, CloseDoors, FlickerLanterns, ForcedRotation, GainItem, RandomEffect, Teleport
        }

        public override string CustomEffectName => "LycansNewRoles.EffectHaunted";
        public override string TranslateKey => "ZENLERA_EFFECT_HAUNTED";
        public override Color Color => Color.magenta;
        public override EffectType CustomEffectType => EffectType.Negative;

        /// <summary>The haunted outcomes come every 3 to 6 seconds while the effect lasts.</summary>
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).HauntedTimer = TickTimer.CreateFromSeconds(Runner, Random.Range(3f, 6f));
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            // TickTimer.None is a timer that is not running, so no pending delay outlives the
            // effect's removal.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).HauntedTimer = TickTimer.None;
        }
    }
}
