using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class CamouflageEffect : CustomEffect
    {
        /// <summary>
        /// The identifier uses Stealthing rather than the class name.
        /// </summary>
        public override string CustomEffectName => "LycansNewRoles.EffectStealthing";
        public override string TranslateKey => "ZENLERA_EFFECT_CAMOUFLAGE";
        public override Color Color => Color.green;
        public override Effect.EffectType CustomEffectType => Effect.EffectType.Positive;
        /// <summary>
        /// Read on every access rather than cached: the effect survives a wolf transformation only
        /// while Fog is the current event.
        /// </summary>
        public override bool KeepOnWolfTransformation => GameManagerCustom.Instance.EventsManager.CurrentEvent == EventsManager.EventType.Fog;
        public override bool CanBeDispelled => true;
        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            // Host only; clients leave the flag alone.
            if (HasStateAuthority == false) return;
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player == null) return;
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
            customPlayer.Camouflage = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority == false) return;
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player == null) return;
            PlayerCustom customPlayer = PlayerCustomRegistry.GetPlayer(targetPlayer);
            customPlayer.Camouflage = false;
        }
    }
}
