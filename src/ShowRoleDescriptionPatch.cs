namespace LycansNewRoles
{
    /// <summary>
    /// State of the role description panel shared by the patches and the player code.
    /// </summary>
    public static class ShowRoleDescriptionPatch
    {
        /// <summary>Set when the role description has to be shown again.</summary>
        public static bool NeedsUpdate;
    }
}
