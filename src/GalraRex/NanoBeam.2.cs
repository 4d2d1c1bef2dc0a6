/*
 * A held beam: it stays active while the authority keeps the primary skill input down, firing a
 * hitscan tick at an interval scaled by attack speed. OnEnter builds the laser effect from a stock
 * prefab. Each fixed tick moves the beam's end toward a smoothed aim, while the width stays fixed.
 * A server-side slow is added on entry and removed on exit, where the effect is destroyed and a
 * cancel animation plays.
 */
using EntityStates;
using EntityStates.GolemMonster;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Ultron.GalraRex
{
    public class NanoBeam : BaseSkillState
    {

        public float maxDistance = 150f;

        /// <summary>
        /// Damage per tick as a multiple of damageStat: at attack speed 1 the 0.25 s interval gives
        /// four ticks, or 1 × damageStat per second.
        /// </summary>
        public float beamDamageCoefficientPerTick = 0.25f;
        public float beamProcCoefficientPerTick = 0.25f;
        /// <summary>
        /// Used both as the line width and as the bullet radius.
        /// </summary>
        public float beamWidth = 0.5f;

        /// <summary>
        /// Base seconds between ticks; FireLazer divides it by the body's attack speed.
        /// </summary>
        public float beamTickRate = 0.25f;

        /// <summary>
        /// Starts at zero, so the first FixedUpdate fires a tick at once.
        /// </summary>
        private float beamTickStopwatch;

        private GameObject beamEffectInstance;
        private GameObject beamEndEffectInstance;

        private LineRenderer beamLine;
        /// <summary>
        /// Smoothed aim for the visible endpoint only; damage uses the live aim ray.
        /// </summary>
        private Ray storedAimRay;

        public override void OnEnter()
        {
            base.OnEnter();

            // start laser VFX
            beamEffectInstance = Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/LaserMajorConstruct.prefab").WaitForCompletion());
            // Parented to the Muzzle child so the start of the beam follows the muzzle.
            beamEffectInstance.transform.SetParent(FindModelChild("Muzzle"), false);
            beamEffectInstance.transform.localPosition = Vector3.zero;
            beamEffectInstance.transform.Find("LaserStart").localScale *= 0.25f;
            beamEffectInstance.transform.Find("LaserStart/Fire, Electric").gameObject.SetActive(false);
            beamEffectInstance.transform.Find("LaserStart/SoftGlowFlash").localScale *= 0.25f;
            beamEffectInstance.transform.Find("LaserStart/Hexagon").localScale *= 0.25f;
            beamEffectInstance.transform.Find("LaserStart/Flare (1)").localScale *= 0.25f;
            beamEffectInstance.transform.Find("LaserEnd/PP").gameObject.SetActive(false);
            beamEffectInstance.transform.Find("LaserEnd/SoftGlowFlash").localScale *= 0.25f;
            beamEffectInstance.transform.Find("LaserEnd/Flare").localScale *= 0.5f;
            beamEffectInstance.transform.Find("LaserEnd/LightShafts").localScale *= 0.5f;
            beamEffectInstance.transform.Find("LaserEnd/SoftGlowFlash").localScale *= 0.25f;
            beamEffectInstance.transform.Find("LaserEnd/Debris").gameObject.SetActive(false);
            beamEffectInstance.transform.Find("LaserEnd/Point light").GetComponent<Light>().range = 2.5f;
            beamLine = beamEffectInstance.GetComponentInChildren<LineRenderer>();
            beamEndEffectInstance = beamEffectInstance.transform.Find("LaserEnd").gameObject;
            // end laser VFX

            if (NetworkServer.active) characterBody.AddBuff(RoR2Content.Buffs.Slow50);
            // The loop animation gets no playback-rate parameter, since the beam has no set
            // length.
            PlayCrossfade("Body", "FireBeamLoop", 0.05f);
        }

        public override void OnExit()
        {
            base.OnExit();

            if (beamEffectInstance) Destroy(beamEffectInstance);
            if (beamEndEffectInstance) Destroy(beamEndEffectInstance);

            if (NetworkServer.active) characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);

            // CancelBeam plays on every exit, whatever ended the beam.
            PlayAnimation("Body", "CancelBeam");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            beamTickStopwatch -= Time.fixedDeltaTime;
            // Refreshed every tick, so aiming stays held for 0.5 s after the beam ends.
            characterBody.SetAimTimer(0.5f);

            if (beamTickStopwatch <= 0f)
            {
                FireLazer();
            }

            // slowly turn VFX
            if (beamEffectInstance)
            {
                Ray aimRay = GetAimRay();
                storedAimRay.origin = aimRay.origin;
                // Lerp clamps t to 1, so each tick moves fixedDeltaTime × 60 of the way toward the
                // live aim.
                storedAimRay.direction = Vector3.Lerp(storedAimRay.direction, aimRay.direction, Time.fixedDeltaTime * 60f);
                Vector3 endPos = storedAimRay.origin + storedAimRay.direction * maxDistance;
                // The visible end stops at the first surface on the laser mask; otherwise it sits
                // at full range.
                if (Physics.Raycast(storedAimRay, out RaycastHit rayHit, maxDistance, LayerIndex.CommonMasks.laser))
                {
                    endPos = rayHit.point;
                }
                Vector3 newPos = Vector3.Lerp(beamEffectInstance.GetComponent<ChildLocator>().FindChild("LaserEnd").transform.position, endPos, Time.fixedDeltaTime * 60f);
                beamEffectInstance.GetComponent<ChildLocator>().FindChild("LaserEnd").transform.position = newPos;

                // Width is set to the fixed beamWidth every tick.
                beamLine.widthMultiplier = beamWidth;
            }

            // There is no time limit: only releasing the skill1 input, checked on the authority,
            // returns to the main state.
            if (isAuthority && !inputBank.skill1.down)
            {
                outer.SetNextStateToMain();
            }

        }

        private void FireLazer()
        {
            // Example: at attack speed 2 the next tick comes after 0.125 s, doubling damage per
            // second. Every peer resets the timer, but only the authority fires the bullet.
            beamTickStopwatch = beamTickRate / characterBody.attackSpeed;
            if (isAuthority)
            {
                var aimRay = GetAimRay();
                // Zero-spread hitscan that uses the same entity-hurtbox mask to hit and to stop,
                // dealing 0.25 × damageStat per tick.
                new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    muzzleName = "Muzzle",
                    maxDistance = maxDistance,
                    minSpread = 0f,
                    maxSpread = 0f,
                    radius = beamWidth,
                    falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                    smartCollision = true,
                    procChainMask = default,
                    stopperMask = LayerIndex.entityPrecise.mask,
                    hitMask = LayerIndex.entityPrecise.mask,
                    damage = beamDamageCoefficientPerTick * damageStat,
                    procCoefficient = beamProcCoefficientPerTick,
                    force = 5f,
                    isCrit = RollCrit(),
                    hitEffectPrefab = EntityStates.Commando.CommandoWeapon.FireBarrage.hitEffectPrefab,
                    bulletCount = 1,
                    sniper = false,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericPrimary
                }.Fire();
            }
        }

        /// <summary>
        /// An interrupt of Skill priority or higher can end the beam.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

    }
}
