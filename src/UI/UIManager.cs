using System.Collections.Generic;
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The mod's own UI: center messages, the action timer and its panels.</summary>
    public static class UIManager
    {
        public static Sprite DefaultDeadPlayerIcon;

        public static UIGenericChoicePanel GenericChoicePanel = new UIGenericChoicePanel();
        public static UIDetectivePanel DetectivePanel = new UIDetectivePanel();
        public static UIModInstallationPanel ModInstallationPanel = new UIModInstallationPanel();
        public static UIOptionsDisplayPanel OptionsDisplayPanel = new UIOptionsDisplayPanel();
        public static UILastGameSummaryPanel LastGameSummaryPanel = new UILastGameSummaryPanel();

        /// <summary>The message shown in red in the center of the screen, as a translation key.</summary>
        public static string CenterMessage { get; private set; }

        public static List<object> CenterMessageArguments { get; private set; }

        /// <summary>The label of the running action timer, or null when it is hidden.</summary>
        public static string TimerLabel { get; private set; }

        public static float? TimerRemaining { get; private set; }

        public static void ShowRedCenterMessage(string key, float fadeSeconds = 0.5f, float showSeconds = 3f, List<object> arguments = null)
        {
            CenterMessage = key;
            CenterMessageArguments = arguments;
        }

        public static void UpdateTimer(TickTimer timer, NetworkRunner runner, string key)
        {
            TimerLabel = key;
            TimerRemaining = timer.RemainingTime(runner);
        }

        public static void HideTimer()
        {
            TimerLabel = null;
            TimerRemaining = null;
        }

        public static void HideAllExtraUI()
        {
            HideTimer();
            GenericChoicePanel.Hide();
            CenterMessage = null;
        }
    }

    /// <summary>The panel where a player picks one of several offers.</summary>
    public class UIGenericChoicePanel
    {
        public bool Active { get; private set; }

        public List<MerchantOffer> Offers { get; private set; } = new List<MerchantOffer>();

        public void RefreshMerchantOffers(List<MerchantOffer> offers)
        {
            Offers = new List<MerchantOffer>(offers);
            Active = true;
        }

        public void Hide() => Active = false;
    }

    /// <summary>The panel listing what an investigator found.</summary>
    public class UIDetectivePanel
    {
        public bool Shown { get; private set; }

        public void Show() => Shown = true;
    }

    /// <summary>The host's list of the players and whether they run the mod.</summary>
    public class UIModInstallationPanel
    {
        public Dictionary<PlayerRef, float?> Players { get; } = new Dictionary<PlayerRef, float?>();

        public void AddOrUpdatePlayer(PlayerRef player) => Players[player] = PlayerCustomRegistry.GetPlayer(player)?.ModVersion;
    }

    /// <summary>The panel that shows the host's settings to every player.</summary>
    public class UIOptionsDisplayPanel
    {
        public int[] Configuration { get; private set; }

        /// <summary>The host sends its settings to the clients.</summary>
        public static void SendRefreshToClients()
        {
            NetworkRunner runner = GameManager.Instance?.Runner;
            if (runner == null)
                return;
            CustomConfig config = Plugin.CustomConfig;
            PlayerCustom.Rpc_Update_Options_Display(runner, PlayerCustomRegistry.Count, config.TraitorsCount, config.WolfPupsCount,
                config.SoloRolesCount, 1, config.VillagerPowersChance, 1, config.ElitesCount, 1, config.AvatarChance, config.MoleChance,
                config.WolfPowersCount, 1, config.SecondaryRolesCount, 1, 1, 1);
        }

        public void RefreshConfiguration(params int[] configuration) => Configuration = configuration;
    }

    /// <summary>The summary of the last game: who won and who killed whom.</summary>
    public class UILastGameSummaryPanel
    {
        public enum WinnerType
        {
            Villagers,
            Wolves,
            Lovers,
            Survivors,
            OtherSoloRole
        }

        public List<(WinnerType Type, PlayerRef? Player)> Winners { get; } = new List<(WinnerType, PlayerRef?)>();

        public List<LastGameSummaryKill> Kills { get; } = new List<LastGameSummaryKill>();

        public void AddWinner(WinnerType type, PlayerRef? player = null) => Winners.Add((type, player));

        public void AddPlayerKill(LastGameSummaryKill kill) => Kills.Add(kill);
    }

    public class UILastGameSummaryKill
    {
        public static Color GetColorForPlayer(PlayerCustom player) => ColorManager.GetColor(player.ColorIndex);
    }

    /// <summary>One kill of the game, as the summary lists it.</summary>
    public class LastGameSummaryKill
    {
        public enum LastGameSummaryKillTiming
        {
            Day,
            Night,
            Meeting
        }

        public LastGameSummaryKill(LastGameSummaryKillTiming timing, int day, string killer, Color killerColor, string deathType, string victim, Color victimColor)
        {
            Timing = timing;
            Day = day;
            Killer = killer;
            KillerColor = killerColor;
            DeathType = deathType;
            Victim = victim;
            VictimColor = victimColor;
        }

        public LastGameSummaryKillTiming Timing { get; }
        public int Day { get; }
        public string Killer { get; }
        public Color KillerColor { get; }
        public string DeathType { get; }
        public string Victim { get; }
        public Color VictimColor { get; }
    }
}
