/*
 * Boots accessory registered under prefab name LycansNewRoles.AccessoryBoots.
 */
namespace LycansNewRoles.NewItems.Accessories
{
    public class AccessoryBoots : Accessory
    {
        public override string PrefabName => "LycansNewRoles.AccessoryBoots";
    }
}
