/*
 * Tests that spawn items and role powers on a Session, place players by setting transforms
 * directly, and advance the game through runner ticks or PlayerLoop frames. Assertions read world
 * state through Object.FindObjectOfType, such as fires, anchors and teleporters, along with player
 * flags. Several tests set GameState to InGame before acting, and the minimap test builds its UI
 * hierarchy by hand.
 */
using System.Linq;
using System.Threading;
using Fusion;
using LycansNewRoles.NewItems;
using LycansNewRoles.NewItems.Accessories;
using LycansNewRoles.NewMaps;
using LycansNewRoles.PowerObjects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static LycansNewRoles.PlayerCustom;

namespace LycansNewRoles.Tests;

public class ItemTests
{
    [Fact]
    public void AMolotovLandsAndItsFireBurnsOnlyInsideItsRadius()
    {
        using var session = new Session(3);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        session.Spawn<Item>(GlobalManager.ItemMolotovName).Rpc_ClaimItem(session.Player(0).Ref);
        Transform thrower = session.Player(0).PlayerController.transform;
        // Faces the thrower along +x from (40, 0, -20), so the landing point should lie further
        // along x while z stays at -20.
        thrower.position = new Vector3(40, 0, -20);
        thrower.forward = new Vector3(1, 0, 0);

        session.Player(0).PlayerController.Item.Use();
        // Using the Molotov consumes it, leaving the hand empty.
        Assert.Null(session.Player(0).PlayerController.Item);
        session.Runner.Step(60);
        MolotovFire fire = Object.FindObjectOfType<MolotovFire>();
        Assert.Equal(0f, fire.transform.position.y);
        // Within 60 ticks the flask has landed on the ground (y = 0), more than 5 units ahead of
        // the thrower's x of 40.
        Assert.True(fire.transform.position.x > 45f);
        Assert.Equal(-20f, fire.transform.position.z, 3);

        session.Player(1).PlayerController.transform.position = fire.transform.position + new Vector3(1.5f, 0, 0);
        session.Player(2).PlayerController.transform.position = fire.transform.position + new Vector3(2.5f, 0, 0);
        // One player stands 1.5 units from the fire and another 2.5 units away. Only the nearer
        // one burns, so the burn radius lies between the two.
        session.Runner.Step(60);

        Assert.True(session.Player(1).Burning);
        Assert.False(session.Player(2).Burning);
    }

    [Fact]
    public void APurifiersFlaskLandsInFrontAndItsFireBurnsThoseNearItAndConfusesWolves()
    {
        using var session = new Session(3);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom purifier = session.Player(0);
        purifier.GivePrimaryRolePower(PlayerPrimaryRolePower.Purifier);
        // Gives exactly the required materials so the activation is not refused for lack of them.
        purifier.PrimaryRolePowerCurrentMaterials = purifier.PowerMaterialsInfo.RequiredMaterials;
        purifier.PlayerController.transform.forward = new Vector3(0, 0, 1);
        Rpc_Activate_Primary_Role_Power_Without_Target(session.Runner, 0);
        session.Runner.Step(60);
        PurifierFire fire = Object.FindObjectOfType<PurifierFire>();
        // After 60 ticks the thrown object has been replaced by the fire, which lands ahead along
        // +z with x unchanged.
        Assert.Null(Object.FindObjectOfType<PurifierActive>());
        Assert.Equal(0f, fire.transform.position.x, 3);
        Assert.True(fire.transform.position.z > 5f);

        session.Player(1).PlayerController.IsWolf = true;
        session.Player(1).PlayerController.transform.position = fire.transform.position + new Vector3(1, 0, 0);
        session.Player(2).PlayerController.transform.position = fire.transform.position + new Vector3(3, 0, 0);
        purifier.PlayerController.transform.position = fire.transform.position + new Vector3(0, 0, 1);

        // Waits just over a second of wall-clock time before the tick that is checked, rather than
        // relying on ticks alone.
        Thread.Sleep(1050);
        session.Runner.Step();

        // The purifier and the wolf are both 1 unit from the fire and both burn, but only the wolf
        // is confused. Player 2, at 3 units, does not burn.
        Assert.True(session.Player(0).PurifierBurn);
        Assert.False(session.Player(0).Confused);
        Assert.True(session.Player(1).PurifierBurn);
        Assert.True(session.Player(1).Confused);
        Assert.False(session.Player(2).PurifierBurn);
    }

    [Fact]
    public void ATinkererWearsTheAccessoryHeIsGivenAndTakesItsPowerCooldown()
    {
        using var session = new Session(1);
        PlayerCustom tinkerer = session.Player(0);
        Item molotov = session.Spawn<Item>(GlobalManager.ItemMolotovName);
        molotov.Rpc_ClaimItem(tinkerer.Ref);

        tinkerer.GiveSecondaryRole(PlayerSecondaryRole.BothTinkerer);

        Assert.NotNull(tinkerer.Accessory);
        Assert.Same(molotov, tinkerer.PlayerController.Item);
        // Becoming a Tinkerer equips an accessory without taking the held Molotov, and sets a
        // 90-second secondary cooldown.
        Assert.Equal(90, tinkerer.SecondaryRolePowerCooldown);
    }

    [Fact]
    public void TheMinimapShowsWhereASabotageIsAndPulsesTheShadowAura()
    {
        using var session = new Session(1);
        Plugin.Minimap.State = MinimapComponent.MinimapState.Small;
        GameManager.Instance.MapID = 2;
        var icon = new GameObject("Sabotage");
        icon.AddComponent<Image>();
        // The sabotage component finds its arrow images by the child names MinimapUp and
        // MinimapDown, so those names must match exactly.
        new GameObject("MinimapUp").AddComponent<Image>().transform.SetParent(icon.transform);
        new GameObject("MinimapDown").AddComponent<Image>().transform.SetParent(icon.transform);
        var sabotageObject = new GameObject("SabotageObject");
        sabotageObject.transform.position = new Vector3(0, 10, 0);
        var sabotage = icon.AddComponent<MinimapSabotageComponent>();
        // The sabotage object sits at y = 10. Its height relative to the minimap's reference
        // decides which arrow is shown.
        sabotage.Init(sabotageObject, Color.red);

        var aura = new GameObject("Aura");
        new GameObject("Radius").AddComponent<Image>().transform.SetParent(aura.transform);
        aura.AddComponent<MinimapShadowAuraRadiusComponent>().Init(2f);
        Image radius = aura.transform.Find("Radius").GetComponent<Image>();
        // Starting alpha for the pulse: after one 0.3-second frame it reads 0.1, and after a
        // second one it reads 0.
        radius.color = new Color(0, 0, 0, 0.2f);

        PlayerLoop.RunFrame(0.3f);

        Assert.Equal(Color.red, icon.GetComponent<Image>().color);
        Assert.True(icon.transform.Find("MinimapUp").GetComponent<Image>().enabled);
        Assert.False(icon.transform.Find("MinimapDown").GetComponent<Image>().enabled);
        Assert.Equal(0.1f, radius.color.a, 3);
        // Init(2f) sets the radius image's scale to 2 on every axis.
        Assert.Equal(new Vector3(2, 2, 2), radius.transform.localScale);

        // Moving the sabotage object below, to y = -10, switches the shown arrow to MinimapDown on
        // the next frame.
        sabotageObject.transform.position = new Vector3(0, -10, 0);
        PlayerLoop.RunFrame(0.3f);
        Assert.True(icon.transform.Find("MinimapDown").GetComponent<Image>().enabled);
        Assert.Equal(0f, radius.color.a, 3);
    }

    [Fact]
    public void ASneakGetsAnAnchorThatGoesWhenTheSneakDies()
    {
        using var session = new Session(2);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom sneak = session.Player(1);
        sneak.GivePrimaryRolePower(PlayerPrimaryRolePower.Sneak);

        sneak.InitForGameStart();
        // The anchor only appears after one tick following InitForGameStart. It belongs to the
        // sneak and shares its position with a teleporter.
        session.Runner.Step();
        DiscipleAnchor anchor = Object.FindObjectsOfType<DiscipleAnchor>().Single();
        Assert.Equal(sneak.Ref, anchor.CreatorRef);
        Assert.Contains(Object.FindObjectsOfType<Teleporter>(), t => t.transform.position == anchor.transform.position);

        sneak.PlayerController.IsDead = true;
        // Death removes the anchor on the next tick.
        session.Runner.Step();
        Assert.Empty(Object.FindObjectsOfType<DiscipleAnchor>());
    }
}
