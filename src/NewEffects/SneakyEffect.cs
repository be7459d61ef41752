/*
 * Networked positive, dispellable effect whose duration ignores modifiers. It sets the target's
 * Sneaky flag in PlayerCustomRegistry on apply and clears it on remove.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class SneakyEffect : CustomEffect
{
    public override string CustomEffectName => "LycansNewRoles.EffectSneaky";
    public override string TranslateKey => "ZENLERA_EFFECT_SNEAKY";
    public override Color Color => Color.green;
    public override EffectType CustomEffectType => EffectType.Positive;
    public override bool DurationAffectedByModifiers => false;
    
    public override bool CanBeDispelled => true;

    protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
        // The state-authority guard means only one peer writes the shared flag, and the
        // PlayerRegistry lookup skips the write when no controller exists for the target.
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Sneaky = true;
            }
        }
    }

    protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
    {
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Sneaky = false;
            }
        }
    }
}
