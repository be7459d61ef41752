/*
 * Handles networked change callbacks and RPCs for a player's custom state: leaving wolf form,
 * illusions and pets, deafness, size, petrification and role targets, plus merchant offers and the
 * assassinate and petrify actions. Fusion change callbacks receive the PlayerCustom whose
 * networked property changed and refresh visuals, audio or UI locally. The RPCs look up both
 * players in PlayerCustomRegistry by index. Only the server applies kills, effects, knockback and
 * effect removal, while animations play wherever the RPC runs. Private game fields such as
 * renderers, animators and the player display dictionary are reached through Harmony's Traverse.
 * The callbacks and RPCs catch and log their own exceptions so a failure in one does not escape.
 */
using BepInEx.Logging;
using Fusion;
using HarmonyLib;
using LycansNewRoles.NewEffects;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Runs when the networked Reverting value changes.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void RevertingChanged(Fusion.Changed<PlayerCustom> changed)
        {
            try
            {
                var custom = changed.Behaviour;

                // The bell is tied to the local camera's PovPlayer, which is not necessarily
                // PlayerController.Local itself.
                var player = PlayerController.Local.LocalCameraHandler.PovPlayer;
                var otherPlayer = custom.PlayerController;

                if (otherPlayer == player)
                {
                    if (custom.Reverting)
                    {
                        AudioManager.Play("BELL", AudioManager.MixerTarget.Sfx);
                    }
                }

                // Only the peer with state authority over this player writes IsWolf and Hunger and
                // calls AddDetransformation, so the change is made from one peer.
                if (otherPlayer.HasStateAuthority)
                {
                    // Reverting turning false while the player is still a wolf ends the revert.
                    // The player becomes a villager, hunger is refilled to GameManager's
                    // MaxHunger, and the game manager records one detransformation.
                    if (!custom.Reverting && otherPlayer.IsWolf)
                    {
                        otherPlayer.IsWolf = false;
                        otherPlayer.Hunger = GameManager.Instance.MaxHunger;

                        GameManagerCustom.Instance.AddDetransformation();
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("RevertingChanged error: " + ex);
            }
        }


        /// <summary>
        /// The illusion target changing always takes the pet respawn path in UpdateIllusion.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void IllusionTargetChanged(Fusion.Changed<PlayerCustom> changed)
        {
            changed.Behaviour.UpdateIllusion(true);
        }

        /// <summary>
        /// Rebuilds this player's look from PlayerVisualToShowForPovPlayer: hat, custom model and
        /// visibility, then the pet. With forceUpdatePet false the existing pet is not respawned
        /// and only its visibility is refreshed.
        /// </summary>
        public void UpdateIllusion(bool forceUpdatePet = false)
        {
            try
            {
                this.UpdateModelIfNeeded();

                var custom = this.PlayerVisualToShowForPovPlayer();

                // The renderer belongs to this player's own villager mesh, but the hat index comes
                // from the player whose look is shown, so an illusion puts that player's hat on
                // this body.
                var skinnedMeshRender = Traverse.Create(PlayerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value;
                var hatIndex = (int)Traverse.Create(custom.PlayerController).Property("HatIndex").GetValue();

                LycansUtility.UpdateVillagerHat(skinnedMeshRender, hatIndex);
                this.UpdateModelCustom();

                this.UpdateVisibility();

                // Update pet
                if (Runner.IsServer && forceUpdatePet)
                {
                    // Only the server despawns and respawns the pet object. The old pet is
                    // despawned even when the shown visual has no pet, and CurrentPet then points
                    // at the new pet, if any.
                    if (CurrentPet != null)
                    {
                        Runner.Despawn(CurrentPet.GetComponent<NetworkObject>());
                    }

                    // PetIndex 0 means no pet. Indices are 1-based into Plugin.PetNames, so
                    // PetIndex 3 picks PetNames[2].
                    if (custom.PetIndex > 0)
                    {
                        // The spawn point is 0.8 units behind the player, along its current facing
                        // direction.
                        var demonPetPosition = PlayerController.transform.position - PlayerController.transform.forward * 0.8f;
                        var demonPet = Plugin.PetNames[custom.PetIndex - 1];
                        var networkPet = NetworkObjectService.Instance.GetNetworkObject(demonPet);
                        var networkObjectSpawned = Runner.Spawn(networkPet, demonPetPosition, Quaternion.identity);

                        // Init links the pet to this player's Ref but uses the shown visual's
                        // PetIndex. The position is set again after Init.
                        networkObjectSpawned.GetComponent<PlayerPetComponent>().Init(Ref, custom.PetIndex);
                        networkObjectSpawned.transform.position = demonPetPosition;
                        CurrentPet = networkObjectSpawned.GetComponent<PlayerPetComponent>();
                    }
                }

                // This runs on every peer, after any respawn, so the pet's visibility follows the
                // current illusion.
                if (CurrentPet != null)
                {
                    CurrentPet.UpdateVisibility();
                }

                // The Warlock's description status is refreshed only when this player is the one
                // currently played or observed.
                if (this.PrimaryRolePower == PlayerPrimaryRolePower.Warlock)
                {
                    if (this.IsCurrentlyPlayedOrObserved)
                    {
                        UpdateDescriptionStatusIfNeeded();
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("IllusionTargetChanged error: " + ex);
            }
        }

        /// <summary>
        /// Runs when the deaf state changes and delegates to UpdateAudition.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void DeafChanged(Fusion.Changed<PlayerCustom> changed)
        {
            try
            {
                changed.Behaviour.UpdateAudition();
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("DeafChanged error: " + ex);
            }
        }

        #region Merchant Offer
        /// <summary>
        /// Sends each generated offer as a separate RPC keyed by this player's Index. A null
        /// TypeIndex is encoded as -1 because the RPC carries plain ints.
        /// </summary>
        private void GenerateMerchantOffers() {
            foreach (MerchantOffer offer in MerchantOffer.GenerateOffers(this)) {
                Rpc_Send_Merchant_Offer(Runner, this.Index, offer.Index, offer.Price, (int)offer.Type, offer.TypeIndex.HasValue ? offer.TypeIndex.Value : -1);
            }
        }

        /// <summary>
        /// Runs on each receiving peer. It rebuilds the offer from its ints and stores it in that
        /// player's CurrentMerchantOffers.
        /// </summary>
        [Rpc]
        public static void Rpc_Send_Merchant_Offer(NetworkRunner runner, int playerIndex, int offerIndex, int price, int type, int typeIndex)
        {
            try {
                PlayerCustom player = PlayerCustomRegistry.GetPlayer(playerIndex);

                // Removing by Index first lets a resend replace an existing offer instead of
                // adding a duplicate. For example, with offers 0 and 1 stored, a resend of offer 1
                // still leaves two entries.
                player.CurrentMerchantOffers.RemoveAll(o => o.Index == offerIndex);
                // A TypeIndex of -1 is decoded back to null, mirroring the encoding in
                // GenerateMerchantOffers.
                MerchantOffer offer = new MerchantOffer {
                    Index = offerIndex,
                    Price = price,
                    Type = (MerchantOffer.MerchantOfferType)type,
                    TypeIndex = typeIndex == -1 ? (int?)null : typeIndex
                };
                player.CurrentMerchantOffers.Add(offer);

                // Only the local owner's open choice panel is refreshed. Other peers just keep the
                // updated list.
                if (PlayerController.Local.Ref == player.Ref) {
                    if (UIManager.GenericChoicePanel.Active) {
                        UIManager.GenericChoicePanel.RefreshMerchantOffers(player.CurrentMerchantOffers);
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Send_Merchant_Offer error: " + ex);
            }
        }

        #endregion

        /// <summary>
        /// Runs when the tiny state changes and reapplies scale and voice pitch through
        /// UpdateScaleAndPitch.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void TinyChanged(Fusion.Changed<PlayerCustom> changed)
        {
            try
            {
                changed.Behaviour.UpdateScaleAndPitch();
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("TinyChanged error: " + ex);
            }
        }

        /// <summary>
        /// Runs on each receiving peer, with both players looked up by index. Only the server
        /// kills, applies effects or removes the attacker's effect.
        /// </summary>
        [Rpc]
        public static void Rpc_Assassinate(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            try
            {
                var playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
                var targetPlayerCustom = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);

                var player = playerCustom.PlayerController;
                var targetPlayer = targetPlayerCustom.PlayerController;

                // Mercenary case
                if (targetPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Mercenary && targetPlayerCustom.NewPrimaryRoleUniqueBool)
                {
                    // Reached for a Mercenary target whose NewPrimaryRoleUniqueBool is set. The
                    // attacker kills that target even without the Assassin flag, and the alive,
                    // invisibility and petrify checks below are skipped. On this path the attack
                    // animation is started only on the server, and the return stops every peer
                    // from reaching the normal assassin path.
                    if (runner.IsServer)
                    {
                        targetPlayerCustom.Stats.UpdateDeathType("MERCENARY_HUNT_KILL");
                        targetPlayer.Rpc_Kill(player.Ref);

                        GameManager.Rpc_BroadcastFollowSound(targetPlayer.Runner, "PUNCH", targetPlayer.transform.position, 30f);

                        player.UpdateAnimation(Animator.StringToHash("Attacking"), true);
                        player.StartCoroutine("WaitAndResetAttackAnimation");
                    }

                    return;
                }

                // The normal path needs an attacker with Assassin, both players alive, and a
                // target that is neither invisible nor petrified. Otherwise the RPC does nothing.
                if (playerCustom.Assassin && !player.IsDead && !targetPlayer.IsDead && !targetPlayer.PlayerEffectManager.Invisible
                    && !targetPlayerCustom.Petrified)
                {
                    if (runner.IsServer)
                    {
                        // Wolves are not killed. They get the downed effect with a 6 second
                        // duration, 15 seconds of resilience, and a knockback along the attacker's
                        // facing with the vertical part dropped.
                        if (targetPlayer.IsWolf)
                        {
                            ApplyEffectToPlayer(targetPlayer, "LycansNewRoles.EffectDowned", targetPlayer.Runner, 1f, 6f);
                            targetPlayerCustom.GrantResilience(15f);
                            var forward = player.transform.forward.normalized;

                            // While the beast is active, a Beast target's knockback direction is
                            // scaled down. A unit forward vector becomes length 0.6 before it
                            // reaches the knockback Init.
                            if (targetPlayerCustom.NewPrimaryRole == PlayerNewPrimaryRole.Beast && BeastManager.Instance.BeastActive)
                            {
                                forward *= 0.6f;
                            }

                            targetPlayer.GetComponent<KnockbackComponent>().Init(new Vector3(forward.x, 0f, forward.z), 6f, 6f, 9, true);
                            GameManager.Rpc_BroadcastFollowSound(targetPlayer.Runner, "PUNCH", targetPlayer.transform.position, 30f);
                        }
                        else
                        {
                            targetPlayerCustom.Stats.UpdateDeathType("ASSASSIN");
                            targetPlayer.Rpc_Kill(player.Ref);
                        }

                        // The attacker's AssassinEffect is removed after a single use, whether the
                        // target was killed or knocked back.
                        var primaryRoleEffect = player.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is AssassinEffect);

                        if (primaryRoleEffect != null)
                        {
                            player.PlayerEffectManager.RemoveEffect(primaryRoleEffect.Object.Id);
                        }
                    }

                    // This is outside the server check, so every peer that passes the conditions
                    // plays the attack. The reset coroutine is started by its name.
                    player.UpdateAnimation(Animator.StringToHash("Attacking"), true);
                    player.StartCoroutine("WaitAndResetAttackAnimation");
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Assassinate error: " + ex);
            }
        }

        /// <summary>
        /// Shows each effect's tutorial message once per machine, because the presence of its
        /// PlayerPrefs key marks it as seen. The checks are independent, so several messages can be
        /// queued in one call.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public void CheckEffectTutorial()
        {
            try
            {
                if (Assassin && !PlayerPrefs.HasKey("ZENLERA_TUTORIAL_EFFECT_ASSASSIN"))
                {
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_TUTORIAL_EFFECT_ASSASSIN", 0.4f, 6f);
                    PlayerPrefs.SetInt("ZENLERA_TUTORIAL_EFFECT_ASSASSIN", 1);
                }

                if (Clairvoyance && !PlayerPrefs.HasKey("ZENLERA_TUTORIAL_EFFECT_CLAIRVOYANCE"))
                {
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_TUTORIAL_EFFECT_CLAIRVOYANCE", 0.4f, 6f);
                    PlayerPrefs.SetInt("ZENLERA_TUTORIAL_EFFECT_CLAIRVOYANCE", 1);
                }

                // The Midas flag key ends in _MODIFIED and differs from the message key, so only
                // this key suppresses the Midas tutorial.
                if (Midas && !PlayerPrefs.HasKey("ZENLERA_TUTORIAL_EFFECT_MIDAS_MODIFIED"))
                {
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_TUTORIAL_EFFECT_MIDAS", 0.4f, 6f);
                    PlayerPrefs.SetInt("ZENLERA_TUTORIAL_EFFECT_MIDAS_MODIFIED", 1);
                }

                // NightVision and Audition are read from the game's effect manager rather than
                // from this class. NightVision shows the TRUESIGHT message.
                if (PlayerController.PlayerEffectManager.NightVision && !PlayerPrefs.HasKey("ZENLERA_TUTORIAL_EFFECT_NIGHTVISION"))
                {
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_TUTORIAL_EFFECT_TRUESIGHT", 0.4f, 6f);
                    PlayerPrefs.SetInt("ZENLERA_TUTORIAL_EFFECT_NIGHTVISION", 1);
                }

                if (PlayerController.PlayerEffectManager.Audition && !PlayerPrefs.HasKey("ZENLERA_TUTORIAL_EFFECT_AUDITION_PLUS"))
                {
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_TUTORIAL_EFFECT_AUDITION_PLUS", 0.4f, 6f);
                    PlayerPrefs.SetInt("ZENLERA_TUTORIAL_EFFECT_AUDITION_PLUS", 1);
                }

                if (Energized && !PlayerPrefs.HasKey("ZENLERA_TUTORIAL_EFFECT_ENERGIZED"))
                {
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_TUTORIAL_EFFECT_ENERGIZED", 0.4f, 6f);
                    PlayerPrefs.SetInt("ZENLERA_TUTORIAL_EFFECT_ENERGIZED", 1);
                }

                if (Immune && !PlayerPrefs.HasKey("ZENLERA_TUTORIAL_EFFECT_IMMUNE"))
                {
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_TUTORIAL_EFFECT_IMMUNE", 0.4f, 6f);
                    PlayerPrefs.SetInt("ZENLERA_TUTORIAL_EFFECT_IMMUNE", 1);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("CheckEffectTutorial error: " + ex);
            }
        }


        /// <summary>
        /// Runs on each receiving peer, with players looked up by index. It needs an attacker with
        /// Midas, both players alive, and a target that is neither dying nor asleep.
        /// </summary>
        [Rpc]
        public static void Rpc_Petrify(NetworkRunner runner, int playerIndex, int targetPlayerIndex)
        {
            try
            {
                var playerCustom = PlayerCustomRegistry.GetPlayer(playerIndex);
                var targetPlayerCustom = PlayerCustomRegistry.GetPlayer(targetPlayerIndex);

                var player = playerCustom.PlayerController;
                var targetPlayer = targetPlayerCustom.PlayerController;

                if (playerCustom.Midas && !player.IsDead && !targetPlayer.IsDead 
                    && !targetPlayerCustom.Dying && !targetPlayerCustom.Asleep)
                {
                    if (runner.IsServer)
                    {
                        // The effect refs are copied with ToList before the loop, so removing
                        // effects does not change the collection being iterated. Every effect is
                        // removed unless it is a CustomEffect whose CanBeDispelled is false.
                        targetPlayer.PlayerEffectManager.ActiveEffects.ToList().ForEach(networkObjectRef =>
                        {
                            var effect = targetPlayer.Runner.TryGetNetworkedBehaviourFromNetworkedObjectRef<Effect>(networkObjectRef);

                            if (!(effect is CustomEffect customEffect) || customEffect.CanBeDispelled)
                            {
                                targetPlayer.PlayerEffectManager.RemoveEffect(networkObjectRef);
                            }
                        });

                        // Petrification lasts 7 seconds on a wolf and 30 seconds on a villager.
                        // Wolves also receive 16 seconds of resilience.
                        var time = targetPlayer.IsWolf ? 7f : 30f;
                        ApplyEffectToPlayer(targetPlayer, "LycansNewRoles.EffectPetrified", targetPlayer.Runner, 1f, time);

                        if (targetPlayer.IsWolf)
                        {
                            targetPlayerCustom.GrantResilience(16f);
                        }

                        // As with the assassin, the attacker's MidasEffect is used up by one
                        // petrify.
                        var primaryRoleEffect = player.PlayerEffectManager.GetActiveEffects().FirstOrDefault(o => o is MidasEffect);

                        if (primaryRoleEffect != null)
                        {
                            player.PlayerEffectManager.RemoveEffect(primaryRoleEffect.Object.Id);
                        }
                    }

                    // This is outside the server check, so the cast animation plays on every peer
                    // that passes the conditions.
                    playerCustom.PlayerAnimations.PlayNonLoopAnimation("HumanM@MagicAttackDirect1H01_R");
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("Rpc_Petrify error: " + ex);
            }
        }

        /// <summary>
        /// Petrified freezes movement animation and sets both the villager and wolf animator speeds
        /// to 0. Clearing it sets them back to 1, whatever speed they had before.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void PetrifiedChanged(Fusion.Changed<PlayerCustom> changed)
        {
            try
            {
                var custom = changed.Behaviour;

                custom.PlayerController.CanMoveAnimation = (NetworkBool)!changed.Behaviour.Petrified;

                custom.UpdateModelIfNeeded();

                var animator = custom.Petrified ? 0f : 1f;

                Traverse.Create(custom.PlayerController).Field<Animator>("villagerAnimator").Value.speed = animator;
                Traverse.Create(custom.PlayerController).Field<Animator>("wolfAnimator").Value.speed = animator;
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("PetrifiedChanged error: " + ex);
            }
        }

        /// <summary>
        /// Refreshes target-related UI and sounds when a player's role target changes. Nothing
        /// happens while the game is starting or has ended.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void PrimaryRoleTargetRefChanged(Fusion.Changed<PlayerCustom> changed)
        {
            try
            {
                if (GameManager.LocalGameState == GameState.EGameState.Starting || GameManager.LocalGameState == GameState.EGameState.End)
                    return;

                var custom = changed.Behaviour;
                var player = custom.PlayerController;

                // Role UI, sounds and the target arrow are handled only when this player is the
                // one currently played or observed.
                if (custom.IsCurrentlyPlayedOrObserved)
                {
                    if (custom.NewPrimaryRole == PlayerNewPrimaryRole.Spy)
                    {
                        // The Spy's name highlight always gets a one-element list holding the
                        // target. The cue sound plays only when a real target is set.
                        custom.UpdatePlayersWithSpecificColor(new List<PlayerRef>() { custom.PrimaryRoleTargetRef });
                        if (custom.PrimaryRoleTargetRef != PlayerRef.None)
                        {
                            AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Sfx, 0.35f);
                        }
                    }
                    else if (custom.NewPrimaryRole == PlayerNewPrimaryRole.Mercenary)
                    {
                        custom.UpdatePlayersWithSpecificColor(new List<PlayerRef>() { custom.PrimaryRoleTargetRef });
                        if (custom.PrimaryRoleTargetRef != PlayerRef.None)
                        {
                            AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Sfx, 0.35f);
                            AudioManager.Play("RELOAD", AudioManager.MixerTarget.Sfx, 0.35f);
                        }

                        // A Mercenary target change refreshes visibility for every registered
                        // player, then the Mercenary's description.
                        foreach (var targetPlayer in PlayerCustomRegistry.AllPlayers)
                        {
                            targetPlayer.UpdateVisibility();
                        }

                        custom.UpdateDescriptionStatusIfNeeded();
                    }
                    else
                    {
                        // Necromancer, Warlock and Possessor refresh the description. Investigator
                        // plays a cue when a target is set. Other powers do nothing here.
                        switch (custom.PrimaryRolePower)
                        {
                            case PlayerPrimaryRolePower.Necromancer:
                                custom.UpdateDescriptionStatusIfNeeded();
                                break;
                            case PlayerPrimaryRolePower.Warlock:
                                custom.UpdateDescriptionStatusIfNeeded();
                                break;
                            case PlayerPrimaryRolePower.Possessor:
                                custom.UpdateDescriptionStatusIfNeeded();
                                break;
                            case PlayerPrimaryRolePower.Investigator:
                                if (custom.PrimaryRoleTargetRef != PlayerRef.None)
                                {
                                    AudioManager.Play("PowerAvailable", AudioManager.MixerTarget.Sfx, 0.35f);
                                }
                                break;
                            case PlayerPrimaryRolePower.Deceiver:
                                break;
                            case PlayerPrimaryRolePower.Saboteur:
                                break;
                            default:
                                break;
                        }
                    }

                    custom.UpdateTargetArrowComponent();
                }

                // This check runs outside the observed-player block. Whenever a Predator's target
                // becomes the local camera's PovPlayer, the local viewer gets the warning and wolf
                // sound.
                if (custom.PrimaryRolePower == PlayerPrimaryRolePower.Predator
                    && custom.PrimaryRoleTargetRef == PlayerController.Local.LocalCameraHandler.PovPlayer.Ref)
                {
                    
                    UIManager.ShowRedCenterMessage("ZENLERA_UI_PREDATOR_TARGET_WARNING", 0.5f, 4f);
                    AudioManager.Play("WOLF", AudioManager.MixerTarget.Sfx);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogError("PrimaryRoleTargetRefChanged error: " + ex);
            }
        }

        /// <summary>
        /// Recolours player names in the game UI list. The colour starts as cyan, is replaced by a
        /// colour for NewPrimaryRole, then replaced again by one for PrimaryRolePower when that
        /// switch matches. For example, a Spy with the Tracker power gets the Tracker colour.
        /// </summary>
        private void UpdatePlayersWithSpecificColor(List<PlayerRef> playersWithSpecificColor)
        {
            Color specificColor = Color.cyan;

            switch (NewPrimaryRole)
            {
                case PlayerNewPrimaryRole.Spy:
                    specificColor = PlayerColorInListForSpy;
                    break;
                case PlayerNewPrimaryRole.Lover:
                    specificColor = PlayerColorInListForLovers;
                    break;
                case PlayerNewPrimaryRole.Beast:
                    specificColor = PlayerColorInListForBeast;
                    break;
                case PlayerNewPrimaryRole.Mercenary:
                    specificColor = PlayerColorInListForMercenary;
                    break;
                case PlayerNewPrimaryRole.Voodoo:
                    specificColor = PlayerColorInListForVoodoo;
                    break;
                case PlayerNewPrimaryRole.Kidnapper:
                    specificColor = PlayerColorInListForKidnapper;
                    break;
                default:
                    break;
            }

            switch (PrimaryRolePower)
            {
                case PlayerPrimaryRolePower.Necromancer:
                    specificColor = PlayerColorInListForNecromancer;
                    break;
                case PlayerPrimaryRolePower.Warlock:
                    specificColor = PlayerColorInListForWarlock;
                    break;
                case PlayerPrimaryRolePower.Possessor:
                    specificColor = PlayerColorInListForDetective;
                    break;
                case PlayerPrimaryRolePower.Predator:
                    specificColor = PlayerColorInListForPredator;
                    break;
                case PlayerPrimaryRolePower.Host:
                    specificColor = PlayerColorInListForHost;
                    break;
                case PlayerPrimaryRolePower.Tracker:
                    specificColor = PlayerColorInListForTracker;
                    break;
                case PlayerPrimaryRolePower.Investigator:
                    specificColor = PlayerColorInListForInvestigator;
                    break;
                case PlayerPrimaryRolePower.Deceiver:
                    break;
                case PlayerPrimaryRolePower.Saboteur:
                    break;
                case PlayerPrimaryRolePower.Sneak:
                    break;
                case PlayerPrimaryRolePower.Acrobat:
                    break;
                default:
                    break;
            }

            // The private _playerDisplays dictionary and each display's username text are read
            // through Traverse. Every display in it is recoloured.
            var playerDisplayDic = Traverse.Create(GameManager.Instance.gameUI).Field<Dictionary<PlayerRef, PlayerDisplay>>("_playerDisplays").Value;

            foreach (var playerDisplay in playerDisplayDic)
            {
                TextMeshProUGUI username = Traverse.Create(playerDisplay.Value).Field<TextMeshProUGUI>("username").Value;

                if (playersWithSpecificColor.Contains(playerDisplay.Key))
                {
                    Color color = specificColor;

                    username.color = color;
                }
                else
                {
                    // Names not in the list get the same fixed colour, with alpha 0.2 when the
                    // display is marked dead and 0.6 otherwise.
                    bool isDead = Traverse.Create(playerDisplay.Value).Field<bool>("_isDead").Value;

                    if (isDead)
                    {
                        username.color = new Color(255f, 255f, 255f, 0.2f);
                    }
                    else
                    {
                        username.color = new Color(255f, 255f, 255f, 0.6f);
                    }

                }
            }

            PlayersWithSpecificColor = playersWithSpecificColor;
        }
    }
}
