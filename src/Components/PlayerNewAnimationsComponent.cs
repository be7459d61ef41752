/*
 * Tracks at most one looping animation and the last one-shot animation. Emotes share the looping
 * slot, so while one loop runs, CanDoEmote refuses any emote but that one.
 */
using Fusion;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>The mod's animations and emotes of a player.</summary>
    public class PlayerNewAnimationsComponent : MonoBehaviour
    {
        public string LoopAnimation { get; private set; }

        public string LastAnimation { get; private set; }

        public void PlayNonLoopAnimation(string animationName) => LastAnimation = animationName;

        public void SetLoopAnimation(string animationName, bool active = true)
        {
            // Turning off a loop clears the slot only if that loop is the one playing; a stale
            // call for another name leaves the slot alone.
            if (active)
                LoopAnimation = animationName;
            else if (LoopAnimation == animationName)
                LoopAnimation = null;
        }

        public bool CanDoEmote(string animationName) => LoopAnimation == null || LoopAnimation == animationName;

        /// <summary>
        /// Starts the loop when a different one or none is playing, and stops it when it is already
        /// playing.
        /// </summary>
        public void ToggleLoopEmote(string animationName) => SetLoopAnimation(animationName, LoopAnimation != animationName);

        public void PlayNonLoopEmote(string animationName) => PlayNonLoopAnimation(animationName);
    }
}
