/*
 * Positive cyan effect, named through GlobalManager.JumpEffectName, that sets the player's Jump
 * flag for its duration and clears it when removed, only on the state authority.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class JumpEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.JumpEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_JUMP";
        public override Color Color => Color.cyan;
        public override EffectType CustomEffectType => EffectType.Positive;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // The PlayerRegistry check stops the write for a PlayerRef that registry no longer
            // resolves.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Jump = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Jump = false;
        }
    }
}
