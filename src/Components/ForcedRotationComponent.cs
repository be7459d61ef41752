using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Turns a player around against their will: about an axis, in degrees a second, for a duration in milliseconds.</summary>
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

        private void Update()
        {
            if (Duration <= 0)
                return;
            float angle = Speed * Mathf.Min(Time.deltaTime, Duration / 1000f);
            Duration -= Time.deltaTime * 1000f;
            transform.Rotate(Axis.x * angle, Axis.y * angle, Axis.z * angle);
        }
    }
}
