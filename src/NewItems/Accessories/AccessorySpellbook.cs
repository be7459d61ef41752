/*
 * Spellbook accessory registered under prefab name LycansNewRoles.AccessorySpellbook.
 */
namespace LycansNewRoles.NewItems.Accessories
{
    public class AccessorySpellbook : Accessory
    {
        public override string PrefabName => "LycansNewRoles.AccessorySpellbook";
    }
}
