/*
 * Marks a jump spot whose public fields configure the jump. UpdateVisibilityForAllSpots sets
 * enabled on every AcrobatSpot in the scene: true for a local acrobat, false for everyone else.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace LycansNewRoles.PowerObjects
{
    /// <summary>A place from which an acrobat wolf can jump.</summary>
    public class AcrobatSpot : MonoBehaviour
    {
        public float DirectionX;
        public float DirectionY = 1f;
        public float DirectionZ;
        public float KnockbackPower = 10f;
        public float FallSpeedDuringJump = -2f;
        public float GravityDuringJump = -10f;
        public float JumpDuration = 2f;

        /// <summary>The spots are shown to acrobats only.</summary>
        public static void UpdateVisibilityForAllSpots()
        {
            // This is false while there is no local player, so every spot is disabled until one
            // exists.
            bool visible = PlayerCustom.Local != null && PlayerCustom.Local.PrimaryRolePower == PlayerCustom.PlayerPrimaryRolePower.Acrobat;
            foreach (AcrobatSpot spot in FindObjectsOfType<AcrobatSpot>())
                spot.enabled = visible;
        }
    }
}
