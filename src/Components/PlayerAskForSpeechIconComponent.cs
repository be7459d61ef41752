using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The ask-for-speech icon above a player.</summary>
    public class PlayerAskForSpeechIconComponent : MonoBehaviour
    {
        public bool Visible { get; private set; }

        public void SetVisible(bool visible) => Visible = visible;
    }
}
