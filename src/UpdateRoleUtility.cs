using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;
using static LycansNewRoles.PlayerCustom;

namespace LycansNewRoles
{
    /// <summary>The localisation key of a role line, its arguments and the colour it is shown in.</summary>
    public class RoleDescription
    {
        public string Key;
        public List<object> Arguments = new List<object>();
        public Color Color = Color.white;
    }

    /// <summary>Builds the translation keys and the HUD line of a player's roles.</summary>
    public static class UpdateRoleUtility
    {
        public const string KeyPrefix = "ZENLERA_ROLE_";

        public static string GetPrimaryRolePowerKey(PlayerPrimaryRolePower power) => KeyPrefix + GetPrimaryRolePowerString(power);

        public static string GetSecondaryRoleKey(PlayerSecondaryRole role) => KeyPrefix + GetSecondaryRoleString(role);

        /// <summary>The key of the player's main role: the mod's new role when they have one, else the game's side.</summary>
        public static string GetNewPrimaryRoleKey(PlayerController playerController, PlayerCustom player) =>
            player.NewPrimaryRole != PlayerNewPrimaryRole.None
                ? KeyPrefix + GetNewPrimaryRoleString(player)
                : KeyPrefix + (playerController.Role == PlayerController.PlayerRole.Wolf ? "WOLF" : "VILLAGER");

        /// <summary>
        /// The role line of the HUD: the main role's key, with the power and the secondary role
        /// (translated) as arguments, in the colour of the new role or of the power.
        /// </summary>
        public static RoleDescription GetFullRoleDescription(PlayerController playerController, PlayerCustom player, bool forStats)
        {
            var description = new RoleDescription { Key = GetNewPrimaryRoleKey(playerController, player) };
            description.Arguments.Add(player.PrimaryRolePower == PlayerPrimaryRolePower.None ? "" : Translate(GetPrimaryRolePowerKey(player.PrimaryRolePower), forStats));
            description.Arguments.Add(player.SecondaryRole == PlayerSecondaryRole.None ? "" : Translate(GetSecondaryRoleKey(player.SecondaryRole), forStats));
            description.Color = player.NewPrimaryRole != PlayerNewPrimaryRole.None
                ? GetNewPrimaryRoleColor(player.NewPrimaryRole)
                : playerController.Role == PlayerController.PlayerRole.Wolf ? GameUI.WolfColor : GetPrimaryRolePowerColor(player.PrimaryRolePower);
            return description;
        }

        /// <summary>The power and the secondary role written out, or null when the player has neither.</summary>
        public static string GetPrimaryRoleDetails(PlayerCustom player, bool forStats)
        {
            var parts = new List<string>();
            if (player.PrimaryRolePower != PlayerPrimaryRolePower.None)
                parts.Add(Translate(GetPrimaryRolePowerKey(player.PrimaryRolePower), forStats));
            if (player.SecondaryRole != PlayerSecondaryRole.None)
                parts.Add(Translate(GetSecondaryRoleKey(player.SecondaryRole), forStats));
            return parts.Count == 0 ? null : string.Join(" - ", parts);
        }

        public static string ListPlayersAsString(List<PlayerController> players) =>
            string.Join(", ", players.Where(o => o != null).Select(o => o.PlayerData.Username));

        public static string ListWolvesAsString(List<PlayerRef> wolves) =>
            ListPlayersAsString(PlayerRegistry.Where(o => o.IsWolf || wolves.Contains(o.Ref)).ToList());

        private static string Translate(string key, bool forStats) =>
            forStats ? TranslationManager.Instance.GetTranslationForStats(key) : TranslationManager.Instance.GetTranslation(key);
    }
}
