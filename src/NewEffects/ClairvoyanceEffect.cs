/*
 * Turns on the Clairvoyance flag in the target player's custom registry entry when this effect is
 * applied, and turns it off when the effect is removed. Both writes happen only on the peer with
 * state authority, and only when the base player registry finds a controller for the target. The
 * effect is reported as both positive and negative, and it can be dispelled.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class ClairvoyanceEffect : CustomEffect
    {
        public override string CustomEffectName => $"{nameof(LycansNewRoles)}.EffectClairvoyance";
        public override string TranslateKey => "ZENLERA_EFFECT_CLAIRVOYANCE";
        public override Color Color => Color.cyan;
        /// <summary>
        /// CustomEffectTypePatch returns this value from Effect.GetEffectType in place of the base
        /// result.
        /// </summary>
        public override EffectType CustomEffectType => EffectType.Both;
        public override bool CanBeDispelled => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority)
            {
                PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
                // The target is checked in PlayerRegistry, but the flag is written in
                // PlayerCustomRegistry, so a player missing from the base registry is skipped
                // here.
                if (playerController != null)
                {
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Clairvoyance = true;
                }
            }
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority)
            {
                PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
                if (playerController != null)
                {
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Clairvoyance = false;
                }
            }
        }
    }
}
