using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace LycansNewRoles
{
    /// <summary>
    /// Writes the local player's role description in the HUD when the player code or the other
    /// patches flag it: the description key of the role line, with the seconds left on the powers'
    /// cooldowns and, for a lover, the partner's health in percent.
    /// </summary>
    [HarmonyPatch(typeof(GameUI), "Update")]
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

        static void Postfix(GameUI __instance)
        {
            try
            {
                if (!NeedsUpdate || ShowingExplanation || PlayerCustom.Local == null)
                    return;

                PlayerCustom player = PlayerCustom.Local;
                var arguments = new List<object> { PrimaryRolePowerCooldownSeconds, SecondaryRolePowerCooldownSeconds };
                PlayerCustom partner = player.NewPrimaryRole == PlayerCustom.PlayerNewPrimaryRole.Lover ? player.FindLoverPartner() : null;
                if (partner != null)
                {
                    LoverPartnerCurrentHealthPercentageToShow = Mathf.RoundToInt(partner.PlayerController.Hunger * 100 / GameManager.Instance.MaxHunger);
                    arguments.Add(LoverPartnerCurrentHealthPercentageToShow);
                }

                LocalizeStringEvent description = Traverse.Create(__instance).Field<LocalizeStringEvent>("roleDescription").Value;
                description.StringReference.Arguments = arguments;
                description.StringReference.SetReference("UI Text", UpdateRoleUtility.GetNewPrimaryRoleKey(player.PlayerController, player) + "_DESCRIPTION");
                description.RefreshString();
                NeedsUpdate = false;
            }
            catch (Exception e)
            {
                Plugin.Logger.LogError($@"ShowRoleDescriptionPatch error: {e}");
            }
        }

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
