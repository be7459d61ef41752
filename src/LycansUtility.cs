/*
 * Static helpers that hold no state of their own. The phase checks read GameManager's local state
 * and lighting, logging goes to the plugin logger, and an extension method clears and stops a
 * particle system. The skin helpers change the shader or colour on the material of the renderer
 * they are given.
 */
using System;
using UnityEngine;

namespace LycansNewRoles
{
    /// <summary>Helpers shared by the mod: game phase, logs, skins and input labels.</summary>
    public static class LycansUtility
    {
        /// <summary>True while a game is being played (day, night or meeting), not before or after it.</summary>
        public static bool GameActuallyInPlay =>
            GameManager.LocalGameState >= GameState.EGameState.InGame && GameManager.LocalGameState < GameState.EGameState.End;

        /// <summary>Wolves can transform only at night.</summary>
        public static bool WolvesCanTransform => GameManager.LightingManager.IsNight && !GameManager.LightingManager.IsTransition;

        /// <summary>
        /// Uses UTC with zero-padded fields on a 24-hour clock, so the strings sort in time order
        /// when compared as text.
        /// </summary>
        public static string GetFormattedCurrentDateTimeUtc => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        public static void DebugLog(string message) => Plugin.Logger.LogInfo(message);

        /// <summary>
        /// Like DebugLog, this writes only to the plugin's log at info level.
        /// </summary>
        public static void AddLogOnlyForMe(string message) => Plugin.Logger.LogInfo(message);

        public static void ClearAndStop(this ParticleSystem particleSystem)
        {
            // Clear first removes the particles already alive, and Stop then halts further
            // emission.
            particleSystem.Clear();
            particleSystem.Stop();
        }

        public static string GetInputDisplayCustom(Managers.InputActionName action) => action.ToString();

        public static SkinnedMeshRenderer UpdateVillagerSkin(SkinnedMeshRenderer renderer, int skinIndex, PlayerController player)
        {
            // The skin index is clamped into the list: with 3 skins, an index of 5 picks skin 2
            // and an index of -1 picks skin 0.
            renderer.material.shader = Plugin.Skins[Mathf.Clamp(skinIndex, 0, Plugin.Skins.Count - 1)].DefaultShader;
            return renderer;
        }

        public static void UpdateVillagerSkinColor(SkinnedMeshRenderer renderer, int skinIndex, int skinColorIndex, int colorIndex, PlayerCustom player) =>
            renderer.material.color = ColorManager.GetColor(colorIndex);

        /// <summary>
        /// White is the neutral tint, so the material shows its texture's own colours again.
        /// </summary>
        public static void ResetSkinColor(SkinnedMeshRenderer renderer, int skinIndex) => renderer.material.color = Color.white;

        public static void UpdateVillagerHat(SkinnedMeshRenderer renderer, int hatIndex)
        {
        }
    }
}
