/*
 * Ends a round on every peer through the static RPC Rpc_End_Game, which receives the winner's
 * index. On the server it freezes all players, clears their role timers, schedules the End state
 * after a 5 second delay and, when a Mercenary wins, kills the targets it already hit that are
 * still alive. On player peers it decides whether the local player won, picks a translation key
 * and name arguments for the title, and builds a colored rich-text recap with one line per special
 * role present. It then positions and shows the end overlay, resets local role state and records
 * the winner on the last-game summary panel. A peer that is both server and player also fills
 * session stats, logs them and may post them, with a per-player points table, to the configured
 * stats server; the rest of the game UI reaches these values only through private fields read by
 * name.
 */
using Fusion;
using HarmonyLib;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using TMPro;
using UnityEngine;
using static PlayerController;
using static LycansNewRoles.GameManagerCustom;
using Random = UnityEngine.Random;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Fusion static RPC: the runner argument tells each peer which of the branches below
        /// applies to it, and the whole body is wrapped so any exception is logged instead of
        /// propagated.
        /// </summary>
        [Rpc]
        public static void Rpc_End_Game(NetworkRunner runner, int winnerIndex)
        {
            try
            {
                {
                    // The winner is resolved once and its NewPrimaryRole drives every outcome
                    // decision below, on both server and player branches.
                    PlayerCustom winnerPlayerCustom = PlayerCustomRegistry.GetPlayer(winnerIndex);

                    // Authoritative state changes happen only on the server; clients receive them
                    // through networked properties.
                    if (runner.IsServer == true)
                    {
                        // Marks the game as over and clears the lighting transition flag before
                        // the end delay starts.
                        GameManager.Instance.IsFinished = true;
                        GameManager.LightingManager.IsTransition = false;

                        // Every player is frozen and its role timers are reset, so no power,
                        // cooldown or trap disarm runs during the delay before the End state.
                        PlayerRegistry.ForEach(pObj =>
                        {
                            pObj.CanMove = false;

                            PlayerCustom playerCustom = PlayerCustomRegistry.GetPlayer(pObj.Ref);
                            if (playerCustom != null)
                            {
                                // TickTimer.None is Fusion's stopped timer, so any expiry checks
                                // on these timers stay false afterwards.
                                playerCustom.PrimaryRoleActionTimer = TickTimer.None;
                                playerCustom.PrimaryRolePowerCooldownTimer = TickTimer.None;
                                playerCustom.SecondaryRolePowerCooldownTimer = TickTimer.None;
                                playerCustom.TrapDisarmTimer = TickTimer.None;

                                // A player caught mid-death is taken out of the Dying state so it
                                // is not resolved after the game has ended.
                                if (playerCustom.Dying == true)
                                    playerCustom.Dying = false;
                            }
                        });

                        // The End state is applied 5 seconds later, which leaves time for the
                        // victory or defeat overlay built below.
                        GameManager.State.Server_DelaySetState(GameState.EGameState.End, 5F);

                        // Mercenary hunting specifics
                        if (winnerPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Mercenary)
                        {
                            // For a winning Mercenary, each target it already hit dies now,
                            // credited to the Mercenary, and plays the Break effect through
                            // Rpc_Effect_On_Player.
                            foreach (PlayerRef pRef in winnerPlayerCustom.MercenaryTargetsAlreadyHit)
                            {
                                PlayerController player = PlayerRegistry.GetPlayer(pRef);

                                // Targets that are already dead are skipped, so a player is not
                                // killed twice.
                                if (!player.IsDead)
                                {
                                    player.Rpc_Kill(winnerPlayerCustom.Ref);
                                    Rpc_Effect_On_Player(runner, player.Index, (int)PlayerSoundEffect.EGamePlayerEffect.Break);
                                }
                            }
                        }
                    }

                    // Players and Spectators section
                    if (runner.IsPlayer == true)
                    {
                        // Single-holder roles are looked up as one player or null, and each null
                        // result simply omits its recap line; Agents and Lovers are gathered as
                        // lists because several players can hold them.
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

                        // Avatar and Mole are primary role powers rather than roles, so they are
                        // found through GetSpecificPrimaryRolePower.
                        PlayerCustom avatar = PlayerCustomRegistry.GetSpecificPrimaryRolePower(PlayerPrimaryRolePower.Avatar);

                        PlayerCustom mole = PlayerCustomRegistry.GetSpecificPrimaryRolePower(PlayerPrimaryRolePower.Mole);

                        PlayerController winnerPlayer = winnerPlayerCustom.PlayerController;
                        // Victory is judged from the local player's point of view, so its
                        // PlayerCustom and controller are fetched here.
                        PlayerCustom playerCustomLocal = PlayerCustomRegistry.GetPlayer(PlayerController.Local.Ref);
                        PlayerController playerLocal = playerCustomLocal.PlayerController;

                        // locallyVictorious chooses the title color and the sound; arguments fills
                        // the name placeholders of the chosen translation key.
                        bool locallyVictorious = false;
                        string translationKey;
                        List<object> arguments = new();

                        // A triggered Voodoo overrides the role switch: either the Voodoo wins
                        // along with every Zombie, or everyone else wins as the living.
                        if (VoodooManager.Instance.VoodooTriggered == true)
                        {
                            if (winnerPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo)
                            {
                                // The Voodoo is the victor
                                locallyVictorious = playerCustomLocal.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo || playerCustomLocal.NewPrimaryRole == PlayerNewPrimaryRole.Zombie;
                                translationKey = "ZENLERA_UI_VOODOO_WIN";

                                arguments.Add(winnerPlayer.PlayerData.Username);
                            }
                            else
                            {
                                // The living are the victors
                                translationKey = "ZENLERA_UI_LIVING_WIN";
                                // Any local player who is neither Voodoo nor Zombie counts as a
                                // winner here, wolves included.
                                locallyVictorious = playerCustomLocal.NewPrimaryRole != PlayerNewPrimaryRole.Voodoo
                                    && playerCustomLocal.NewPrimaryRole != PlayerNewPrimaryRole.Zombie;
                            }
                        }
                        else
                        {
                            // Solo roles win only for the winning player itself; Lover wins for
                            // both lovers, Mercenary for any local Mercenary, and None for the
                            // winner's whole team.
                            switch (winnerPlayerCustom.NewPrimaryRole)
                            {
                                case PlayerNewPrimaryRole.VillageIdiot:
                                    // The local player wins only if it is the winner; for example,
                                    // with winnerIndex 3 only the peer whose local Index is 3 sees
                                    // victory.
                                    locallyVictorious = playerCustomLocal.Index == winnerIndex;
                                    translationKey = "ZENLERA_UI_VILLAGE_IDIOT_WIN";

                                    arguments.Add(winnerPlayer.PlayerData.Username);
                                    break;

                                case PlayerNewPrimaryRole.Agent:
                                    locallyVictorious = playerCustomLocal.Index == winnerIndex;
                                    translationKey = "ZENLERA_UI_AGENT_WIN";

                                    arguments.Add(winnerPlayer.PlayerData.Username);
                                    break;

                                case PlayerNewPrimaryRole.Spy:
                                    locallyVictorious = playerCustomLocal.Index == winnerIndex;
                                    translationKey = "ZENLERA_UI_SPY_WIN";

                                    arguments.Add(winnerPlayer.PlayerData.Username);
                                    break;

                                case PlayerNewPrimaryRole.Scientist:
                                    locallyVictorious = playerCustomLocal.Index == winnerIndex;
                                    translationKey = "ZENLERA_UI_SCIENTIST_WIN";

                                    arguments.Add(winnerPlayer.PlayerData.Username);
                                    break;

                                case PlayerNewPrimaryRole.Lover:
                                    locallyVictorious = playerCustomLocal.NewPrimaryRole == PlayerNewPrimaryRole.Lover;
                                    translationKey = "ZENLERA_UI_LOVERS_WIN";

                                    // The Lovers message names both lovers in list order rather
                                    // than the winner, so it reads from lovers[0] and lovers[1].
                                    arguments.Add(lovers[0].PlayerController.PlayerData.Username);
                                    arguments.Add(lovers[1].PlayerController.PlayerData.Username);
                                    break;

                                case PlayerNewPrimaryRole.Beast:
                                    locallyVictorious = playerCustomLocal.Index == winnerIndex;
                                    translationKey = "ZENLERA_UI_BEAST_WIN";

                                    arguments.Add(winnerPlayer.PlayerData.Username);
                                    break;

                                case PlayerNewPrimaryRole.Voodoo:
                                    locallyVictorious = playerCustomLocal.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo || playerCustomLocal.NewPrimaryRole == PlayerNewPrimaryRole.Zombie;
                                    translationKey = "ZENLERA_UI_VOODOO_WIN";

                                    arguments.Add(winnerPlayer.PlayerData.Username);
                                    break;

                                case PlayerNewPrimaryRole.Mercenary:
                                    locallyVictorious = playerCustomLocal.NewPrimaryRole == PlayerNewPrimaryRole.Mercenary;
                                    translationKey = "ZENLERA_UI_MERCENARY_WIN";

                                    arguments.Add(winnerPlayer.PlayerData.Username);
                                    break;

                                case PlayerNewPrimaryRole.Kidnapper:
                                    locallyVictorious = playerCustomLocal.Index == winnerIndex;
                                    translationKey = "ZENLERA_UI_KIDNAPPER_WIN";

                                    arguments.Add(winnerPlayer.PlayerData.Username);
                                    break;

                                case PlayerNewPrimaryRole.Cultist:
                                    locallyVictorious = playerCustomLocal.Index == winnerIndex;
                                    translationKey = "ZENLERA_UI_CULTIST_WIN";

                                    arguments.Add(winnerPlayer.PlayerData.Username);
                                    break;

                                case PlayerNewPrimaryRole.None:
                                    // A plain winner with the Wolf role means the wolves won; the
                                    // local player shares the win if it is a wolf with no new
                                    // primary role, or a Traitor.
                                    if (winnerPlayer.Role == PlayerRole.Wolf)
                                    {
                                        // The wolves are victorious
                                        translationKey = "UI_WOLVES_WIN";
                                        // A wolf that also holds a new role, such as a wolf Lover,
                                        // does not count as winning with the wolves.
                                        locallyVictorious = playerCustomLocal.NewPrimaryRole == PlayerNewPrimaryRole.None
                                            && playerLocal.Role == PlayerRole.Wolf;

                                        if (playerCustomLocal.NewPrimaryRole == PlayerNewPrimaryRole.Traitor)
                                            locallyVictorious = true;
                                    }
                                    else
                                    {
                                        // The villagers are victorious
                                        translationKey = "UI_VILLAGERS_WIN";
                                        // For a village win, the local player must have no new
                                        // primary role and must not be a wolf, so every special
                                        // role counts as a loss.
                                        locallyVictorious = playerCustomLocal.NewPrimaryRole == PlayerNewPrimaryRole.None
                                            && playerLocal.Role != PlayerRole.Wolf;
                                    }
                                    break;

                                // Any other winning role logs an error and uses an empty key, so
                                // the overlay is still shown with the recap below.
                                default:
                                    Plugin.Logger.LogError("Incorrect winning player role: " + winnerPlayerCustom.NewPrimaryRole);
                                    translationKey = "";
                                    break;
                            }
                        }

                        // The title color shows the local outcome rather than a team:
                        // VillagerColor for a win and WolfColor for a loss.
                        Color winnerPlayerColor = locallyVictorious ? GameUI.VillagerColor : GameUI.WolfColor;
                        // The same key is passed to AudioManager.Play below, so "VICTORY" or
                        // "DEFEAT" also names the sound that is played.
                        string transitionTextKey = locallyVictorious ? "VICTORY" : "DEFEAT";

                        // wolvesRecap collects every recap line as rich text, and recapLinesNumber
                        // counts them so the title can be raised above the block.
                        var wolvesRecap = "";
                        int recapLinesNumber = 0;

                        // A Lover who is also a wolf, and the Mole, are passed to
                        // ListWolvesAsString as two extra refs; either is PlayerRef.None when no
                        // such player exists.
                        PlayerCustom special = PlayerCustomRegistry.AllPlayers.FirstOrDefault(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Lover && o.PlayerController.Role == PlayerRole.Wolf);
                        PlayerRef fakeLover = special != null ? special.Ref : PlayerRef.None;
                        PlayerRef moleRef = mole != null ? mole.Ref : PlayerRef.None;
                        // The wolves line is always added first, so the recap has at least one
                        // line.
                        wolvesRecap += $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleWolfRoleColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_WOLVES")
                                       + UpdateRoleUtility.ListWolvesAsString(new List<PlayerRef>() { fakeLover, moleRef })
                                       + "</color>";
                        recapLinesNumber++;
                        // The Traitors line is added only when at least one Traitor exists, and
                        // traitor names are resolved through PlayerRegistry.
                        if (PlayerCustomRegistry.CountWhere(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Traitor) > 0)
                        {
                            List<PlayerCustom> traitors = PlayerCustomRegistry.Where(o => o.NewPrimaryRole == PlayerNewPrimaryRole.Traitor).ToList();
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleTraitorColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_TRAITORS")
                                       + UpdateRoleUtility.ListPlayersAsString(traitors.Select(o => PlayerRegistry.GetPlayer(o.Ref)).ToList())
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        if (villageIdiot != null)
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleVillageIdiotColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_VILLAGE_IDIOT")
                                       + villageIdiot.PlayerController.PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        // All Agents share one line, joined by ListPlayersAsString.
                        if (agents.Any())
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleAgentColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_AGENTS")
                                       + UpdateRoleUtility.ListPlayersAsString(agents.Select(o => o.PlayerController).ToList())
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        if (spy != null)
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleSpyColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_SPY")
                                       + spy.PlayerController.PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        if (scientist != null)
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleScientistColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_SCIENTIST")
                                       + scientist.PlayerController.PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        // The Lovers line needs two lovers and shows them as "first & second"; the
                        // second name is looked up through PlayerRegistry by ref.
                        if (lovers.Count >= 2)
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleLoverColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_LOVERS")
                                       + lovers[0].PlayerController.PlayerData.Username + " & " + PlayerRegistry.GetPlayer(lovers[1].Ref).PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        if (beast != null)
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleBeastColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_BEAST")
                                       + beast.PlayerController.PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        if (mercenary != null)
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleMercenaryColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_MERCENARY")
                                       + mercenary.PlayerController.PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        if (voodoo != null)
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleVoodooColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_VOODOO")
                                       + voodoo.PlayerController.PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        if (kidnapper != null)
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleKidnapperColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_KIDNAPPER")
                                       + kidnapper.PlayerController.PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        if (cultist != null)
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(NewPrimaryRoleCultistColor)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_CULTIST")
                                       + cultist.PlayerController.PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        // Elite villager powers are listed by InitialPower, so the power held at
                        // game start is shown. Each such power needs a "ZENLERA_UI_ROLES_RECAP_"
                        // translation key built from its string.
                        IEnumerable<PlayerCustom> powersForEliteVillagers = PlayerCustomRegistry.Where(o => IsPrimaryRolePowerForEliteVillagers(o.InitialPower));
                        // Each elite villager adds its own line, colored by
                        // GetPrimaryRolePowerColor and labelled through the recap key built from
                        // its power string.
                        foreach (var powerForEliteVillager in powersForEliteVillagers)
                        {
                            var novelElite = Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(GetPrimaryRolePowerColor(powerForEliteVillager.InitialPower))}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_" + GetPrimaryRolePowerString(powerForEliteVillager.InitialPower))
                                       + powerForEliteVillager.PlayerController.PlayerData.Username
                                       + "</color>";
                            wolvesRecap += novelElite;
                            recapLinesNumber++;
                        }
                        if (avatar != null)
                        {
                            // Avatar and Mole lines both use Color.cyan instead of a role color.
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(Color.cyan)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_AVATAR")
                                       + avatar.PlayerController.PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }
                        if (mole != null)
                        {
                            wolvesRecap += Environment.NewLine + $"<color=#{ColorUtility.ToHtmlStringRGB(Color.cyan)}>" + TranslationManager.Instance.GetTranslation("ZENLERA_UI_ROLES_RECAP_MOLE")
                                       + mole.PlayerController.PlayerData.Username
                                       + "</color>";
                            recapLinesNumber++;
                        }

                        // Plays the victory or defeat sound on the Sfx mixer at half volume.
                        AudioManager.Play(transitionTextKey, AudioManager.MixerTarget.Sfx, 0.5F);

                        // Traverse reads private gameUI fields by name; if a field name does not
                        // match, the value comes back null and the following uses would throw into
                        // the outer catch.
                        var transition = Traverse.Create(GameManager.Instance.gameUI).Field("transition").GetValue<UnityEngine.Localization.Components.LocalizeStringEvent>();
                        var transitionText = Traverse.Create(GameManager.Instance.gameUI).Field("transitionText").GetValue<TextMeshProUGUI>();

                        var transitionWolfText = Traverse.Create(GameManager.Instance.gameUI).Field("wolvesRecap").GetValue<TextMeshProUGUI>();

                        // The name arguments are attached to the localized string before
                        // UpdateTransitionText applies the key, so the placeholders can be filled.
                        transition.StringReference.Arguments = arguments;

                        // Raises the title by 24 units per recap line, minus 16: one line gives
                        // max(0, 8) = 8, five lines give 104, and zero lines would clamp to 0.
                        int recapHeightBonus = Mathf.Max(0, recapLinesNumber * 24 - 16);
                        // The title is placed relative to the recap text's position, keeping that
                        // position's x and z and shifting only its y.
                        var transitionPos = new Vector3(transitionWolfText.transform.position.x, transitionWolfText.transform.position.y + recapHeightBonus, transitionWolfText.transform.position.z);
                        transitionText.transform.position = transitionPos;

                        // Stops any pending WaitThenHideOverlay coroutine, so an earlier hide
                        // timer cannot take down the end overlay.
                        GameManager.Instance.gameUI.StopCoroutine("WaitThenHideOverlay");

                        GameManager.Instance.gameUI.UpdateTransitionText(translationKey, winnerPlayerColor);
                        // Rich text must be enabled on the recap, or the <color> tags built above
                        // would show as literal text.
                        transitionWolfText.richText = true;
                        GameManager.Instance.gameUI.UpdateWolvesRecap(wolvesRecap);
                        GameManager.Instance.gameUI.ShowWolvesRecap(true);
                        GameManager.Instance.gameUI.StartFade(true);

                        // Each player display's username label is rewritten to the plain username
                        // at 0.6 alpha, read through the private _playerDisplays and username
                        // fields.
                        var playerDisplays = Traverse.Create(GameManager.Instance.gameUI).Field("_playerDisplays").GetValue<Dictionary<PlayerRef, PlayerDisplay>>();

                        foreach (var entry in playerDisplays)
                        {
                            var usernameText = Traverse.Create(entry.Value).Field("username").GetValue<TextMeshProUGUI>();

                            var player = PlayerRegistry.GetPlayer(entry.Key);
                            // Displays whose player is no longer registered, or whose PlayerData
                            // is invalid, are left untouched.
                            if (player != null && player.PlayerData.IsValid)
                            {
                                TextMeshProUGUI textMeshProUGUI = usernameText;
                                NetworkPlayerData playerData = player.PlayerData;
                                textMeshProUGUI.text = playerData.Username.ToString();
                                usernameText.color = new Color(255F, 255F, 255F, 0.6F);
                            }
                        }

                        // The local player's power targets, detective intel and Mercenary hit list
                        // are emptied so they do not carry into the next game.
                        Local.PrimaryRolePowerPlayersList.Clear();
                        Local.DetectiveIntelList.Clear();

                        Local.MercenaryTargetsAlreadyHit.Clear();

                        UIManager.HideAllExtraUI();

                        // Kidnapped is cleared for every player on this peer, so no one starts the
                        // next round still marked as kidnapped.
                        foreach (PlayerCustom pObj in PlayerCustomRegistry.AllPlayers)
                        {
                            pObj.Kidnapped = false;
                        }

                        // Requests the NaturalCycle event through Rpc_New_Event; every player peer
                        // reaching this point makes the call.
                        GameManagerCustom.Rpc_New_Event(runner, (int)NewGameEvent.Event.NaturalCycle);

                        // The summary panel follows the same Voodoo rule as the title: the Voodoo
                        // alone as a solo winner, otherwise the survivors.
                        if (VoodooManager.Instance.VoodooTriggered == true)
                        {
                            if (winnerPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo)
                            {
                                UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.OtherSoloRole,
                                    winnerPlayerCustom.Ref);
                            }
                            else
                            {
                                UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.Survivors);
                            }
                        }
                        else
                        {
                            // A Traitor winner is recorded as a wolf win, Lovers as a pair, a
                            // plain winner by team, and any other role as a solo win carrying the
                            // winner's ref.
                            switch (winnerPlayerCustom.NewPrimaryRole)
                            {
                                case PlayerNewPrimaryRole.Traitor:
                                    UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.Wolves);
                                    break;

                                case PlayerNewPrimaryRole.Lover:
                                    UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.Lovers);
                                    break;

                                case PlayerNewPrimaryRole.None:
                                    if (winnerPlayerCustom.PlayerController.Role == PlayerRole.Wolf)
                                    {
                                        // The wolves are victorious
                                        UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.Wolves);
                                    }
                                    else
                                    {
                                        // The villagers are victorious
                                        UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.Villagers);
                                    }
                                    break;

                                default:
                                    UIManager.LastGameSummaryPanel.AddWinner(UILastGameSummaryPanel.WinnerType.OtherSoloRole,
                                        winnerPlayerCustom.Ref);
                                    break;
                            }
                        }

                        // Manage player local session stats
                        if (runner.IsServer)
                        {
                            // Session stats run only on a host that is also a player, and inside
                            // their own try, so a failure here cannot undo the overlay and summary
                            // already shown.
                            try
                            {
                                // Stamps the current game's end time, harvest and end timing
                                // before the per-player stats are filled.
                                LycansNewRoles.Stats.SessionStats.Stats.CurrentGame.EndDate = LycansUtility.GetFormattedCurrentDateTimeUtc;
                                // The harvest total is the base game score plus the loot collected
                                // through GameManagerCustom.
                                LycansNewRoles.Stats.SessionStats.Stats.CurrentGame.HarvestDone = GameManager.Instance.Score + GameManagerCustom.Instance.CollectedLoot;
                                LycansNewRoles.Stats.SessionStats.Stats.CurrentGame.EndTiming = LycansNewRoles.Stats.GameStats.GetCurrentTiming();

                                foreach (PlayerCustom pObj in PlayerCustomRegistry.AllPlayers)
                                {
                                    // Passing false closes any talking span still open, so talk
                                    // time is counted up to the end of the game.
                                    pObj.Stats.OnTalkingChanged(false); // end talking if needed

                                    // Scans the hat children and records the name of an active
                                    // one; if several are active the last one wins, and if none
                                    // are active Hat keeps its old value.
                                    for (int i = 0, c = pObj.PlayerController.hats.transform.childCount; i < c; i++)
                                    {
                                        var hatChild = pObj.PlayerController.hats.transform.GetChild(i);
                                        if (hatChild.gameObject.activeSelf)
                                        {
                                            pObj.Stats.Hat = hatChild.gameObject.name;
                                        }
                                    }

                                    pObj.Stats.SkinIndex = pObj.SkinIndex;
                                    pObj.Stats.SkinColorIndex = pObj.SkinColorIndex;

                                    // Victorious is set per player with the same rules as the
                                    // local check, except that a Traitor winner makes every wolf
                                    // and every Traitor victorious; for other roles the flag is
                                    // left unchanged.
                                    switch (winnerPlayerCustom.NewPrimaryRole)
                                    {
                                        case PlayerNewPrimaryRole.VillageIdiot:
                                        case PlayerNewPrimaryRole.Agent:
                                        case PlayerNewPrimaryRole.Spy:
                                        case PlayerNewPrimaryRole.Scientist:
                                        case PlayerNewPrimaryRole.Beast:
                                        case PlayerNewPrimaryRole.Mercenary:
                                        case PlayerNewPrimaryRole.Kidnapper:
                                        case PlayerNewPrimaryRole.Cultist:
                                            pObj.Stats.Victorious = pObj.Index == winnerIndex;
                                            break;

                                        case PlayerNewPrimaryRole.Voodoo:
                                            pObj.Stats.Victorious = pObj.NewPrimaryRole == PlayerNewPrimaryRole.Voodoo || pObj.NewPrimaryRole == PlayerNewPrimaryRole.Zombie;
                                            break;

                                        case PlayerNewPrimaryRole.Lover:
                                            pObj.Stats.Victorious = pObj.NewPrimaryRole == PlayerNewPrimaryRole.Lover;
                                            break;

                                        case PlayerNewPrimaryRole.Traitor:
                                            pObj.Stats.Victorious = pObj.PlayerController.Role == PlayerRole.Wolf || pObj.NewPrimaryRole == PlayerNewPrimaryRole.Traitor;
                                            break;
                                        case PlayerNewPrimaryRole.None:
                                            // In a wolf win, a wolf Lover is excluded and a
                                            // Traitor is included, for example a non-wolf Traitor
                                            // gets true.
                                            if (winnerPlayer.Role == PlayerRole.Wolf)
                                            {
                                                // The wolves are victorious
                                                pObj.Stats.Victorious = (pObj.PlayerController.Role == PlayerRole.Wolf && pObj.NewPrimaryRole != PlayerNewPrimaryRole.Lover)
                                                    || pObj.NewPrimaryRole == PlayerNewPrimaryRole.Traitor;
                                            }
                                            else
                                            {
                                                // The villagers are victorious
                                                pObj.Stats.Victorious = pObj.PlayerController.Role != PlayerRole.Wolf
                                                    && pObj.NewPrimaryRole == PlayerNewPrimaryRole.None;
                                            }
                                            break;

                                        default:
                                            break;
                                    }
                                }

                                // Logs the full serialized session stats before any upload.
                                Plugin.Logger.LogInfo("Session stats: " + JsonConvert.SerializeObject(LycansNewRoles.Stats.SessionStats.Stats));

                                // The stats are posted only if one of three fixed player IDs is
                                // present, or if a fourth is present while no player ref reaches
                                // 1000 and at least 8 players are registered.
                                if (PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000001")
                                    || PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000002")
                                    || PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000003")
                                    || (PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000004") 
                                        && !PlayerRegistry.Any(o => o.Ref >= 1000)
                                        && PlayerRegistry.Count >= 8))
                                {
                                    HttpClient client = new HttpClient();
                                    var content = new StringContent(JsonConvert.SerializeObject(LycansNewRoles.Stats.SessionStats.Stats));
                                    // The post is fire-and-forget: the client is disposed in the
                                    // continuation whatever the result, and the response is never
                                    // checked.
                                    client.PostAsync(Plugin.StatsServerAddress.Value, content).ContinueWith(_ => client.Dispose());
                                }

                                // The points table is built only when one of the first three fixed
                                // IDs is present.
                                if (PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000001")
                                    || PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000002")
                                    || PlayerRegistry.Any(o => o.PlayerData.ID == "76561190000000003"))
                                {
                                    // The payload carries the class name as Type and the Key field
                                    // next to the player list.
                                    LycansNewRoles.Stats.TournamentStats stats = new LycansNewRoles.Stats.TournamentStats { Players = new List<LycansNewRoles.Stats.TournamentStatsPlayer>(), Key = "TOURNAMENT_KEY_PLACEHOLDER", Type = nameof(LycansNewRoles.Stats.TournamentStats) };
                                    foreach (PlayerCustom pObj in PlayerCustomRegistry.AllPlayers)
                                    {
                                        // A player's points default to 0 and stay 0 if the winning
                                        // role reaches the default branch.
                                        int points = 0;

                                        switch (winnerPlayerCustom.NewPrimaryRole)
                                        {
                                            case PlayerNewPrimaryRole.None:
                                                // In a wolf win, plain wolves and Traitors score 4
                                                // if alive and 3 if dead; everyone else scores 1 if
                                                // alive and 0 if dead, so a dead Traitor gets 3 and
                                                // a dead villager gets 0.
                                                if (winnerPlayer.Role == PlayerRole.Wolf)
                                                {
                                                    // The wolves are victorious
                                                    if (pObj.PlayerController.Role == PlayerRole.Wolf
                                                        && pObj.NewPrimaryRole == PlayerNewPrimaryRole.None)
                                                    {
                                                        points = pObj.PlayerController.IsDead ? 3 : 4; // 3 or 4 points
                                                    }
                                                    else if (pObj.NewPrimaryRole == PlayerNewPrimaryRole.Traitor)
                                                    {
                                                        points = pObj.PlayerController.IsDead ? 3 : 4; // traitors get 3 or 4 points too
                                                    }
                                                    else
                                                    {
                                                        points = pObj.PlayerController.IsDead ? 0 : 1; // surviving villagers get 1 point
                                                    }
                                                }
                                                else
                                                {
                                                    // The villagers are victorious
                                                    if (pObj.NewPrimaryRole == PlayerNewPrimaryRole.None 
                                                        && pObj.PlayerController.Role != PlayerRole.Wolf)
                                                    {
                                                        points = pObj.PlayerController.IsDead ? 3 : 4; // 3 or 4 points for survival
                                                    }
                                                    else
                                                    {
                                                        points = pObj.PlayerController.IsDead ? 0 : 1; // surviving special roles get 1 point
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
                                                // Only the winner's ref earns 5; for Lovers the
                                                // other lover is scored like any other player,
                                                // getting 1 if alive and 0 if dead.
                                                if (winnerPlayerCustom.Ref == pObj.Ref)
                                                {
                                                    points = 5; // winner gets 5 points
                                                }
                                                else
                                                {
                                                    points = pObj.PlayerController.IsDead ? 0 : 1; // surviving characters get 1 point
                                                }
                                                break;

                                            case PlayerNewPrimaryRole.Voodoo:
                                                if (winnerPlayerCustom.Ref == pObj.Ref)
                                                {
                                                    points = 5; // winner gets 5 points
                                                }
                                                else if (pObj.NewPrimaryRole == PlayerNewPrimaryRole.Zombie)
                                                {
                                                    points = 2; // zombies get 2 points
                                                }
                                                else
                                                {
                                                    points = pObj.PlayerController.IsDead ? 0 : 1; // surviving characters get 1 point
                                                }
                                                break;

                                            default:
                                                // Any other winning role, such as a Traitor winner,
                                                // logs an error and leaves every player at 0 points.
                                                Plugin.Logger.LogError("Incorrect winning player role: " + winnerPlayerCustom.NewPrimaryRole);
                                                break;
                                        }

                                        // One entry per registered player, holding its username
                                        // and points.
                                        stats.Players.Add(new LycansNewRoles.Stats.TournamentStatsPlayer { Name = pObj.PlayerController.PlayerData.Username.ToString(), Points = points });
                                    }

                                    // The table is posted with the same fire-and-forget pattern
                                    // used for the session stats.
                                    HttpClient client = new HttpClient();
                                    var content = new StringContent(JsonConvert.SerializeObject(stats));
                                    client.PostAsync(Plugin.StatsServerAddress.Value, content).ContinueWith(_ => client.Dispose());
                                }
                            }
                            catch (Exception ex) 
                            {
                                // Stats errors are logged with their own prefix, separate from the
                                // outer RPC handler's.
                                Plugin.Logger.LogError("End Game stats error: " + ex);
                            }
                        }
                    }
                }
            }
            catch (Exception e) 
            {
                // Catches anything thrown in the RPC, including lookups on missing players or UI
                // fields, and logs it so the RPC does not throw further.
                Plugin.Logger.LogError("Rpc_End_Game error: " + e);
            }
        }
    }
}
