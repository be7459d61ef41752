/*
 * The HUD's role line and role description are rendered through LocalizeStringEvent, which here
 * writes the entry key followed by its arguments in parentheses, so the expected texts are table
 * keys rather than translated words. The role line is read from ShowRoleClass.TraverseRole's
 * TextMeshProUGUI, and the description from the GameUI's private roleDescription field.
 */
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using Xunit;
using static LycansNewRoles.PlayerCustom;

namespace LycansNewRoles.Tests;

public class HudTests
{
    /// <summary>
    /// Evaluated on each access, so every assertion reads the text as last written by UpdateRole.
    /// </summary>
    private static string RoleLine => ShowRoleClass.TraverseRole.GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void UpdateRoleShowsTheFullRoleLineThenThePossessedAndKidnappedLabels()
    {
        using var session = new Session(3);
        PlayerCustom local = session.Player(0);
        local.GivePrimaryRolePower(PlayerPrimaryRolePower.Hunter);
        session.Player(2).GiveNewPrimaryRole(PlayerNewPrimaryRole.Kidnapper);

        session.Game.gameUI.UpdateRole(local.PlayerController.Role);
        // The villager key takes two arguments, the power name and a second one that renders
        // empty, so string.Join leaves the trailing ", ". After the break, the power key is shown
        // alone.
        Assert.Equal("ZENLERA_ROLE_VILLAGER (ZENLERA_ROLE_HUNTER, )<br>ZENLERA_ROLE_HUNTER", RoleLine);
        Assert.Equal(GameUI.HunterColor, ShowRoleClass.TraverseRoleText.color);

        local.Possessed = true;
        session.Game.gameUI.UpdateRole(local.PlayerController.Role);
        // While possessed, the role label is swapped to the possessed-name entry, so the entry
        // reference is checked instead of the text.
        Assert.Equal("NALES_UI_POSSESSED_NAME", ShowRoleClass.TraverseRole.StringReference.TableEntryReference);

        local.Possessed = false;
        local.Kidnapped = true;
        session.Game.gameUI.UpdateRole(local.PlayerController.Role);
        // Once kidnapped, the role text shows the name of the kidnapper, player 2, in the
        // kidnapper colour.
        Assert.Equal("Player2", ShowRoleClass.TraverseRoleText.text);
        Assert.Equal(NewPrimaryRoleKidnapperColor, ShowRoleClass.TraverseRoleText.color);
    }

    [Fact]
    public void TheGameKeepsItsOwnLabelWithoutARegistryEntryOrWhenThePatchFails()
    {
        using var session = new Session(2);
        // Despawning the local player removes its registry entry, so UpdateRole must leave the
        // game's own villager label in place.
        session.Runner.Despawn(session.Player(0).Object);
        session.Game.gameUI.UpdateRole(PlayerController.PlayerRole.Villager);
        Assert.Equal("ROLE_VILLAGER", ShowRoleClass.TraverseRole.StringReference.TableEntryReference);

        session.Runner.LocalPlayer = PlayerRef.FromIndex(9);
        // Points LocalPlayer at an index with no player and clears the cached local PlayerCustom
        // by reflection, so the lookup finds nothing and the game's wolf label stays.
        HarmonyLib.Traverse.Create(typeof(PlayerCustom)).Field("_local").SetValue(null);
        session.Game.gameUI.UpdateRole(PlayerController.PlayerRole.Wolf);
        Assert.Equal("ROLE_WOLF", ShowRoleClass.TraverseRole.StringReference.TableEntryReference);
    }

    [Fact]
    public void TheDescriptionShowsTheCooldownSecondsLeftAndALoversPartnerHealth()
    {
        using var session = new Session(2);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom local = session.Player(0), partner = session.Player(1);
        local.GiveNewPrimaryRole(PlayerNewPrimaryRole.Lover);
        partner.GiveNewPrimaryRole(PlayerNewPrimaryRole.Lover);
        local.GivePrimaryRolePower(PlayerPrimaryRolePower.Priest);
        local.GiveSecondaryRole(PlayerSecondaryRole.BothInfected);
        local.TriggerPrimaryRolePowerCooldown(session.Runner);
        Rpc_Activate_Secondary_Role_Power_Without_Target(session.Runner, 0);
        partner.PlayerController.Hunger = 45f;
        LocalizeStringEvent description = HarmonyLib.Traverse.Create(session.Game.gameUI).Field<LocalizeStringEvent>("roleDescription").Value;

        // After 90 ticks and one frame, the description's first two arguments are the seconds left
        // on the primary and secondary cooldowns, and the third is the partner's Hunger of 45.
        session.Runner.Step(90);
        PlayerLoop.RunFrame(session.Runner.DeltaTime);
        Assert.Equal("ZENLERA_ROLE_LOVER_VILLAGER_DESCRIPTION (179, 89, 45)", description.GetComponent<TextMeshProUGUI>().text);

        session.Runner.Step();
        // The frame that redrew the description has cleared the flag. The next text change must
        // therefore come from the partner's Hunger changing, not from a pending refresh.
        Assert.False(ShowRoleDescriptionPatch.NeedsUpdate);
        partner.PlayerController.Hunger = 30f;
        session.Runner.Step();
        PlayerLoop.RunFrame(session.Runner.DeltaTime);
        Assert.EndsWith("(179, 89, 30)", description.GetComponent<TextMeshProUGUI>().text);
    }
}
