/*
 * Channels a beam for as long as the primary skill input is held. OnEnter builds a trimmed laser
 * effect under the Muzzle child, slows the body on the server and starts the looping animation.
 * Each fixed step refreshes the aim timer, fires a damage tick when the countdown runs out, and
 * moves the beam end toward a smoothed aim. The authority returns to the main state once the
 * primary input is released, and OnExit destroys the effect, removes the slow and plays the cancel
 * animation.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using R2API;
using EntityStates.Commando;

namespace Ultron.GalraRex
{
    public class NanoBeam : BaseSkillState
    {
        /// <summary>
        /// maxDistance bounds both the damage bullets and the visual raycast. beamWidth serves as
        /// both the line width and the bullet radius.
        /// </summary>
        public float maxDistance = 150f;
        public float beamDamageCoefficientPerTick = 0.25f;
        public float beamProcCoefficientPerTick = 0.25f;
        public float beamWidth = 0.5f;
        /// <summary>
        /// Seconds between ticks at attack speed 1; it is divided by the body's attack speed,
        /// giving 0.125 s at 2.
        /// </summary>
        public float beamTickRate = 0.25f;

        /// <summary>
        /// Starts at zero, so the first fixed step fires a tick at once.
        /// </summary>
        private float beamTickStopwatch;

        private GameObject beamEffectInstance;
        private GameObject beamEndEffectInstance;
        private LineRenderer beamLine;

        /// <summary>
        /// Smoothed aim used only to draw the beam; the ticks use the live aim ray.
        /// </summary>
        private Ray storedAimRay;

        public override void OnEnter()
        {
            base.OnEnter();

            // Transform.Find returns null for a missing path, so the trimming below depends on the
            // prefab having these exact child names.
            GameObject beamEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/LaserMajorConstruct.prefab").WaitForCompletion();
            this.beamEffectInstance = GameObject.Instantiate(beamEffectPrefab);
            this.beamEffectInstance.transform.SetParent(base.FindModelChild("Muzzle"), false);
            this.beamEffectInstance.transform.localPosition = Vector3.zero;

            this.beamEffectInstance.transform.Find("LaserStart").localScale *= 0.25f;
            this.beamEffectInstance.transform.Find("LaserStart/Fire, Electric").gameObject.SetActive(false);
            this.beamEffectInstance.transform.Find("LaserStart/SoftGlowFlash").localScale *= 0.25f;
            this.beamEffectInstance.transform.Find("LaserStart/Hexagon").localScale *= 0.25f;
            this.beamEffectInstance.transform.Find("LaserStart/Flare (1)").localScale *= 0.25f;

            this.beamEffectInstance.transform.Find("LaserEnd/PP").gameObject.SetActive(false);
            this.beamEffectInstance.transform.Find("LaserEnd/SoftGlowFlash").localScale *= 0.25f;
            this.beamEffectInstance.transform.Find("LaserEnd/Flare").localScale *= 0.5f;
            this.beamEffectInstance.transform.Find("LaserEnd/LightShafts").localScale *= 0.5f;
            // LaserEnd/SoftGlowFlash is scaled twice, ending at 0.0625 of its prefab size.
            this.beamEffectInstance.transform.Find("LaserEnd/SoftGlowFlash").localScale *= 0.25f;
            this.beamEffectInstance.transform.Find("LaserEnd/Debris").gameObject.SetActive(false);
            this.beamEffectInstance.transform.Find("LaserEnd/Point light").GetComponent<Light>().range = 2.5f;

            this.beamLine = this.beamEffectInstance.GetComponentInChildren<LineRenderer>();
            this.beamEndEffectInstance = this.beamEffectInstance.transform.Find("LaserEnd").gameObject;

            // Each entry adds one Slow50 stack on the server, and OnExit removes one.
            if (NetworkServer.active) base.characterBody.AddBuff(RoR2Content.Buffs.Slow50);

            base.PlayCrossfade("Body", "FireBeamLoop", 0.05f);
        }

        public override void OnExit()
        {
            base.OnExit();

            if (this.beamEffectInstance) Destroy(this.beamEffectInstance);
            if (this.beamEndEffectInstance) Destroy(this.beamEndEffectInstance);

            if (NetworkServer.active) base.characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);

            // The cancel animation plays on every exit, including interruption.
            base.PlayAnimation("Body", "CancelBeam");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            this.beamTickStopwatch -= Time.fixedDeltaTime;

            // Refreshed every step so the body keeps facing its aim while channeling.
            base.characterBody.SetAimTimer(0.5f);

            if (this.beamTickStopwatch <= 0f)
            {
                this.FireLazer();
            }

            if (this.beamEffectInstance)
            {
                Ray aimRay = base.GetAimRay();

                this.storedAimRay.origin = aimRay.origin;
                // Vector3.Lerp clamps the factor fixedDeltaTime × 60 to 1, so the beam end snaps
                // to the aim at a 1/60 s step or slower and only smooths at shorter steps.
                this.storedAimRay.direction = Vector3.Lerp(this.storedAimRay.direction, aimRay.direction, Time.fixedDeltaTime * 60f);

                // The end point is full length unless the smoothed ray hits the laser mask first.
                Vector3 endPoint = this.storedAimRay.origin + this.storedAimRay.direction * maxDistance;
                RaycastHit raycastHit;
                if (Physics.Raycast(this.storedAimRay, out raycastHit, maxDistance, LayerIndex.CommonMasks.laser))
                {
                    endPoint = raycastHit.point;
                }

                Vector3 laserEndPosition = Vector3.Lerp(this.beamEffectInstance.GetComponent<ChildLocator>().FindChild("LaserEnd").transform.position, endPoint, Time.fixedDeltaTime * 60f);
                this.beamEffectInstance.GetComponent<ChildLocator>().FindChild("LaserEnd").transform.position = laserEndPosition;

                // The width stays fixed at beamWidth on every step.
                this.beamLine.widthMultiplier = this.beamWidth;
            }

            // Releasing the primary input ends the beam; only the authority checks this.
            if (base.isAuthority && !base.inputBank.skill1.down)
            {
                this.outer.SetNextStateToMain();
            }
        }

        private void FireLazer()
        {
            // At attack speed 1 this gives a tick every 0.25 s dealing 0.25 × damageStat, about 1
            // × damageStat per second. At attack speed 2 that becomes 2 × per second, with the
            // same proc coefficient per tick.
            this.beamTickStopwatch = this.beamTickRate / base.characterBody.attackSpeed;

            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();

                // A zero-spread bullet with radius equal to beamWidth, fired along the live aim
                // ray and stopping at the first entity hit.
                new BulletAttack
                {
                    owner = this.gameObject,
                    weapon = this.gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    muzzleName = "Muzzle",
                    maxDistance = maxDistance,
                    minSpread = 0f,
                    maxSpread = 0f,
                    radius = this.beamWidth,
                    falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                    smartCollision = true,
                    stopperMask = LayerIndex.entityPrecise.mask,
                    hitMask = LayerIndex.entityPrecise.mask,
                    damage = this.beamDamageCoefficientPerTick * this.damageStat,
                    procCoefficient = this.beamProcCoefficientPerTick,
                    force = 5f,
                    isCrit = base.RollCrit(),
                    hitEffectPrefab = EntityStates.Commando.CommandoWeapon.FireBarrage.hitEffectPrefab,
                    bulletCount = 1U,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericPrimary,
                    procChainMask = default(ProcChainMask),
                    sniper = false
                }.Fire();
            }
        }

        /// <summary>
        /// Returning Skill means interrupts of lower priority cannot end the channel early.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
