namespace LycansNewRoles
{
    /// <summary>What the mod does before and after a player changes between villager and wolf.</summary>
    public static class TransformClass
    {
        public static void TransformPrefix(PlayerController playerController)
        {
        }

        public static void TransformPostfix(PlayerController playerController) =>
            PlayerCustomRegistry.GetPlayer(playerController.Ref)?.UpdateVisibility();
    }
}
