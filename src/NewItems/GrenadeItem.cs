/*
 * Grenade item registered under prefab name LycansNewRoles.ItemGrenade.
 */
namespace LycansNewRoles.NewItems
{
    public class GrenadeItem : CustomItem
    {
        public override string PrefabName => "LycansNewRoles.ItemGrenade";
    }
}
