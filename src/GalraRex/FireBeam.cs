/*
 * Runs a two-phase skill: a short tracking beam that hits in rapid ticks, then a single explosion
 * where the aim ray strikes. OnEnter builds and trims a laser effect under the Muzzle child,
 * applies two slowing buffs on the server, and captures the aim ray. FixedUpdate advances one
 * shared stopwatch. During Beam it ticks FireLazer and steers the visible beam end; on reaching
 * beamDuration it resets the stopwatch, destroys the effect and switches to Blast. Blast calls
 * FireBlast once, lifts the buffs in stages and returns to the main state after blastDuration,
 * while OnExit removes any buff or effect still left after an interruption.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Ultron.GalraRex
{
    public class FireBeam : BaseSkillState
    {
        /// <summary>
        /// Public tunables. maxDistance caps both the per-tick bullets and the raycasts that place
        /// the beam end and the blast; OnEnter divides the two base durations by attack speed.
        /// </summary>
        public float maxDistance = 150f;
        public float baseBeamDuration = 0.5f;
        public float baseBlastDuration = 1f;
        /// <summary>
        /// The beam coefficient is spread across ticks: each tick deals an eighth of it, so roughly
        /// eight ticks over the beam add up to the full 3.5 times damage.
        /// </summary>
        public float beamDamageCoefficient = 3.5f;
        public float blastDamageCoefficient = 5f;
        public float beamProcCoefficient = 0.75f;
        public float blastProcCoefficient = 1f;
        public float blastRadius = 6f;
        /// <summary>
        /// Line width at the start of the beam; FixedUpdate narrows it linearly to 0.1 by the end
        /// of the beam.
        /// </summary>
        public float maxWidth = 1.75f;
        public float minSpreadBloom = 0f;
        public float maxSpreadBloom = 1f;

        /// <summary>
        /// Phase of the skill. It starts at Beam because that is the enum's default value, and
        /// moves to Blast once, never back.
        /// </summary>
        private enum SubState
        {
            Beam,
            Blast
        }

        private float beamDuration;
        private float blastDuration;
        private SubState subState;

        /// <summary>
        /// Time spent in the current phase. It is reset to zero on the switch to Blast, so every
        /// Blast threshold counts from the end of the beam.
        /// </summary>
        private float stopwatch;

        /// <summary>
        /// Counts down to the next beam tick; starting at zero makes the first FixedUpdate fire a
        /// tick immediately.
        /// </summary>
        private float beamTickStopwatch;

        /// <summary>
        /// Keeps FireBlast to a single call even though the Blast branch runs every fixed step.
        /// </summary>
        private bool firedBlast;

        private GameObject beamEffectInstance;
        private GameObject beamEndEffectInstance;
        private LineRenderer beamLine;

        /// <summary>
        /// Smoothed aim used only to draw the beam; the damage ticks use the live aim ray.
        /// </summary>
        private Ray storedAimRay;

        public override void OnEnter()
        {
            base.OnEnter();

            // Two seconds of aim facing covers the whole 1.5 s of beam plus blast at attack speed
            // 1.
            base.characterBody.SetAimTimer(2f);

            // At attack speed 2 the beam lasts 0.25 s and the blast phase 0.5 s.
            this.beamDuration = this.baseBeamDuration / this.attackSpeedStat;
            this.blastDuration = this.baseBlastDuration / this.attackSpeedStat;

            Util.PlayAttackSpeedSound("sfx_ultron_beam", base.gameObject, attackSpeedStat);

            // Loads the laser prefab synchronously, then parents a fresh instance to the Muzzle
            // child with zero local offset so it follows the model.
            GameObject beamEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/LaserMajorConstruct.prefab").WaitForCompletion();
            this.beamEffectInstance = GameObject.Instantiate(beamEffectPrefab);
            this.beamEffectInstance.transform.SetParent(base.FindModelChild("Muzzle"), false);
            this.beamEffectInstance.transform.localPosition = Vector3.zero;

            // Shrinks or disables parts of the start and end effects. Transform.Find returns null
            // for a missing path, so these lines depend on the prefab having these exact child
            // names.
            this.beamEffectInstance.transform.Find("LaserStart").localScale *= 0.25f;
            this.beamEffectInstance.transform.Find("LaserStart/Fire, Electric").gameObject.SetActive(false);
            this.beamEffectInstance.transform.Find("LaserStart/SoftGlowFlash").localScale *= 0.25f;
            this.beamEffectInstance.transform.Find("LaserStart/Hexagon").localScale *= 0.25f;
            this.beamEffectInstance.transform.Find("LaserStart/Flare (1)").localScale *= 0.25f;

            this.beamEffectInstance.transform.Find("LaserEnd/PP").gameObject.SetActive(false);
            this.beamEffectInstance.transform.Find("LaserEnd/SoftGlowFlash").localScale *= 0.25f;
            this.beamEffectInstance.transform.Find("LaserEnd/Flare").localScale *= 0.5f;
            this.beamEffectInstance.transform.Find("LaserEnd/LightShafts").localScale *= 0.5f;
            // LaserEnd/SoftGlowFlash is scaled a second time here, leaving it at 0.25 × 0.25 =
            // 0.0625 of its prefab size.
            this.beamEffectInstance.transform.Find("LaserEnd/SoftGlowFlash").localScale *= 0.25f;
            this.beamEffectInstance.transform.Find("LaserEnd/Debris").gameObject.SetActive(false);
            this.beamEffectInstance.transform.Find("LaserEnd/Point light").GetComponent<Light>().range = 2.5f;

            // beamLine is the renderer whose width FixedUpdate tapers; beamEndEffectInstance is
            // the LaserEnd child, which sits inside beamEffectInstance.
            this.beamLine = this.beamEffectInstance.GetComponentInChildren<LineRenderer>();
            this.beamEndEffectInstance = this.beamEffectInstance.transform.Find("LaserEnd").gameObject;

            // Buffs are changed only on the server. The HasBuff checks keep one stack of each, and
            // the Blast phase and OnExit remove them.
            if (NetworkServer.active)
            {
                if(!base.characterBody.HasBuff(RoR2Content.Buffs.Slow50))
                    base.characterBody.AddBuff(RoR2Content.Buffs.Slow50);

                if (!base.characterBody.HasBuff(Plugin.ultronSlowBuff))
                    base.characterBody.AddBuff(Plugin.ultronSlowBuff);
            }

            // Playback is fitted to beamDuration so the animation scales with attack speed.
            base.PlayAnimation("Body", "FireBeam", "FireBeam.playbackRate", this.beamDuration);

            // Seeds the smoothed aim with the current aim so the first Lerp starts from the real
            // direction.
            Ray aimRay = this.GetAimRay();
            this.storedAimRay.origin = aimRay.origin;
            this.storedAimRay.direction = aimRay.direction;
        }

        /// <summary>
        /// Runs both on normal completion and on interruption. It destroys whatever effect still
        /// exists and, on the server, removes any slow buff the Blast phase had not yet lifted.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            if (this.beamEffectInstance) Destroy(this.beamEffectInstance);
            if (this.beamEndEffectInstance) Destroy(this.beamEndEffectInstance);

            if(NetworkServer.active)
            {
                if (base.characterBody.HasBuff(RoR2Content.Buffs.Slow50))
                    base.characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);

                if (base.characterBody.HasBuff(Plugin.ultronSlowBuff))
                    base.characterBody.RemoveBuff(Plugin.ultronSlowBuff);
            }
        }

        /// <summary>
        /// Each frame while beaming, spread bloom follows the fraction of the beam elapsed, e.g.
        /// 0.5 halfway through.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if(this.subState == SubState.Beam)
            {
                base.characterBody.SetSpreadBloom(base.age / this.beamDuration, true);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            this.stopwatch += Time.fixedDeltaTime;

            if(this.subState == SubState.Beam)
            {
                // Ticks are paced in fixed steps; FireLazer resets the countdown to beamDuration /
                // 8.
                this.beamTickStopwatch -= Time.fixedDeltaTime;
                if(this.beamTickStopwatch <= 0f)
                {
                    this.FireLazer();
                }

                if (this.beamEffectInstance)
                {
                    // The visual end follows a smoothed copy of the aim. Vector3.Lerp clamps the
                    // factor fixedDeltaTime × 60 to 1, so at a fixed step of 1/60 s or longer the
                    // beam snaps to the aim, while at 1/120 s it moves halfway each step.
                    Ray aimRay = base.GetAimRay();

                    this.storedAimRay.origin = aimRay.origin;
                    this.storedAimRay.direction = Vector3.Lerp(this.storedAimRay.direction, aimRay.direction, Time.fixedDeltaTime * 60f);

                    // The default end is the full maxDistance along the smoothed aim; a hit on the
                    // laser mask shortens it to the contact point.
                    Vector3 endPoint = this.storedAimRay.origin + this.storedAimRay.direction * maxDistance;
                    RaycastHit raycastHit;
                    if (Physics.Raycast(this.storedAimRay, out raycastHit, maxDistance, LayerIndex.CommonMasks.laser))
                    {
                        endPoint = raycastHit.point;
                    }

                    // The LaserEnd child is looked up through the effect's ChildLocator on every
                    // step and moved with the same clamped Lerp.
                    Vector3 laserEndPosition = Vector3.Lerp(this.beamEffectInstance.GetComponent<ChildLocator>().FindChild("LaserEnd").transform.position, endPoint, Time.fixedDeltaTime * 60f);
                    this.beamEffectInstance.GetComponent<ChildLocator>().FindChild("LaserEnd").transform.position = laserEndPosition;

                    // Width falls linearly with phase time: 1.75 at the start, 0.925 halfway, 0.1
                    // at beamDuration.
                    this.beamLine.widthMultiplier = Util.Remap(this.stopwatch, 0f, this.beamDuration, this.maxWidth, 0.1f);
                }

                // The switch comes after this step's tick check, so a tick due on the last step
                // still fires. Destroying the effect here removes the beam before the blast.
                if (this.stopwatch >= this.beamDuration)
                {
                    this.stopwatch = 0f;
                    this.subState = SubState.Blast;

                    if (this.beamEffectInstance) Destroy(this.beamEffectInstance);
                    if (this.beamEndEffectInstance) Destroy(this.beamEndEffectInstance);
                }
            }
            else if(this.subState == SubState.Blast)
            {
                // FireBlast runs on the first fixed step of the Blast phase, one step after the
                // beam ends.
                if(!this.firedBlast)
                {
                    this.firedBlast = true;
                    this.FireBlast();
                }

                // Buffs are lifted in stages counted from the start of Blast. The custom slow goes
                // after 0.1 s whatever the attack speed, and Slow50 goes at half of blastDuration
                // (0.5 s at attack speed 1).
                if (this.stopwatch >= 0.1f)
                {
                    if (NetworkServer.active)
                    {
                        if (base.characterBody.HasBuff(Plugin.ultronSlowBuff))
                            base.characterBody.RemoveBuff(Plugin.ultronSlowBuff);
                    }
                }

                if (this.stopwatch >= 0.5f * this.blastDuration)
                {
                    if (NetworkServer.active)
                    {
                        if (base.characterBody.HasBuff(RoR2Content.Buffs.Slow50))
                            base.characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);
                    }
                }

                // Only the authority ends the state, one second after the beam ends at attack
                // speed 1.
                if (this.stopwatch >= this.blastDuration && base.isAuthority)
                {
                    outer.SetNextStateToMain();
                }
            }
        }

        /// <summary>
        /// Fires the explosion at the aim point and, on the authority only, applies recoil and
        /// spawns the tracer effects. It then adds spread bloom on every instance and makes each
        /// drone on this body fire if its target stands inside the blast radius.
        /// </summary>
        private void FireBlast()
        {
            Util.PlaySound("sfx_ultron_blast", this.gameObject);

            base.PlayAnimation("Body", "FireBlast", "FireBeam.playbackRate", this.blastDuration + 0.5f);

            Ray aimRay = this.GetAimRay();

            // Moves the ray start one unit forward along the aim before the raycast.
            aimRay.origin += aimRay.direction;

            // The explosion point is the first laser-mask hit within maxDistance, otherwise the
            // point maxDistance away.
            Vector3 point = aimRay.origin + aimRay.direction * maxDistance;
            RaycastHit raycastHit;
            if (Physics.Raycast(aimRay, out raycastHit, maxDistance, LayerIndex.CommonMasks.laser))
            {
                point = raycastHit.point;
            }

            if (base.isAuthority)
            {
                // Recoil scales inversely with attack speed: at 1 it is five times the base values
                // (-2, -4, -1.5, 1.5), at 2 it is 2.5 times.
                float recoilMult = 5f / (base.attackSpeedStat);
                base.AddRecoil(-0.4f * recoilMult, -0.8f * recoilMult, -0.3f * recoilMult, 0.3f * recoilMult);

                // Damage is blastDamageCoefficient × damageStat, with a proc coefficient written
                // as 1. The push combines a flat base force with a bonus of 500 along the aim
                // direction.
                new BlastAttack
                {
                    attacker = this.gameObject,
                    inflictor = this.gameObject,
                    teamIndex = this.GetTeam(),
                    baseDamage = this.damageStat * this.blastDamageCoefficient,
                    damageType = DamageTypeCombo.GenericPrimary,
                    baseForce = 250f,
                    position = point,
                    radius = this.blastRadius,
                    falloffModel = BlastAttack.FalloffModel.SweetSpot,
                    bonusForce = 500f * aimRay.direction,
                    crit = base.RollCrit(),
                    procChainMask = default(ProcChainMask),
                    procCoefficient = 1f,
                    losType = BlastAttack.LoSType.NearestHit,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    damageColorIndex = DamageColorIndex.Default
                }.Fire();

                // The tracer and the impact effect share one EffectData. Its start is bound to the
                // Muzzle child so the tracer leaves from the model.
                if(EntityStates.GolemMonster.FireLaser.tracerEffectPrefab)
                {
                    EffectData effectData = new EffectData
                    {
                        origin = point,
                        start = aimRay.origin
                    };
                    effectData.SetChildLocatorTransformReference(this.gameObject, this.GetModelChildLocator().FindChildIndex("Muzzle"));
                    EffectManager.SpawnEffect(EntityStates.GolemMonster.FireLaser.tracerEffectPrefab, effectData, true);
                    EffectManager.SpawnEffect(EntityStates.GolemMonster.FireLaser.hitEffectPrefab, effectData, true);
                }
            }

            base.characterBody.AddSpreadBloom(4f);

            // Collects every UltronDroneController component on this body; when there are none,
            // the method stops here.
            UltronDroneController[] drones = this.gameObject.GetComponents<UltronDroneController>();
            if (drones == null || drones.Length == 0) return;

            // Searches hurt boxes of any team within blastRadius of the impact point, with no
            // line-of-sight filter, sorted by distance.
            var bullseyeSearch = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.all,
                filterByLoS = false,
                searchOrigin = point,
                searchDirection = Random.onUnitSphere,
                sortMode = BullseyeSearch.SortMode.Distance,
                maxDistanceFilter = blastRadius,
                maxAngleFilter = 360f
            };
            bullseyeSearch.RefreshCandidates();
            // Removes this body from the candidates before the results are taken.
            bullseyeSearch.FilterOutGameObject(base.gameObject);
            List<HurtBox> hurtBoxes = bullseyeSearch.GetResults().ToList();

            // For each hurt box found, every drone whose target is that hurt box's health
            // component is told to fire.
            foreach (HurtBox hurtBox in hurtBoxes)
            {
                if (hurtBox && hurtBox.healthComponent)
                {
                    for (int i = 0; i < drones.Length; i++)
                    {
                        if(drones[i] && drones[i].target && hurtBox.healthComponent == drones[i].target)
                        {
                            drones[i].Fire(false);

                        }

                    }

                }
            }
        }

        /// <summary>
        /// Fires one damage tick and schedules the next one beamDuration / 8 later, which is 0.0625
        /// s at attack speed 1. Only the authority creates the bullet.
        /// </summary>
        private void FireLazer()
        {
            this.beamTickStopwatch = this.beamDuration / 8f;

            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();

                // A zero-spread bullet of radius 0.25 along the live aim ray that stops at the
                // first entity. Each tick deals 0.125 of the beam coefficient, i.e. 0.4375 ×
                // damageStat.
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
                    radius = 0.25f,
                    falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                    smartCollision = true,
                    stopperMask = LayerIndex.entityPrecise.mask,
                    hitMask = LayerIndex.entityPrecise.mask,
                    damage = this.beamDamageCoefficient * this.damageStat * 0.125f,
                    procCoefficient = this.beamProcCoefficient,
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
        /// Returning Skill means interrupts of lower priority cannot cut the beam or blast short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
