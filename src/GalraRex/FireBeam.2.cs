/*
 * A two-phase attack: a short damaging beam, then one blast at the aimed surface. FixedUpdate
 * switches on subState. stopwatch times each phase and is reset to zero at the switch.
 * beamTickStopwatch paces FireLazer calls during the beam, and firedBlast makes FireBlast run
 * once. OnEnter builds the laser effect from a stock prefab and adds a server-side slow that
 * OnExit removes; the effect is destroyed at the phase switch or in OnExit, whichever comes first.
 * Hits and damage are made only on the authority, while sounds, animations and bloom run on every
 * peer.
 */
using EntityStates;
using EntityStates.GolemMonster;
using R2API;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Ultron.GalraRex
{
    public class FireBeam : BaseSkillState
    {

        /// <summary>
        /// Range of the beam ticks and of the blast raycast, and the endpoint used when the raycast
        /// hits nothing.
        /// </summary>
        public float maxDistance = 150f;
        /// <summary>
        /// Both base durations are divided by attack speed in OnEnter.
        /// </summary>
        public float baseBeamDuration = 0.5f;
        public float baseBlastDuration = 1f;
        
        /// <summary>
        /// Total beam damage: each tick deals one eighth of it, so eight ticks add up to 3.5 ×
        /// damageStat.
        /// </summary>
        public float beamDamageCoefficient = 3.5f;
        public float blastDamageCoefficient = 5f;

        public float beamProcCoefficient = 0.75f;
        public float blastProcCoefficient = 1f;

        public float blastRadius = 6f;

        /// <summary>
        /// Line width at the start of the beam; it shrinks to 0.1 by the end of the beam phase.
        /// </summary>
        public float maxWidth = 1.75f;

        public float minSpreadBloom = 0f;
        public float maxSpreadBloom = 1f;

        private float beamDuration;
        private float blastDuration;

        private enum SubState { Beam, Blast }
        private SubState subState;

        /// <summary>
        /// Time spent in the current phase; set back to zero on the switch to Blast, so the blast
        /// is timed from its own start.
        /// </summary>
        private float stopwatch;
        /// <summary>
        /// Countdown to the next beam tick; it starts at zero, so the first FixedUpdate fires a
        /// tick at once.
        /// </summary>
        private float beamTickStopwatch;
        private bool firedBlast;

        private GameObject beamEffectInstance;
        private GameObject beamEndEffectInstance;

        private LineRenderer beamLine;
        /// <summary>
        /// Smoothed aim used only to place the visible end of the beam; its direction starts at
        /// zero and is lerped toward the live aim each tick.
        /// </summary>
        private Ray storedAimRay;

        public override void OnEnter()
        {
            base.OnEnter();

            // Keeps the body aiming for two seconds, longer than beam plus blast (1.5 s) at attack
            // speed 1.
            characterBody.SetAimTimer(2f);

            // Example: at attack speed 2 the beam lasts 0.25 s and the blast phase 0.5 s.
            beamDuration = baseBeamDuration / attackSpeedStat;
            blastDuration = baseBlastDuration / attackSpeedStat;

            Util.PlayAttackSpeedSound("sfx_ultron_beam", base.gameObject, this.attackSpeedStat);

            // start laser VFX
            beamEffectInstance = Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/LaserMajorConstruct.prefab").WaitForCompletion());
            // The effect is parented to the Muzzle child, so the start of the laser follows the
            // muzzle; its sub-parts are then shrunk or hidden by path.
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
            // The line renderer and the LaserEnd object are kept so FixedUpdate can set the width
            // and move the end point.
            beamLine = beamEffectInstance.GetComponentInChildren<LineRenderer>();
            beamEndEffectInstance = beamEffectInstance.transform.Find("LaserEnd").gameObject;
            // end laser VFX

            if (NetworkServer.active) characterBody.AddBuff(RoR2Content.Buffs.Slow50);
            // Plays the beam animation with its playback rate fitted to beamDuration.
            PlayCrossfade("Body", "FireBeam", "FireBeam.playbackRate", beamDuration, 0.05f);
        }

        public override void OnExit()
        {
            base.OnExit();

            // These may already be destroyed if the blast phase started; the Unity null check then
            // skips them.
            if (beamEffectInstance) Destroy(beamEffectInstance);
            if (beamEndEffectInstance) Destroy(beamEndEffectInstance);

            // Removes the single Slow50 stack that the server added in OnEnter.
            if (NetworkServer.active) characterBody.RemoveBuff(RoR2Content.Buffs.Slow50);
        }

        public override void Update()
        {
            base.Update();

            if (subState == SubState.Beam)
            {
                // Bloom rises from 0 at the start of the beam to 1 as age reaches beamDuration; it
                // is set only during the beam phase.
                characterBody.SetSpreadBloom(age / beamDuration);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            stopwatch += Time.fixedDeltaTime;

            if (subState == SubState.Beam)
            {
                // The interval is set by FireLazer to beamDuration / 8, e.g. every 0.0625 s at
                // attack speed 1.
                beamTickStopwatch -= Time.fixedDeltaTime;
                if (beamTickStopwatch <= 0f)
                {
                    FireLazer();
                }

                // slowly turn VFX
                if (beamEffectInstance)
                {
                    Ray aimRay = GetAimRay();
                    storedAimRay.origin = aimRay.origin;
                    // Lerp clamps t to 1, so each tick moves fixedDeltaTime × 60 of the way; with
                    // a step of 1/60 s or longer it jumps straight to the live aim.
                    storedAimRay.direction = Vector3.Lerp(storedAimRay.direction, aimRay.direction, Time.fixedDeltaTime * 60f);
                    Vector3 endPos = storedAimRay.origin + storedAimRay.direction * maxDistance;
                    // The visible end stops at the first surface on the laser mask; otherwise it
                    // sits at full range.
                    if (Physics.Raycast(storedAimRay, out RaycastHit rayHit, maxDistance, LayerIndex.CommonMasks.laser))
                    {
                        endPos = rayHit.point;
                    }
                    // LaserEnd moves toward endPos by the same clamped factor.
                    Vector3 newPos = Vector3.Lerp(beamEffectInstance.GetComponent<ChildLocator>().FindChild("LaserEnd").transform.position, endPos, Time.fixedDeltaTime * 60f);
                    beamEffectInstance.GetComponent<ChildLocator>().FindChild("LaserEnd").transform.position = newPos;

                    // Width falls linearly with time: 1.75 at the start, 0.925 halfway, 0.1 at
                    // beamDuration.
                    beamLine.widthMultiplier = Util.Remap(stopwatch, 0f, beamDuration, maxWidth, 0.1f);
                }

                // Once the phase switches, beam ticks stop because this branch no longer runs, and
                // the beam effect is removed.
                if (stopwatch >= beamDuration)
                {
                    stopwatch = 0f;
                    subState = SubState.Blast;
                    if (beamEffectInstance) Destroy(beamEffectInstance);
                    if (beamEndEffectInstance) Destroy(beamEndEffectInstance);
                }
            }
            else if (subState == SubState.Blast)
            {
                // firedBlast makes the blast fire on the first blast-phase tick and never again.
                if (!firedBlast)
                {
                    firedBlast = true;
                    FireBlast();
                }

                // Only the authority ends the state, once blastDuration has passed inside the
                // blast phase.
                if (stopwatch >= blastDuration && isAuthority)
                {
                    outer.SetNextStateToMain();
                    return;
                }
            }
        }

        private void FireBlast()
        {
            Util.PlaySound("sfx_ultron_blast", gameObject);

            // The animation is stretched to run slightly longer than the blast phase.
            PlayAnimation("Body", "FireBlast", "FireBeam.playbackRate", blastDuration + 0.1f, 0f);

            // do actual stuff
            if (isAuthority)
            {
                // Recoil shrinks as attack speed rises: at speed 1 the multiplier is 5, so
                // AddRecoil gets -2, -4, -1.5 and 1.5.
                float recoilMult = 5 / attackSpeedStat;
                // apply recoil
                AddRecoil(-0.4f * recoilMult, -0.8f * recoilMult, -0.3f * recoilMult, 0.3f * recoilMult);

                Ray aimRay = GetAimRay();
                // Moves the ray start forward along the aim direction before the raycast; the
                // tracer also starts from this shifted point.
                aimRay.origin = aimRay.origin + aimRay.direction;
                Vector3 endPos = aimRay.origin + aimRay.direction * maxDistance;
                if (Physics.Raycast(aimRay, out RaycastHit rayHit, maxDistance, LayerIndex.CommonMasks.laser))
                {
                    endPos = rayHit.point;
                }

                // The blast lands where the raycast stopped, or at full range, dealing 5 ×
                // damageStat with sweet-spot falloff and extra force along the aim.
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    baseDamage = damageStat * blastDamageCoefficient,
                    damageType = DamageTypeCombo.GenericPrimary,
                    baseForce = 250f,
                    position = endPos,
                    radius = blastRadius,
                    falloffModel = BlastAttack.FalloffModel.SweetSpot,
                    bonusForce = 500f * aimRay.direction,
                    crit = RollCrit(),
                    procChainMask = default,
                    procCoefficient = 1f,
                    losType = BlastAttack.LoSType.NearestHit,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    damageColorIndex = DamageColorIndex.Default
                }.Fire();

                // show laser particle
                if (FireLaser.tracerEffectPrefab)
                {
                    // The tracer and the hit effect are both spawned only when the tracer prefab
                    // is present; the effect is tied to the Muzzle child so the tracer leaves from
                    // the muzzle.
                    EffectData effectData = new EffectData
                    {
                        origin = endPos,
                        start = aimRay.origin
                    };
                    effectData.SetChildLocatorTransformReference(gameObject, GetModelChildLocator().FindChildIndex("Muzzle"));

                    EffectManager.SpawnEffect(FireLaser.tracerEffectPrefab, effectData, true);
                    EffectManager.SpawnEffect(FireLaser.hitEffectPrefab, effectData, true);
                }
            }

            // Runs on every peer, outside the authority block.
            characterBody.AddSpreadBloom(4f); // huge bloom after
        }

        private void FireLazer()
        {
            // Every peer re-arms the tick timer, but only the authority fires the bullet.
            beamTickStopwatch = beamDuration / 8;
            if (isAuthority)
            {
                var aimRay = GetAimRay();
                // Each tick is a zero-spread hitscan of radius 0.25 against entity hurtboxes,
                // dealing 3.5 × 0.125 = 0.4375 × damageStat.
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
                    radius = 0.25f,
                    falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                    smartCollision = true,
                    procChainMask = default,
                    stopperMask = LayerIndex.entityPrecise.mask,
                    hitMask = LayerIndex.entityPrecise.mask,
                    damage = beamDamageCoefficient * damageStat * 0.125f,
                    procCoefficient = beamProcCoefficient,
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
        /// An interrupt of Skill priority or higher can cut off either phase.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

    }
}
