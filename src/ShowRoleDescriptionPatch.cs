namespace LycansNewRoles
{
    /// <summary>
    /// State of the role description panel shared by the patches and the player code.
    /// </summary>
    public static class ShowRoleDescriptionPatch
    {
        /// <summary>Set when the role description has to be shown again.</summary>
        public static bool NeedsUpdate;

        /// <summary>Set while the explanation of the role is shown in place of its description.</summary>
        public static bool ShowingExplanation;

        /// <summary>The health of the lover's partner, in percent, as the description shows it.</summary>
        public static int LoverPartnerCurrentHealthPercentageToShow = -1;

        /// <summary>The seconds left on the powers' cooldowns, as the description shows them.</summary>
        public static int PrimaryRolePowerCooldownSeconds;
        public static int SecondaryRolePowerCooldownSeconds;

        public static void UpdatePrimaryRolePowerCooldownSeconds(PlayerCustom player) =>
            UpdateSeconds(ref PrimaryRolePowerCooldownSeconds, player.PrimaryRolePowerCooldownTimer.RemainingTime(player.Runner));

        public static void UpdateSecondaryRolePowerCooldownSeconds(PlayerCustom player) =>
            UpdateSeconds(ref SecondaryRolePowerCooldownSeconds, player.SecondaryRolePowerCooldownTimer.RemainingTime(player.Runner));

        private static void UpdateSeconds(ref int shown, float? remaining)
        {
            int seconds = remaining.HasValue ? (int)System.Math.Ceiling(remaining.Value) : 0;
            if (seconds != shown)
            {
                shown = seconds;
                NeedsUpdate = true;
            }
        }
    }
}
