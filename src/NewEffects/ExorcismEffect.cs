/*
 * Negative white effect, named by GlobalManager.ExorcismEffectName, that marks its player
 * Exorcised on apply and unmarks them on removal, on the state authority only.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class ExorcismEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.ExorcismEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_EXORCISM";
        public override Color Color => Color.white;
        public override EffectType CustomEffectType => EffectType.Negative;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Exorcised = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            // If the target no longer resolves in PlayerRegistry when the effect despawns, the
            // Exorcised flag is not written and keeps its value.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Exorcised = false;
        }
    }
}
