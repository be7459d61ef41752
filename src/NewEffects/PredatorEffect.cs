/*
 * Networked positive, dispellable effect that sets the target's Predator flag in
 * PlayerCustomRegistry when applied and clears it when removed.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class PredatorEffect : CustomEffect
{
    /// <summary>
    /// Same RGB value as PortalEffect.EffectColor, since 0f and 0 are equal. As a static field, a
    /// change here shows up in Color on its next read.
    /// </summary>
    public static Color EffectColor = new Color(1, 0f, 0.5f);
    public override string CustomEffectName => "LycansNewRoles.EffectPredator";
    public override string TranslateKey => "ZENLERA_EFFECT_PREDATOR";
    public override Color Color => EffectColor;
    public override EffectType CustomEffectType => EffectType.Positive;
    
    public override bool CanBeDispelled => true;

    protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
        // Only the state-authority peer writes the flag; other peers skip the write.
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Predator = true;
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
                PlayerCustomRegistry.GetPlayer(targetPlayer).Predator = false;
            }
        }
    }
}
