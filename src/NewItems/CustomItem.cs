namespace LycansNewRoles.NewItems
{
    /// <summary>Base of the mod's items: each names the prefab it is registered under.</summary>
    public abstract class CustomItem : Item
    {
        public abstract string PrefabName { get; }
    }
}
