/*
 * Keeps a local on or off flag for the heartbeat effect, set only through ToggleEffect.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The survivalist's heartbeat effect.</summary>
    public class PlayerSurvivalistHeartbeatComponent : MonoBehaviour
    {
        public bool Active { get; private set; }

        public void ToggleEffect(bool active) => Active = active;
    }
}
