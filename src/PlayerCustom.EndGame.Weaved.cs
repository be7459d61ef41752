/*
 * Ends a round through one static RPC whose body runs on every peer. The caller sends the winner's
 * index to the other peers, and each receiving peer then runs the same body locally. The
 * server-authority peer freezes all players, clears their timers, schedules the Ending state and
 * carries out the Mercenary's pending kills. Each player peer decides whether its local player
 * won, builds a colored roles recap, places and shows the end-screen text, resets local role state
 * and records the winner type for the last-game summary. A peer that is both server and player
 * then fills per-player statistics and, when certain player IDs are present, posts session stats
 * and tournament points as JSON.
 */
using Fusion;
using HarmonyLib;
using LycansNewRoles.Stats;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace LycansNewRoles
{
    public unsafe partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// winnerIndex is the registry index of the player whose role decides the outcome. Every
        /// win test, recap choice, statistic and point rule below compares against that index or
        /// against that player's roles.
        /// </summary>
        [Rpc]
        public static unsafe void Rpc_End_Game(NetworkRunner runner, int winnerIndex)
        {
            // A single try covers sending, server work and UI, so any exception is only logged.
            // The steps that ran before the throw keep their effect on this peer, and the steps
            // after it do not run.
            try
            {
                // A true flag means this call is the local delivery of an RPC received from
                // another peer. The flag is reset and nothing is re-sent. Otherwise the call came
                // from local code, so it is serialized and broadcast before the shared body runs
                // here too.
                if (NetworkBehaviourUtils.InvokeRpc)
                {
                    NetworkBehaviourUtils.InvokeRpc = false;
                }
                else
                {
                    // A local call needs a runner to send through. Without one it throws, and the
                    // outer catch only logs it.
                    if (runner == null)
                    {
                        throw new ArgumentNullException("runner");
                    }

                    // During resimulated ticks the call returns without sending or running the
                    // body, so the end-of-round effects are not replayed for the same tick.
                    if (runner.Stage == SimulationStages.Resimulate)
                    {
                        return;
                    }


                    // With no active connections nothing is sent, but the body below still runs on
                    // this peer.
                    if (runner.HasAnyActiveConnections())
                    {
                        // The 12-byte payload must hold both the RPC header written next and the
                        // 4-byte winner index that follows it.
                        int size = 3 * 4;
                        SimulationMessage* msg = SimulationMessage.Allocate(runner.Simulation, size);

                        byte* data = SimulationMessage.GetData(msg);
                        // The header identifies the method by its full signature string. That
                        // string must match the declaration exactly, or the lookup throws and the
                        // round does not end.
                        int offset = RpcHeader.Write(RpcHeader.Create(NetworkBehaviourUtils.GetRpcStaticIndexOrThrow("System.Void LycansNewRoles.PlayerCustom::Rpc_End_Game(Fusion.NetworkRunner,System.Int32)")), data);

                        *(int*)(data + offset) = winnerIndex;
                        offset += 4;
                        // Offset is set in bits, hence the byte count written so far times 8.
                        msg->Offset = offset * 8;
                        // The message is marked static because the method is static and bound to
                        // no network object.
                        msg->SetStatic();
                        runner.SendRpc(msg);
                    }
                }

                // This player is read in every branch below without a null check, so winnerIndex
                // must name a registered player.
                PlayerCustom winnerPlayerCustom = PlayerCustomRegistry.GetPlayer(winnerIndex);

                // STATE AUTHORITY EXECUTION
                if (runner.IsServer)
                {
                    // Marking the game finished and stopping the lighting transition happen before
                    // the state change below, which is scheduled with a delay argument of 5 rather
                    // than applied at once.
                    GameManager.Instance.IsFinished = true;
                    GameManager.LightingManager.IsTransition = false;
                    // Every player is frozen and their action, cooldown and trap-disarm timers are
                    // cleared, so no role action completes after the round is decided.
                    foreach (PlayerCustom player in PlayerCustomRegistry.AllPlayers)
                    {
                        player.PlayerController.CanMove = false;
                        if (player != null)
                        {
                            player.PrimaryRoleActionTimer = TickTimer.None;
                            player.PrimaryRolePowerCooldownTimer = TickTimer.None;
                            player.SecondaryRolePowerCooldownTimer = TickTimer.None;
                            player.TrapDisarmTimer = TickTimer.None;

                            // A player still marked as dying is cleared, so that pending death
                            // does not resolve once the round is over.
                            if (player.Dying)
                            {
                                player.Dying = false;
                            }
                        }
                    }

                    GameManager.State.Server_DelaySetState(GameState.EGameState.Ending, 5);

                    // When the Mercenary wins, each target already hit and still alive is killed,
                    // credited to the winner, and gets effect 11 on every peer. Targets that are
                    // already dead are skipped.
                    if (winnerPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Mercenary)
                    {
                        foreach (PlayerRef playerRef in winnerPlayerCustom.MercenaryTargetsAlreadyHit)
                        {
                            PlayerController playerController = PlayerRegistry.GetPlayer(playerRef);

                            if (!playerController.IsDead)
                            {
                                playerController.Rpc_Kill(winnerPlayerCustom.Ref);
                                PlayerCustom.Rpc_Effect_On_Player(runner, playerController.Index, 11);
                            }
                        }
                    }
                }

                // Client player specific UI codebehind
                if (runner.IsPlayer)
                {
                    // Single-holder roles come back as one player or null, and the null checks in
                    // the recap below rely on that. Agents and lovers can be several players, so
                    // they are collected as lists.
                    PlayerCustom villageIdiot = PlayerCustomRegistry.GetSpecificNewPrimaryRole(PlayerNewPrimaryRole.VillageIdiot);
                    List<PlayerCustom> agents = PlayerCustomRegistry.Where(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Agent).ToList();
                    PlayerCustom spy = PlayerCustomRegistry.GetSpecificNewPrimaryRole(PlayerNewPrimaryRole.Spy);
                    PlayerCustom scientist = PlayerCustomRegistry.GetSpecificNewPrimaryRole(PlayerNewPrimaryRole.Scientist);
                    List<PlayerCustom> lovers = PlayerCustomRegistry.Where(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Lover).ToList();
                    PlayerCustom beast = PlayerCustomRegistry.GetSpecificNewPrimaryRole(PlayerNewPrimaryRole.Beast);
                    PlayerCustom mercenary = PlayerCustomRegistry.GetSpecificNewPrimaryRole(PlayerNewPrimaryRole.Mercenary);
                    PlayerCustom voodoo = PlayerCustomRegistry.GetSpecificNewPrimaryRole(PlayerNewPrimaryRole.Voodoo);
                    PlayerCustom kidnapper = PlayerCustomRegistry.GetSpecificNewPrimaryRole(PlayerNewPrimaryRole.Kidnapper);
                    PlayerCustom cultist = PlayerCustomRegistry.GetSpecificNewPrimaryRole(PlayerNewPrimaryRole.Cultist);
                    // Avatar and Mole are looked up by primary role power rather than by new
                    // primary role.
                    PlayerCustom avatar = PlayerCustomRegistry.GetSpecificPrimaryRolePower(PlayerPrimaryRolePower.Avatar);
                    PlayerCustom mole = PlayerCustomRegistry.GetSpecificPrimaryRolePower(PlayerPrimaryRolePower.Mole);
                    PlayerController winningPlayerController = winnerPlayerCustom.PlayerController;
                    // The local player's role and index are compared against the winner's to
                    // decide which screen this peer shows.
                    PlayerCustom localPlayerCustom = PlayerCustomRegistry.GetPlayer(PlayerController.Local.Ref);
                    PlayerController localPlayerController = localPlayerCustom.PlayerController;
                    // isLocalWinner stays false unless a branch below sets it, so a peer whose
                    // player matches no rule sees the defeat screen.
                    bool isLocalWinner = false;
                    string transition;
                    // These arguments fill the localized transition string: the winner's name, or
                    // both lovers' names.
                    List<object> transitionArgument = new List<object>();
                    // iRowTotal counts the recap lines and later sets how far the title is raised
                    // above the recap.
                    int iRowTotal = 0;
                    string wolvesRecap = "";

                    // A triggered Voodoo overrides the normal per-role outcome. Either the Voodoo
                    // side wins, or every player who is neither Voodoo nor Zombie wins together.
                    if ((bool)VoodooManager.Instance.VoodooTriggered)
                    {
                        if (winnerPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo)
                        {
                            isLocalWinner = localPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo || localPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Zombie;
                            transition = "ZENLERA_UI_VOODOO_WIN";
                            transitionArgument.Add(winningPlayerController.PlayerData.Username);
                        }
                        else
                        {
                            transition = "ZENLERA_UI_LIVING_WIN";
                            isLocalWinner = localPlayerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Voodoo && localPlayerCustom.NewPrimaryRole != PlayerNewPrimaryRole.Zombie;
                        }
                    }
                    else
                    {
                        // Without a Voodoo trigger, the winner's new primary role picks the title
                        // key and decides who counts as a winner locally.
                        switch (winnerPlayerCustom.NewPrimaryRole)
                        {
                            case PlayerNewPrimaryRole.None:
                                // A winner with no new role stands for a team win, and the
                                // winner's base role chooses between wolves and villagers.
                                if (winningPlayerController.Role == PlayerController.PlayerRole.Wolf)
                                {
                                    transition = $"UI_WOLVES_WIN";
                                    // On a wolf win, the local player wins only as a wolf with no
                                    // new role, or as a Traitor whatever their base role.
                                    isLocalWinner = localPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.None && localPlayerController.Role == PlayerController.PlayerRole.Wolf;
                                    if(localPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Traitor)
                                    {
                                        isLocalWinner = true;
                                    }
                                }
                                else
                                {
                                    transition = $"UI_VILLAGERS_WIN";
                                    // On a villager win, the local player wins only as a non-wolf
                                    // with no new role. Any player holding a new role sees defeat.
                                    isLocalWinner = localPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.None && localPlayerController.Role != PlayerController.PlayerRole.Wolf;
                                }
                                break;
                            case PlayerNewPrimaryRole.VillageIdiot:
                                // For solo roles only the winner's own peer sees victory. For
                                // example, if winnerIndex is 3, the peer whose local index is 3
                                // wins and every other peer loses.
                                isLocalWinner = localPlayerCustom.Index == winnerIndex;
                                transition = $"ZENLERA_UI_VILLAGE_IDIOT_WIN";
                                transitionArgument.Add(winningPlayerController.PlayerData.Username);
                                break;
                            case PlayerNewPrimaryRole.Agent:
                                isLocalWinner = localPlayerCustom.Index == winnerIndex;
                                transition = $"ZENLERA_UI_AGENT_WIN";
                                transitionArgument.Add(winningPlayerController.PlayerData.Username);
                                break;
                            case PlayerNewPrimaryRole.Spy:
                                isLocalWinner = localPlayerCustom.Index == winnerIndex;
                                transition = $"ZENLERA_UI_SPY_WIN";
                                transitionArgument.Add(winningPlayerController.PlayerData.Username);
                                break;
                            case PlayerNewPrimaryRole.Scientist:
                                isLocalWinner = localPlayerCustom.Index == winnerIndex;
                                transition = $"ZENLERA_UI_SCIENTIST_WIN";
                                transitionArgument.Add(winningPlayerController.PlayerData.Username);
                                break;
                            case PlayerNewPrimaryRole.Lover:
                                // Every Lover wins together. The title takes the first two entries
                                // of the lovers list, so this branch expects at least two players
                                // holding the Lover role.
                                isLocalWinner = localPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Lover;
                                transition = $"ZENLERA_UI_LOVERS_WIN";
                                transitionArgument.Add(lovers[0].PlayerController.PlayerData.Username);
                                transitionArgument.Add(lovers[1].PlayerController.PlayerData.Username);
                                break;
                            case PlayerNewPrimaryRole.Beast:
                                isLocalWinner = localPlayerCustom.Index == winnerIndex;
                                transition = $"ZENLERA_UI_BEAST_WIN";
                                transitionArgument.Add(winningPlayerController.PlayerData.Username);
                                break;
                            case PlayerNewPrimaryRole.Voodoo:
                                // Both the Voodoo and the Zombies count as winners.
                                isLocalWinner = localPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo || localPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Zombie;
                                transition = "ZENLERA_UI_VOODOO_WIN";
                                transitionArgument.Add(winningPlayerController.PlayerData.Username);
                                break;
                            case PlayerNewPrimaryRole.Mercenary:
                                // Any player holding the Mercenary role wins, not only the player
                                // at winnerIndex.
                                isLocalWinner = localPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Mercenary;
                                transition = $"ZENLERA_UI_MERCENARY_WIN";
                                transitionArgument.Add(winningPlayerController.PlayerData.Username);
                                break;
                            case PlayerNewPrimaryRole.Kidnapper:
                                isLocalWinner = localPlayerCustom.Index == winnerIndex;
                                transition = $"ZENLERA_UI_KIDNAPPER_WIN";
                                transitionArgument.Add(winningPlayerController.PlayerData.Username);
                                break;
                            case PlayerNewPrimaryRole.Cultist:
                                isLocalWinner = localPlayerCustom.Index == winnerIndex;
                                transition = $"ZENLERA_UI_CULTIST_WIN";
                                transitionArgument.Add(winningPlayerController.PlayerData.Username);
                                break;
                            // A winner whose role has no case here, Traitor and Zombie included,
                            // is logged, and the title key is left empty.
                            default:
                                Plugin.Logger.LogError("Incorrect winning player role: " + winnerPlayerCustom.NewPrimaryRole.ToString());
                                transition = "";
                                break;
                        }
                    }

                    // The color follows the local result, not the winning side. Winners see the
                    // villager color and losers see the wolf color.
                    Color transitionColor = isLocalWinner ? GameUI.VillagerColor : GameUI.WolfColor;
                    string transitionSfx = isLocalWinner ? "VICTORY" : "DEFEAT";

                    // WOLVES RECAP
                    PlayerCustom onlyRealLover = PlayerCustomRegistry.AllPlayers.FirstOrDefault(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Lover && o.PlayerController.Role == PlayerController.PlayerRole.Wolf);
                    // The refs of the wolf-side Lover and of the Mole holder, or PlayerRef.None
                    // when absent, are passed to the wolves list builder with the line below.
                    PlayerRef onlyRealLoverRef = onlyRealLover != null ? onlyRealLover.Ref : PlayerRef.None;
                    PlayerRef moleRef = mole != null ? mole.Ref : PlayerRef.None;
                    // The wolves line is always added first, so the recap never has fewer than one
                    // row.
                    wolvesRecap += "<color=#" + ColorUtility.ToHtmlStringRGB(NewPrimaryRoleWolfRoleColor) + ">" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_WOLVES") + UpdateRoleUtility.ListWolvesAsString(new List<PlayerRef>() { onlyRealLoverRef, moleRef }) + "</color>";
                    iRowTotal += 1;

                    // The Traitors line appears only when at least one player holds the Traitor
                    // role. It lists all of them.
                    if (PlayerCustomRegistry.CountWhere(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Traitor) > 0)
                    {
                        List<PlayerCustom> traitors = PlayerCustomRegistry.Where(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Traitor).ToList();
                        wolvesRecap += Environment.NewLine + "<color=#" + ColorUtility.ToHtmlStringRGB(NewPrimaryRoleTraitorColor) + ">" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_TRAITORS") + UpdateRoleUtility.ListPlayersAsString(traitors.Select(o => PlayerRegistry.GetPlayer(o.Ref)).ToList()) + "</color>";
                        iRowTotal += 1;

                    }

                    // CITIZENS RECAP
                    if (villageIdiot != null)
                    {
                        // Each single-holder role adds one line in its own color when present.
                        // Every line starts with a newline because the wolves line always comes
                        // first.
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleVillageIdiotColor)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_VILLAGE_IDIOT")}{villageIdiot.PlayerController.PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    // All Agents share one line.
                    if (agents.Any())
                    {
                        wolvesRecap += Environment.NewLine + "<color=#" + ColorUtility.ToHtmlStringRGB(NewPrimaryRoleAgentColor) + ">" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_AGENTS") + UpdateRoleUtility.ListPlayersAsString(agents.Select(o => o.PlayerController).ToList()) + "</color>";
                        iRowTotal += 1;
                    }

                    if (spy != null)
                    {
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleSpyColor)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_SPY")}{spy.PlayerController.PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    if (scientist != null)
                    {
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleScientistColor)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_SCIENTIST")}{scientist.PlayerController.PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    // Only the first two lovers are named, and the line is skipped unless at least
                    // two exist.
                    if (lovers.Count >= 2)
                    {
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleLoverColor)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_LOVERS")}{lovers[0].PlayerController.PlayerData.Username} & {PlayerRegistry.GetPlayer(lovers[1].Ref).PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    if (beast != null)
                    {
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleBeastColor)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_BEAST")}{beast.PlayerController.PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    if (mercenary != null)
                    {
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleMercenaryColor)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_MERCENARY")}{mercenary.PlayerController.PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    if (voodoo != null)
                    {
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleVoodooColor)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_VOODOO")}{voodoo.PlayerController.PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    if (kidnapper != null)
                    {
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleKidnapperColor)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_KIDNAPPER")}{kidnapper.PlayerController.PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    if (cultist != null)
                    {
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleCultistColor)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_CULTIST")}{cultist.PlayerController.PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    // Elite-villager powers are listed only for players who are not wolves. The
                    // check uses the power each player started with, not the power held now.
                    IEnumerable<PlayerCustom> allPowerVillagersPlayerRolesForRecap = PlayerCustomRegistry.Where(o => IsPrimaryRolePowerForEliteVillagers(o.InitialPower) && o.PlayerController.Role != PlayerController.PlayerRole.Wolf);
                    foreach (PlayerCustom player in allPowerVillagersPlayerRolesForRecap)
                    {
                        // The translation key is built by appending the power's string to a fixed
                        // prefix, so every qualifying power needs a matching recap key.
                        string roleString = $"{Environment.NewLine}<color=#{ColorUtility.ToHtmlStringRGB(GetPrimaryRolePowerColor(player.InitialPower))}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_" + GetPrimaryRolePowerString(player.InitialPower))}{player.PlayerController.PlayerData.Username}</color>";
                        wolvesRecap += roleString;
                        iRowTotal += 1;
                    }

                    // Avatar and Mole lines use a fixed cyan color instead of a role color.
                    if (avatar != null)
                    {
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(Color.cyan)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_AVATAR")}{avatar.PlayerController.PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    if (mole != null)
                    {
                        wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(Color.cyan)}>{TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_MOLE")}{mole.PlayerController.PlayerData.Username}</color>";
                        iRowTotal += 1;
                    }

                    // The victory or defeat sound plays on the SFX mixer before the screen is
                    // updated.
                    AudioManager.Play(transitionSfx, AudioManager.MixerTarget.Sfx, 0.5f, 1f);

                    {
                        // These text objects are private fields of the game UI, read by name
                        // through reflection. If a field name stops matching, the lookups fail and
                        // the next access throws into the outer catch.
                        LocalizeStringEvent transition2 = Traverse.Create(GameManager.Instance.gameUI).Field("transition").GetValue<LocalizeStringEvent>();
                        TextMeshProUGUI transitionText = Traverse.Create(GameManager.Instance.gameUI).Field("transitionText").GetValue<TextMeshProUGUI>();
                        TextMeshProUGUI wolvesRecapText = Traverse.Create(GameManager.Instance.gameUI).Field("wolvesRecap").GetValue<TextMeshProUGUI>();

                        // Move the transition text
                        transition2.StringReference.Arguments = transitionArgument;
                        // The title is raised above the recap by 24 units per row minus 16, never
                        // below zero. For example, 1 row gives 8 and 5 rows give 104, so a longer
                        // recap pushes the title higher.
                        int extraHeight = Mathf.Max(0, iRowTotal * 24 - 16);
                        // The title keeps the recap text's x and z and gets its y plus the extra
                        // height, so it sits just above the recap block.
                        Vector3 newPositionTransition = new Vector3(wolvesRecapText.transform.position.x, wolvesRecapText.transform.position.y + extraHeight, wolvesRecapText.transform.position.z);
                        transitionText.transform.position = newPositionTransition;

                        // A pending WaitThenHideOverlay coroutine is stopped so it cannot hide the
                        // end screen that is about to show.
                        GameManager.Instance.gameUI.StopCoroutine("WaitThenHideOverlay");
                        // The title is set after its arguments were bound and its position moved,
                        // so it renders in place with the winner's name filled in.
                        GameManager.Instance.gameUI.UpdateTransitionText(transition, transitionColor);
                        // Rich text must be on for the <color> tags in the recap to render as
                        // colors instead of literal text.
                        wolvesRecapText.richText = true;
                        GameManager.Instance.gameUI.UpdateWolvesRecap(wolvesRecap);
                        GameManager.Instance.gameUI.ShowWolvesRecap(true);

                        // The fade is started last, once the title and recap are filled.
                        GameManager.Instance.gameUI.StartFade(true);

                        {
                            // Each player display's username label is read by reflection from the
                            // UI's private dictionary of displays.
                            Dictionary<PlayerRef, PlayerDisplay> _playerDisplays = Traverse.Create(GameManager.Instance.gameUI).Field("_playerDisplays").GetValue<Dictionary<PlayerRef, PlayerDisplay>>();

                            var query = _playerDisplays;
                            foreach (KeyValuePair<PlayerRef, PlayerDisplay> keyValuePair in query)
                            {
                                TextMeshProUGUI displayHelperText = Traverse.Create(keyValuePair.Value).Field("username").GetValue<TextMeshProUGUI>();

                                PlayerController displayConroller = PlayerRegistry.GetPlayer(keyValuePair.Key);
                                // Displays whose player is missing or has invalid data are left
                                // unchanged.
                                if (displayConroller != null && displayConroller.PlayerData.IsValid)
                                {
                                    displayHelperText.text = displayConroller.PlayerData.Username.ToString();
                                    // Every valid label is rewritten with the username and a fixed
                                    // color with alpha 0.6.
                                    displayHelperText.color = new Color(255, 255, 255, 0.6f);
                                }
                            }
                        }
                    }

                    // The local player's per-round lists are cleared so nothing carries into the
                    // next round.
                    Local.PrimaryRolePowerPlayersList.Clear();
                    Local.DetectiveIntelList.Clear();
                    Local.MercenaryTargetsAlreadyHit.Clear();
                    UIManager.HideAllExtraUI();
                    // The kidnapped flag is cleared on every player, not only the local one.
                    foreach (PlayerCustom player in PlayerCustomRegistry.AllPlayers)
                    {
                        player.Kidnapped = false;
                    }

                    // Sends event 0 through the custom game manager's RPC.
                    GameManagerCustom.Rpc_New_Event(runner, 0);

                    // The summary follows the same precedence as the title: a triggered Voodoo is
                    // checked first, and the winner's role decides otherwise.
                    if ((bool)VoodooManager.Instance.VoodooTriggered)
                    {
                        if (winnerPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo)
                        {
                            UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.OtherSoloRole, winnerPlayerCustom.Ref);
                        }
                        else
                        {
                            UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.Survivors, PlayerRef.None);
                        }
                    }
                    else
                    {
                        switch (winnerPlayerCustom.NewPrimaryRole)
                        {
                            // A Traitor winner is recorded as a wolves win, unlike the title
                            // switch above, where Traitor takes the default branch.
                            case PlayerNewPrimaryRole.Traitor:
                                UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.Wolves, PlayerRef.None);
                                break;
                            case PlayerNewPrimaryRole.Lover:
                                UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.Lovers, PlayerRef.None);
                                break;
                            case PlayerNewPrimaryRole.None:
                                if (winnerPlayerCustom.PlayerController.Role == PlayerController.PlayerRole.Wolf)
                                {
                                    UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.Wolves, PlayerRef.None);
                                }
                                else
                                {
                                    UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.Villagers, PlayerRef.None);
                                }
                                break;
                            // Every other role is recorded as a solo win with the winner's ref,
                            // Zombie included.
                            default:
                                UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.OtherSoloRole, winnerPlayerCustom.Ref);
                                break;
                        }
                    }

           
                    // Sending StatsSingleGame to API at the end of the game, for statistics purpose
                    if (runner.IsServer)
                    {
                        // Statistics run only on a peer that is both player and server, because
                        // this block sits inside the player branch. A failure here is logged
                        // separately, after the screen has already been shown.
                        try
                        {
                            // End time and timing are stamped at the moment the round ends, before
                            // players' stats are filled.
                            SessionStats.Stats.CurrentGame.EndDate = LycansUtility.GetFormattedCurrentDateTimeUtc;
                            // Harvest counts the base game score plus the loot collected through
                            // the custom manager.
                            SessionStats.Stats.CurrentGame.HarvestDone = (GameManager.Instance.Score + GameManagerCustom.Instance.CollectedLoot);
                            SessionStats.Stats.CurrentGame.EndTiming = GameStats.GetCurrentTiming();

                            // Each player's stats object is finalized here, before the whole
                            // session is serialized below.
                            foreach (PlayerCustom player in PlayerCustomRegistry.AllPlayers)
                            {
                                // OnTalkingChanged(false) is called for every player before
                                // serialization.
                                player.Stats.OnTalkingChanged(false);

                                // Hats
                                int childCount = player.PlayerController.hats.transform.childCount;
                                // The name of the last active hat child wins. If no hat is active,
                                // Hat keeps whatever value it had before.
                                for (int i = 0; i < childCount; i++)
                                {
                                    Transform child = player.PlayerController.hats.transform.GetChild(i);
                                    if (child.gameObject.activeSelf)
                                        player.Stats.Hat = child.gameObject.name;
                                }
                                player.Stats.SkinIndex = player.SkinIndex;
                                player.Stats.SkinColorIndex = player.SkinColorIndex;

                                // Victory here mirrors the title logic, but a winner role with no
                                // case, such as Zombie, leaves each player's Victorious value
                                // unchanged.
                                switch (winnerPlayerCustom.NewPrimaryRole)
                                {
                                    // For these solo roles only the player at winnerIndex is
                                    // marked victorious.
                                    case PlayerNewPrimaryRole.VillageIdiot:
                                    case PlayerNewPrimaryRole.Agent:
                                    case PlayerNewPrimaryRole.Spy:
                                    case PlayerNewPrimaryRole.Scientist:
                                    case PlayerNewPrimaryRole.Beast:
                                    case PlayerNewPrimaryRole.Mercenary:
                                    case PlayerNewPrimaryRole.Kidnapper:
                                    case PlayerNewPrimaryRole.Cultist:
                                        player.Stats.Victorious = player.Index == winnerIndex;
                                        break;
                                    // Voodoo wins count for the Voodoo and every Zombie.
                                    case PlayerNewPrimaryRole.Voodoo:
                                        player.Stats.Victorious = player.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo || player.NewPrimaryRole == PlayerNewPrimaryRole.Zombie;
                                        break;
                                    case PlayerNewPrimaryRole.Lover:
                                        player.Stats.Victorious = player.NewPrimaryRole == PlayerNewPrimaryRole.Lover;
                                        break;
                                    // A Traitor winner makes every wolf and every Traitor
                                    // victorious.
                                    case PlayerNewPrimaryRole.Traitor:
                                        player.Stats.Victorious = player.PlayerController.Role == PlayerController.PlayerRole.Wolf || player.NewPrimaryRole == PlayerNewPrimaryRole.Traitor;
                                        break;
                                    case PlayerNewPrimaryRole.None:
                                        if (winningPlayerController.Role == PlayerController.PlayerRole.Wolf)
                                        {
                                            // Unlike the title test, a wolf holding any new role
                                            // except Lover counts as a winner here, and Traitors
                                            // count as well.
                                            player.Stats.Victorious = (player.PlayerController.Role == PlayerController.PlayerRole.Wolf && player.NewPrimaryRole != PlayerNewPrimaryRole.Lover) || player.NewPrimaryRole == PlayerNewPrimaryRole.Traitor;
                                        }
                                        else
                                        {
                                            // On a villager win, only non-wolves with no new role
                                            // are victorious.
                                            player.Stats.Victorious = player.PlayerController.Role != PlayerController.PlayerRole.Wolf && player.NewPrimaryRole == PlayerNewPrimaryRole.None;
                                        }
                                        break;
                                }
                            }

                            // The full session stats are logged as JSON, whether or not they are
                            // uploaded.
                            Plugin.Logger.LogInfo("Session stats: " + JsonConvert.SerializeObject(SessionStats.Stats));
                            // The session upload happens when any of the first three listed IDs is
                            // present. It also happens when the fourth is present, no player ref
                            // is 1000 or more, and at least 8 players are registered.
                            if (
                                PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000001")
                                || PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000002")
                                || PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000003")
                                || (PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000004") && !PlayerRegistry.Any(o => ((int)o.Ref) >= 1000) && PlayerCustomRegistry.Count >= 8)
                                )
                            {
                                HttpClient client = new HttpClient();
                                StringContent jsonContent2 = new StringContent(JsonConvert.SerializeObject(SessionStats.Stats));
                                // The post is not awaited. The method goes on without waiting for
                                // the reply, and a failed request surfaces on the returned task
                                // rather than in this catch.
                                client.PostAsync("https://stats.example/", jsonContent2).ContinueWith(_ => client.Dispose());
                            }

                            // The tournament upload needs one of the first three IDs only. The
                            // fourth ID and the player-count rule do not apply here.
                            if (
                                PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000001")
                                || PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000002")
                                || PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000003")
                                )
                            {
                                TournamentStats stats = new TournamentStats()
                                {
                                    Players = new List<TournamentStatsPlayer>(),
                                    Key = "<TOURNAMENT_KEY>",
                                    Type = "TournamentStats"
                                };
                                // Each registered player gets exactly one entry, named by
                                // username, with points from the rules below.
                                foreach (PlayerCustom otherPlayer in PlayerCustomRegistry.AllPlayers)
                                {
                                    // Points start at 0, and that value is kept when the winner's
                                    // role has no case, Traitor included.
                                    int points = 0;

                                    switch (winnerPlayerCustom.NewPrimaryRole)
                                    {
                                        // On a team win, winners score 4 alive or 3 dead, and
                                        // everyone else scores 1 alive or 0 dead. For example, on
                                        // a villager win a living plain villager gets 4 and a
                                        // living wolf gets 1.
                                        case PlayerNewPrimaryRole.None:
                                            if (winningPlayerController.Role == PlayerController.PlayerRole.Wolf)
                                            {
                                                // On a wolf win, wolves with no new role and
                                                // Traitors of any base role count as winners.
                                                if (otherPlayer.PlayerController.Role == PlayerController.PlayerRole.Wolf && otherPlayer.NewPrimaryRole == PlayerNewPrimaryRole.None)
                                                {
                                                    points = otherPlayer.PlayerController.IsDead ? 3 : 4;
                                                }
                                                else if (otherPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Traitor)
                                                {
                                                    points = otherPlayer.PlayerController.IsDead ? 3 : 4;
                                                }
                                                else
                                                {
                                                    // A wolf-side Lover on a wolf win scores only the
                                                    // survival point.
                                                    points = otherPlayer.PlayerController.IsDead ? 0 : 1;
                                                }
                                            }
                                            else
                                            {
                                                // On a villager win, only non-wolves with no new
                                                // role get winner points.
                                                if (otherPlayer.NewPrimaryRole == PlayerNewPrimaryRole.None && otherPlayer.PlayerController.Role != PlayerController.PlayerRole.Wolf)
                                                {
                                                    points = otherPlayer.PlayerController.IsDead ? 3 : 4;
                                                }
                                                else
                                                {
                                                    points = otherPlayer.PlayerController.IsDead ? 0 : 1;
                                                }
                                            }
                                            break;
                                        case PlayerNewPrimaryRole.VillageIdiot:
                                        case PlayerNewPrimaryRole.Agent:
                                        case PlayerNewPrimaryRole.Spy:
                                        case PlayerNewPrimaryRole.Scientist:
                                        case PlayerNewPrimaryRole.Lover:
                                        case PlayerNewPrimaryRole.Beast:
                                        case PlayerNewPrimaryRole.Mercenary:
                                        case PlayerNewPrimaryRole.Kidnapper:
                                        case PlayerNewPrimaryRole.Cultist:
                                            // The solo winner gets 5 whether alive or dead. Every
                                            // other player gets 1 if alive and 0 if dead,
                                            // including the second Lover when Lovers win.
                                            if (winnerPlayerCustom.Ref == otherPlayer.Ref)
                                            {
                                                points = 5;
                                            }
                                            else
                                            {
                                                points = otherPlayer.PlayerController.IsDead ? 0 : 1;
                                            }
                                            break;
                                        case PlayerNewPrimaryRole.Voodoo:
                                            // On a Voodoo win, Zombies get a flat 2 whatever their
                                            // survival, the Voodoo winner gets 5, and the rest
                                            // score survival only.
                                            if (otherPlayer.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
                                            {
                                                points = 2;
                                            }
                                            else if (winnerPlayerCustom.Ref == otherPlayer.Ref)
                                            {
                                                points = 5;
                                            }
                                            else
                                            {
                                                points = otherPlayer.PlayerController.IsDead ? 0 : 1;
                                            }
                                            break;
                                        // An unhandled winner role is logged, and every player
                                        // keeps 0 points.
                                        default:
                                            Plugin.Logger.LogError("Incorrect winning player role: " + winnerPlayerCustom.NewPrimaryRole.ToString());
                                            break;
                                    }

                                    // Names come from usernames, so players sharing a username
                                    // produce entries that cannot be told apart.
                                    stats.Players.Add(
                                        new TournamentStatsPlayer()
                                        {
                                            Name = otherPlayer.PlayerController.PlayerData.Username.ToString(),
                                            Points = points
                                        }
                                        );
                                }

                                HttpClient tournamentClient = new HttpClient();
                                StringContent tournamentContent = new StringContent(JsonConvert.SerializeObject(stats));
                                // This post is also fire-and-forget, with the same unawaited
                                // behavior as the session upload.
                                tournamentClient.PostAsync("https://stats.example/", tournamentContent).ContinueWith(_ => tournamentClient.Dispose());
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors in statistics are logged here and do not reach the outer
                            // catch. By this point the end screen and summary have already been
                            // updated.
                            Plugin.Logger.LogError("End Game stats error: " + e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception is logged, and the rest of the method stops on this peer
                // only. Whether the RPC was already sent depends on where the throw happened.
                Plugin.Logger.LogError("Rpc_End_Game error: " + e);
            }
        }
    }
}
