/*
 * Positive red effect with the fixed name LycansNewRoles.EffectVampire that marks its player
 * Vampire when applied and unmarks them when removed, only on the state authority.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects
{
    public class VampireEffect : CustomEffect
    {
        public override string CustomEffectName => "LycansNewRoles.EffectVampire";
        public override string TranslateKey => "ZENLERA_EFFECT_VAMPIRE";
        public override Color Color => Color.red;
        public override EffectType CustomEffectType => EffectType.Positive;

        protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
        {
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Vampire = true;
        }

        protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
        {
            // Runs from Despawned; if the target no longer resolves in PlayerRegistry, the Vampire
            // flag is left as it was.
            if (HasStateAuthority && PlayerRegistry.GetPlayer(targetPlayer) != null)
                PlayerCustomRegistry.GetPlayer(targetPlayer).Vampire = false;
        }
    }
}
