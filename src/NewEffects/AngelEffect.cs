/*
 * A positive white effect. On the state authority it sets the target's Angel flag when applied and
 * clears it when removed. Targets missing from PlayerRegistry are left alone.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class AngelEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.AngelEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_ANGEL";
        public override Color Color => Color.white;
        public override EffectType CustomEffectType => EffectType.Positive;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // The check reads PlayerRegistry, but the write goes through PlayerCustomRegistry, so
            // a player found in the first must also be present in the second.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Angel = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Angel = false;
        }
    }
}
