/*
 * Starts the target's ChaosTimer when the effect is applied and sets it to TickTimer.None when the
 * effect is removed, with only the state authority writing either value. Targets missing from
 * PlayerRegistry are left untouched. The nested enum lists the outcomes that chaos can produce,
 * and the effect counts as both positive and negative.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class ChaosEffect : CustomEffect
    {
        public enum ChaosPossibleEffect
        {
            /// <summary>
            /// Eight outcomes; their order sets their numeric values, so reordering changes what a
            /// stored number means.
            /// </summary>
            CreateGrenade, CreateRadar, CreateSmoke, CreateTraps, LockNearbyDoor, UnlockNearbyDoor, UseDiamondOnNearbyPlayer, UseScrollOnNearbyPlayer
        }

        public override string CustomEffectName => "LycansNewRoles.EffectChaos";
        public override string TranslateKey => "ZENLERA_EFFECT_CHAOS";
        public override Color Color => Color.magenta;
        public override EffectType CustomEffectType => EffectType.Both;

        /// <summary>The chaos outcomes come every 6 to 12 seconds while the effect lasts.</summary>
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).ChaosTimer = TickTimer.CreateFromSeconds(Runner, Random.Range(6f, 12f));
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).ChaosTimer = TickTimer.None;
        }
    }
}
