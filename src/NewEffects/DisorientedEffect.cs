/*
 * Sets the Disoriented flag in the target player's custom registry entry when the effect is
 * applied, and clears it when the effect is removed. Both writes are done only by the peer with
 * state authority, and only for targets the base player registry resolves. The effect is negative
 * and dispellable, and it is marked as reduced by resilience.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class DisorientedEffect : CustomEffect
    {
        public override string CustomEffectName => $"{nameof(LycansNewRoles)}.EffectDisoriented";
        public override string TranslateKey => "ZENLERA_EFFECT_DISORIENTED";
        public override Color Color => Color.yellow;
        public override EffectType CustomEffectType => EffectType.Negative;
        public override bool CanBeDispelled => true;
        public override bool ReducedByResilience => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority)
            {
                PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
                if (playerController != null)
                {
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Disoriented = true;
                }
            }
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            // Removal uses the same authority and registry checks as applying, so the flag is
            // cleared only where it could have been set.
            if (HasStateAuthority)
            {
                PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
                if (playerController != null)
                {
                    PlayerCustomRegistry.GetPlayer(targetPlayer).Disoriented = false;
                }
            }
        }
    }
}
