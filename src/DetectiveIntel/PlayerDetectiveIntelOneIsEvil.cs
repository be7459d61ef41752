/*
 * Records a list of players at a cost of 2; it can be obtained only while two or more players
 * other than the asker are alive.
 */
using System.Collections.Generic;
using Fusion;

namespace LycansNewRoles
{
    public class PlayerDetectiveIntelOneIsEvil : PlayerDetectiveIntel
    {
        public const int Cost = 2;

        public override PlayerDetectiveIntelType Type => PlayerDetectiveIntelType.OneIsEvil;

        public List<PlayerRef> PlayerRefs = new List<PlayerRef>();

        /// <summary>
        /// Tells whether the given player is in the recorded list; a player listed twice still
        /// gives a plain true.
        /// </summary>
        public bool ContainsSpecificPlayer(PlayerRef player) => PlayerRefs.Contains(player);

        public static bool CanGet(PlayerCustom player) => PlayerCustomRegistry.CountWhere(o => !o.PlayerController.IsDead && o.Ref != player.Ref) >= 2;
    }
}
