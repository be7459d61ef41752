/*
 * Keeps a static list of PlayerCustom objects, each held once, and answers lookups by PlayerRef,
 * index, predicate, new primary role or power; each lookup walks the whole list, and single-item
 * lookups return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;

namespace LycansNewRoles
{
    /// <summary>
    /// The mod's state of each player, filled as each PlayerCustom spawns and emptied as it despawns.
    /// </summary>
    public static class PlayerCustomRegistry
    {
        private static readonly List<PlayerCustom> players = new List<PlayerCustom>();

        /// <summary>
        /// Returns a copy, so callers may add to or remove from the list they get without changing
        /// the registry.
        /// </summary>
        public static List<PlayerCustom> AllPlayers => players.ToList();

        public static int Count => players.Count;

        /// <summary>
        /// Adding the same object twice leaves one entry, so Count counts each PlayerCustom once.
        /// </summary>
        internal static void Add(PlayerCustom player)
        {
            if (!players.Contains(player))
                players.Add(player);
        }

        /// <summary>
        /// Removing an object that is not listed does nothing.
        /// </summary>
        internal static void Remove(PlayerCustom player) => players.Remove(player);

        public static PlayerCustom GetPlayer(PlayerRef player) => players.FirstOrDefault(o => o.Ref == player);

        public static PlayerCustom GetPlayer(int index) => players.FirstOrDefault(o => o.Index == index);

        public static bool HasPlayer(PlayerRef player) => players.Any(o => o.Ref == player);

        public static bool HasPlayerWithIndex(int index) => players.Any(o => o.Index == index);

        /// <summary>
        /// The result is a new list, filled when this is called, so it does not follow later
        /// additions or removals.
        /// </summary>
        public static List<PlayerCustom> Where(Func<PlayerCustom, bool> predicate) => players.Where(predicate).ToList();

        public static int CountWhere(Func<PlayerCustom, bool> predicate) => players.Count(predicate);

        public static bool Any(Func<PlayerCustom, bool> predicate) => players.Any(predicate);

        /// <summary>
        /// With several players holding the role, the first one in the list is returned; with none,
        /// null.
        /// </summary>
        public static PlayerCustom GetSpecificNewPrimaryRole(PlayerCustom.PlayerNewPrimaryRole role) =>
            players.FirstOrDefault(o => o.NewPrimaryRole == role);

        public static PlayerCustom GetSpecificPrimaryRolePower(PlayerCustom.PlayerPrimaryRolePower power) =>
            players.FirstOrDefault(o => o.PrimaryRolePower == power);
    }
}
