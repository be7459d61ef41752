using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    /// <summary>
    /// Positive, dispellable effect that raises the Assassin flag; whether resilience reduces it is
    /// left to the base class default.
    /// </summary>
    public class AssassinEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectAssassin";
        public override string TranslateKey => "ZENLERA_EFFECT_ASSASSIN";
        public override Color Color => Color.green;
        public override Effect.EffectType CustomEffectType => Effect.EffectType.Positive;
        public override bool CanBeDispelled => true;
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Only the state-authority instance writes the flag; on other peers the call changes
            // nothing.
            if (HasStateAuthority == false) return;
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player == null) return;
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
            customPlayer.Assassin = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority == false) return;
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player == null) return;
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
            customPlayer.Assassin = false;
        }
    }
}
