using System.Collections.Generic;
using Fusion;

namespace LycansNewRoles
{
    /// <summary>A piece of information an investigator obtained on a given day.</summary>
    public abstract class PlayerDetectiveIntel
    {
        public enum PlayerDetectiveIntelType
        {
            NotWolf,
            OneIsEvil,
            DifferentSides,
            TransformationsAndDetransformations,
            WolvesAndSoloRolesRemaining
        }

        public abstract PlayerDetectiveIntelType Type { get; }

        public int DayObtained;
    }
}
