/*
 * Defines a networked status effect that sets the target player's Portal flag in
 * PlayerCustomRegistry when applied and clears it when removed, on the peer holding state
 * authority. The overrides make it positive, kept through wolf transformation and not dispellable.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles.NewEffects;

[NetworkBehaviourWeaved(3)]
public class PortalEffect : CustomEffect
{
    /// <summary>
    /// This is a static field and Color reads it on every access, so changing it recolours every
    /// instance. The colour is red 1, green 0, blue 0.5, and alpha defaults to 1.
    /// </summary>
    public static Color EffectColor = new Color(1, 0, 0.5f);
    public override string CustomEffectName => "LycansNewRoles.EffectPortal";
    public override string TranslateKey => "ZENLERA_EFFECT_PORTAL";
    public override Color Color => EffectColor;
    public override EffectType CustomEffectType => EffectType.Positive;
    public override bool KeepOnWolfTransformation => true;
    public override bool CanBeDispelled => false;

    protected override void ApplyEffectToPlayerSpecific(PlayerRef targetPlayer)
    {
        if (HasStateAuthority)
        {
            PlayerController player = PlayerRegistry.GetPlayer(targetPlayer);
            if (player != null)
            {
                PlayerCustomRegistry.GetPlayer(targetPlayer).Portal = true;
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
                PlayerCustomRegistry.GetPlayer(targetPlayer).Portal = false;
            }
        }
    }
}
