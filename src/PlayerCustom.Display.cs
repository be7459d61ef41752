/*
 * Decides, for the player whose camera the local client is viewing through (the POV player), how
 * this player should appear. UpdateVisible first works out CamouflageLevelForPovPlayer. It then
 * plays each status particle only when the player is both visible and uncamouflaged, and finally
 * picks see-through, camouflage, astral or normal shaders. PlayerVisualToShowForPovPlayer decides
 * whose skin is drawn when an illusion or confusion applies. The remaining methods set model scale
 * and voice pitch, mute local audio, clear all particles, compute whether the movement animation
 * is allowed, and apply resilience effects.
 */
using LycansNewRoles.NewEffects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;
using LycansNewRoles.NewItems.Accessories;
using HarmonyLib;
using LycansNewRoles.PowerObjects;
using LycansNewRoles;
using static LycansNewRoles.BalancingValues;

namespace LycansNewRoles
{
    public partial class PlayerCustom : NetworkBehaviour
    {
        /// <summary>
        /// Records the requested visibility, then rebuilds this player's look for the current POV
        /// player. Camouflage levels run 0 (none) to 3 (strongest), and 100 means astral. Math.Max
        /// keeps the highest level when several sources apply. The local visible parameter can drop
        /// to false for this call, while the Visible field keeps the value that was passed in.
        /// </summary>
        private void UpdateVisible(bool visible)
        {
            Visible = visible;
            PlayerCustom pov = PlayerCustomRegistry.GetPlayer(PlayerController.Local.LocalCameraHandler.PovPlayer.Ref);
            // Reset before every recompute so the level reflects only current conditions and never
            // carries over from an earlier call.
            CamouflageLevelForPovPlayer = 0;
            // Shadow cloaking only affects wolf POV players without night vision.
            if (pov.PlayerController.IsWolf && !pov.PlayerController.PlayerEffectManager.NightVision)
            {
                // A Shadow with NewPrimaryRoleUniqueBool set acts as a cloaking source for players
                // near it.
                foreach (var target in PlayerCustomRegistry.Where(o => o.PrimaryRolePower == PlayerPrimaryRolePower.Shadow && o.NewPrimaryRoleUniqueBool))
                {
                    // Skips Shadows farther than 20 units (scaled by the map multiplier) from this
                    // player, so only nearby Shadows cloak anyone.
                    if (!(Vector3.Distance(target.PlayerController.transform.position, PlayerController.transform.position) <= 20f * DistanceMultiplierByMap(GameManager.Instance.MapID))) continue;

                    // The distance that sets the level is between the POV player and this player,
                    // not the Shadow. With multiplier 1: 50 units hides the player, 30 gives level
                    // 3, 15 gives level 2 and 5 gives level 1.
                    float distance = Vector3.Distance(pov.PlayerController.transform.position, PlayerController.transform.position);
                    if (distance > 40f * DistanceMultiplierByMap(GameManager.Instance.MapID))
                    {
                        visible = false;
                    }
                    else if (distance > 25f * DistanceMultiplierByMap(GameManager.Instance.MapID))
                    {
                        CamouflageLevelForPovPlayer = Math.Max(CamouflageLevelForPovPlayer, 3);
                    }
                    else if (distance > 10f * DistanceMultiplierByMap(GameManager.Instance.MapID))
                    {
                        CamouflageLevelForPovPlayer = Math.Max(CamouflageLevelForPovPlayer, 2);
                    }
                    else
                    {
                        CamouflageLevelForPovPlayer = Math.Max(CamouflageLevelForPovPlayer, 1);
                    }
                }
            }
            // Night vision on the POV player cancels both effect-based and Spotter camouflage.
            if (!pov.PlayerController.PlayerEffectManager.NightVision)
            {
                // A CamouflageEffect raises the level to at least 2 for any POV player.
                if (PlayerController.PlayerEffectManager.GetActiveEffects().Any(o => o is CamouflageEffect))
                {
                    CamouflageLevelForPovPlayer = Mathf.Max(CamouflageLevelForPovPlayer, 2);
                }
                else if (pov.PlayerController.IsWolf && PrimaryRolePower == PlayerPrimaryRolePower.Spotter)
                {
                    // A Spotter seen by a wolf gets level 2 while the Spotter flag is set,
                    // otherwise level 1.
                    if (Spotter)
                    {
                        CamouflageLevelForPovPlayer = Mathf.Max(CamouflageLevelForPovPlayer, 2);
                    }
                    else
                    {
                        CamouflageLevelForPovPlayer = Mathf.Max(CamouflageLevelForPovPlayer, 1);
                    }
                }
            }
            // An astral POV player with an active power sees everyone at level 100, overriding
            // every earlier value; this selects the astral shader below.
            if (pov.SecondaryRole == PlayerSecondaryRole.BothAstral && pov.SecondaryRolePowerActive)
            {
                CamouflageLevelForPovPlayer = 100;
            }
            // A player never appears camouflaged from their own point of view.
            if (CamouflageLevelForPovPlayer > 0 && pov.Ref == Ref)
            {
                CamouflageLevelForPovPlayer = 0;
            }
            // The third-person model uses plain visibility, so camouflaged players are still drawn
            // with camouflage shaders. The icon and every status particle need
            // visibleWithCamouflage, so camouflaged players show no status effects.
            bool visibleWithCamouflage = visible && CamouflageLevelForPovPlayer == 0;

            PlayerController.ShowThirdPersonModels(visible);
            UpdateIconAbovePlayer(visibleWithCamouflage);

            // Stinking effect
            var particleStinking = StinkingParticleSystem.GetComponent<ParticleSystem>();
            if (Stinking && visibleWithCamouflage)
            {
                // Each particle block below follows one pattern: Play when the state is on and the
                // player is visibly uncamouflaged, otherwise Stop and Clear so no leftover
                // particles linger.
                particleStinking.Play();
            }
            else
            {
                particleStinking.Stop();
                particleStinking.Clear();
            }

            // Truesight effect
            foreach (var particle in TruesightParticleSystem.GetComponentsInChildren<ParticleSystem>())
            {
                // Truesight marks players who have night vision, but only as others see them: it
                // is skipped while this player is being played or observed. Each system is tinted
                // with this player's colour from ColorIndex.
                if (PlayerController.PlayerEffectManager.NightVision
                     && !IsCurrentlyPlayedOrObserved
                     && visibleWithCamouflage)
                {
                    var particleMain = particle.main;
                    particleMain.startColor = ColorManager.GetColor(ColorIndex);
                    particle.Play();
                }
                else
                {
                    particle.Stop();
                    particle.Clear();
                }
            }

            // Midas effect
            foreach (var particle in MidasParticleSystemHandLeft.GetComponentsInChildren<ParticleSystem>())
            {
                // Both hands use the same Midas condition, so the left and right effects switch on
                // and off together.
                if (Midas && visibleWithCamouflage)
                    particle.Play();
                else
                {
                    particle.Stop();
                    particle.Clear();
                }
            }
            foreach (var particle in MidasParticleSystemHandRight.GetComponentsInChildren<ParticleSystem>())
            {
                if (Midas && visibleWithCamouflage)
                    particle.Play();
                else
                {
                    particle.Stop();
                    particle.Clear();
                }
            }

            // Vampire effect
            foreach (var particle in VampireParticleSystem.GetComponentsInChildren<ParticleSystem>())
            {
                // The vampire, haunted and camouflage checks scan the active effect list by type
                // on every call, rather than reading a flag.
                if (PlayerController.PlayerEffectManager.GetActiveEffects().Any(o => o is VampireEffect)
                     && visibleWithCamouflage)
                    particle.Play();
                else
                {
                    particle.Stop();
                    particle.Clear();
                }
            }

            // Speed effect
            var particleSpeed = SpeedParticleSystem.GetComponent<ParticleSystem>();
            if (PlayerController.PlayerEffectManager.BonusSpeed && visibleWithCamouflage)
            {
                particleSpeed.Play();
            }
            else
            {
                particleSpeed.Stop();
                particleSpeed.Clear();
            }

            // Haunted effect
            foreach (var particle in HauntedParticleSystem.GetComponentsInChildren<ParticleSystem>())
            {
                if (PlayerController.PlayerEffectManager.GetActiveEffects().Any(o => o is HauntedEffect)
                     && visibleWithCamouflage)
                    particle.Play();
                else
                {
                    particle.Stop();
                    particle.Clear();
                }
            }

            // Asleep effect
            var particleAsleep = AsleepParticleSystem.GetComponent<ParticleSystem>();
            if (Asleep && visibleWithCamouflage)
            {
                particleAsleep.Play();
            }
            else
            {
                particleAsleep.Stop();
                particleAsleep.Clear();
            }

            // Banished and cultist capture share one root system plus its children, so either
            // state plays all of them.
            var particleBanished = BanishedParticleSystem.GetComponent<ParticleSystem>();
            var particleCultist = particleBanished.GetComponentsInChildren<ParticleSystem>();
            if ((Banished || CapturedByCultist) && visibleWithCamouflage)
            {
                particleBanished.Play();
                foreach (var particle in particleCultist)
                    particle.Play();
            }
            else
            {
                particleBanished.Stop();
                foreach (var particle in particleCultist)
                {
                    particle.Stop();
                    particle.Clear();
                }
            }

            // Molotov (fire) effect
            var particleMolotov = MolotovBurnParticleSystem.GetComponent<ParticleSystem>();
            if (Burning && visibleWithCamouflage)
            {
                particleMolotov.Play();
            }
            else
            {
                particleMolotov.ClearAndStop();
            }

            // Purifier (fire) effect
            var particlePurifierBurn = PurifierBurnParticleSystem.GetComponent<ParticleSystem>();
            if (PurifierBurn && visibleWithCamouflage)
            {
                particlePurifierBurn.Play();
            }
            else
            {
                particlePurifierBurn.ClearAndStop();
            }

            // Confused effect
            var particleConfused = ConfusedParticleSystem.GetComponentsInChildren<ParticleSystem>();
            if (Confused && visibleWithCamouflage)
            {
                foreach (var particle in particleConfused)
                    particle.Play();
            }
            else
            {
                foreach (var particle in particleConfused)
                {
                    particle.Stop();
                    particle.Clear();
                }
            }

            // Forced transform effect
            var particleForcedTransform = ForcedTransformParticleSystem.GetComponent<ParticleSystem>();
            // The forced-transformation particles need the player to be in wolf form as well as
            // forced.
            if (ForcedTransformation && PlayerController.IsWolf && visibleWithCamouflage)
            {
                particleForcedTransform.Play();
            }
            else
            {
                particleForcedTransform.ClearAndStop();
            }

            // Without the illusion setup, the method returns here, so shaders, the heart highlight
            // and the pet's visibility are all left unchanged.
            if (!Plugin.PlayerIllusionCreated) return;
            // See-through applies if any of these holds: the player is detected; a Spotter POV
            // watches a wolf; a wolf is glowing; the POV Scout's radar lists this wolf; a zooming
            // spyglass targets someone 40 or more units away; or a Host POV is within 30 units of
            // a parasite outside voting.
            bool seethrough =
                Detected
                || (pov.Spotter && PlayerController.IsWolf)
                || (PlayerController.IsWolf && PlayerController.PlayerEffectManager.Glowing)
                || (PlayerController.IsWolf && pov.PrimaryRolePower == PlayerPrimaryRolePower.Scout && ScoutRadar.AssociatedRadars.Any(o => o.CreatorRef == pov.Ref && o.WolvesInRange.Any(j => j == Ref)))
                || (pov.PlayerController.Item is SpyglassItem && pov.PlayerController.IsZooming && Vector3.Distance(pov.PlayerController.transform.position, PlayerController.transform.position) >= 40f)
                || (pov.PrimaryRolePower == PlayerPrimaryRolePower.Host && Parasite && GameManager.LocalGameState != GameState.EGameState.Meeting && Vector3.Distance(pov.PlayerController.transform.position, PlayerController.transform.position) <= 30f);
            // A Spotter POV player in wolf role sees through anyone within 12 units, whatever that
            // player's role.
            if (pov.PrimaryRolePower == PlayerPrimaryRolePower.Spotter && pov.Spotter && pov.PlayerController.IsWolf && pov.PlayerController.Role == PlayerController.PlayerRole.Wolf
                && Vector3.Distance(pov.PlayerController.transform.position, PlayerController.transform.position) <= 12f)
                seethrough = true;
            // Debug output reports the spyglass distance and result for the local player only.
            if (pov.PlayerController.Item is SpyglassItem && pov.PlayerController.IsZooming)
            {
                LycansUtility.AddLogOnlyForMe("Spyglass: player " + PlayerController.PlayerData.Username.ToString() + ", distance is " + Vector3.Distance(pov.PlayerController.transform.position, PlayerController.transform.position).ToString() + ", seethrough: " + seethrough.ToString());
            }
            // The remaining checks run only when no earlier rule has set see-through. A Runemaster
            // reveals wolves within 10 units of any rune they own.
            if (!seethrough && PlayerController.IsWolf && pov.PrimaryRolePower == PlayerPrimaryRolePower.Runemaster)
            {
                if (pov.AssociatedRunes.Any(o => Vector3.Distance(o.transform.position, PlayerController.transform.position) <= 10f))
                {
                    seethrough = true;
                }
            }
            // A crystal ball reveals wolves within 20 units, scaled by the scout-radar map
            // multiplier rather than the distance multiplier.
            if (!seethrough && PlayerController.IsWolf && pov.Accessory is AccessoryCrystalBall && Vector3.Distance(pov.PlayerController.transform.position, PlayerController.transform.position) <= (20f * ScoutRadarRadiusMultiplierByMap(GameManager.Instance.MapID)))
            {
                seethrough = true;
            }
            // Clairvoyance reveals any player, not only wolves, within 40 units at the same
            // scaling.
            if (!seethrough && pov.Clairvoyance && Vector3.Distance(pov.PlayerController.transform.position, PlayerController.transform.position) <= (40f * ScoutRadarRadiusMultiplierByMap(GameManager.Instance.MapID)))
            {
                seethrough = true;
            }

            if (PlayerController.IsDead)
            {
                // Dont show seethrough on already dead player so you can look at them without being limited to your vision to identify them.
                seethrough = false;
            }
            List<MeshRenderer> meshRenderersOfHats = new();
            int hatIndex = Traverse.Create(PlayerController).Property<int>("HatIndex").Value;
            if (hatIndex >= 0 && hatIndex < PlayerController.hats.transform.childCount)
            {
                GameObject playerHat = PlayerController.hats.transform.GetChild(hatIndex).gameObject;
                meshRenderersOfHats.AddRange(playerHat.GetComponentsInChildren<MeshRenderer>().ToList());
            }
            // The villager and wolf renderers are private, so they are read by field name through
            // Harmony's Traverse.
            SkinnedMeshRenderer villagerMeshRenderer = Traverse.Create(PlayerController).Field<SkinnedMeshRenderer>("villagerMeshRenderer").Value;
            SkinnedMeshRenderer wolfMeshRenderer = Traverse.Create(PlayerController).Field<SkinnedMeshRenderer>("wolfMeshRenderer").Value;
            // See-through is never shown during voting, even when every other condition holds.
            if (seethrough && GameManager.LocalGameState != GameState.EGameState.Meeting)
            {
                // Set see through
                PlayerController.GetComponent<PlayerHeartSeethroughComponent>().SetVisible(pov.Ref != Ref && !PlayerController.IsDead, PlayerController.IsWolf);
                // The skin colour is reset from SkinIndex before the see-through shaders replace
                // the villager and wolf shaders.
                LycansUtility.ResetSkinColor(villagerMeshRenderer, SkinIndex);
                villagerMeshRenderer.material.shader = SeeThroughShaderHuman;
                wolfMeshRenderer.material.shader = SeeThroughShaderWolf;
                UpdateModelIfNeeded(ShaderType.Detected);
            }
            else
            {
                // Remove see through
                PlayerController.GetComponent<PlayerHeartSeethroughComponent>().SetVisible(false, PlayerController.IsWolf);
                // The default shader comes from the skin of whichever player
                // PlayerVisualToShowForPovPlayer picks, so an illusion also carries the target's
                // shader.
                int indexToShow = PlayerVisualToShowForPovPlayer().SkinIndex;
                var primaryShaderToApply = Plugin.Skins[indexToShow].DefaultShader;
                var secondaryShaderToApply = RegularWolfShader;

                // The wolf shader is one step stronger than the villager's: level 1 gives villager
                // L1 and wolf L2, level 2 gives L2 and L3, and level 3 gives L3 for both. Level
                // 100 swaps only the villager to astral and leaves the wolf on the regular shader.
                switch (CamouflageLevelForPovPlayer)
                {
                    case 1:
                        primaryShaderToApply = CamouflageLevel1Shader;
                        secondaryShaderToApply = CamouflageLevel2Shader;
                        break;

                    case 2:
                        primaryShaderToApply = CamouflageLevel2Shader;
                        secondaryShaderToApply = CamouflageLevel3Shader;
                        break;

                    case 3:
                        primaryShaderToApply = CamouflageLevel3Shader;
                        secondaryShaderToApply = CamouflageLevel3Shader;
                        break;

                    case 100:
                        primaryShaderToApply = AstralShader;
                        break;

                    default:
                        break;
                }
                // Camouflaged players get their skin colour reset before the camouflage shader
                // goes on.
                if (CamouflageLevelForPovPlayer > 0)
                    LycansUtility.ResetSkinColor(villagerMeshRenderer, SkinIndex);

                UpdateModelIfNeeded(CamouflageLevelForPovPlayer > 0? 
                    ShaderType.Camouflage :
                    ShaderType.Normal);

                villagerMeshRenderer.material.shader = primaryShaderToApply;
                // Every wolf material is changed, while only the villager's main material is.
                foreach (var wolfMaterial in wolfMeshRenderer.materials)
                {
                    wolfMaterial.shader = secondaryShaderToApply;
                }
                // A visible, camouflaged player has their hats hidden; this method never
                // reactivates them.
                if (visible && CamouflageLevelForPovPlayer > 0)
                    PlayerController.hatsContainer.SetActive(false);
            }
            // The pet's visibility is refreshed last, after this player's state is settled.
            if (CurrentPet != null) CurrentPet.UpdateVisibility();
        }

        
        /// <summary>
        /// Returns the player whose appearance should be drawn for this player. With no POV player,
        /// this player is returned. A confused POV player sees everyone as themselves. An illusion
        /// target is shown instead, unless the POV player has night vision. For example, A under an
        /// illusion of B looks like B to a normal viewer but like A to a night-vision viewer.
        /// </summary>
        public PlayerCustom PlayerVisualToShowForPovPlayer()
        {
            if (PlayerController.Local.LocalCameraHandler.PovPlayer == null)
                return this;
            PlayerCustom pov = PlayerCustomRegistry.GetPlayer(PlayerController.Local.LocalCameraHandler.PovPlayer.Ref);

            if (pov.Confused) return pov;
            if (IllusionTarget != PlayerRef.None && !pov.PlayerController.PlayerEffectManager.NightVision)
                return PlayerCustomRegistry.GetPlayer(IllusionTarget);
            return this;
        }
        /// <summary>
        /// Shows the wolf model when this player is a wolf, or when the POV player has Paranoia.
        /// Does nothing when no POV player exists.
        /// </summary>
        public void UpdateModelCustom()
        {
            if (PlayerController.Local.LocalCameraHandler.PovPlayer != null)
                PlayerController.UpdateModel(PlayerController.IsWolf || PlayerController.Local.LocalCameraHandler.PovPlayer.PlayerEffectManager.Paranoia);
        }

        /// <summary>
        /// Stops and clears every particle system on this player, including the chaos, downed,
        /// exorcised and priest-shield systems that UpdateVisible does not manage. Does nothing
        /// while waiting for players or starting.
        /// </summary>
        public void ClearAllParticleEffects()
        {
            if (GameManager.LocalGameState == GameState.EGameState.Pregame || GameManager.LocalGameState == GameState.EGameState.Starting) return;
            var particleStinking = StinkingParticleSystem.GetComponent<ParticleSystem>();
            particleStinking.ClearAndStop();

            foreach (var particle in TruesightParticleSystem.GetComponentsInChildren<ParticleSystem>())
            {
                particle.ClearAndStop();
            }

            foreach (var particle in MidasParticleSystemHandLeft.GetComponentsInChildren<ParticleSystem>())
            {
                particle.ClearAndStop();
            }
            foreach (var particle in MidasParticleSystemHandRight.GetComponentsInChildren<ParticleSystem>())
            {
                particle.ClearAndStop();
            }
            foreach (var particle in VampireParticleSystem.GetComponentsInChildren<ParticleSystem>())
            {
                particle.ClearAndStop();
            }

            var particleSpeed = SpeedParticleSystem.GetComponent<ParticleSystem>();
            particleSpeed.ClearAndStop();

            foreach (var particle in HauntedParticleSystem.GetComponentsInChildren<ParticleSystem>())
            {
                particle.ClearAndStop();
            }

            var particleAsleep = AsleepParticleSystem.GetComponent<ParticleSystem>();
            particleAsleep.ClearAndStop();

            var particleBanished = BanishedParticleSystem.GetComponent<ParticleSystem>();
            particleBanished.ClearAndStop();
            foreach (var particle in particleBanished.GetComponentsInChildren<ParticleSystem>())
            {
                particle.ClearAndStop();
            }

            var particleMolotov = MolotovBurnParticleSystem.GetComponent<ParticleSystem>();
            particleMolotov.ClearAndStop();

            var particlePurifierBurn = PurifierBurnParticleSystem.GetComponent<ParticleSystem>();
            particlePurifierBurn.ClearAndStop();

            var particleChaos = ChaosParticleSystem.GetComponent<ParticleSystem>();
            particleChaos.ClearAndStop();

            foreach (var particle in ConfusedParticleSystem.GetComponentsInChildren<ParticleSystem>())
            {
                particle.ClearAndStop();
            }

            foreach (var particle in DownedParticleSystem.GetComponentsInChildren<ParticleSystem>())
            {
                particle.ClearAndStop();
            }

            var particleExorcism = ExorcisedParticleSystem.GetComponent<ParticleSystem>();
            particleExorcism.ClearAndStop();

            foreach (var particle in PriestShieldParticleSystem.GetComponentsInChildren<ParticleSystem>())
            {
                particle.ClearAndStop();
            }

            var particleStink = StinkingParticleSystem.GetComponent<ParticleSystem>();
            particleStink.ClearAndStop();

            var particleForcedTransform = ForcedTransformParticleSystem.GetComponent<ParticleSystem>();
            particleForcedTransform.ClearAndStop();
        }
        /// <summary>
        /// Only the local player's own instance acts. AudioListener.volume is global, so deafness,
        /// phasing, exorcism or sleep mutes all game audio on this client. Any other state restores
        /// full volume.
        /// </summary>
        public void UpdateAudition()
        {
            if (Ref == PlayerController.Local.Ref)
            {
                if (Deaf || Phasing || Exorcised || Asleep)
                {
                    AudioListener.volume = 0f;
                }
                else
                {
                    AudioListener.volume = 1f;
                }
            }
        }
        /// <summary>
        /// Giant takes priority over Tiny. Giant scales the villager to 8 and the wolf to 3.2,
        /// which is 8 times the normal 0.4. Tiny gives 0.05 (one twentieth) and 0.15. Otherwise the
        /// villager is 1 and the wolf 0.4, or 0.45 for Beast.
        /// </summary>
        public void UpdateScaleAndPitch()
        {
            // Both model transforms are private fields of PlayerEffectManager, read by name
            // through reflection.
            Transform HumanTransform = Traverse.Create(PlayerController.PlayerEffectManager).Field<Transform>("villager").Value;
            Transform WolfTransform = Traverse.Create(PlayerController.PlayerEffectManager).Field<Transform>("wolf").Value;
            if (PlayerController.PlayerEffectManager.Giant)
            {
                HumanTransform.localScale = new Vector3(8f, 8f, 8f);
                WolfTransform.localScale = new Vector3(3.2f, 3.2f, 3.2f);
            }
            else if (Tiny)
            {
                HumanTransform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
                WolfTransform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
            }
            else
            {
                HumanTransform.localScale = Vector3.one;
                if (NewPrimaryRole == PlayerNewPrimaryRole.Beast)
                {
                    WolfTransform.localScale = new Vector3(0.45f, 0.45f, 0.45f);
                }
                else
                {
                    WolfTransform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                }

            }

            // The camera anchor is recomputed after scaling. Giant or tiny players lose their
            // interact collider and hitbox. A dead player's hitbox is left as it is.
            PlayerController.UpdateCameraAnchorOffset();
            PlayerController.EnableInteractCollider(!Tiny && !PlayerController.PlayerEffectManager.Giant);
            if (!PlayerController.IsDead)
                PlayerController.EnablePlayerHitBox(!Tiny && !PlayerController.PlayerEffectManager.Giant);

            // Pitch is updated only when a voice speaker component exists, and the pitch is
            // derived from this player's current state.
            VoiceSpeaker voiceSpeakerComponent = PlayerController.GetComponentInChildren<VoiceSpeaker>();
            if (voiceSpeakerComponent != null)
            {
                voiceSpeakerComponent.UpdatePitch(VoiceChanges.GetVoicePitch(PlayerController, this));
            }
        }
        /// <summary>
        /// Coroutine: waits the given number of seconds, then refreshes the wolf colour. It only
        /// runs when started through StartCoroutine.
        /// </summary>
        public IEnumerator WaitAndUpdateWolfColor(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            UpdateWolfColor();
        }
        /// <summary>
        /// Coroutine: plays the success-shot sound after the delay, on the SFX mixer at volume and
        /// pitch 1.
        /// </summary>
        public IEnumerator WaitAndPlaySuccessShot(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            AudioManager.Play("SUCCESS_SHOT", AudioManager.MixerTarget.Sfx, 1f, 1f);
        }
        /// <summary>
        /// Colour priority is the Beast colour while the beast is active and this player is the
        /// Beast, then the zombie wolf colour, and black otherwise.
        /// </summary>
        public Color WolfColor
        {
            get
            {
                if (BeastManager.Instance.BeastActive && NewPrimaryRole == PlayerNewPrimaryRole.Beast)
                    return BeastModelColor;
                if (HasZombieColor)
                    return SkinColorZombieWolf;
                return Color.black;
            }
        }
        /// <summary>
        /// Copies the custom movement rule into the controller's animation flag.
        /// </summary>
        public void UpdateCanMoveAnimation()
        {
            PlayerController.CanMoveAnimation = CanMoveCustom();
        }
        /// <summary>
        /// Returns false in any movement-blocking state or while a channelled timer is running, and
        /// true otherwise. The rules are checked in order, and the first false returns immediately.
        /// </summary>
        private bool CanMoveCustom()
        {

            if (Paralyzed || Downed || Dying || Asleep || Banished || CapturedByCultist || PlayerController.IsTrapped || Jump) return false;

            if (PrimaryRoleActionTimer.IsRunning)
            {
                // While the primary action timer runs, movement is blocked except for the listed
                // roles and powers, and always blocked for Runemaster.
                if (NewPrimaryRole != PlayerNewPrimaryRole.Voodoo && NewPrimaryRole != PlayerNewPrimaryRole.Cultist && PrimaryRolePower != PlayerPrimaryRolePower.Warlock && PrimaryRolePower != PlayerPrimaryRolePower.Necromancer && PrimaryRolePower != PlayerPrimaryRolePower.Acrobat && PrimaryRolePower != PlayerPrimaryRolePower.Exorcist && PrimaryRolePower != PlayerPrimaryRolePower.Survivalist && PrimaryRolePower != PlayerPrimaryRolePower.Scout && PrimaryRolePower != PlayerPrimaryRolePower.Magician && PrimaryRolePower != PlayerPrimaryRolePower.Shadow || PrimaryRolePower == PlayerPrimaryRolePower.Runemaster) return false;
            }
            if (SecondaryRoleActionTimer.IsRunning)
            {
                // Teleporter, Medium and Scavenger cannot move while their secondary action timer
                // runs; other secondary roles fall through.
                switch (SecondaryRole)
                {
                    case PlayerSecondaryRole.BothTeleporter:
                    case PlayerSecondaryRole.BothMedium:
                    case PlayerSecondaryRole.BothScavenger:
                        return false;
                }
            }
            if (SecondaryRolePowerActive)
            {
                // Astral and Actor cannot move while their secondary power is active.
                if (SecondaryRole == PlayerSecondaryRole.BothAstral || SecondaryRole == PlayerSecondaryRole.BothActor) return false;
            }
            // Sabotage, survivalist save, trap disarm and corpse looting each block movement while
            // their timer runs.
            if (SabotageTimer.IsRunning || SurvivalistSaveTimer.IsRunning || TrapDisarmTimer.IsRunning || LootCorpseTimer.IsRunning) return false;

            return true;
        }

        /// <summary>
        /// Applies Resilience for the given duration and Endurance for half of it, both at strength
        /// 1. A player who already has Resilience gets the duration halved first. For example, 10
        /// seconds gives 10 and 5, or 5 and 2.5 if already resilient.
        /// </summary>
        public void GrantResilience(float duration)
        {
            if (Resilience)
                duration = duration * 0.5f;
            ApplyEffectToPlayer(PlayerController, "LycansNewRoles.EffectResilience", Runner, 1f, duration);
            ApplyEffectToPlayer(PlayerController, "LycansNewRoles.EffectEndurance", Runner, 1f, duration * 0.5f);
        }
    }
}
