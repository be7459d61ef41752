/*
 * Sets the Camouflage flag in the target's custom state while the effect is active and clears it
 * on removal, with writes limited to the state authority. The guard and lookups match the other
 * flag effects. What sets this one apart is that whether it survives a wolf transformation depends
 * on the current game event.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    [NetworkBehaviourWeaved(3)]
    public class CamouflageEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectStealthing";
        public override string TranslateKey => "ZENLERA_EFFECT_CAMOUFLAGE";
        public override Color Color => Color.green;
        public override Effect.EffectType CustomEffectType => Effect.EffectType.Positive;
        /// <summary>
        /// This is evaluated on each read. It is true only while the current event is Fog, so the
        /// same effect may be kept through a transformation in one round and dropped in another.
        /// </summary>
        public override bool KeepOnWolfTransformation => GameManagerCustom.Instance.EventsManager.CurrentEvent == EventsManager.EventType.Fog;
        public override bool CanBeDispelled => true;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (!HasStateAuthority) return;
            
            PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
            if (playerController != null)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.Camouflage = true;
            }
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            if (!HasStateAuthority) return;
            
            PlayerController playerController = PlayerRegistry.GetPlayer(targetPlayer);
            if (playerController != null)
            {
                PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.Camouflage = false;
            }
        }
    }
}
