using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Destroys its object after the given time.</summary>
    public class SelfDestroyingObjectComponent : MonoBehaviour
    {
        public void Init(float seconds) => Destroy(gameObject, seconds);
    }
}
