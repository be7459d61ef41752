/*
 * Networked positive effect that cannot be dispelled. Applying it sets the target's Recuperating
 * flag in PlayerCustomRegistry and removing it clears that flag, both only on the state-authority
 * peer.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class RecuperatingEffect : CustomEffect
{
    /// <summary>
    /// Pure green with alpha 1, shared by every instance and read afresh by Color.
    /// </summary>
    public static Color EffectColor = new Color(0, 1, 0);
    public override string CustomEffectName => "LycansNewRoles.EffectRecuperating";
    public override string TranslateKey => "ZENLERA_EFFECT_RECUPERATING";
    public override Color Color => EffectColor;
    public override EffectType CustomEffectType => EffectType.Positive;
    
    public override bool CanBeDispelled => false;

    protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Recuperating = true;
            }
        }
    }

    /// <summary>
    /// Mirrors the apply path, so the flag returns to false under the same authority and lookup
    /// conditions.
    /// </summary>
    protected override void RemoveEffectFromPlayerSpecific(PlayerRef targetPlayer)
    {
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Recuperating = false;
            }
        }
    }
}
