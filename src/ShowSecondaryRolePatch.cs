/*
 * Replaces GameUI.UpdateRole's role display through a Harmony prefix: returning false skips the
 * game's method, returning true lets it run. The private role label and role text fields are read
 * by reflection and cached in ShowRoleClass statics. Possessed and kidnapped players get special
 * displays. Otherwise the registered local player's full role description is shown, with primary
 * role details on a second line. Unregistered players and any exception fall back to the original
 * method.
 */
using HarmonyLib;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LycansNewRoles;

[HarmonyPatch(typeof(GameUI), nameof(GameUI.UpdateRole))]
class ShowSecondaryRolePatch
{
    static bool Prefix(PlayerController.PlayerRole playerRole, GameUI __instance)
    {
        try
        {
            // Filled only while null, so later calls reuse the components cached on the first
            // call.
            if (ShowRoleClass.TraverseRole == null)
                ShowRoleClass.TraverseRole = Traverse.Create(__instance).Field<LocalizeStringEvent>("role").Value;
            if (ShowRoleClass.TraverseRoleText == null)
                ShowRoleClass.TraverseRoleText = Traverse.Create(__instance).Field<TextMeshProUGUI>("roleText").Value;

            // Checked before kidnapping, so a player who is both is shown as possessed.
            if (PlayerCustom.Local.Possessed)
            {
                ShowRoleClass.TraverseRole.StringReference.SetReference("UI Text", "NALES_UI_POSSESSED_NAME");
                ShowRoleClass.TraverseRole.RefreshString();

                return false;
            }

            // Shows the kidnapper's username in the kidnapper color instead of a role name.
            if (PlayerCustom.Local.Kidnapped)
            {
                PlayerCustom kidnapper =
                    PlayerCustomRegistry.Where(o => o.NewPrimaryRole == PlayerCustom.PlayerNewPrimaryRole.Kidnapper)
                        .FirstOrDefault();
                
                ShowRoleClass.TraverseRoleText.text = kidnapper.PlayerController.PlayerData.Username.ToString();
                ShowRoleClass.TraverseRoleText.color = PlayerCustom.NewPrimaryRoleKidnapperColor;

                return false;
            }
            
            // Players missing from the registry keep the game's own role display.
            if (!PlayerCustomRegistry.HasPlayer(PlayerController.Local.Ref))
                return true;

            PlayerCustom currentPlayerCustom = PlayerCustomRegistry.GetPlayer(PlayerController.Local.Ref);
            RoleDescription roleDescription =
                UpdateRoleUtility.GetFullRoleDescription(PlayerController.Local, currentPlayerCustom, false);

            // Arguments are set before the key so the refresh formats the new entry with them.
            ShowRoleClass.TraverseRole.StringReference.Arguments = roleDescription.Arguments;
            ShowRoleClass.TraverseRole.StringReference.SetReference("UI Text", roleDescription.Key);
            ShowRoleClass.TraverseRole.RefreshString();

            string fullRoleName = UpdateRoleUtility.GetPrimaryRoleDetails(currentPlayerCustom, false);
            if (fullRoleName != null)
            {
                TextMeshProUGUI textMeshProUGUI = ShowRoleClass.TraverseRole.GetComponent<TextMeshProUGUI>();
                // "<br>" is a TextMeshPro line break, putting the primary role details under the
                // description.
                textMeshProUGUI.text += "<br>" + fullRoleName;
            }

            ShowRoleClass.TraverseRoleText.color = roleDescription.Color;

            return false;
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError($@"Postfix UpdateRole error: {e}");

            // After a failure, the game's own UpdateRole draws the role.
            return true;
        }
    }
}
