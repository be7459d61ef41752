/*
 * Sleeping gas item registered under prefab name LycansNewRoles.ItemSleepingGas.
 */
namespace LycansNewRoles.NewItems
{
    public class SleepingGasItem : CustomItem
    {
        public override string PrefabName => "LycansNewRoles.ItemSleepingGas";
    }
}
