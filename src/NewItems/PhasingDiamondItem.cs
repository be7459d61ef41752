/*
 * Phasing diamond item registered under prefab name LycansNewRoles.ItemPhasingDiamond.
 */
namespace LycansNewRoles.NewItems
{
    public class PhasingDiamondItem : CustomItem
    {
        public override string PrefabName => "LycansNewRoles.ItemPhasingDiamond";
    }
}
