/*
 * Reacts on each client and on the server to changes in a player's networked role state. Each
 * handler is a static callback that takes the changed PlayerCustom from a Changed<PlayerCustom>
 * argument. On the server, the handlers grant power uses, generate investigator intel and despawn
 * summoned spirits. Locally, they refresh the role panel, description, markers, sounds and name
 * labels. Each body is wrapped in a try/catch that logs the error, so a failure in one handler is
 * not thrown back to its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Scripting;

namespace LycansNewRoles;

public partial class PlayerCustom : NetworkBehaviour
{
    /// <summary>
    /// Runs when the primary power's material count changes. Preserve keeps Unity's code stripping
    /// from removing the method, which nothing in this code calls directly.
    /// </summary>
    [Preserve]
    public static void PrimaryRolePowerCurrentMaterialsChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var beh = changed.Behaviour;
            var playerController = beh.PlayerController;

            // The server refills a spent power when enough materials are held. Example: if
            // RequiredMaterials is 3 and uses are 0, reaching 3 materials sets uses to 1. Uses
            // that are already positive are not raised further, and the Shadow power never gets a
            // use this way.
            if (beh.Runner.IsServer && beh.PowerMaterialsInfo != null)
            {
                if (beh.PrimaryRolePowerCurrentMaterials >= beh.PowerMaterialsInfo.RequiredMaterials &&
                    beh.PrimaryRolePowerRemainingUses == 0 && beh.PrimaryRolePower != PlayerPrimaryRolePower.Shadow)
                {
                    beh.PrimaryRolePowerRemainingUses++;
                }
            }

            // The investigator turns each full 100 materials into intel. Only the server does
            // this, and it sends each result to clients by RPC.
            if (beh.Runner.IsServer && beh.PrimaryRolePower == PlayerPrimaryRolePower.Investigator &&
                beh.PrimaryRolePowerCurrentMaterials >= 100)
            {
                // Budget for this batch of intel. Each intel type's Cost is taken from it, and the
                // outer loop runs until the budget is no longer positive.
                var limitForMaking = 2;

                while (limitForMaking > 0)
                {
                    // The pool is rebuilt on each pass because the CanGet checks and the
                    // known-not-wolf count can change after an intel is made.
                    var list = new List<PlayerDetectiveIntel.PlayerDetectiveIntelType>();
                    foreach (var pair in BalancingValues.InvestigatorChanceByIntelType)
                    {
                        // Each type is added as many times as its configured count, so types with
                        // larger counts fill more of the pool.
                        for (var i = 0; i < pair.Value; i++)
                        {
                            list.Add(pair.Key);
                        }
                    }

                    if (!PlayerDetectiveIntelDifferentSides.CanGet(beh))
                    {
                        list.RemoveAll(o => o == PlayerDetectiveIntel.PlayerDetectiveIntelType.DifferentSides);
                    }

                    if (!PlayerDetectiveIntelOneIsEvil.CanGet(beh))
                    {
                        list.RemoveAll(o => o == PlayerDetectiveIntel.PlayerDetectiveIntelType.OneIsEvil);
                    }

                    if (!PlayerDetectiveIntelTransformationsAndDetransformations.CanGet(beh))
                    {
                        list.RemoveAll(o =>
                            o == PlayerDetectiveIntel.PlayerDetectiveIntelType.TransformationsAndDetransformations);
                    }

                    if (!PlayerDetectiveIntelWolvesAndSoloRolesRemaining.CanGet(beh))
                    {
                        list.RemoveAll(o =>
                            o == PlayerDetectiveIntel.PlayerDetectiveIntelType.WolvesAndSoloRolesRemaining);
                    }

                    // Fewer NotWolf entries are added as the investigator already knows more
                    // living non-wolves: 6/(1+known), rounded. With 0 known this gives 6 copies,
                    // with 2 known it gives 2, and with 5 known it gives 1.
                    var times =
                        Mathf.RoundToInt(6f /
                                         (1f + PlayerCustomRegistry.CountWhere(o => o.PlayerController.IsDead == false &&
                                                                                    beh.DetectiveIntelList.Any(j =>
                                                                                        j is PlayerDetectiveIntelNotWolf
                                                                                            k && k.Target == o.Ref))));
                    for (var i = 0; i < times; i++)
                    {
                        list.Add(PlayerDetectiveIntel.PlayerDetectiveIntelType.NotWolf);
                    }

                    var done = false;
                    var j = 0;
                    // Up to 100 draws are tried before this slot counts as failed. A draw that is
                    // too costly or that finds no valid targets leaves done false and the loop
                    // tries again.
                    while (!done && j < 100)
                    {
                        j++;
                        if (!list.Any())
                        {
                            break;
                        }

                        // The drawn entry is not removed from the pool here, so a later draw can
                        // pick the same type again.
                        var someIntel = list.Grab(1).First();
                        var costForIntel = 0;
                        switch (someIntel)
                        {
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.OneIsEvil:
                                costForIntel = PlayerDetectiveIntelOneIsEvil.Cost;
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.DifferentSides:
                                costForIntel = PlayerDetectiveIntelDifferentSides.Cost;
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.NotWolf:
                                costForIntel = PlayerDetectiveIntelNotWolf.Cost;
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.TransformationsAndDetransformations:
                                costForIntel = PlayerDetectiveIntelTransformationsAndDetransformations.Cost;
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.WolvesAndSoloRolesRemaining:
                                costForIntel = PlayerDetectiveIntelWolvesAndSoloRolesRemaining.Cost;
                                break;
                        }

                        // A type whose cost exceeds what is left of the budget is skipped, and
                        // another draw is made.
                        if (costForIntel > limitForMaking)
                        {
                            continue;
				        }

                        switch (someIntel)
                        {
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.OneIsEvil:
                            {
                                var times2 = 0;

                                // Up to 20 attempts are made to build a group that holds at least
                                // one player who has a new primary role or is a wolf.
                                while (!done && times2 < 20)
                                {
                                    times2++;
                                    var three = new List<PlayerCustom>();
                                    // Candidates are living players other than the investigator,
                                    // without an elite villager power, and not already named in an
                                    // earlier OneIsEvil intel for this investigator.
                                    var options = PlayerCustomRegistry.Where(o =>
                                            o.PlayerController.IsDead == false && o.Ref != beh.Ref &&
                                            !IsPrimaryRolePowerForEliteVillagers(o.PrimaryRolePower) &&
                                            !beh.DetectiveIntelList.Any(j =>
                                                j.Type == PlayerDetectiveIntel.PlayerDetectiveIntelType.OneIsEvil &&
                                                (j as PlayerDetectiveIntelOneIsEvil).ContainsSpecificPlayer(o.Ref)))
                                        .ToList();
                                    // A telepath investigator gets no intel naming other
                                    // telepaths, and the same rule appears in the other targeted
                                    // intel types.
                                    if (beh.SecondaryRole == PlayerSecondaryRole.BothTelepath)
                                    {
                                        options.RemoveAll(o => o.SecondaryRole == PlayerSecondaryRole.BothTelepath);
                                    }

                                    // The group size comes from BalancingValues and depends on how
                                    // many players are alive.
                                    var playersToAdd =
                                        BalancingValues.DetectiveOneIsEvilPlayersToAdd(
                                            PlayerRegistry.CountWhere(o => o.IsDead == false));
                                    // If too few candidates remain, this attempt ends without
                                    // intel and the next attempt runs.
                                    if (options.Count < playersToAdd)
                                    {
                                        continue;
                                    }

                                    var grab = options.Grab(playersToAdd).Select(o => o.Ref);
                                    foreach (var item in grab)
                                    {
                                        three.Add(PlayerCustomRegistry.GetPlayer(item));
                                    }

                                    // The group counts as valid once any member is a wolf or has a
                                    // new primary role, so a group made only of plain villagers is
                                    // rejected and redrawn.
                                    if (three.Any(o => o.NewPrimaryRole != PlayerNewPrimaryRole.None ||
                                                       o.PlayerController.Role == PlayerController.PlayerRole.Wolf))
                                    {
                                        done = true;
                                        limitForMaking -= PlayerDetectiveIntelOneIsEvil.Cost;

                                        // Only the first three members are sent, and any empty
                                        // slot is sent as -1.
                                        Rpc_Detective_Intel_One_Is_Evil(beh.Runner, beh.Index,
                                            three.Count < 1 ? -1 : three[0].Index,
                                            three.Count < 2 ? -1 : three[1].Index,
                                            three.Count < 3 ? -1 : three[2].Index);
                                    }
                                }

                                break;
                            }
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.DifferentSides:
                            {
                                // Candidates are living, not raised by the necromancer, without an
                                // elite villager power and not zombies. They must not already
                                // appear in this investigator's DifferentSides or NotWolf intel. A
                                // BothSherif player qualifies only if they are a wolf.
                                var options = PlayerCustomRegistry.Where(o =>
                                    o.Ref != beh.Ref && o.PlayerController.IsDead == false &&
                                    o.ResurrectedByNecromancer == false &&
                                    !IsPrimaryRolePowerForEliteVillagers(o.PrimaryRolePower) &&
                                    o.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && (
                                        o.SecondaryRole != PlayerSecondaryRole.BothSherif ||
                                        o.PlayerController.Role == PlayerController.PlayerRole.Wolf) &&
                                    !beh.DetectiveIntelList.Any(j =>
                                        j is PlayerDetectiveIntelDifferentSides l && l.PlayerRefs.Contains(o.Ref)) &&
                                    !beh.DetectiveIntelList.Any(j =>
                                        j is PlayerDetectiveIntelNotWolf k && k.Target == o.Ref)).ToList();
                                if (!options.Any())
                                {
                                    break;
                                }

                                // The first player is taken out of the list so they cannot also be
                                // picked as the second.
                                var one = options.Grab(1).First();
                                options.Remove(one);

                                // Players on the first player's side are removed so the pair
                                // always spans two sides. Wolves and traitors form one side,
                                // lovers another, and plain villagers (non-wolf, no new role) a
                                // third. For a first player with any other new role, no one is
                                // removed.
                                if (one.PlayerController.Role == PlayerController.PlayerRole.Wolf ||
                                    one.NewPrimaryRole == PlayerNewPrimaryRole.Traitor)
                                {
                                    options.RemoveAll(o => o.PlayerController.Role == PlayerController.PlayerRole.Wolf ||
                                                           o.NewPrimaryRole == PlayerNewPrimaryRole.Traitor);
                                }
                                else if (one.NewPrimaryRole == PlayerNewPrimaryRole.Lover)
                                {
                                    options.RemoveAll(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Lover);
                                }
                                else if (one.NewPrimaryRole == PlayerNewPrimaryRole.None)
                                {
                                    options.RemoveAll(o =>
                                        o.PlayerController.Role != PlayerController.PlayerRole.Wolf &&
                                        o.NewPrimaryRole == PlayerNewPrimaryRole.None);
                                }

                                if (beh.SecondaryRole == PlayerSecondaryRole.BothTelepath)
                                {
                                    options.RemoveAll(o => o.SecondaryRole == PlayerSecondaryRole.BothTelepath);
                                }

                                // If every remaining candidate was removed, done stays false and
                                // another draw is made.
                                if (options.Any())
                                {
                                    done = true;

                                    limitForMaking -= PlayerDetectiveIntelDifferentSides.Cost;

                                    var two = options.Grab(1).First();
                                    Rpc_Detective_Intel_Different_Sides(beh.Runner, beh.Index, one.Index, two.Index);
                                }

                                break;
                            }
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.NotWolf:
                            {
                                // Candidates are living non-wolves other than the investigator who
                                // are not yet proven not-wolf. Elite villager powers, village
                                // idiots and zombies are also excluded.
                                var options = PlayerCustomRegistry.Where(o =>
                                    o.Ref != beh.Ref && !beh.DetectiveIntelList.Any(j =>
                                        j is PlayerDetectiveIntelNotWolf k && k.Target == o.Ref) &&
                                    o.PlayerController.IsDead == false &&
                                    o.PlayerController.Role != PlayerController.PlayerRole.Wolf &&
                                    !IsPrimaryRolePowerForEliteVillagers(o.PrimaryRolePower) &&
                                    o.NewPrimaryRole != PlayerNewPrimaryRole.VillageIdiot &&
                                    o.NewPrimaryRole != PlayerNewPrimaryRole.Zombie).ToList();
                                if (beh.SecondaryRole == PlayerSecondaryRole.BothTelepath)
                                {
                                    options.RemoveAll(o => o.SecondaryRole == PlayerSecondaryRole.BothTelepath);
                                }

                                if (options.Any())
                                {
                                    done = true;

                                    limitForMaking -= PlayerDetectiveIntelNotWolf.Cost;

                                    var two = options.Grab(1).First();
                                    Rpc_Detective_Intel_Not_Wolf(beh.Runner, beh.Index, two.Index);
                                }

                                break;
                            }
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.TransformationsAndDetransformations:
                            {
                                // This type needs no target, so it always succeeds once it fits
                                // the budget.
                                done = true;

                                limitForMaking -= PlayerDetectiveIntelTransformationsAndDetransformations.Cost;

                                // It reports the previous day's totals. Example: on day 3 it reads
                                // the day 2 entries, and a day with no entry counts as 0.
                                var day = GameManagerCustom.Instance.CurrentDay - 1;
                                var transformationsInDay =
                                    GameManagerCustom.Instance.TransformationsAmountByDay.ContainsKey(day)
                                        ? GameManagerCustom.Instance.TransformationsAmountByDay[day]
                                        : 0;
                                var detransformationsInDay =
                                    GameManagerCustom.Instance.DetransformationsAmountByDay.ContainsKey(day)
                                        ? GameManagerCustom.Instance.DetransformationsAmountByDay[day]
                                        : 0;

                                Rpc_Detective_Intel_Transformations_And_Detransformations(beh.Runner, beh.Index,
                                    transformationsInDay, detransformationsInDay);
                                break;
                            }
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.WolvesAndSoloRolesRemaining:
                            {
                                done = true;

                                limitForMaking -= PlayerDetectiveIntelWolvesAndSoloRolesRemaining.Cost;
                                
                                // The first count is living wolves not raised by the necromancer.
                                // The second is living players whose new primary role is anything
                                // other than None, Traitor or Zombie.
                                Rpc_Detective_Intel_Wolves_And_Solo_Roles_Remaining(beh.Runner, beh.Index,
                                    PlayerCustomRegistry.CountWhere(o => o.PlayerController.IsDead == false &&
                                                                         o.ResurrectedByNecromancer == false &&
                                                                         o.PlayerController.Role ==
                                                                         PlayerController.PlayerRole.Wolf),
                                    PlayerCustomRegistry.CountWhere(o => o.PlayerController.IsDead == false &&
                                                                         o.NewPrimaryRole != PlayerNewPrimaryRole.None
                                                                         && o.NewPrimaryRole !=
                                                                         PlayerNewPrimaryRole.Traitor &&
                                                                         o.NewPrimaryRole !=
                                                                         PlayerNewPrimaryRole.Zombie));
                                break;
                            }
                        }
                    }

                    // When a slot yields nothing, the failure is logged and the power gets a
                    // 10-second cooldown. The budget still drops by 1 so the outer loop is sure to
                    // end.
                    if (!done)
                    {
                        Plugin.Logger.LogError("Could not find valid intel for detective!");
                        beh.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(beh.Runner, 10);
                        limitForMaking--;
                    }
                }

                // Exactly 100 materials are spent per batch, however many intel results the budget
                // produced.
                beh.PrimaryRolePowerCurrentMaterials -= 100;
            }

            // Local feedback only runs on the client that plays or observes this player.
            if (beh.IsCurrentlyPlayedOrObserved)
            {
                beh.UpdateDescriptionStatusIfNeeded();
                switch (beh.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Possessor:
                        // For the Possessor, a sound plays whenever the material count changes
                        // while it is at or above the requirement.
                        if (beh.PrimaryRolePowerCurrentMaterials >= beh.PowerMaterialsInfo.RequiredMaterials)
                        {
                            AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Sfx);
                        }

                        break;
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError($"PrimaryRolePowerCurrentMaterialsChanged error: {e}");
        }
    }

    /// <summary>
    /// Runs when the first secondary role ability's remaining uses change.
    /// </summary>
    [Preserve]
    public static void SecondaryRoleFirstRemainingUsesChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var beh = changed.Behaviour;
            var playerController = beh.PlayerController;

            if (beh.IsCurrentlyPlayedOrObserved)
            {
                beh.UpdateDescriptionStatusIfNeeded();
                // The availability sound plays only during first- or third-person play, so it is
                // silent in menus and other states.
                if (beh.SecondaryRoleFirstRemainingUses > 0 &&
                    GameManager.LocalGameState is GameState.EGameState.PlayFirstPerson
                        or GameState.EGameState.PlayThirdPerson)
                {
                    AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Sfx);
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError($"SecondaryRoleFirstRemainingUsesChanged error: {e}");
        }
    }

    /// <summary>
    /// Runs when the second secondary role ability's remaining uses change, and only refreshes the
    /// description for the local viewer.
    /// </summary>
    [Preserve]
    public static void SecondaryRoleSecondRemainingUsesChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var beh = changed.Behaviour;
            var playerController = beh.PlayerController;

            if (beh.IsCurrentlyPlayedOrObserved)
            {
                beh.UpdateDescriptionStatusIfNeeded();
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError($"SecondaryRoleSecondRemainingUsesChanged error: {e}");
        }
    }

    /// <summary>
    /// Runs when this player's wolf pup flag changes.
    /// </summary>
    [Preserve]
    public static void IsWolfPupChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var beh = changed.Behaviour;
            var pov = PlayerController.Local.LocalCameraHandler.PovPlayer;
            var playerController = beh.PlayerController;

            // Compared with the player whose view the local camera shows, so spectators following
            // this player see the update as well.
            if (playerController == pov)
            {
                beh.UpdatePrimaryRole();
                // Clearing the flag shows the red center message during play. It is not shown in
                // the main menu, pause or end-game states.
                if (beh.IsWolfPup == false && GameManager.LocalGameState != GameState.EGameState.MainMenu &&
                    GameManager.LocalGameState != GameState.EGameState.Paused &&
                    GameManager.LocalGameState != GameState.EGameState.EndGame)
                {
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_WOLF_PUP_CAN_TRANSFORM", 0.7f, 4f);
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError($"IsWolfPupChanged error: {e}");
        }
    }

    /// <summary>
    /// Runs when this player's new primary role changes.
    /// </summary>
    [Preserve]
    public static void NewPrimaryRoleChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var beh = changed.Behaviour;
            var pov = PlayerController.Local.LocalCameraHandler.PovPlayer;
            var playerController = beh.PlayerController;

            if (playerController == pov)
            {
                beh.UpdatePrimaryRole();
            }

            // These steps run on every client whoever is viewed, so the resurrected state and
            // movement speed stay in step everywhere.
            playerController.GetComponent<PlayerResurrectedComponent>().UpdateState();
            beh.UpdateMoveSpeed();
            // The server despawns any spirit this player summoned whenever their new primary role
            // changes.
            if (beh.Runner.IsServer && beh.SummonedSpirit != null)
            {
                beh.Runner.Despawn(beh.SummonedSpirit.GetComponent<NetworkObject>());
            }

            // A new zombie changes what a viewed Voodoo player's description shows, so that
            // description is refreshed.
            if (beh.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
            {
                var pov_custom = PlayerCustomRegistry.GetPlayer(pov.Ref);
                if (pov_custom.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo)
                {
                    pov_custom.UpdateDescriptionStatusIfNeeded();
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError($"NewPrimaryRoleChanged error: {e}");
        }
    }
        
    /// <summary>
    /// Runs when this player's primary role power changes.
    /// </summary>
    [Preserve]
    public static void PrimaryRolePowerChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var beh = changed.Behaviour;
            var pov = PlayerController.Local.LocalCameraHandler.PovPlayer;
            var playerController = beh.PlayerController;

            // Here players are matched by Ref, whereas the other handlers compare the
            // PlayerController objects themselves.
            if (playerController.Ref == pov.Ref)
            {
                beh.UpdatePrimaryRole();
                beh.UpdatePredatorComponent();
                beh.UpdateTargetArrowComponent();
            }

            // The intro message and sound play only for the player who owns the power, not for
            // spectators watching them.
            if (playerController.Ref == PlayerController.Local.Ref)
            {
                switch (beh.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Angel:
                        beh.UpdateDescriptionStatusIfNeeded();
                        UIManager.ShowRedCenterMessage("ZENLERA_UI_ANGEL_INFO", 0.5f, 5f);
                        AudioManager.Play("Mayor", AudioManager.MixerTarget.Sfx);
                        break;
                    case PlayerPrimaryRolePower.Ghost:
                        beh.UpdateDescriptionStatusIfNeeded();
                        UIManager.ShowRedCenterMessage("ZENLERA_UI_GHOST_INFO", 0.5f, 5f);
                        AudioManager.Play("Mayor", AudioManager.MixerTarget.Sfx);
                        break;
                    case PlayerPrimaryRolePower.Specter:
                        beh.UpdateDescriptionStatusIfNeeded();
                        UIManager.ShowRedCenterMessage("ZENLERA_UI_SPECTER_INFO", 0.5f, 5f);
                        AudioManager.Play("SeerCorrectGuessSound", AudioManager.MixerTarget.Sfx);
                        break;
                }

                // Acrobat spot visibility depends on the local player's power, so every spot is
                // refreshed.
                PowerObjects.AcrobatSpot.UpdateVisibilityForAllSpots();
            }

            // A summoned spirit stays only while the power is Ghost or Specter, and the server
            // despawns it for any other power.
            if (beh.Runner.IsServer && beh.SummonedSpirit != null &&
                beh.PrimaryRolePower != PlayerPrimaryRolePower.Ghost &&
                beh.PrimaryRolePower != PlayerPrimaryRolePower.Specter)
            {
                beh.Runner.Despawn(beh.SummonedSpirit.GetComponent<NetworkObject>());
            }

            beh.UpdateMoveSpeed();
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError($"PrimaryRolePowerChanged error: {e}");
        }
    }

    /// <summary>
    /// Runs when this player's secondary role changes.
    /// </summary>
    [Preserve]
    public static void SecondaryRoleChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var beh = changed.Behaviour;
            var pov = PlayerController.Local.LocalCameraHandler.PovPlayer;
            var playerController = beh.PlayerController;

            if (playerController == pov)
            {
                beh.UpdatePrimaryRole();
                beh.UpdateDescriptionStatusIfNeeded();
                beh.UpdateTargetArrowComponent();
            }

            // The check uses the local player's roles, not those of the player whose role changed,
            // because it decides what the local screen shows.
            var player = PlayerCustomRegistry.GetPlayer(PlayerController.Local.Ref);
            // A medium who is a wolf or traitor sees every player's secondary role beside their
            // name, so all labels are rebuilt on each secondary role change.
            if (player.SecondaryRole == PlayerSecondaryRole.BothMedium && (player.PlayerController.Role ==
                                                                            PlayerController.PlayerRole.Wolf ||
                                                                           player.NewPrimaryRole ==
                                                                           PlayerNewPrimaryRole.Traitor))
            {
                // Harmony's Traverse reads the game UI's private display dictionary and each
                // display's username text field by name.
                var dictionary = Traverse.Create(GameManager.Instance.gameUI)
                    .Field<Dictionary<PlayerRef, PlayerDisplay>>("_playerDisplays").Value;
                foreach (var player2Pair in dictionary)
                {
                    var username = Traverse.Create(player2Pair.Value).Field<TextMeshProUGUI>("username").Value;
                    var player_custom = PlayerCustomRegistry.GetPlayer(player2Pair.Key);
                    if (player_custom.SecondaryRole != PlayerSecondaryRole.None)
                    {
                        // The label is the username, a dash, and the translated name of the
                        // secondary role, looked up from that role's string key.
                        username.text = $"{player_custom.PlayerController.PlayerData.Username} - {TranslationManager.Instance.GetTranslation($"ZENLERA_ROLE_{GetSecondaryRoleString(player_custom.SecondaryRole)}")}";
                    }
                    else
                    {
                        username.text = $"{player_custom.PlayerController.PlayerData.Username}";
                    }
                }
            }

            // Each player's visibility is recomputed for the local viewer, since the change can
            // alter who the local player sees.
            foreach (var p in PlayerCustomRegistry.AllPlayers)
            {
                p.UpdateVisibility();
            }

            // Any imitator choices stored for the current day are cleared on a secondary role
            // change.
            beh.ImitatorChoicesForToday.Clear();
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError($"SecondaryRoleChanged error: {e}");
        }
    }
}
