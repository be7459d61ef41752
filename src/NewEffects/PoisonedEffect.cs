/*
 * Negative green effect, named by GlobalManager.PoisonedEffectName, whose hooks write the player's
 * Poison flag: true when applied, false when removed, on the state authority only.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class PoisonedEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.PoisonedEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_POISONED";
        public override Color Color => Color.green;
        public override EffectType CustomEffectType => EffectType.Negative;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // The PlayerCustom flag is named Poison, not Poisoned; peers without state authority
            // get no write here.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Poison = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Poison = false;
        }
    }
}
