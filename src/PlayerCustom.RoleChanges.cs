/*
 * Reacts to changes in a player's networked role, power and resource values, which Photon Fusion
 * reports through these static callbacks, each given the changed PlayerCustom. Every handler
 * checks where it is running and acts only there: on the server, on the client whose camera shows
 * that player, or on the client that owns the player. On the server, gathered materials grant a
 * power use, and an Investigator at 100 materials is given clues sent to clients by RPC. The clue
 * types are drawn from a pool weighted by repetition and limited by a budget of cost points. On
 * clients, descriptions, role panels, sounds, nameplates and visibility are refreshed. Each
 * handler catches and logs its own exceptions.
 */
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using LycansNewRoles.PowerObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Scripting;

namespace LycansNewRoles;

public partial class PlayerCustom : NetworkBehaviour
{
    /// <summary>
    /// Fusion invokes this when PrimaryRolePowerCurrentMaterials changes. [Preserve] keeps Unity's
    /// code stripping from removing a method that is reached only through that callback.
    /// </summary>
    [Preserve]
    public static void PrimaryRolePowerCurrentMaterialsChanged(Changed<PlayerCustom> changed)
    {
        // The whole body is wrapped so that an exception is logged here instead of escaping from
        // the change callback.
        try
        {
            var player = changed.Behaviour;
            var playerController = player.PlayerController;

            // Server only. A single use is granted once materials reach the requirement while no
            // use is left, and Shadow never gets one this way. Materials are not deducted here,
            // and because uses must be 0 first, staying above the threshold adds at most one use.
            if (player.Runner.IsServer && player.PowerMaterialsInfo != null)
            {
                if (player.PrimaryRolePowerCurrentMaterials >= player.PowerMaterialsInfo.RequiredMaterials && player.PrimaryRolePowerRemainingUses == 0 && player.PrimaryRolePower != PlayerPrimaryRolePower.Shadow)
                {
                    player.PrimaryRolePowerRemainingUses++;
                }
            }

            // Each time an Investigator holds 100 or more materials, the server spends 100 of them
            // on clues. The clues are worth a budget of 2 cost points and are sent to clients by
            // RPC.
            if (player.Runner.IsServer && player.PrimaryRolePower == PlayerPrimaryRolePower.Investigator && player.PrimaryRolePowerCurrentMaterials >= 100)
            {
                // Budget in intel cost points. Each found clue subtracts its type's Cost, and each
                // failed search subtracts 1, so two failures end the outer loop.
                var materials = 2;
                while (materials > 0)
                {
                    // The pool is rebuilt for every clue. Each type is listed as many times as its
                    // weight in InvestigatorChanceByIntelType, so drawing one entry favours the
                    // heavier types.
                    var chances = new List<PlayerDetectiveIntel.PlayerDetectiveIntelType>();
                    foreach (var item in BalancingValues.InvestigatorChanceByIntelType)
                    {
                        for (var i = 0; i < item.Value; i++)
                        {
                            chances.Add(item.Key);
                        }
                    }

                    // Types whose CanGet rejects this investigator are removed from the pool
                    // before drawing.
                    if (!PlayerDetectiveIntelDifferentSides.CanGet(player))
                    {
                        chances.RemoveAll(o => o == PlayerDetectiveIntel.PlayerDetectiveIntelType.DifferentSides);
                    }

                    if (!PlayerDetectiveIntelOneIsEvil.CanGet(player))
                    {
                        chances.RemoveAll(o => o == PlayerDetectiveIntel.PlayerDetectiveIntelType.OneIsEvil);
                    }

                    if (!PlayerDetectiveIntelTransformationsAndDetransformations.CanGet(player))
                    {
                        chances.RemoveAll(o => o == PlayerDetectiveIntel.PlayerDetectiveIntelType.TransformationsAndDetransformations);
                    }

                    if (!PlayerDetectiveIntelWolvesAndSoloRolesRemaining.CanGet(player))
                    {
                        chances.RemoveAll(o => o == PlayerDetectiveIntel.PlayerDetectiveIntelType.WolvesAndSoloRolesRemaining);
                    }

                    // The NotWolf weight shrinks as more living players are already cleared by
                    // this investigator, following round(6/(1+n)). That gives 6 for n=0, 3 for
                    // n=1, 2 for n=2 and 3 (1.5 rounds to the even 2), and 1 for n=5. For n=11,
                    // 0.5 rounds to 0, so NotWolf can no longer be drawn.
                    var notWolf = Mathf.RoundToInt(6f / (1f + PlayerCustomRegistry.CountWhere(o => !o.PlayerController.IsDead && player.DetectiveIntelList.Any(j => j is PlayerDetectiveIntelNotWolf k && k.Target == o.Ref))));
                    for (var i = 0; i < notWolf; i++)
                    {
                        chances.Add(PlayerDetectiveIntel.PlayerDetectiveIntelType.NotWolf);
                    }

                    var foundValidIntels = false;
                    var intelsAttempt = 0;
                    // Up to 100 draws are made to find one clue that fits. A draw that is too
                    // expensive or whose candidate search fails just uses up an attempt.
                    while (!foundValidIntels && intelsAttempt < 100)
                    {
                        intelsAttempt++;
                        // An empty pool can yield nothing, so the search stops early and falls
                        // through to the failure handling below.
                        if (!chances.Any())
                        {
                            break;
                        }

                        // Grab(1).First() takes a single entry from the weighted pool built above.
                        var intelType = chances.Grab(1).First();
                        var cost = 0;
                        switch (intelType)
                        {
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.OneIsEvil:
                                cost = PlayerDetectiveIntelOneIsEvil.Cost;
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.DifferentSides:
                                cost = PlayerDetectiveIntelDifferentSides.Cost;
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.NotWolf:
                                cost = PlayerDetectiveIntelNotWolf.Cost;
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.TransformationsAndDetransformations:
                                cost = PlayerDetectiveIntelTransformationsAndDetransformations.Cost;
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.WolvesAndSoloRolesRemaining:
                                cost = PlayerDetectiveIntelWolvesAndSoloRolesRemaining.Cost;
                                break;
                        }

                        // A type dearer than the remaining budget is skipped. For example, after a
                        // 1-cost clue leaves 1 of 2 points, any type with Cost 2 is rejected here.
                        if (cost > materials)
                        {
                            continue;
                        }

                        switch (intelType)
                        {
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.OneIsEvil:
                                // OneIsEvil makes up to 20 tries to draw a group from the
                                // candidates. Candidates are living, not elite villagers, not the
                                // investigator, and not already named in one of this
                                // investigator's OneIsEvil clues.
                                var groupAttempt = 0;
                                while (!foundValidIntels && groupAttempt < 20)
                                {
                                    groupAttempt++;
                                    var players = new List<PlayerCustom>();
                                    var groupCandidates = PlayerCustomRegistry.Where(o => !o.PlayerController.IsDead && o.Ref != player.Ref && !IsPrimaryRolePowerForEliteVillagers(o.PrimaryRolePower) && !player.DetectiveIntelList.Any(j => j.Type == PlayerDetectiveIntel.PlayerDetectiveIntelType.OneIsEvil && (j as PlayerDetectiveIntelOneIsEvil).ContainsSpecificPlayer(o.Ref))).ToList();
                                    if (player.SecondaryRole == PlayerSecondaryRole.BothTelepath)
                                    {
                                        groupCandidates.RemoveAll(o => o.SecondaryRole == PlayerSecondaryRole.BothTelepath);
                                    }
                                    // Group size comes from the living count in PlayerRegistry. If
                                    // there are too few candidates, continue only advances the
                                    // inner counter, so all 20 tries can fail this way.
                                    var groupSize = BalancingValues.DetectiveOneIsEvilPlayersToAdd(PlayerRegistry.CountWhere(o => !o.IsDead));
                                    if (groupCandidates.Count < groupSize)
                                    {
                                        continue;
                                    }

                                    var groupRefs = groupCandidates.Grab(groupSize).Select(o => o.Ref);
                                    foreach (var item in groupRefs)
                                    {
                                        players.Add(PlayerCustomRegistry.GetPlayer(item));
                                    }

                                    // The clue must be true: the group is accepted only if it
                                    // holds a wolf or someone whose NewPrimaryRole is not None.
                                    // Otherwise another group is drawn.
                                    if (players.Any(o => o.NewPrimaryRole != PlayerNewPrimaryRole.None || o.PlayerController.Role == PlayerController.PlayerRole.Wolf))
                                    {
                                        foundValidIntels = true;
                                        materials -= PlayerDetectiveIntelOneIsEvil.Cost;
                                        // The RPC carries at most three player indices, and unused
                                        // slots are sent as -1.
                                        Rpc_Detective_Intel_One_Is_Evil(player.Runner, player.Index, players.Count >= 1 ? players[0].Index : -1, players.Count >= 2 ? players[1].Index : -1, players.Count >= 3 ? players[2].Index : -1);
                                    }
                                }

                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.DifferentSides:
                                // DifferentSides candidates are living, not resurrected, not
                                // elite, not zombies, and not a Sherif unless that Sherif is a
                                // wolf. Anyone already named in a DifferentSides clue or cleared
                                // by NotWolf is excluded.
                                var sideCandidates = PlayerCustomRegistry.Where(o => o.Ref != player.Ref && !o.PlayerController.IsDead && !o.ResurrectedByNecromancer && !IsPrimaryRolePowerForEliteVillagers(o.PrimaryRolePower) && o.NewPrimaryRole != PlayerNewPrimaryRole.Zombie && (o.SecondaryRole != PlayerSecondaryRole.BothSherif || o.PlayerController.Role == PlayerController.PlayerRole.Wolf) && !player.DetectiveIntelList.Any(j => j is PlayerDetectiveIntelDifferentSides k && k.PlayerRefs.Contains(o.Ref)) && !player.DetectiveIntelList.Any(j => j is PlayerDetectiveIntelNotWolf k && k.Target == o.Ref)).ToList();
                                if (!sideCandidates.Any())
                                {
                                    break;
                                }

                                // After A is picked, A's own side is removed so that B must
                                // differ. Wolves and traitors count as one side, lovers as
                                // another, and plain villagers (no new role, not wolf) as a third.
                                // If A has any other new role, no one is removed.
                                var playerA = sideCandidates.Grab(1).First();
                                sideCandidates.Remove(playerA);

                                if (playerA.PlayerController.Role == PlayerController.PlayerRole.Wolf || playerA.NewPrimaryRole == PlayerNewPrimaryRole.Traitor)
                                {
                                    sideCandidates.RemoveAll(o => o.PlayerController.Role == PlayerController.PlayerRole.Wolf || o.NewPrimaryRole == PlayerNewPrimaryRole.Traitor);
                                }
                                else if (playerA.NewPrimaryRole == PlayerNewPrimaryRole.Lover)
                                {
                                    sideCandidates.RemoveAll(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Lover);
                                }
                                else if (playerA.NewPrimaryRole == PlayerNewPrimaryRole.None)
                                {
                                    sideCandidates.RemoveAll(o => o.PlayerController.Role != PlayerController.PlayerRole.Wolf && o.NewPrimaryRole == PlayerNewPrimaryRole.None);
                                }

                                // When the investigator is a Telepath, other Telepaths are dropped
                                // from B's candidates.
                                if (player.SecondaryRole == PlayerSecondaryRole.BothTelepath)
                                {
                                    sideCandidates.RemoveAll(o => o.SecondaryRole == PlayerSecondaryRole.BothTelepath);
                                }

                                // With no B left, this draw fails and the outer attempt loop draws
                                // again.
                                if (sideCandidates.Any())
                                {
                                    foundValidIntels = true;
                                    materials -= PlayerDetectiveIntelDifferentSides.Cost;
                                    var playerB = sideCandidates.Grab(1).First();
                                    Rpc_Detective_Intel_Different_Sides(player.Runner, player.Index, playerA.Index, playerB.Index);
                                }
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.NotWolf:
                                // NotWolf names one living player who is not in the wolf role and
                                // is not yet cleared. Elite villagers, the Village Idiot and
                                // zombies are excluded. Only the wolf role is checked, so a
                                // Traitor can still be named.
                                var notWolfCandidates = PlayerCustomRegistry.Where(o => o.Ref != player.Ref && !player.DetectiveIntelList.Any(j => j is PlayerDetectiveIntelNotWolf k && k.Target == o.Ref) && !o.PlayerController.IsDead && o.PlayerController.Role != PlayerController.PlayerRole.Wolf && !IsPrimaryRolePowerForEliteVillagers(o.PrimaryRolePower) && o.NewPrimaryRole != PlayerNewPrimaryRole.VillageIdiot && o.NewPrimaryRole != PlayerNewPrimaryRole.Zombie).ToList();
                                if (player.SecondaryRole == PlayerSecondaryRole.BothTelepath)
                                {
                                    notWolfCandidates.RemoveAll(o => o.SecondaryRole == PlayerSecondaryRole.BothTelepath);
                                }

                                if (notWolfCandidates.Any())
                                {
                                    foundValidIntels = true;
                                    materials -= PlayerDetectiveIntelNotWolf.Cost;
                                    var target = notWolfCandidates.Grab(1).First();
                                    Rpc_Detective_Intel_Not_Wolf(player.Runner, player.Index, target.Index);
                                }
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.TransformationsAndDetransformations:
                                // This type and WolvesAndSoloRolesRemaining need no candidate
                                // search, so they succeed whenever they are affordable.
                                foundValidIntels = true;
                                materials -= PlayerDetectiveIntelTransformationsAndDetransformations.Cost;
                                // Counts for the previous day are reported, e.g. day 2 when
                                // CurrentDay is 3. A day missing from either dictionary is
                                // reported as 0.
                                var day = GameManagerCustom.Instance.CurrentDay - 1;
                                Rpc_Detective_Intel_Transformations_And_Detransformations(player.Runner, player.Index, GameManagerCustom.Instance.TransformationsAmountByDay.ContainsKey(day) ? GameManagerCustom.Instance.TransformationsAmountByDay[day] : 0, GameManagerCustom.Instance.DetransformationsAmountByDay.ContainsKey(day) ? GameManagerCustom.Instance.DetransformationsAmountByDay[day] : 0);
                                break;
                            case PlayerDetectiveIntel.PlayerDetectiveIntelType.WolvesAndSoloRolesRemaining:
                                foundValidIntels = true;
                                materials -= PlayerDetectiveIntelWolvesAndSoloRolesRemaining.Cost;
                                // The first count is living, non-resurrected wolves. The second is
                                // living players whose new primary role is anything but None,
                                // Traitor or Zombie.
                                Rpc_Detective_Intel_Wolves_And_Solo_Roles_Remaining(player.Runner, player.Index, PlayerCustomRegistry.CountWhere(o => !o.PlayerController.IsDead && !o.ResurrectedByNecromancer && o.PlayerController.Role == PlayerController.PlayerRole.Wolf), PlayerCustomRegistry.CountWhere(o => !o.PlayerController.IsDead && o.NewPrimaryRole != PlayerNewPrimaryRole.None && o.NewPrimaryRole != PlayerNewPrimaryRole.Traitor && o.NewPrimaryRole != PlayerNewPrimaryRole.Zombie));
                                break;
                        }
                    }

                    // After 100 fruitless attempts or an empty pool, the failure is logged, a
                    // 10-second power cooldown is set, and the budget drops by 1.
                    if (!foundValidIntels)
                    {
                        Plugin.Logger.LogError("Could not find valid intel for detective!");
                        player.PrimaryRolePowerCooldownTimer = TickTimer.CreateFromSeconds(player.Runner, 10);
                        materials--;
                    }
                }

                // The 100 materials are deducted once per batch, whatever was found, and any
                // excess carries over; for example, 130 becomes 30.
                player.PrimaryRolePowerCurrentMaterials -= 100;
            }

            // Client side: only the client currently playing or observing this player refreshes
            // its description and sounds.
            if (player.IsCurrentlyPlayedOrObserved)
            {
                player.UpdateDescriptionStatusIfNeeded();

                switch (player.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Possessor:
                        // A Possessor hears the ready sound on every materials change that leaves
                        // the total at or above the requirement.
                        if (player.PrimaryRolePowerCurrentMaterials >= player.PowerMaterialsInfo.RequiredMaterials)
                        {
                            AudioManager.Play(
                                "PowerAvailable",
                                AudioManager.MixerTarget.Sfx,
                                0.35f,
                                1f
                            );
                        }
                        break;
                }
            }
        }
        catch (Exception error)
        {
            Plugin.Logger.LogError($"PrimaryRolePowerCurrentMaterialsChanged error: {error}");
        }

    }

    /// <summary>
    /// Refreshes the viewed player's description. The ready sound plays only while first-slot uses
    /// are above zero and the local state is Night or Voting.
    /// </summary>
    [Preserve]
    public static void SecondaryRoleFirstRemainingUsesChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var player = changed.Behaviour;
            var playerController = player.PlayerController;

            if (player.IsCurrentlyPlayedOrObserved)
            {
                player.UpdateDescriptionStatusIfNeeded();
                if (player.SecondaryRoleFirstRemainingUses > 0)
                {
                    if (GameManager.LocalGameState == GameState.EGameState.Night || GameManager.LocalGameState == GameState.EGameState.Meeting)
                    {
                        AudioManager.Play(
                            "PowerAvailable",
                            AudioManager.MixerTarget.Sfx,
                            0.35f,
                            1f
                        );
                    }
                }
            }
        }
        catch (Exception error)
        {
            Plugin.Logger.LogError($"SecondaryRoleFirstRemainingUsesChanged error: {error}");
        }

    }

    /// <summary>
    /// Only the viewed player's description is refreshed; no sound is played for the second slot.
    /// </summary>
    [Preserve]
    public static void SecondaryRoleSecondRemainingUsesChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var player = changed.Behaviour;
            var playerController = player.PlayerController;

            if (player.IsCurrentlyPlayedOrObserved)
            {
                player.UpdateDescriptionStatusIfNeeded();
            }
        }
        catch (Exception error)
        {
            Plugin.Logger.LogError($"SecondaryRoleSecondRemainingUsesChanged error: {error}");
        }

    }

    /// <summary>
    /// Runs on every client but acts only when the changed player is the one the local camera is
    /// showing.
    /// </summary>
    [Preserve]
    public static void IsWolfPupChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var player = changed.Behaviour;

            var pov = PlayerController.Local.LocalCameraHandler.PovPlayer;
            var playerController = player.PlayerController;

            if (playerController == pov)
            {
                player.UpdatePrimaryRole();

                // When the pup flag clears during a live game (any state but Lobby, Init or Post),
                // the viewer gets the NALES_UI_WOLF_PUP_CAN_TRANSFORM red center message.
                if (!player.IsWolfPup && GameManager.LocalGameState != GameState.EGameState.Pregame && GameManager.LocalGameState != GameState.EGameState.Pregame && GameManager.LocalGameState != GameState.EGameState.End)
                {
                    UIManager.ShowRedCenterMessage("NALES_UI_WOLF_PUP_CAN_TRANSFORM", 0.7f, 4f, null);
                }
            }
        }
        catch (Exception error)
        {
            Plugin.Logger.LogError($"IsWolfPupChanged error: {error}");
        }
    }

    /// <summary>
    /// The role panel is refreshed only for the viewed player. The resurrected component and move
    /// speed are recomputed for the changed player on every client.
    /// </summary>
    [Preserve]
    public static void NewPrimaryRoleChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var player = changed.Behaviour;

            var pov = PlayerController.Local.LocalCameraHandler.PovPlayer;
            var playerController = player.PlayerController;

            if (playerController == pov)
            {
                player.UpdatePrimaryRole();
            }

            playerController.GetComponent<PlayerResurrectedComponent>().UpdateState();

            player.UpdateMoveSpeed();

            // Any change of new primary role makes the server despawn the player's summoned
            // spirit, if one exists.
            if (player.Runner.IsServer)
            {
                if (player.SummonedSpirit != null)
                {
                    player.Runner.Despawn(player.SummonedSpirit.GetComponent<NetworkObject>());
                }
            }

            // When someone becomes a Zombie, the player checked for Voodoo is the camera's POV
            // player, not the changed one. That viewer's description is refreshed.
            if (player.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
            {
                var otherPlayer = PlayerCustomRegistry.GetPlayer(pov.Ref);
                if (otherPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo)
                {
                    otherPlayer.UpdateDescriptionStatusIfNeeded();
                }
            }
        }
        catch (Exception error)
        {
            Plugin.Logger.LogError($"NewPrimaryRoleChanged error: {error}");
        }
    }

    /// <summary>
    /// The role panel, predator and target-arrow components follow the camera POV. The Angel, Ghost
    /// and Specter announcements follow the owning client.
    /// </summary>
    [Preserve]
    public static void PrimaryRolePowerChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var player = changed.Behaviour;

            var pov = PlayerController.Local.LocalCameraHandler.PovPlayer;
            var playerController = player.PlayerController;

            if (playerController.Ref == pov.Ref)
            {
                player.UpdatePrimaryRole();
                player.UpdatePredatorComponent();
                player.UpdateTargetArrowComponent();
            }

            // This uses PlayerController.Local, not the camera POV, so a spectator watching this
            // player gets no announcement or sound.
            if (playerController.Ref == PlayerController.Local.Ref)
            {
                switch (player.PrimaryRolePower)
                {
                    case PlayerPrimaryRolePower.Angel:
                        player.UpdateDescriptionStatusIfNeeded();
                        UIManager.ShowRedCenterMessage("NALES_UI_ANGEL_INFO", 0.5f, 5f, null);
                        AudioManager.Play(
                            "Mayor",
                            AudioManager.MixerTarget.Sfx,
                            0.35f,
                            1f
                        );
                        break;
                    case PlayerPrimaryRolePower.Ghost:
                        player.UpdateDescriptionStatusIfNeeded();
                        UIManager.ShowRedCenterMessage("NALES_UI_GHOST_INFO", 0.5f, 5f, null);
                        AudioManager.Play(
                            "Mayor",
                            AudioManager.MixerTarget.Sfx,
                            0.35f,
                            1f
                        );
                        break;
                    case PlayerPrimaryRolePower.Specter:
                        player.UpdateDescriptionStatusIfNeeded();
                        UIManager.ShowRedCenterMessage("NALES_UI_SPECTER_INFO", 0.5f, 5f, null);
                        AudioManager.Play(
                            "SeerCorrectGuessSound",
                            AudioManager.MixerTarget.Sfx,
                            0.35f,
                            1f
                        );
                        break;
                }

                // Acrobat spot visibility is recomputed on the owning client after any power
                // change, not only the three announced ones.
                AcrobatSpot.UpdateVisibilityForAllSpots();
            }

            // The server keeps a summoned spirit only while the power is Ghost or Specter; any
            // other power despawns it.
            if (player.Runner.IsServer)
            {
                if (player.SummonedSpirit != null)
                {
                    if (player.PrimaryRolePower != PlayerPrimaryRolePower.Ghost && player.PrimaryRolePower != PlayerPrimaryRolePower.Specter)
                    {
                        player.Runner.Despawn(player.SummonedSpirit.GetComponent<NetworkObject>());
                    }
                }
            }

            // Move speed is recomputed on every client, since it can depend on the power.
            player.UpdateMoveSpeed();
        }
        catch (Exception error)
        {
            Plugin.Logger.LogError($"PrimaryRolePowerChanged error: {error}");
        }
    }

    /// <summary>
    /// A secondary role change can alter what others see, so names and visibility are rewritten for
    /// every player, not just the changed one.
    /// </summary>
    [Preserve]
    public static void SecondaryRoleChanged(Changed<PlayerCustom> changed)
    {
        try
        {
            var player = changed.Behaviour;

            var pov = PlayerController.Local.LocalCameraHandler.PovPlayer;
            var playerController = player.PlayerController;

            if (playerController == pov)
            {
                player.UpdatePrimaryRole();
                player.UpdateDescriptionStatusIfNeeded();
                player.UpdateTargetArrowComponent();
            }

            var localPlayer = PlayerCustomRegistry.GetPlayer(PlayerController.Local.Ref);
            // A Medium who is a wolf or Traitor sees secondary roles. Every scoreboard name
            // becomes "Username - translated role", or just the username when the role is None.
            if (localPlayer.SecondaryRole == PlayerSecondaryRole.BothMedium && (localPlayer.PlayerController.Role == PlayerController.PlayerRole.Wolf || localPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Traitor))
            {
                // The private _playerDisplays dictionary and each display's username field are
                // read through Harmony's Traverse by field name, so these strings must match the
                // game's fields.
                var playerDisplays = Traverse.Create(GameManager.Instance.gameUI).Field<Dictionary<PlayerRef, PlayerDisplay>>("_playerDisplays").Value;
                foreach (var item in playerDisplays)
                {
                    var username = Traverse.Create(item.Value).Field<TextMeshProUGUI>("username").Value;
                    var otherPlayer = PlayerCustomRegistry.GetPlayer(item.Key);
                    username.text = otherPlayer.SecondaryRole != PlayerSecondaryRole.None ? $"{otherPlayer.PlayerController.PlayerData.Username} - {TranslationManager.Instance.GetTranslation($"NALES_ROLE_{GetSecondaryRoleString(otherPlayer.SecondaryRole)}")}" : $"{otherPlayer.PlayerController.PlayerData.Username}";
                }
            }

            // Visibility is refreshed for every registered player, because it depends on roles the
            // change may affect.
            foreach (var item in PlayerCustomRegistry.AllPlayers)
            {
                item.UpdateVisibility();
            }

            // The changed player's ImitatorChoicesForToday is cleared, so choices listed under the
            // previous secondary role are dropped.
            player.ImitatorChoicesForToday.Clear();
        }
        catch (Exception error)
        {
            Plugin.Logger.LogError($"SecondaryRoleChanged error: {error}");
        }
    }
}
