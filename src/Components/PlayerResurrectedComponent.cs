using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Shows whether a player was brought back by the necromancer.</summary>
    public class PlayerResurrectedComponent : MonoBehaviour
    {
        public bool Resurrected { get; private set; }

        public void UpdateState() => Resurrected = PlayerCustomRegistry.GetPlayer(GetComponent<PlayerController>().Ref)?.ResurrectedByNecromancer ?? false;
    }
}
