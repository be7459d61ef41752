/*
 * Tests for PlayerCustom: static role names, colours and draft lists, plus role powers driven
 * through the static RPC methods. Those methods take the runner, the acting player's index and,
 * where needed, the target's index, and the effects are checked on the registry's players.
 * Cooldowns and cast times are read from the player and converted to ticks at 60 per second, often
 * with one extra tick so the expiring tick is included. Shared static state is either reset at the
 * end of a test or emptied when its Session is disposed.
 */
using System.Linq;
using Fusion;
using UnityEngine;
using Xunit;
using static LycansNewRoles.PlayerCustom;

namespace LycansNewRoles.Tests;

public class PlayerCustomTests
{
    [Fact]
    public void RoleStringsColoursAvailabilityAndDraftLists()
    {
        // Role string helpers return bare keys with no table prefix, and a Zombie shares the
        // Voodoo colour.
        Assert.Equal("HOST", GetPrimaryRolePowerString(PlayerPrimaryRolePower.Host));
        Assert.Equal("VILLAGE_IDIOT", GetNewPrimaryRoleString(PlayerNewPrimaryRole.VillageIdiot));
        Assert.Equal(NewPrimaryRoleVoodooColor, GetNewPrimaryRoleColor(PlayerNewPrimaryRole.Zombie));
        Assert.Equal(GameUI.HunterColor, GetPrimaryRolePowerColor(PlayerPrimaryRolePower.Hunter));
        // A traitor may draw Tracker from the wolf powers but not Necromancer, and a wolf pup may
        // not draw Necromancer either.
        Assert.True(IsWolfPowerAvailableForTraitor(PlayerPrimaryRolePower.Tracker));
        Assert.False(IsWolfPowerAvailableForTraitor(PlayerPrimaryRolePower.Necromancer));
        Assert.False(IsWolfPowerAvailableForWolfPup(PlayerPrimaryRolePower.Necromancer));

        var forTraitor = GetAvailableSecondaryRoles(DraftManager.DraftPlayerMainRole.Traitor, PlayerNewPrimaryRole.Traitor, PlayerPrimaryRolePower.None);
        var forWolf = GetAvailableSecondaryRoles(DraftManager.DraftPlayerMainRole.WolfPup, PlayerNewPrimaryRole.None, PlayerPrimaryRolePower.None);
        // The traitor's list excludes BothInfected and Cannibal, while the wolf pup's keeps
        // Cannibal. Neither list should ever offer None as a role.
        Assert.DoesNotContain(PlayerSecondaryRole.BothInfected, forTraitor);
        Assert.DoesNotContain(PlayerSecondaryRole.Cannibal, forTraitor);
        Assert.Contains(PlayerSecondaryRole.BothSprinter, forTraitor);
        Assert.Contains(PlayerSecondaryRole.Cannibal, forWolf);
        Assert.DoesNotContain(PlayerSecondaryRole.None, forWolf);
    }

    [Fact]
    public void LoversAreToldApartBySide()
    {
        using var session = new Session(2);
        // The wolf role is set before Lover is given. The string is then picked per player from
        // its side, not once for the pair.
        session.Player(1).PlayerController.Role = PlayerController.PlayerRole.Wolf;
        session.Player(0).GiveNewPrimaryRole(PlayerNewPrimaryRole.Lover);
        session.Player(1).GiveNewPrimaryRole(PlayerNewPrimaryRole.Lover);

        Assert.Equal("LOVER_VILLAGER", GetNewPrimaryRoleString(session.Player(0)));
        Assert.Equal("LOVER_WOLF", GetNewPrimaryRoleString(session.Player(1)));
    }

    [Fact]
    public void SpawnAndDespawnFillAndEmptyTheRegistry()
    {
        using (var session = new Session(3))
        {
            Assert.Equal(3, PlayerCustomRegistry.Count);
            Assert.True(PlayerCustomRegistry.HasPlayerWithIndex(2));
            Assert.Same(session.Player(2), PlayerCustomRegistry.GetPlayer(2));

            // Despawning removes the player from the registry at once: the count drops and both
            // index and PlayerRef lookups fail.
            session.Runner.Despawn(session.Player(2).Object);

            Assert.Equal(2, PlayerCustomRegistry.Count);
            Assert.False(PlayerCustomRegistry.HasPlayer(PlayerRef.FromIndex(2)));
        }
        // Disposing the Session empties the static registry, so players do not leak into the next
        // test.
        Assert.Equal(0, PlayerCustomRegistry.Count);
    }

    [Fact]
    public void PowerCooldownAndTrapDisarmExpireOnTicks()
    {
        using var session = new Session(2);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom deceiver = session.Player(0);
        deceiver.GivePrimaryRolePower(PlayerPrimaryRolePower.Deceiver);
        deceiver.TriggerPrimaryRolePowerCooldown(session.Runner);
        // Builds a trap at run time from a bare GameObject with NetworkObject and Trap, then
        // spawns it through the runner so it gets a network Id the RPC can resolve.
        var trapObject = new GameObject("Trap");
        trapObject.AddComponent<NetworkObject>();
        trapObject.AddComponent<Trap>();
        Trap trap = session.Runner.Spawn(trapObject.GetComponent<NetworkObject>()).GetComponent<Trap>();

        Rpc_Disarm_Trap(session.Runner, session.Player(1).Index, trap.Object.Id);
        session.Runner.Step(2 * 60);
        // After 2 seconds, both the disarm timer and the deceiver's power cooldown are still
        // running.
        Assert.True(session.Player(1).TrapDisarmTimer.IsRunning);
        Assert.True(deceiver.PrimaryRolePowerCooldownTimer.IsRunning);

        // PrimaryRolePowerCooldown is nullable, and its value is in seconds. After this many more
        // ticks both timers have stopped, and the trap records player 1 as its trapped player.
        session.Runner.Step(deceiver.PrimaryRolePowerCooldown.Value * 60);

        Assert.False(session.Player(1).TrapDisarmTimer.IsRunning);
        Assert.Equal(session.Player(1).Ref, trap.TrappedPlayer);
        Assert.False(deceiver.PrimaryRolePowerCooldownTimer.IsRunning);
    }

    [Fact]
    public void BeastMarksItsTargetThroughTheRpc()
    {
        using var session = new Session(3);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        session.Player(0).GiveNewPrimaryRole(PlayerNewPrimaryRole.Beast);

        // Only the chosen target, player 2, gets the mark, and using the power starts the beast's
        // cooldown.
        Rpc_Activate_Primary_Role_Power_With_Target(session.Runner, 0, 2);

        Assert.True(session.Player(2).BeastMark);
        Assert.False(session.Player(1).BeastMark);
        Assert.True(session.Player(0).PrimaryRolePowerCooldownTimer.IsRunning);
    }

    [Fact]
    public void ValidationRecordsTheClientVersionOnTheServer()
    {
        using var session = new Session(2);
        Assert.Equal(0.372f, session.Player(0).ModVersion);
        // The host's ModVersion is set when it spawns, but a client's stays null until its
        // validation RPC arrives.
        Assert.Null(session.Player(1).ModVersion);

        Rpc_Set_Validation(session.Runner, 1, 0.5f);

        Assert.Equal(0.5f, session.Player(1).ModVersion);
        // The server keeps the reported version in two places: on the player and in the
        // installation panel's map keyed by PlayerRef.
        Assert.Equal(0.5f, UIManager.ModInstallationPanel.Players[session.Player(1).Ref]);
    }

    [Fact]
    public void ASpotterSpendsItsMaterialsToSpot()
    {
        using var session = new Session(2);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom spotter = session.Player(1);
        spotter.GivePrimaryRolePower(PlayerPrimaryRolePower.Spotter);
        // Starts with 5 materials more than required; ending with exactly 5 shows that one use
        // costs RequiredMaterials.
        spotter.PrimaryRolePowerCurrentMaterials = spotter.PowerMaterialsInfo.RequiredMaterials + 5;

        Rpc_Activate_Primary_Role_Power_Without_Target(session.Runner, 1);

        Assert.True(spotter.Spotter);
        Assert.Equal(5, spotter.PrimaryRolePowerCurrentMaterials);
    }

    [Fact]
    public void AnInfectedVillagerWaitsOutItsCooldownForItsNextUse()
    {
        using var session = new Session(2);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom infected = session.Player(1);
        infected.GiveSecondaryRole(PlayerSecondaryRole.BothInfected);

        Rpc_Activate_Secondary_Role_Power_Without_Target(session.Runner, 1);
        // The single first use is spent and the cooldown starts. Once the cooldown has run out
        // (seconds times 60, plus one tick), the use count is back to 1.
        Assert.Equal(0, infected.SecondaryRoleFirstRemainingUses);
        Assert.True(infected.SecondaryRolePowerCooldownTimer.IsRunning);

        session.Runner.Step(infected.SecondaryRolePowerCooldown.Value * 60 + 1);
        Assert.False(infected.SecondaryRolePowerCooldownTimer.IsRunning);
        Assert.Equal(1, infected.SecondaryRoleFirstRemainingUses);
    }

    [Fact]
    public void AnInventorPlacesOneDeviceOnHimselfAndOthersOnTargets()
    {
        using var session = new Session(3);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom inventor = session.Player(0);
        inventor.GivePrimaryRolePower(PlayerPrimaryRolePower.Inventor);
        // Three uses' worth of materials. The first self-placement is charged, and left records
        // what remains.
        inventor.PrimaryRolePowerCurrentMaterials = 3 * inventor.PowerMaterialsInfo.RequiredMaterials;

        Rpc_Activate_Primary_Role_Power_Without_Target(session.Runner, 0);
        int left = inventor.PrimaryRolePowerCurrentMaterials;
        Rpc_Activate_Primary_Role_Power_Without_Target(session.Runner, 0);
        Rpc_Activate_Primary_Role_Power_With_Target(session.Runner, 0, 2);

        Assert.Equal(inventor.Ref, inventor.InventorDeviceRef);
        Assert.Equal(inventor.Ref, session.Player(2).InventorDeviceRef);
        // Across the second self-placement and the targeted placement, exactly one
        // RequiredMaterials is spent. Both the inventor and player 2 end up carrying a device
        // belonging to the inventor.
        Assert.Equal(left - inventor.PowerMaterialsInfo.RequiredMaterials, inventor.PrimaryRolePowerCurrentMaterials);
    }

    [Fact]
    public void AnInfectedWolfGivesNearbyVillagersFlatulence()
    {
        using var session = new Session(3);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom wolf = session.Player(0);
        // Both Role and IsWolf are set, so the infected power runs with the wolf's behaviour.
        wolf.PlayerController.Role = PlayerController.PlayerRole.Wolf;
        wolf.PlayerController.IsWolf = true;
        wolf.GiveSecondaryRole(PlayerSecondaryRole.BothInfected);

        Rpc_Activate_Secondary_Role_Power_Without_Target(session.Runner, 0);

        Assert.All(new[] { session.Player(1), session.Player(2) }, villager =>
            Assert.Contains(villager.PlayerController.PlayerEffectManager.GetActiveEffects(), e => e is FlatulenceEffect));
        // Every other player gets flatulence but the wolf itself gets none, and the use is spent.
        Assert.Empty(wolf.PlayerController.PlayerEffectManager.GetActiveEffects());
        Assert.Equal(0, wolf.SecondaryRoleFirstRemainingUses);
    }

    [Fact]
    public void ATeleporterCastsBackToItsBeacon()
    {
        using var session = new Session(1);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom teleporter = session.Player(0);
        teleporter.GiveSecondaryRole(PlayerSecondaryRole.BothTeleporter);
        teleporter.PlayerController.transform.position = new Vector3(5, 0, 5);
        // The first activation stores the current position, (5, 0, 5), as the return point.
        Rpc_Activate_Secondary_Role_Power_Without_Target(session.Runner, 0);
        teleporter.PlayerController.transform.position = new Vector3(30, 0, -8);

        // The second activation, from another spot, starts a cast rather than moving the player at
        // once.
        Rpc_Activate_Secondary_Role_Power_Without_Target(session.Runner, 0);
        Assert.True(teleporter.SecondaryRoleActionTimer.IsRunning);
        session.Runner.Step(teleporter.SecondaryRolePowerCastTime.Value * 60 + 1);

        Assert.Equal(new Vector3(5, 0, 5), teleporter.PlayerController.CharacterMovementHandler.TeleportData.Position);
        // After the cast the player is sent to the stored point, and the stored data is cleared,
        // so the next activation stores a new point.
        Assert.True(teleporter.SecondaryRoleTeleportData.IsNone);
    }

    [Fact]
    public void AnAssassinKnocksAWolfBackTheWayItStrikes()
    {
        using var session = new Session(2);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        session.Player(0).Assassin = true;
        session.Player(0).PlayerController.transform.forward = new Vector3(1, 0, 0);
        PlayerController wolf = session.Player(1).PlayerController;
        wolf.IsWolf = true;

        Rpc_Assassinate(session.Runner, 0, 1);
        // Runs 20 frames of 1/60 second each, so the knockback applies through frame updates
        // rather than network ticks.
        for (int frame = 0; frame < 20; frame++)
            PlayerLoop.RunFrame(1f / 60);

        // The wolf is pushed along the assassin's facing, +x, to 0.9 units, with no movement along
        // z, and is left downed.
        Assert.Equal(9 * 6f / 60, wolf.transform.position.x, 3);
        Assert.Equal(0f, wolf.transform.position.z, 3);
        Assert.True(session.Player(1).Downed);
    }

    [Fact]
    public void AnAlchemistTurnsALootOfTheMapIntoAPotion()
    {
        using var session = new Session(2);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom alchemist = session.Player(0);
        alchemist.GivePrimaryRolePower(PlayerPrimaryRolePower.Alchemist);
        alchemist.PrimaryRolePowerCurrentMaterials = alchemist.PowerMaterialsInfo.RequiredMaterials;
        // Any loot on the map will do; the first one found is used.
        Loot loot = Object.FindObjectsOfType<Loot>().First();

        Rpc_Manipulate_Item(session.Runner, 0, loot.Object.Id);

        Assert.False(loot.Available);
        // Counts only potions that have a network object, so only the potion the alchemist created
        // matches. It sits where the loot was, and the loot is no longer available.
        Potion potion = Assert.Single(Object.FindObjectsOfType<Potion>(), o => o.Object != null);
        Assert.Equal(loot.transform.position, potion.transform.position);
        Assert.Equal(3, potion.ColorIndex);
        Assert.Equal(0, alchemist.PrimaryRolePowerCurrentMaterials);
    }

    [Fact]
    public void ASaboteurSabotagesTheItemInItsTargetsHand()
    {
        using var session = new Session(2);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom saboteur = session.Player(0);
        saboteur.GivePrimaryRolePower(PlayerPrimaryRolePower.Saboteur);
        saboteur.PrimaryRolePowerCurrentMaterials = saboteur.PowerMaterialsInfo.RequiredMaterials;
        session.Spawn<Item>(GlobalManager.ItemMolotovName).Rpc_ClaimItem(session.Player(1).Ref);

        Rpc_Activate_Primary_Role_Power_With_Target(session.Runner, 0, 1);

        // The sabotage is recorded on the ItemCustom beneath the target's held Molotov, and all
        // the saboteur's materials are spent.
        Assert.True(session.Player(1).PlayerController.Item.GetComponentInChildren<ItemCustom>().Sabotaged);
        Assert.Equal(0, saboteur.PrimaryRolePowerCurrentMaterials);
    }

    [Fact]
    public void AnAcrobatWolfJumpsFromASpotOfTheMap()
    {
        using var session = new Session(1);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom acrobat = session.Player(0);
        acrobat.GivePrimaryRolePower(PlayerPrimaryRolePower.Acrobat);
        acrobat.PlayerController.IsWolf = true;
        // Stands half a unit off the first acrobat spot of map 1, close enough for the power to
        // start.
        acrobat.PlayerController.transform.position = BalancingValues.AcrobatSpotsByMapId[1][0] + new Vector3(0.5f, 0, 0);

        Rpc_Activate_Primary_Role_Power_Without_Target(session.Runner, 0);
        session.Runner.Step(2 * 60 + 1);
        // Two seconds plus one tick on the runner, then one frame so the movement is applied. By
        // then the jump effect is active and the player has left the ground.
        PlayerLoop.RunFrame(1f / 60);

        Assert.Contains(acrobat.PlayerController.PlayerEffectManager.GetActiveEffects(), e => e is NewEffects.JumpEffect);
        Assert.True(acrobat.PlayerController.transform.position.y > 0);
    }

    [Fact]
    public void TheHauntedOutcomesComeAndGoWithTheEffect()
    {
        using var session = new Session(1);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        PlayerCustom haunted = session.Player(0);

        // Applies the effect by its full name string rather than a GlobalManager constant. The
        // haunted timer starts with it, and both end together after 10 seconds plus one tick.
        ApplyEffectToPlayer(haunted.PlayerController, "LycansNewRoles.EffectHaunted", session.Runner, 1f, 10f);
        Assert.True(haunted.HauntedTimer.IsRunning);

        session.Runner.Step(10 * 60 + 1);
        Assert.DoesNotContain(haunted.PlayerController.PlayerEffectManager.GetActiveEffects(), e => e is NewEffects.HauntedEffect);
        Assert.False(haunted.HauntedTimer.IsRunning);
    }

    [Fact]
    public void ARemotePlayerSpawnedBeforeTheLocalOneIsStillSetUp()
    {
        // Starts with no players so that a remote player can be spawned before the local one.
        using var session = new Session(0);
        session.Game.SpawnPlayer(PlayerRef.FromIndex(1), "Player1", "76561198000000001");
        Assert.NotNull(session.Player(1).PlayerController);
        session.Game.SpawnPlayer(PlayerRef.FromIndex(0), "Player0", "76561198000000000");

        // Once the local player arrives, the earlier remote player has been given its audio but no
        // personal component.
        Assert.NotNull(session.Player(1).CustomAudio);
        Assert.Null(session.Player(1).PersonalComponent);
        // A PlayerCustom spawned directly, without going through SpawnPlayer, has no controller
        // attached.
        Assert.Null(session.Spawn<PlayerCustom>(GlobalManager.PlayerCustomName).PlayerController);
    }

    [Fact]
    public void ThePossessedAndKidnappedFlagsClearOnceThePossessorAndKidnapperAreGone()
    {
        using var session = new Session(3);
        PlayerCustom local = session.Player(0);
        session.Player(1).GivePrimaryRolePower(PlayerPrimaryRolePower.Possessor);
        session.Player(2).GiveNewPrimaryRole(PlayerNewPrimaryRole.Kidnapper);
        local.Possessed = true;
        // Each flag change takes effect only after RaiseChanges. The possessor's role is removed
        // before the flag is cleared, and NeedsUpdate is reset so the assertion sees only the
        // refresh caused by clearing the flag.
        session.Runner.RaiseChanges();
        session.Player(1).GivePrimaryRolePower(PlayerPrimaryRolePower.None);
        ShowRoleDescriptionPatch.NeedsUpdate = false;
        local.Possessed = false;
        session.Runner.RaiseChanges();
        Assert.True(ShowRoleDescriptionPatch.NeedsUpdate);

        local.Kidnapped = true;
        session.Runner.RaiseChanges();
        // Same order for the kidnapper: remove the role first, then clear Kidnapped, which must
        // still request a description refresh.
        session.Player(2).GiveNewPrimaryRole(PlayerNewPrimaryRole.None);
        ShowRoleDescriptionPatch.NeedsUpdate = false;
        local.Kidnapped = false;
        session.Runner.RaiseChanges();
        Assert.True(ShowRoleDescriptionPatch.NeedsUpdate);
    }

    [Fact]
    public void ATinyPlayerIsCrushedOnceByTheFirstWhoWalksOverHim()
    {
        using var session = new Session(3);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        session.Player(0).Tiny = true;
        session.Player(1).PlayerController.IsMoving = true;
        session.Player(2).PlayerController.IsMoving = true;

        // With both others moving, a single tick kills the tiny player, and player 1 is recorded
        // as the killer.
        session.Runner.Step(1);
        Assert.True(session.Player(0).PlayerController.IsDead);
        Assert.Equal(session.Player(1).Ref, session.Player(0).PlayerController.Killer);

        session.Player(1).PlayerController.IsMoving = false;
        session.Runner.Step(1);
        // A later tick with only player 2 moving keeps player 1 as the killer, so the crush
        // happens once.
        Assert.Equal(session.Player(1).Ref, session.Player(0).PlayerController.Killer);
    }

    [Fact]
    public void AnAgentsKillHangsOnItsOwnParanoiaNotTheHosts()
    {
        using var session = new Session(4);
        GameManager.State.ChangeState(GameState.EGameState.InGame);
        GameManager.LightingManager.IsNight = true;
        for (int i = 1; i < 4; i++)
            session.Player(i).GiveNewPrimaryRole(PlayerNewPrimaryRole.Agent);
        // The host and agent 3 are paranoid, while agent 1 is not.
        session.Player(0).PlayerController.PlayerEffectManager.Paranoia = true;
        session.Player(3).PlayerController.PlayerEffectManager.Paranoia = true;

        Rpc_Activate_Primary_Role_Power_With_Target(session.Runner, 1, 2);
        Rpc_Activate_Primary_Role_Power_With_Target(session.Runner, 3, 1);

        // Agent 1's kill on player 2 succeeds despite the host's paranoia, while paranoid agent
        // 3's kill on agent 1 fails.
        Assert.True(session.Player(2).PlayerController.IsDead);
        Assert.False(session.Player(1).PlayerController.IsDead);
        // Resets the night flag on the shared LightingManager so that later tests start in
        // daytime.
        GameManager.LightingManager.IsNight = false;
    }

    [Fact]
    public void AnIllusionBringsItsTargetsPetAlong()
    {
        using var session = new Session(3);
        session.Player(2).PetIndex = 1;

        // Taking player 2's illusion gives player 1 a pet with player 2's pet index, and clearing
        // the target removes every pet owned by player 1.
        session.Player(1).IllusionTarget = session.Player(2).Ref;
        session.Runner.RaiseChanges();

        Assert.Contains(Object.FindObjectsOfType<PlayerPetComponent>(), pet => pet.OwnerRef == session.Player(1).Ref && pet.PetIndex == 1);

        session.Player(1).IllusionTarget = PlayerRef.None;
        session.Runner.RaiseChanges();
        Assert.DoesNotContain(Object.FindObjectsOfType<PlayerPetComponent>(), pet => pet.OwnerRef == session.Player(1).Ref);
    }

    [Fact]
    public void AScavengerWithNoGadgetToFindStillGetsItsPowerSetUp()
    {
        using var session = new Session(2);
        // Marks every spawnable gadget as unavailable, keyed by its translate key, so the
        // scavenger has nothing to find.
        foreach (Item prefab in HarmonyLib.Traverse.Create(session.Game).Field<Item[]>("spawnableItemPrefabs").Value)
            Plugin.CustomConfig.GadgetsAvailability[ItemUtility.ItemToTranslateKey(prefab)] = false;
        PlayerCustom scavenger = session.Player(1);
        scavenger.GiveSecondaryRole(PlayerSecondaryRole.BothScavenger);
        scavenger.GivePrimaryRolePower(PlayerPrimaryRolePower.Tracker);

        scavenger.InitForGameStart();
        // Cleared only after InitForGameStart has read it, so that later tests see the default
        // availability.
        Plugin.CustomConfig.GadgetsAvailability.Clear();

        Assert.Null(scavenger.PlayerController.Item);
        // No item is handed out, yet the power's setup still runs and sets
        // NewPrimaryRoleUniqueBool.
        Assert.True(scavenger.NewPrimaryRoleUniqueBool);
    }
}
