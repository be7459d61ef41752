/*
 * Records a list of players for an investigator at a cost of 2; it can be obtained only while at
 * least two other players live.
 */
using System.Collections.Generic;
using Fusion;

namespace LycansNewRoles
{
    public class PlayerDetectiveIntelDifferentSides : PlayerDetectiveIntel
    {
        public const int Cost = 2;

        public override PlayerDetectiveIntelType Type => PlayerDetectiveIntelType.DifferentSides;

        public List<PlayerRef> PlayerRefs = new List<PlayerRef>();

        /// <summary>
        /// The asker is left out of the count, so three living players including the asker pass.
        /// </summary>
        public static bool CanGet(PlayerCustom player) => PlayerCustomRegistry.CountWhere(o => !o.PlayerController.IsDead && o.Ref != player.Ref) >= 2;
    }
}
