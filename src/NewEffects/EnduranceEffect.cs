/*
 * Positive orange effect, named by GlobalManager.EnduranceEffectName, that sets the player's
 * Endurance flag while it lasts; both hooks write only on the state authority.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class EnduranceEffect : CustomEffect
    {
        public override string CustomEffectName => GlobalManager.EnduranceEffectName;
        public override string TranslateKey => "ZENLERA_EFFECT_ENDURANCE";
        public override Color Color => new Color(1f, 0.5f, 0f);
        public override EffectType CustomEffectType => EffectType.Positive;

        /// <summary>
        /// InitWithSpecificDuration calls this after handing the effect to the player's effect
        /// manager and before UpdateMoveSpeed, so the new speed is computed with Endurance already
        /// set.
        /// </summary>
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Endurance = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Endurance = false;
        }
    }
}
