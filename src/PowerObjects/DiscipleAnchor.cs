/*
 * Networked marker tied to a creator player, whose child effect shows only while that creator is
 * currently played or observed. A change to the networked creator reference resolves the creator's
 * custom data and refreshes the effect. Each network tick, the state authority despawns the anchor
 * once the game leaves active states, the creator leaves the registry or the creator dies.
 * Despawning then destroys the GameObject.
 */
using System;
using BepInEx.Logging;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.Scripting;

namespace LycansNewRoles.PowerObjects
{
    public class DiscipleAnchor : NetworkBehaviour
    {
        public static GameObject ActivationParticleSystemPrefab;

        [Networked(OnChanged = nameof(CreatorRefChanged))]
        public PlayerRef CreatorRef { get; private set; }

        private PlayerCustom _creatorCustom = null;

        private GameObject _effect;

        public void Awake()
        {
            // Throws if the child is missing, because Find returns null and .gameObject is then
            // read from null.
            _effect = transform.Find("DiscipleAnchorEffect").gameObject;
        }

        public void SetCreatorRef(PlayerRef playerRef)
        {
            // Writing the networked property fires CreatorRefChanged, which resolves the creator
            // and updates visibility.
            CreatorRef = playerRef;
        }

        [Preserve]
        public static void CreatorRefChanged(Changed<DiscipleAnchor> changed)
        {
            // Errors are logged and swallowed, so a failed lookup leaves the previous creator data
            // and effect state.
            try{
                changed.Behaviour._creatorCustom = PlayerCustomRegistry.GetPlayer(changed.Behaviour.CreatorRef);
                changed.Behaviour.UpdateVisibility();
            }
            catch(Exception e){
                Plugin.Logger.LogError("CreatorRefChanged error: " + e);
            }
        }

        private void UpdateVisibility()
        {
            // An unresolved creator (null) hides the effect.
            _effect.SetActive(_creatorCustom != null && _creatorCustom.IsCurrentlyPlayedOrObserved);
        }
        
        public static void UpdateVisibilityForAllAnchors()
        {
            // Re-evaluates every loaded anchor at once.
            var foundAnchors = FindObjectsOfType<DiscipleAnchor>();
            foreach (var discipleAnchor in foundAnchors)
            {
                discipleAnchor.UpdateVisibility();
            }
        }


        public override void FixedUpdateNetwork()
        {
            // No checks run until CreatorRefChanged has resolved a creator, so an unresolved
            // anchor is never despawned here.
            if (HasStateAuthority && _creatorCustom != null)
            {
                var shouldBeDestroyed = false;
                
                var gameState = GameManager.LocalGameState;
                // The anchor survives only in states above None other than End; any other state
                // removes it.
                if (!(gameState > GameState.EGameState.None && gameState != GameState.EGameState.End))
                {
                    shouldBeDestroyed = true;
                }
                
                if (!PlayerRegistry.HasPlayer(CreatorRef) || _creatorCustom.PlayerController.IsDead)
                {
                    shouldBeDestroyed = true;
                }

                if (shouldBeDestroyed)
                {
                    Runner.Despawn(GetComponent<NetworkObject>());
                }
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            base.Despawned(runner, hasState);
            // Fusion's despawn alone would leave this GameObject in the scene, so it is destroyed
            // explicitly.
            Destroy(gameObject);
        }
    }
}
