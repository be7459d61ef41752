using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Turns a player around against their will.</summary>
    public class ForcedRotationComponent : MonoBehaviour
    {
        private PlayerCustom player;

        public Vector3 Axis { get; private set; }
        public float Speed { get; private set; }
        public float Duration { get; private set; }

        public void SetPlayer(PlayerCustom player) => this.player = player;

        public void Init(Vector3 axis, float speed, float duration)
        {
            Axis = axis;
            Speed = speed;
            Duration = duration;
        }
    }
}
