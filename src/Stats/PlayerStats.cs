/*
 * These classes form the serializable statistics of a session. SessionStats.Stats is the single
 * session object, and its CurrentGame lists each player's PlayerStats. Timed events are stamped by
 * GameStats.GetCurrentTiming with a day number and a Day or Night label. PlayerStats collects
 * actions with their map X and Z, role changes, the death type and time, and accumulated talking
 * seconds. The tournament classes only carry a key, a type and player points.
 */
using System.Collections.Generic;
using Fusion;
using Newtonsoft.Json;
using UnityEngine;

namespace LycansNewRoles.Stats
{
    /// <summary>One player's record of a game: roles, looks, actions, death and victory.</summary>
    public class PlayerStats
    {
        /// <summary>
        /// AddAction overwrites Timing, X and Z, so callers only need to fill in the type and the
        /// name.
        /// </summary>
        public class PlayerAction
        {
            public string ActionType;
            public string ActionName;
            public string Timing;
            public float X;
            public float Z;
        }

        public class MainRoleChangeEvent
        {
            /// <summary>
            /// The timing is taken at construction, so create the event at the moment the role
            /// changes.
            /// </summary>
            public MainRoleChangeEvent(string newMainRole)
            {
                NewMainRole = newMainRole;
                // When no GameManagerCustom instance exists, the day part reads 0, giving for
                // example "D0-Day".
                Timing = GameStats.GetCurrentTiming();
            }

            public string NewMainRole;
            public string Timing;
        }

        /// <summary>The death types the mod records, in the order their numbers are sent.</summary>
        private static readonly string[] deathTypes =
        {
            "BY_WOLF", "BY_BEAST", "BY_ZOMBIE", "ASSASSIN", "BOMB", "CRUSHED", "MERCENARY_HUNT_KILL", "OTHER_AGENT", "SEER",
            "SHERIF_MISTAKE", "SHERIF_SUCCESS", "SURVIVALIST_NOT_SAVED"
        };

        /// <summary>
        /// JsonIgnore leaves this out of the JSON; ID identifies the player there and in
        /// AddPlayerStats.
        /// </summary>
        [JsonIgnore] public PlayerRef PlayerRef;
        public string ID;
        public string Username;
        public string Color;
        public string Hat;
        public int SkinIndex;
        public int SkinColorIndex;
        public string MainRoleInitial;
        public string Power;
        public string SecondaryRole;
        public List<MainRoleChangeEvent> MainRoleChanges = new List<MainRoleChangeEvent>();
        public List<PlayerAction> Actions = new List<PlayerAction>();
        public string DeathType;
        public string DeathTiming;
        public float TalkingSeconds;
        public bool Victorious;
        /// <summary>
        /// This holds the start of the open talking span in Time.time seconds, or null while
        /// silent. As a private field, Newtonsoft.Json skips it by default.
        /// </summary>
        private float? talkingSince;

        public void AddAction(PlayerAction action, Vector3 position)
        {
            action.Timing = GameStats.GetCurrentTiming();
            action.X = position.x;
            // The height (y) is dropped; only the ground-plane position is kept.
            action.Z = position.z;
            Actions.Add(action);
        }

        public void UpdateDeathType(string deathType)
        {
            DeathType = deathType;
            DeathTiming = GameStats.GetCurrentTiming();
        }

        /// <summary>Counts the time spent talking: a span opens when talking starts and closes when it stops.</summary>
        public void OnTalkingChanged(bool talking)
        {
            // A repeated true keeps the first start, and a false with no open span does nothing,
            // so duplicate events never double-count.
            if (talking && talkingSince == null)
                talkingSince = Time.time;
            else if (!talking && talkingSince != null)
            {
                // For example, talking from Time.time 12.5 to 20 adds 7.5 seconds.
                TalkingSeconds += Time.time - talkingSince.Value;
                talkingSince = null;
            }
        }

        /// <summary>
        /// An index in range maps through deathTypes, so 4 gives "BOMB". Anything else, including
        /// negative numbers, comes back as its number, so 12 gives "12".
        /// </summary>
        public static string DeathTypeIntToString(int deathType) =>
            deathType >= 0 && deathType < deathTypes.Length ? deathTypes[deathType] : deathType.ToString();
    }

    /// <summary>The record of one game, from its start to its end.</summary>
    public class GameStats
    {
        /// <summary>
        /// This is set once, when the GameStats object is created, from the UTC clock.
        /// </summary>
        public string StartDate = LycansUtility.GetFormattedCurrentDateTimeUtc;
        public string EndDate;
        public string EndTiming;
        public int HarvestDone;

        public List<PlayerStats> Players = new List<PlayerStats>();

        public void AddPlayerStats(PlayerStats stats)
        {
            // This replaces any earlier record with the same ID, so a player added twice appears
            // once, with the newest stats.
            Players.RemoveAll(o => o.ID == stats.ID);
            Players.Add(stats);
        }

        /// <summary>The day and the part of it the game is in, as "D2-Night".</summary>
        public static string GetCurrentTiming() =>
            $"D{(GameManagerCustom.Instance != null ? GameManagerCustom.Instance.CurrentDay : 0)}-{(GameManager.LightingManager.IsNight ? "Night" : "Day")}";
    }

    /// <summary>The stats of the session, holding the game being played.</summary>
    public class SessionStats
    {
        /// <summary>
        /// A single instance is created by the static initializer and shared for the whole session.
        /// </summary>
        public static SessionStats Stats { get; } = new SessionStats();

        public string Version = PluginInfo.PLUGIN_VERSION;

        public GameStats CurrentGame = new GameStats();
    }

    /// <summary>
    /// A plain data holder for a tournament: a key, a type, and each player's name with points.
    /// </summary>
    public class TournamentStats
    {
        public string Key;
        public string Type;
        public List<TournamentStatsPlayer> Players;
    }

    public class TournamentStatsPlayer
    {
        public string Name;
        public int Points;
    }
}
