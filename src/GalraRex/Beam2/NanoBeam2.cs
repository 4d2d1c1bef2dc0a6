/*
 * Channels a continuous beam from the "Muzzle" child. Every frame it turns its aim toward the
 * player's input at a capped rate and moves the laser visual's end to the first thing the ray
 * hits. Each fixed step advances a fire timer, and the authority fires a zero-spread bullet attack
 * whenever the timer passes the fire interval. Releasing the primary skill ends the beam and
 * returns to the main state. Holding it past maxDuration hands over to GetNextState, which
 * NanoBeam3 and NanoBeam4 override to chain further stages that carry the aim forward. A damage
 * macro turns hits on same-team mechanical bodies into heals instead of damage.
 */
#pragma warning disable IDE0051
using EntityStates;
using EntityStates.AI.Walker;
using EntityStates.Engi.EngiWeapon;
using RoR2;
using RoR2.AsyncManagement;
using RoR2.Projectile;
using Ultron.Modules;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Ultron.GalraRex.Beam2
{

    public class NanoBeam2 : BaseState
    {
        [SerializeField]
        public float baseMaxDuration = 9999f;
        [SerializeField]
        public float laserRadius = 1f;
        [SerializeField]
        public float laserDistance = 500f;
        [SerializeField]
        public float healCoefficient = 1f;
        [SerializeField]
        public float damageCoefficient = 0.25f;
        [SerializeField]
        public float procCoefficient = 0.75f;
        [SerializeField]
        public float force = 0f;
        [SerializeField]
        public float fireFrequency = 1f;
        [SerializeField]
        public float maxTurnSpeed = 8f;
        [SerializeField]
        public EntityStateGameObject laserPrefabVFX = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/MajorAndMinorConstruct/LaserMajorConstruct.prefab").WaitForCompletion();
        [SerializeField]
        public EntityStateGameObject impactEffectPrefab = EntityStates.Commando.CommandoWeapon.FireBarrage.hitEffectPrefab;

        public static float staticHealCoefficient = -1f;

        /// <summary>
        /// When the preceding state sets this, the beam resumes from that direction instead of
        /// snapping to the current input aim.
        /// </summary>
        public Vector3? initialAimVector;
        protected Vector3 currentAimVector;
        /// <summary>
        /// This is public so that a following stage can carry over partial progress toward the next
        /// shot.
        /// </summary>
        public float fireStopwatch = 0;
        private float maxDuration;
        protected Transform laserEffect;
        protected Transform laserEnd;
        protected Transform laserMuzzle;
        protected Vector3 laserEndPoint;
        private BulletAttack bulletAttack;
        public EffectManagerHelper laserHelper;
        private AimAnimator.DirectionOverrideRequest animatorDirectionOverrideRequest;
        private static AttackIdentityIndex EngiHealMechanicalAttackIdentityIndex;
        private uint playID;

        /// <summary>
        /// NanoBeam3 receives both the aim and the fire timer, so the beam neither jumps nor
        /// restarts its shot cadence across the handover.
        /// </summary>
        public virtual EntityState GetNextState()
        {
            return new NanoBeam3
            {
                initialAimVector = this.currentAimVector,
                fireStopwatch = this.fireStopwatch
            };
        }

        public override void OnEnter()
        {
            // The heal in DamageMacroEngiHealMechanical reads the static
            // EngiLaserCutter.staticHealCoefficient, so this state's value is written there before
            // any hit can land.
            if (!Mathf.Approximately(EngiLaserCutter.staticHealCoefficient, this.healCoefficient))
            {
                EngiLaserCutter.staticHealCoefficient = this.healCoefficient;
            }
            base.OnEnter();
            // With baseMaxDuration at 9999 the hold limit is practically never reached; even at
            // attack speed 2 it is still 4999.5 seconds.
            this.maxDuration = this.baseMaxDuration / this.attackSpeedStat;
            this.currentAimVector = this.initialAimVector.HasValue ? this.initialAimVector.Value : this.inputBank.aimDirection;
            this.SpawnLaser();
            playID = Util.PlaySound("sfx_ultron_beam", gameObject);
            PlayCrossfade("Body", "FireBeamLoop", 0.05f);
        }

        public override void Update()
        {
            base.Update();
            // Deg2Rad converts degrees to radians, so a maxTurnSpeed of 8 turns the beam at
            // most 8° per second toward the input aim.
            this.currentAimVector = Vector3.RotateTowards(this.currentAimVector, this.inputBank.aimDirection, Mathf.Deg2Rad * this.maxTurnSpeed * this.GetDeltaTime(), 0.0f);
            Ray aimRay = this.GetAimRay();
            aimRay.direction = this.currentAimVector;
            this.UpdateLaser(aimRay);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Ray aimRay = this.GetAimRay();
            aimRay.direction = this.currentAimVector;
            this.StartAimMode(aimRay, 2f, false);
            // With fireFrequency 1 and attack speed 2, the interval is 0.5 s. Subtracting the
            // interval instead of zeroing the timer keeps the leftover time, so the average rate
            // holds. At most one shot fires per fixed step.
            this.fireStopwatch += this.GetDeltaTime();
            float fireInterval = 1f / (this.fireFrequency * this.characterBody.attackSpeed);
            if (this.fireStopwatch > fireInterval)
            {
                this.FireLaser(aimRay);
                this.fireStopwatch -= fireInterval;
            }
            // Non-authority instances still advance the timer and aim mode, but they leave state
            // changes to the owning client.
            if (!this.isAuthority)
                return;
            if (this.inputBank.skill1.down)
            {
                // A non-positive limit means the beam never times out while the skill is held.
                if (this.maxDuration <= 0f)
                    return;
                if (this.fixedAge >= this.maxDuration)
                {
                    PlayAnimation("Body", "CancelBeam");
                    outer.SetNextState(GetNextState());
                }
            }
            else
            {
                this.PlayAnimation("Body", "CancelBeam");
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Stops the looping sound started in OnEnter. A pooled laser goes back to its pool;
            // otherwise the spawned laser object is destroyed.
            AkSoundEngine.StopPlayingID(playID);
            if (this.laserHelper != null && this.laserHelper.OwningPool != null)
            {
                this.laserHelper.OwningPool.ReturnObject(this.laserHelper);
            }
            else if (this.laserEffect)
            {
                Destroy(this.laserEffect.gameObject);
            }
            base.OnExit();
        }

        protected void SpawnLaser()
        {
            ChildLocator modelChildLocator = this.GetModelChildLocator();
            this.laserMuzzle = modelChildLocator.FindChild("Muzzle");
            // Without a muzzle no visual is spawned, and laserEnd stays null, which UpdateLaser
            // allows for.
            if (this.laserMuzzle)
            {
                this.laserEffect = Object.Instantiate<GameObject>(laserPrefabVFX.gameObject, this.laserMuzzle).transform;
                this.laserEnd = this.laserEffect.GetComponent<ChildLocator>().FindChild("LaserEnd");
            }
            Ray aimRay = this.GetAimRay();
            aimRay.direction = this.currentAimVector;
            this.UpdateLaser(aimRay);
        }

        protected void UpdateLaser(Ray aimRay)
        {
            // The end point defaults to the full laser distance and is pulled in to the first hit
            // point along the ray.
            Vector3 endPoint = aimRay.GetPoint(this.laserDistance);
            RaycastHit hitInfo;
            if (Util.CharacterRaycast(base.gameObject, aimRay, out hitInfo, this.laserDistance, LayerIndex.CommonMasks.bullet, QueryTriggerInteraction.UseGlobal))
                endPoint = hitInfo.point;
            this.laserEndPoint = endPoint;
            if (!this.laserEnd)
                return;
            this.laserEnd.position = this.laserEndPoint;
        }

        protected void FireLaser(Ray aimRay)
        {
            // Only the authority creates damage, so each shot fires a single BulletAttack rather
            // than one per client.
            if (!this.isAuthority)
                return;

            this.bulletAttack = new BulletAttack();
            this.bulletAttack.owner = gameObject;
            this.bulletAttack.weapon = gameObject;
            this.bulletAttack.origin = aimRay.origin;
            this.bulletAttack.aimVector = aimRay.direction;
            this.bulletAttack.minSpread = 0.0f;
            this.bulletAttack.maxSpread = 0.0f;
            this.bulletAttack.damage = damageCoefficient * damageStat;
            this.bulletAttack.procCoefficient = procCoefficient;
            this.bulletAttack.force = force;
            this.bulletAttack.hitEffectPrefab = (GameObject)impactEffectPrefab;
            // Crit is rolled again for every shot from the current crit stat.
            this.bulletAttack.isCrit = Util.CheckRoll(this.critStat, this.characterBody.master);
            this.bulletAttack.smartCollision = true;
            this.bulletAttack.maxDistance = this.laserDistance;
            this.bulletAttack.radius = this.laserRadius;
            this.bulletAttack.damageType = RoR2.DamageTypeCombo.GenericPrimary;
            this.bulletAttack.damageType.attackIdentityIndex = EngiLaserCutter.EngiHealMechanicalAttackIdentityIndex;
            this.bulletAttack.Fire();
        }

        /// <summary>
        /// Registered for both the PRE_ATTACK and POST_ATTACK phases. It returns unless the victim
        /// and attacker both exist, share a team, and the victim is flagged Mechanical. Before the
        /// attack, the damage is zeroed and the hit rejected. In each phase that gets past these
        /// checks, the victim is healed by staticHealCoefficient times the attacker's damage; for
        /// example, a coefficient of 1 and 12 damage heals 12.
        /// </summary>
        [DamageMacroMethod(index = AttackIdentityIndex.Invalid, searchableName = "EngiHealMechanical", assignToStaticReference = "EngiHealMechanicalAttackIdentityIndex", phase = DamageMacroPhase.PRE_ATTACK | DamageMacroPhase.POST_ATTACK)]
        private static void DamageMacroEngiHealMechanical(ref DamageMacroData damageMacroData)
        {
            CharacterBody victimCharacterBody = damageMacroData.victimCharacterBody;
            if (!victimCharacterBody || !damageMacroData.attackerBody || victimCharacterBody.teamComponent.teamIndex != damageMacroData.attackerBody.teamComponent.teamIndex || (victimCharacterBody.bodyFlags & CharacterBody.BodyFlags.Mechanical) == CharacterBody.BodyFlags.None)
                return;
            bool heal = false;
            switch (damageMacroData.currentPhase)
            {
                case DamageMacroPhase.POST_ATTACK:
                    {
                        // After the attack, the victim is healed only if it has a health
                        // component.
                        if (victimCharacterBody.healthComponent)
                        {
                            heal = true;
                        }
                        break;
                    }
                case DamageMacroPhase.PRE_ATTACK:
                    {
                        damageMacroData.damageCalculation = 0.0f;
                        damageMacroData.damageInfo.rejected = true;
                        heal = true;
                        break;
                    }
            }
            if (heal)
            {
                victimCharacterBody.healthComponent.Heal(EngiLaserCutter.staticHealCoefficient * damageMacroData.attackerBody.damage, default(ProcChainMask), true);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
