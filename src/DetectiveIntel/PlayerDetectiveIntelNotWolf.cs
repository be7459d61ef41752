/*
 * Records a single target player for an investigator at a cost of 1; it declares no CanGet check.
 */
using System.Collections.Generic;
using Fusion;

namespace LycansNewRoles
{
    public class PlayerDetectiveIntelNotWolf : PlayerDetectiveIntel
    {
        public const int Cost = 1;

        public override PlayerDetectiveIntelType Type => PlayerDetectiveIntelType.NotWolf;

        public PlayerRef Target;
    }
}
