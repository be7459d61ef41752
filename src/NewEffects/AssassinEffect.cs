/*
 * Marks a player as an assassin in its networked custom player state while the effect is on them,
 * and clears the mark when it ends. The apply and remove overrides mirror each other. Both run
 * only with state authority, check that the player is in the registry, and write one boolean, so
 * the flag follows the effect's lifetime.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    [NetworkBehaviourWeaved(3)]
    public class AssassinEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectAssassin";
        public override string TranslateKey => "ZENLERA_EFFECT_ASSASSIN";
        public override Color Color => Color.green;
        public override Effect.EffectType CustomEffectType => Effect.EffectType.Positive;
        public override bool CanBeDispelled => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Peers without state authority return here, so only the authority ever writes the
            // flag.
            if (!HasStateAuthority) return;
            
            PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
            if (playerController != null)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.Assassin = true;
            }
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (!HasStateAuthority) return;
            
            PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
            if (playerController != null)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.Assassin = false;
            }
        }
    }
}
