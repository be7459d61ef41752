/*
 * Networked positive, dispellable effect that keeps the target player's Strengthened flag in
 * PlayerCustomRegistry in step with its presence, setting it on apply and clearing it on remove.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class StrenghtenedEffect : CustomEffect
{
    public override string CustomEffectName => "LycansNewRoles.EffectStrengthened";
    public override string TranslateKey => "ZENLERA_EFFECT_STRENGTHENED";
    public override Color Color => Color.red;
    public override EffectType CustomEffectType => EffectType.Positive;
    
    public override bool CanBeDispelled => true;

    protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
        // Writes only on the state-authority peer. The controller from PlayerRegistry serves only
        // as an existence check before the custom entry is fetched and changed.
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                var playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.Strengthened = true;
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
                var playerCustom = PlayerCustomRegistry.GetPlayer(targetPlayer);
                playerCustom.Strengthened = false;
            }
        }
    }
}
