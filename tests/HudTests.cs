using Fusion;
using TMPro;
using Xunit;
using static LycansNewRoles.PlayerCustom;

namespace LycansNewRoles.Tests;

public class HudTests
{
    private static string RoleLine => ShowRoleClass.TraverseRole.GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void UpdateRoleShowsTheFullRoleLineThenThePossessedAndKidnappedLabels()
    {
        using var session = new Session(3);
        PlayerCustom local = session.Player(0);
        local.GivePrimaryRolePower(PlayerPrimaryRolePower.Hunter);
        session.Player(2).GiveNewPrimaryRole(PlayerNewPrimaryRole.Kidnapper);

        session.Game.gameUI.UpdateRole(local.PlayerController.Role);
        Assert.Equal("ZENLERA_ROLE_VILLAGER (ZENLERA_ROLE_HUNTER, )<br>ZENLERA_ROLE_HUNTER", RoleLine);
        Assert.Equal(GameUI.HunterColor, ShowRoleClass.TraverseRoleText.color);

        local.Possessed = true;
        session.Game.gameUI.UpdateRole(local.PlayerController.Role);
        Assert.Equal("NALES_UI_POSSESSED_NAME", ShowRoleClass.TraverseRole.StringReference.TableEntryReference);

        local.Possessed = false;
        local.Kidnapped = true;
        session.Game.gameUI.UpdateRole(local.PlayerController.Role);
        Assert.Equal("Player2", ShowRoleClass.TraverseRoleText.text);
        Assert.Equal(NewPrimaryRoleKidnapperColor, ShowRoleClass.TraverseRoleText.color);
    }

    [Fact]
    public void TheGameKeepsItsOwnLabelWithoutARegistryEntryOrWhenThePatchFails()
    {
        using var session = new Session(2);
        session.Runner.Despawn(session.Player(0).Object);
        session.Game.gameUI.UpdateRole(PlayerController.PlayerRole.Villager);
        Assert.Equal("ROLE_VILLAGER", ShowRoleClass.TraverseRole.StringReference.TableEntryReference);

        session.Runner.LocalPlayer = PlayerRef.FromIndex(9);
        HarmonyLib.Traverse.Create(typeof(PlayerCustom)).Field("_local").SetValue(null);
        session.Game.gameUI.UpdateRole(PlayerController.PlayerRole.Wolf);
        Assert.Equal("ROLE_WOLF", ShowRoleClass.TraverseRole.StringReference.TableEntryReference);
    }
}
