/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    public class PlayerPredatorComponent : MonoBehaviour
    {
    }
}
