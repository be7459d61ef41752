/*
 * A negative blue effect. When it is applied, the state authority sets the target's Asleep flag,
 * and when it is removed, clears it; nothing happens for targets not in PlayerRegistry.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class AsleepEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.AsleepEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_ASLEEP";
        public override Color Color => Color.blue;
        public override EffectType CustomEffectType => EffectType.Negative;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Only the authority writes the flag, so it is set once rather than on every peer; the
            // player must also exist in PlayerCustomRegistry.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Asleep = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Asleep = false;
        }
    }
}
