/*
 * Keeps the player a minimap blip belongs to, set through Init, and one prefab shared by all
 * blips.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>A player's blip on the minimap.</summary>
    public class MinimapPlayerComponent : MonoBehaviour
    {
        public static GameObject MinimapPlayerPrefab;

        public PlayerCustom Player { get; private set; }

        public void Init(PlayerCustom player) => Player = player;

        public void UpdateIcon()
        {
        }
    }
}
