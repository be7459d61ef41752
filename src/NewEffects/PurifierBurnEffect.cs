/*
 * Networked effect that turns the target player's PurifierBurn flag on when applied and off when
 * removed. It counts as both positive and negative and can be dispelled.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]

public class PurifierBurnEffect : CustomEffect
{
    public override string CustomEffectName => "LycansNewRoles.EffectPurifierBurn";
    public override string TranslateKey => "ZENLERA_EFFECT_PURIFIER_BURN";
    public override Color Color => Color.green;
    public override EffectType CustomEffectType => EffectType.Both;
    public override bool CanBeDispelled => true;

    protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
        // The write happens only where this object has state authority, and it is skipped when
        // PlayerRegistry has no controller for the target. PlayerCustomRegistry is queried only
        // after that check passes.
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).PurifierBurn = true;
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
                PlayerCustomRegistry.GetPlayer(targetPlayer).PurifierBurn = false;
            }
        }
    }
}
