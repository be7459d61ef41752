using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Pulls disappeared players down.</summary>
    public class GravityComponent : MonoBehaviour
    {
    }
}
