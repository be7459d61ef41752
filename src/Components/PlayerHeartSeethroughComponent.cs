/*
 * Keeps whether a player's heart is shown through walls and whether it is a wolf's; SetVisible
 * always writes both together.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>A player's heart seen through walls.</summary>
    public class PlayerHeartSeethroughComponent : MonoBehaviour
    {
        public bool Visible { get; private set; }

        public bool Wolf { get; private set; }

        public void SetVisible(bool visible, bool wolf)
        {
            Visible = visible;
            Wolf = wolf;
        }
    }
}
