/*
 * A charged shot. OnEnter starts a charge effect at the muzzle. At 70% of the scaled duration,
 * FixedUpdate removes it and fires one Captain taser projectile, and the authority ends the state
 * at full duration. The charge effect comes from the effect pool when EffectManager marks the
 * prefab as pooled, otherwise it is instantiated. Release happens at firing or in OnExit,
 * whichever comes first, and both fields are then cleared so it happens only once.
 */
using EntityStates;
using EntityStates.GolemMonster;
using R2API;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Ultron.GalraRex
{
    public class Zap : BaseSkillState
    {

        public float baseDuration = 1f;

        /// <summary>
        /// Projectile damage as a multiple of damageStat.
        /// </summary>
        public float damageCoefficient = 0.3f;

        private float duration;

        /// <summary>
        /// Makes the release-and-fire step run once.
        /// </summary>
        private bool hasFired;

        private GameObject chargeInstance;
        /// <summary>
        /// Pool handle, set only when the charge effect came from a pool, so release can return it
        /// there instead of destroying it.
        /// </summary>
        private EffectManagerHelper _emh_chargeInstance;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;


            Util.PlayAttackSpeedSound("sfx_ultron_ult_prep", base.gameObject, this.attackSpeedStat);

            // Spawn charge-up
            Transform modelTransform = GetModelTransform();
            if (modelTransform)
            {
                ChildLocator childLocator = modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    Transform muzzle = childLocator.FindChild("Muzzle");
                    // With no Muzzle child or no charge prefab, no charge effect is made, but the
                    // shot still fires later.
                    if (muzzle && Plugin.zapChargeEffectPrefab)
                    {
                        if (!EffectManager.ShouldUsePooledEffect(Plugin.zapChargeEffectPrefab))
                        {
                            chargeInstance = Object.Instantiate(Plugin.zapChargeEffectPrefab, muzzle.position, muzzle.rotation);
                        }
                        else
                        {
                            _emh_chargeInstance = EffectManager.GetAndActivatePooledEffect(Plugin.zapChargeEffectPrefab, muzzle.position, muzzle.rotation);
                            chargeInstance = _emh_chargeInstance.gameObject;
                        }

                        // Parented so the charge effect follows the muzzle as the body moves.
                        chargeInstance.transform.parent = muzzle;
                        ScaleParticleSystemDuration scaleParticleSystemDuration = chargeInstance.GetComponent<ScaleParticleSystemDuration>();
                        if (scaleParticleSystemDuration)
                        {
                            // Particle lifetime is fitted to the charge window: 0.7 s at attack
                            // speed 1.
                            scaleParticleSystemDuration.newDuration = duration * 0.7f;
                        }
                    }
                }
            }


            if (NetworkServer.active) characterBody.AddBuff(RoR2Content.Buffs.Slow50);
            // The crossfade time also shrinks with attack speed: 0.5 s at speed 1, 0.25 s at speed
            // 2.
            PlayCrossfade("Body", "FireBeam", "FireBeam.playbackRate", duration * 0.7f, 0.5f / attackSpeedStat);
        }

        public override void OnExit()
        {
            base.OnExit();
            if (NetworkServer.active) characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);

            // If the state ends before firing, the charge effect is released here.
            if (chargeInstance)
            {
                // A handle with an owning pool is returned to that pool; otherwise the instance is
                // destroyed.
                if (_emh_chargeInstance != null && _emh_chargeInstance.OwningPool != null)
                {
                    _emh_chargeInstance.OwningPool.ReturnObject(_emh_chargeInstance);
                }
                else
                {
                    Destroy(chargeInstance);
                }
                chargeInstance = null;
                _emh_chargeInstance = null;
            }
        }



        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Example: at attack speed 1 the shot fires at 0.7 s and the state ends at 1.0 s.
            if (fixedAge >= 0.7f * duration && !hasFired)
            {
                if (chargeInstance)
                {
                    if (_emh_chargeInstance != null && _emh_chargeInstance.OwningPool != null)
                    {
                        _emh_chargeInstance.OwningPool.ReturnObject(_emh_chargeInstance);
                    }
                    else
                    {
                        Destroy(chargeInstance);
                    }
                    chargeInstance = null;
                    _emh_chargeInstance = null;
                }

                hasFired = true;
                Fire();
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        private void Fire()
        {
            characterBody.AddSpreadBloom(4f);
            EffectManager.SimpleMuzzleFlash(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LunarGolem/MuzzleflashLunarGolemTwinShot.prefab").WaitForCompletion(), gameObject, "Muzzle", false);
            // This animation uses a fixed length of 1 instead of a scaled duration.
            PlayAnimation("Body", "FireMisc", "FireBeam.playbackRate", 1f, 0f);

            if (isAuthority)
            {
                // recoilMult is 5 at attack speed 1 and shrinks as attack speed rises.
                float recoilMult = 5 / attackSpeedStat;
                AddRecoil(-0.4f * recoilMult, -0.8f * recoilMult, -0.3f * recoilMult, 0.3f * recoilMult);

                Ray aimRay = GetAimRay();

                bool crit = RollCrit();

                // Fires the Captain taser's projectile from the aim origin with 0.3 × damageStat,
                // zero force, no target and a speed override of 80.
                ProjectileManager.instance.FireProjectile(EntityStates.Captain.Weapon.FireTazer.projectilePrefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject, damageStat * damageCoefficient, 0f, crit, DamageColorIndex.Default, null, 80f);
            }
        }

        /// <summary>
        /// Needs PrioritySkill or higher to interrupt, a higher bar than Skill.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
