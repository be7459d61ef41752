/*
 * Each test builds its own Session with a given number of players, applies an effect through
 * PlayerCustom.ApplyEffectToPlayer or a role RPC, and advances the runner tick by tick. It then
 * checks the player flags and the active effect list. Timings treat 60 ticks as one second: an
 * effect given 2 seconds is still present after 119 ticks and gone after 120. Every Session is
 * declared with using, so its players and runner are torn down before the next test runs.
 */
using System.Linq;
using Fusion;
using LycansNewRoles.NewEffects;
using UnityEngine;
using Xunit;

namespace LycansNewRoles.Tests;

public class EffectTests
{
    /// <summary>
    /// Copies the active effects into an array so that each assertion sees the list as it was at
    /// that moment, not a live enumeration that later ticks could change.
    /// </summary>
    private static Effect[] Effects(PlayerCustom player) => player.PlayerController.PlayerEffectManager.GetActiveEffects().ToArray();

    [Fact]
    public void AnEffectIsAppliedTicksAndIsRemovedWhenItEnds()
    {
        using var session = new Session(2);
        PlayerCustom target = session.Player(1);

        PlayerCustom.ApplyEffectToPlayer(target.PlayerController, GlobalManager.DownedEffectName, session.Runner, 1f, 2f);
        Assert.True(target.Downed);
        Assert.IsType<DownedEffect>(Assert.Single(Effects(target)));

        // One tick short of the 120 ticks a 2-second effect lasts, so the player must still be
        // downed.
        session.Runner.Step(2 * 60 - 1);
        Assert.True(target.Downed);

        // The 120th tick is the one that ends the effect, which clears both the Downed flag and
        // the list entry.
        session.Runner.Step();
        Assert.False(target.Downed);
        Assert.Empty(Effects(target));
    }

    [Fact]
    public void ASlowingEffectSlowsItsPlayerWhileItLasts()
    {
        using var session = new Session(2);
        PlayerCustom target = session.Player(1);
        // Reads a private field by its name through Harmony's Traverse, so renaming that field in
        // the movement handler breaks this test at run time rather than at compile time.
        var controller = HarmonyLib.Traverse.Create(target.PlayerController.CharacterMovementHandler)
            .Field<NetworkCharacterControllerPrototypeCustom>("_networkCharacterControllerPrototypeCustom").Value;

        PlayerCustom.ApplyEffectToPlayer(target.PlayerController, GlobalManager.PanicEffectName, session.Runner, 1f, 2f);
        // Panic scales the base max speed of 1.5 by 0.65, giving 0.975, compared to 4 decimal
        // places; after 120 ticks the speed must return to exactly the base.
        Assert.Equal(1.5f * 0.65f, controller.maxSpeed, 4);

        session.Runner.Step(2 * 60);
        Assert.Equal(1.5f, controller.maxSpeed, 4);
    }

    [Fact]
    public void ImmunityResilienceAndAShorterReapplyShapeTheEffect()
    {
        using var session = new Session(3);
        PlayerCustom immune = session.Player(1), resilient = session.Player(2);
        immune.Immune = true;
        resilient.Resilience = true;

        // Immunity blocks Downed but not Phasing, so the same immune player ends up phasing while
        // never being downed.
        PlayerCustom.ApplyEffectToPlayer(immune.PlayerController, GlobalManager.DownedEffectName, session.Runner, 1f, 4f);
        PlayerCustom.ApplyEffectToPlayer(immune.PlayerController, GlobalManager.PhasingEffectName, session.Runner, 1f, 4f);
        Assert.False(immune.Downed);
        Assert.True(immune.Phasing);

        PlayerCustom.ApplyEffectToPlayer(resilient.PlayerController, GlobalManager.DownedEffectName, session.Runner, 1f, 4f);
        // A second, shorter Downed on the resilient player adds no second entry. After 120 ticks
        // the effect has ended even though the first call asked for 4 seconds; resilience and the
        // shorter reapply are checked together, not separately.
        PlayerCustom.ApplyEffectToPlayer(resilient.PlayerController, GlobalManager.DownedEffectName, session.Runner, 1f, 1f);
        Assert.Single(Effects(resilient));
        session.Runner.Step(2 * 60);
        Assert.False(resilient.Downed);
    }

    [Fact]
    public void ThePatchesChangeTheGameResults()
    {
        using var session = new Session(2);
        PlayerCustom player = session.Player(1);
        PlayerCustom.ApplyEffectToPlayer(player.PlayerController, GlobalManager.DownedEffectName, session.Runner, 1f, 5f);
        Effect downed = Effects(player).Single();

        // Each assertion pair below checks one patched result: the effect's type, the HUD's list
        // of displayed effects, the door raycast being refused to a Tiny player, QuitGame
        // restoring a muted AudioListener volume to 1, and Giant scaling the villager model.
        Assert.Equal(Effect.EffectType.Negative, downed.GetEffectType());

        session.Game.gameUI.AddEffectDisplay(downed);
        Assert.Contains(downed, session.Game.gameUI.DisplayedEffects);

        Assert.True(player.PlayerController.CheckDoorRayCast());
        player.Tiny = true;
        Assert.False(player.PlayerController.CheckDoorRayCast());

        AudioListener.volume = 0f;
        session.Game.QuitGame();
        Assert.Equal(1f, AudioListener.volume);

        player.PlayerController.PlayerEffectManager.Giant = true;
        // Giant is a networked flag, so its change callback, which sets the scale, only runs once
        // RaiseChanges delivers pending changes.
        session.Runner.RaiseChanges();
        Assert.Equal(new Vector3(8f, 8f, 8f), HarmonyLib.Traverse.Create(player.PlayerController.PlayerEffectManager).Field<Transform>("villager").Value.localScale);
    }

    [Fact]
    public void HubrisShortensPositiveEffectsUnlessTheEffectIgnoresModifiers()
    {
        using var session = new Session(2);
        PlayerCustom proud = session.Player(1);
        proud.Hubris = true;

        PlayerCustom.ApplyEffectToPlayer(proud.PlayerController, GlobalManager.ResistanceEffectName, session.Runner, 1f, 10f);
        PlayerCustom.ApplyEffectToPlayer(proud.PlayerController, GlobalManager.SneakyEffectName, session.Runner, 1f, 10f);
        // Both effects ask for 10 seconds (600 ticks). Resistance is still present after 445 ticks
        // but gone by 455, so Hubris cuts it well short. Sneaky is unaffected and has ended by
        // tick 605.
        session.Runner.Step(445);
        Assert.Equal(2, Effects(proud).Length);
        session.Runner.Step(10);
        Assert.IsType<SneakyEffect>(Assert.Single(Effects(proud)));

        session.Runner.Step(150);
        Assert.Empty(Effects(proud));
    }

    [Fact]
    public void AnExorcismExorcisesAndBlindsItsTargetAndGrantsItResilienceAndHalfAsMuchEndurance()
    {
        using var session = new Session(3);
        PlayerCustom target = session.Player(2);

        // Player 0 exorcises player 2. The steps below are cumulative: Blind and Endurance are
        // gone by 360 ticks (6 s), Resilience by 720 ticks (12 s, twice as long), and Exorcised
        // itself by 900 ticks (15 s).
        PlayerCustom.Rpc_Exorcism(session.Runner, 0, 2);
        Assert.True(target.Exorcised && target.Blind && target.Resilience && target.Endurance);

        session.Runner.Step(6 * 60);
        Assert.False(target.Blind || target.Endurance);
        Assert.True(target.Resilience);
        session.Runner.Step(6 * 60);
        Assert.False(target.Resilience);
        Assert.True(target.Exorcised);
        session.Runner.Step(3 * 60);
        Assert.False(target.Exorcised);
    }

    [Fact]
    public void AnAlreadyResilientPlayerIsGrantedHalfTheTime()
    {
        using var session = new Session(1);
        PlayerCustom player = session.Player(0);
        player.Resilience = true;

        // The player is already resilient, so the 10-second grant runs for half that time.
        // Resilience is still present at 150 ticks (2.5 s) and gone by 300 ticks (5 s); Endurance
        // is checked false at the first step.
        player.GrantResilience(10f);
        session.Runner.Step(150);
        Assert.False(player.Endurance);
        Assert.True(player.Resilience);
        session.Runner.Step(150);
        Assert.False(player.Resilience);
    }

    [Fact]
    public void APetrifyingMidasDispelsAndPetrifiesItsTargetAndLosesItsTouch()
    {
        using var session = new Session(3);
        PlayerCustom midas = session.Player(0), target = session.Player(2);
        PlayerCustom.ApplyEffectToPlayer(midas.PlayerController, GlobalManager.MidasEffectName, session.Runner, 1f, 20f);
        PlayerCustom.ApplyEffectToPlayer(target.PlayerController, GlobalManager.DownedEffectName, session.Runner, 1f, 20f);

        // Player 0, holding Midas, petrifies player 2. This removes the target's other effects,
        // here Downed, so only the petrified effect is left, and it clears the caster's Midas
        // flag. Petrification has ended by 1800 ticks (30 s).
        PlayerCustom.Rpc_Petrify(session.Runner, 0, 2);

        Assert.True(target.Petrified);
        Assert.False(target.Downed || midas.Midas);
        Assert.IsType<PetrifiedEffect>(Assert.Single(Effects(target)));
        session.Runner.Step(30 * 60);
        Assert.False(target.Petrified);
    }
}
