/*
 * Records how many transformations and detransformations there were, at a cost of 1; it can be
 * obtained only once GameManagerCustom's current day is past 1.
 */
using System.Collections.Generic;
using Fusion;

namespace LycansNewRoles
{
    public class PlayerDetectiveIntelTransformationsAndDetransformations : PlayerDetectiveIntel
    {
        public const int Cost = 1;

        public override PlayerDetectiveIntelType Type => PlayerDetectiveIntelType.TransformationsAndDetransformations;

        public int Transformations;
        public int Detransformations;

        public static bool CanGet(PlayerCustom player) => GameManagerCustom.Instance.CurrentDay > 1;
    }
}
