/*
 * Networked positive effect that cannot be dispelled and keeps the target player's Sanctuary flag
 * in PlayerCustomRegistry set while it is present: true on apply, false on remove.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class SanctuaryEffect : CustomEffect
{
    public override string CustomEffectName => "LycansNewRoles.EffectSanctuary";
    public override string TranslateKey => "ZENLERA_EFFECT_SANCTUARY";
    public override Color Color => Color.cyan;
    public override EffectType CustomEffectType => EffectType.Positive;
    
    public override bool CanBeDispelled => false;

    protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
        // Only the state-authority peer writes; a target missing from PlayerRegistry leaves the
        // flag untouched.
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Sanctuary = true;
            }
        }
    }

    protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
    {
        // Clears the flag under the same authority and lookup conditions as the apply path.
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Sanctuary = false;
            }
        }
    }
}
