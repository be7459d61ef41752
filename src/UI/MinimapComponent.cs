/*
 * Holds the minimap's display state and the world positions of its icons. There is at most one
 * teleporter beacon, which a new add replaces and remove clears. Death positions form a list that
 * only grows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The mod's minimap: its state and the icons placed on it.</summary>
    public class MinimapComponent : MonoBehaviour
    {
        public enum MinimapState
        {
            Inactive,
            Small,
            Large
        }

        public MinimapState State = MinimapState.Inactive;

        public Vector3? TeleporterBeacon { get; private set; }

        public List<Vector3> DeathPositions { get; } = new List<Vector3>();

        public void AddTeleporterBeaconIcon(Vector3 position) => TeleporterBeacon = position;

        public void RemoveTeleporterBeaconIcon() => TeleporterBeacon = null;

        public void AddDeathPositionIcon(Vector3 position) => DeathPositions.Add(position);
    }
}
