/*
 * Radar item registered under prefab name LycansNewRoles.ItemRadar.
 */
namespace LycansNewRoles.NewItems
{
    public class RadarItem : CustomItem
    {
        public override string PrefabName => "LycansNewRoles.ItemRadar";
    }
}
