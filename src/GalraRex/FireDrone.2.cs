/*
 * A timed skill that adds an UltronDroneController to the body, points it at the tracker's current
 * target, and plays a two-part animation over its duration. OnEnter sets up the drone and spawns a
 * burst effect chosen by the current skin. FixedUpdate switches to the firing animation at half
 * duration, and the authority ends the state at full duration.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Ultron.GalraRex
{
    public class FireDrone : BaseSkillState
    {

        public UltronDroneController drone;

        public float baseDuration = 1.2f;
        private float duration;
        private bool hasFired;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;


            // A new controller component is added each time this state is entered, and drone holds
            // it.
            drone = gameObject.AddComponent<UltronDroneController>();
            drone.ownerBody = characterBody;

            UltronTracker tracker = GetComponent<UltronTracker>();
            if (tracker)
            {
                HurtBox trackingTarget = tracker.GetTrackingTarget();
                if (trackingTarget && trackingTarget.healthComponent)
                {
                    drone.target = trackingTarget.healthComponent;
                    // A target on the caster's own team turns the drone into a healer and doubles
                    // its radius field.
                    if (trackingTarget.healthComponent.body.teamComponent && trackingTarget.healthComponent.body.teamComponent.teamIndex == GetTeam())
                    {
                        drone.isHealer = true;
                        drone.radius *= 2;
                    }
                }
            }
            // Example: at attack speed 1 the duration is 1.2 s, so spawnDuration is 0.6 s.
            drone.spawnDuration = duration * 0.5f;

            PlayCrossfade("Body", "ReadyDrone", "Drone.playbackRate", 0.5f * duration, 0.05f);

            Util.PlaySound("sfx_ultron_shield", gameObject);

            GameObject effect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/OmniExplosionVFXEngiTurretDeath.prefab").WaitForCompletion();
            ModelSkinController msc = gameObject.GetComponentInChildren<ModelSkinController>();
            // The Engineer turret explosion is the default effect; only a current skin whose
            // nameToken equals "Jellyfish" swaps in the jellyfish nova. The bounds check keeps
            // currentSkinIndex inside the array.
            if (msc)
            {
                if (msc.skins != null && msc.skins.Length > 0 && msc.currentSkinIndex < msc.skins.Length)
                {
                    SkinDef skin = msc.skins[msc.currentSkinIndex];
                    if (skin)
                    {
                        if (skin.nameToken == "Jellyfish")
                        {
                            effect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Jellyfish/JellyfishNova.prefab").WaitForCompletion();
                        }
                    }
                }
            }
            EffectManager.SpawnEffect(effect, new EffectData
            {
                origin = characterBody.corePosition + new Vector3(0f, 4f, 0f),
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

            // hasFired makes the firing animation start once, at half duration.
            if (!hasFired && fixedAge >= 0.5f * duration){
                hasFired = true;
                PlayAnimation("Body", "FireDrone", "Drone.playbackRate", 0.5f * duration, 0f);
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until 75% of duration (0.9 s at attack speed 1) only Pain or higher can interrupt;
            // after that anything can.
            if (fixedAge >= 0.75f * duration) return InterruptPriority.Any;
            return InterruptPriority.Pain;
        }
    }
}
