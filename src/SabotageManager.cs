/*
 * Spawned publishes the last spawned instance through Instance. Completed sabotage indices go into
 * a plain, non-networked list, so each peer holds only the completions reported to it.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Follows the sabotages of the wolves.</summary>
    public class SabotageManager : NetworkBehaviour
    {
        public static SabotageManager Instance { get; private set; }

        public System.Collections.Generic.List<int> CompletedSabotages { get; } = new System.Collections.Generic.List<int>();

        public override void Spawned() => Instance = this;

        public void OnSabotageCompleted(int sabotageObjectIndex) => CompletedSabotages.Add(sabotageObjectIndex);
    }
}
