using UnityEngine;

namespace LycansNewRoles.NewItems.Accessories;

/// <summary>
/// This is the base for wearable items. By default the description key is empty and the cooldown
/// after use is zero.
/// </summary>
public abstract class Accessory : CustomItem
{
    public Light Light;

    public virtual string DescriptionTranslateKey => "";

    public virtual float CooldownAfterUse => 0f;

    // Tinkerer thing

    /// <summary>
    /// Text description of the power for Tinkerer.
    /// </summary>
    public virtual string TinkererDescriptionTranslateKey => "";

    /// <summary>
    /// Default cooldown of the power for Tinkerer.
    /// </summary>
    public virtual int TinkererPowerCooldown => 90;

    /// <summary>
    /// Set to true if the power requires a player to target (one click power otherwise).
    /// </summary>
    public virtual bool TinkererPowerRequiresPlayerTarget => false;

}
