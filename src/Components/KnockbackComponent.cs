using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Pushes a player in a direction, a frame at a time, for the frames it is given.</summary>
    public class KnockbackComponent : MonoBehaviour
    {
        public Vector3 Direction { get; private set; }
        public float HorizontalPower { get; private set; }
        public float VerticalPower { get; private set; }
        public int Frames { get; private set; }
        public bool IgnoreWalls { get; private set; }

        public Vector3 FallVelocity { get; private set; }

        /// <summary>A jump: pushed in a direction while falling at the given speed.</summary>
        public void Init(Vector3 direction, float power, Vector3 fallVelocity, int frames, bool ignoreWalls)
        {
            Init(direction, power, 0f, frames, ignoreWalls);
            FallVelocity = fallVelocity;
        }

        public void Init(Vector3 direction, float horizontalPower, float verticalPower, int frames, bool ignoreWalls = false)
        {
            Direction = direction;
            HorizontalPower = horizontalPower;
            VerticalPower = verticalPower;
            Frames = frames;
            IgnoreWalls = ignoreWalls;
            FallVelocity = Vector3.zero;
        }

        private void Update()
        {
            if (Frames <= 0)
                return;
            Frames--;
            transform.position += (Direction * HorizontalPower + Vector3.up * VerticalPower + FallVelocity) * Time.deltaTime;
        }
    }
}
