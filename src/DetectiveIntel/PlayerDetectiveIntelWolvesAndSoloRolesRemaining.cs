/*
 * Records counts of wolves and solo roles; at 3 it costs the most of these intels, and CanGet
 * allows it to any player at any time.
 */
using System.Collections.Generic;
using Fusion;

namespace LycansNewRoles
{
    public class PlayerDetectiveIntelWolvesAndSoloRolesRemaining : PlayerDetectiveIntel
    {
        public const int Cost = 3;

        public override PlayerDetectiveIntelType Type => PlayerDetectiveIntelType.WolvesAndSoloRolesRemaining;

        public int Wolves;
        public int SoloRoles;

        public static bool CanGet(PlayerCustom player) => true;
    }
}
