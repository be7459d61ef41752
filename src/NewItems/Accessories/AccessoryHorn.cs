/*
 * Horn accessory whose prefab name ends in Horns, plural, unlike the class.
 */
namespace LycansNewRoles.NewItems.Accessories
{
    public class AccessoryHorn : Accessory
    {
        public override string PrefabName => "LycansNewRoles.AccessoryHorns";
    }
}
