/*
 * Magnifier accessory registered under prefab name LycansNewRoles.AccessoryMagnifier.
 */
namespace LycansNewRoles.NewItems.Accessories
{
    public class AccessoryMagnifier : Accessory
    {
        public override string PrefabName => "LycansNewRoles.AccessoryMagnifier";
    }
}
