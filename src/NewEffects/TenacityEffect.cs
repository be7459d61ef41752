/*
 * Networked positive effect that is kept through wolf transformation and cannot be dispelled. It
 * sets the target's Tenacity flag in PlayerCustomRegistry on apply and clears it on remove.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class TenacityEffect : CustomEffect
{
    public override string CustomEffectName => "LycansNewRoles.EffectTenacity";
    public override string TranslateKey => "ZENLERA_EFFECT_TENACITY";
    public override Color Color => Color.green;
    public override EffectType CustomEffectType => EffectType.Positive;
    public override bool KeepOnWolfTransformation => true;

    public override bool CanBeDispelled => false;

    protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
        // Only the state-authority peer writes the flag; when PlayerRegistry finds no controller
        // for the target, the call does nothing.
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Tenacity = true;
            }
        }
    }

    protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
    {
        // Removal uses the same guards, so a peer without authority never clears the flag here.
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Tenacity = false;
            }
        }
    }
}
