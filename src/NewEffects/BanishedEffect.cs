/*
 * Sets a banished flag on the target's custom player state when the effect is applied and clears
 * it on removal, changing state only on the peer with state authority. It is a dispellable
 * negative effect. Its ReducedByResilience override also opts it in to whatever resilience
 * reduction CustomEffect performs.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    [NetworkBehaviourWeaved(3)]
    public class BanishedEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectBanished";
        public override string TranslateKey => "ZENLERA_EFFECT_BANISHED";
        public override Color Color => Color.red;
        public override Effect.EffectType CustomEffectType => Effect.EffectType.Negative;
        public override bool CanBeDispelled => true;
        public override bool ReducedByResilience => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (!HasStateAuthority) return;
            
            // The PlayerController is used only as an existence check. If the player is not
            // registered, nothing is written and the call returns quietly.
            PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
            if (playerController != null)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.Banished = true;
            }
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (!HasStateAuthority) return;
            
            PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
            if (playerController != null)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.Banished = false;
            }
        }
    }
}
