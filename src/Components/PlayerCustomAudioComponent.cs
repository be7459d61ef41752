using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The sound source that plays a player's custom sounds.</summary>
    public class PlayerCustomAudioComponent : MonoBehaviour
    {
        private PlayerCustom player;

        public float Volume { get; private set; } = 1f;

        public void Init(PlayerCustom player) => this.player = player;

        /// <summary>The custom sounds of a player are silenced while they are deaf.</summary>
        public void UpdateVolume() => Volume = player != null && player.Deaf ? 0f : 1f;
    }
}
