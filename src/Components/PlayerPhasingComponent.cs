using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The phasing visuals of a player.</summary>
    public class PlayerPhasingComponent : MonoBehaviour
    {
        public bool Active { get; private set; }

        public void Activate() => Active = true;
    }
}
