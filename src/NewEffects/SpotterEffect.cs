/*
 * Positive yellow effect, named by GlobalManager.SpotterEffectName, that turns the player's
 * Spotter flag on when applied and off when removed, only on the state authority.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class SpotterEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.SpotterEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_SPOTTER";
        public override Color Color => Color.yellow;
        public override EffectType CustomEffectType => EffectType.Positive;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // This flag is separate from the Spotter power, which PlayerCustom keeps in
            // PrimaryRolePower.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Spotter = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Spotter = false;
        }
    }
}
