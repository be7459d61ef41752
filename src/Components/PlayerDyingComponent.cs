using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The dying icon above a player and the effect played when they die.</summary>
    public class PlayerDyingComponent : MonoBehaviour
    {
        public bool Visible { get; private set; }

        public void SetVisible(bool visible) => Visible = visible;

        public int DyingEffectsPlayed { get; private set; }

        public void PlayDyingEffect() => DyingEffectsPlayed++;
    }
}
