/*
 * Launches a drone. On entry it attaches a new UltronDroneController to the body and points it at
 * the UltronTracker's current target, if any; a target on the caster's team makes it a healer with
 * double radius. It then plays the ready animation, a sound and a spawn effect above the body,
 * choosing the effect by skin. FixedUpdate plays the fire animation at half the duration, and the
 * authority returns to the main state at full duration.
 */
using EntityStates;
using RoR2.Audio;
using UnityEngine;
using RoR2;
using UnityEngine.AddressableAssets;

namespace Ultron.GalraRex
{
    public class FireDrone : BaseSkillState
    {
        public float baseDuration = 1.2f;

        private float duration;
        private bool hasFired;

        /// <summary>
        /// AddComponent attaches another controller on each entry, so several can exist on one
        /// body.
        /// </summary>
        public UltronDroneController drone;

        public override void OnEnter()
        {
            base.OnEnter();

            // At attack speed 1.5 the duration is 0.8 s: the drone spawns and the fire animation
            // starts at 0.4 s, and the state can be interrupted by anything from 0.6 s.
            this.duration = this.baseDuration / base.attackSpeedStat;

            drone = base.gameObject.AddComponent<UltronDroneController>();
            drone.ownerBody = base.characterBody;

            UltronTracker tracker = base.GetComponent<UltronTracker>();
            if(tracker)
            {
                HurtBox target = tracker.GetTrackingTarget();
                if(target && target.healthComponent)
                {
                    drone.target = target.healthComponent;

                    // Same-team targets make the drone a healer; targets on other teams keep the
                    // default radius.
                    if(target.healthComponent.body.teamComponent && target.healthComponent.body.teamComponent.teamIndex == GetTeam())
                    {
                        drone.isHealer = true;
                        drone.radius *= 2f;
                    }
                }
            }

            drone.spawnDuration = duration * 0.5f;

            base.PlayCrossfade("Body", "ReadyDrone", "Drone.playbackRate", 0.5f * this.duration, 0.05f);
            Util.PlaySound("sfx_ultron_shield", base.gameObject);

            // This is the default effect, replaced when the current skin's name token equals
            // "Jellyfish"; the index check keeps the skin lookup inside the array.
            var effect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/OmniExplosionVFXEngiTurretDeath.prefab").WaitForCompletion();

            ModelSkinController skinController = base.gameObject.GetComponentInChildren<ModelSkinController>();
            if (skinController)
            {
                if (skinController.skins != null && skinController.skins.Length > 0 && skinController.currentSkinIndex < skinController.skins.Length)
                {
                    SkinDef skin = skinController.skins[skinController.currentSkinIndex];
                    if (skin)
                    {
                        if (skin.nameToken == "Jellyfish")
                        {
                            effect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Jellyfish/JellyfishNova.prefab").WaitForCompletion();
                        }
                    }
                }
            }

            // Spawns the effect 4 units above the core position at half scale, sent over the
            // network.
            EffectManager.SpawnEffect(effect, new EffectData
            {
                origin = base.characterBody.corePosition + new Vector3(0f, 4f, 0f),
                scale = 0.5f
            }, true);
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if(!this.hasFired && base.fixedAge >= 0.5f * this.duration)
            {
                this.hasFired = true;

                base.PlayAnimation("Body", "FireDrone", "Drone.playbackRate", 0.5f * this.duration);
            }

            if (base.isAuthority && base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            if (base.fixedAge >= 0.75f * this.duration) return InterruptPriority.Any;
            else return InterruptPriority.Pain;
        }
    }
}
