/*
 * Supports the character's targeted secondary skill and the drones it sends out. UltronTracker
 * runs on the body, searching a narrow cone along the aim ray several times a second for the
 * nearest visible hurt box, and points an on-screen indicator at it while the secondary has stock.
 * UltronTrackingSkillDef reads that tracker through its per-slot instance data and refuses to be
 * ready or to execute without a target. UltronDroneController animates a drone model that grows
 * above its owner, flies to its target and hovers there. It pulses heals to the owner's team or
 * blast damage once per tick, then ends with a stronger burst and self-destructs.
 */
using BepInEx;
using R2API.ContentManagement;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.Navigation;
using RoR2.CharacterAI;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using EntityStates;
using BepInEx.Configuration;
using JetBrains.Annotations;
using static Ultron.GalraRex.ChargeBomba;
using static Ultron.GalraRex.EnterBarrage;
using static Ultron.UltronTracker;
using UnityEngine.UI;
using Ultron.GalraRex;
using LegacyResourcesAPI = RoR2.LegacyResourcesAPI;
using Inventory = RoR2.Inventory;
using Run = RoR2.Run;

namespace Ultron
{
    /// <summary>
    /// Component on the character body that keeps the current tracking target up to date;
    /// UltronTrackingSkillDef reads it through GetTrackingTarget.
    /// </summary>
    public class UltronTracker : MonoBehaviour
    {
        /// <summary>
        /// One search object reused for every query; SearchForTarget sets all its filters again
        /// each time.
        /// </summary>
        private readonly BullseyeSearch search = new BullseyeSearch();
        private HurtBox trackingTarget;
        private TeamComponent teamComponent;
        private InputBankTest inputBank;
        private SkillLocator skillLocator;
        /// <summary>
        /// Search reach in world units; maxTrackingAngle is the widest angle in degrees from the
        /// aim direction a candidate may sit at.
        /// </summary>
        public float maxTrackingDistance = 50f;
        public float maxTrackingAngle = 20f;
        /// <summary>
        /// Searches per second: 10 gives one search every 0.1 s.
        /// </summary>
        public float trackerUpdateFrequency = 10f;
        private float trackerUpdateStopwatch;
        private Indicator indicator;

        private void Awake()
        {
            // Created in Awake so that OnEnable, which runs before Start, finds the indicator
            // ready.
            indicator = new Indicator(gameObject, Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Huntress/HuntressTrackingIndicator.prefab").WaitForCompletion());

        }

        private void Start()
        {
            // inputBank is read by FixedUpdate whenever the secondary has stock, so the body needs
            // an InputBankTest.
            inputBank = GetComponent<InputBankTest>();
            skillLocator = GetComponent<SkillLocator>();
            teamComponent = GetComponent<TeamComponent>();
        }

        public HurtBox GetTrackingTarget()
        {
            return trackingTarget;
        }

        private void OnEnable()
        {
            // FixedUpdate then overrides this each tick according to secondary stock.
            indicator.active = true;
        }

        private void OnDisable()
        {
            indicator.active = false;
        }

        private void OnDestroy()
        {
            indicator.active = false;
        }

        private void FixedUpdate()
        {
            trackerUpdateStopwatch += Time.fixedDeltaTime;
            // The indicator shows, and targets refresh, only while the secondary has stock; the
            // stopwatch keeps running either way.
            if (skillLocator && skillLocator.secondary && skillLocator.secondary.stock > 0)
            { 
                indicator.active = true;
                if (this.trackerUpdateStopwatch >= 1f / this.trackerUpdateFrequency)
                {
                    // Subtracting one interval instead of zeroing keeps leftover time, so at 10
                    // per second searches stay 0.1 s apart on average.
                    this.trackerUpdateStopwatch -= 1f / this.trackerUpdateFrequency;
                    Ray aimRay = new Ray(this.inputBank.aimOrigin, this.inputBank.aimDirection);
                    this.SearchForTarget(aimRay);
                    // Unity's bool conversion treats a destroyed hurt box as absent, which clears
                    // the indicator's target.
                    this.indicator.targetTransform = (bool)this.trackingTarget ? this.trackingTarget.transform : null;
                }
            }
            else 
            { 
                indicator.active = false;
            }
        }

        private void SearchForTarget(Ray aimRay)
        {
            // TeamMask.all lets a hurt box of any team, allies included, be picked.
            this.search.teamMaskFilter = TeamMask.all;
            this.search.filterByLoS = true;
            this.search.searchOrigin = aimRay.origin;
            this.search.searchDirection = aimRay.direction;
            this.search.sortMode = BullseyeSearch.SortMode.Distance;
            this.search.maxDistanceFilter = this.maxTrackingDistance;
            this.search.maxAngleFilter = this.maxTrackingAngle;
            // Candidates are refreshed before the owner's own object is filtered out, because the
            // refresh rebuilds the candidate list.
            this.search.RefreshCandidates();
            this.search.FilterOutGameObject(this.gameObject);
            // Results are sorted by distance, so the nearest hurt box inside the cone wins; null
            // when none qualifies.
            this.trackingTarget = search.GetResults().FirstOrDefault();
        }
    }
    /// <summary>
    /// Skill definition whose readiness and activation depend on the slot's tracker having a
    /// target.
    /// </summary>
    public class UltronTrackingSkillDef : SkillDef
    {
        protected class InstanceData : SkillDef.BaseSkillInstanceData
        {
            public UltronTracker tracker;
        }
        /// <summary>
        /// Runs when the def is assigned to a slot and stores that object's UltronTracker, which is
        /// null if the object has none.
        /// </summary>
        public override BaseSkillInstanceData OnAssigned([NotNullAttribute] GenericSkill skillSlot)
        {
            return new UltronTrackingSkillDef.InstanceData
            {
                tracker = skillSlot.GetComponent<UltronTracker>()
            };
        }

        private static bool HasTarget([NotNull] GenericSkill skillSlot)
        {
            UltronTracker tracker = ((UltronTrackingSkillDef.InstanceData)skillSlot.skillInstanceData).tracker;
            // A missing or destroyed tracker counts as no target; otherwise a live target hurt box
            // makes this true.
            return (bool)((UnityEngine.Object)tracker ? tracker.GetTrackingTarget() : null);
        }

        public override bool CanExecute([NotNull] GenericSkill skillSlot)
        {
            // Both checks must pass, so the skill cannot activate while nothing is tracked, even
            // when stock and cooldown allow it.
            return UltronTrackingSkillDef.HasTarget(skillSlot) && base.CanExecute(skillSlot);
        }

        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            // Keeps IsReady in step with CanExecute, so the slot reads as not ready without a
            // target.
            return base.IsReady(skillSlot) && UltronTrackingSkillDef.HasTarget(skillSlot);
        }
    }

    /// <summary>
    /// Drives one drone from spawn to self-destruct; ownerBody and target must both be set, since
    /// FixedUpdate self-destructs as soon as either is missing.
    /// </summary>
    public class UltronDroneController : MonoBehaviour
    {
        public CharacterBody ownerBody;
        public GameObject droneModelInstance;
        public HealthComponent target;
        /// <summary>
        /// Chooses heal pulses (FireHeal) or blast pulses (FireDamage), and the death effect.
        /// </summary>
        public bool isHealer = false;
        private float flyDuration;
        private float stopwatch;
        private float tickStopwatch;
        public float spawnDuration = 0.65f;
        /// <summary>
        /// Moves only forward: Spawning, then Flying, then Active, with stopwatch reset at each
        /// change.
        /// </summary>
        private SubState subState = SubState.Spawning;
        /// <summary>
        /// Full x scale of the chosen model, captured before it is shrunk so the grow-in can
        /// restore it.
        /// </summary>
        private float baseSize;
        /// <summary>
        /// Set when the Jellyfish skin's model is chosen; it swaps the pulse and death sounds and
        /// the death effect.
        /// </summary>
        private bool isJelly = false;
        private void Start()
        {
            if (ownerBody)
            {
                // The model follows the owner's current skin: nameToken "Ultron" or "Jellyfish"
                // get their own models, and any other skin gets the helper model.
                ModelSkinController skinController = ownerBody.GetComponentInChildren<ModelSkinController>();
                Vector3 spawnPos;
                if (skinController) 
                { 
                    if(skinController.skins != null && skinController.skins.Length != 0 && skinController.currentSkinIndex < skinController.skins.Length) {
                        SkinDef currentSkin = skinController.skins[skinController.currentSkinIndex];
                        if(currentSkin)
                        {
                            if(currentSkin.nameToken == "Ultron") droneModelInstance = GameObject.Instantiate(Plugin.ultronDrone);
                            else if(currentSkin.nameToken == "Jellyfish")
                            {
                                droneModelInstance = GameObject.Instantiate(Plugin.jellyDrone);
                                isJelly = true;
                                Util.PlaySound("Play_jellyfish_spawn", gameObject);
                            } 
                            else droneModelInstance = GameObject.Instantiate(Plugin.helperDrone);
                        } 
                    } 
                }
                droneModelInstance.transform.position = ownerBody.corePosition;
                baseSize = droneModelInstance.transform.localScale.x;
                // Starts almost invisible at 0.01 scale; FixedUpdate grows it back to baseSize.
                droneModelInstance.transform.localScale = Vector3.one * 0.01f;
                // Spawn point is 4 units above the owner's core position.
                spawnPos = (ownerBody.corePosition + new Vector3(0f, 4f, 0f));
                droneModelInstance.transform.position = spawnPos;
            }
        }

        private void OnDestroy()
        {
            // The model is instantiated without a parent, so it is destroyed here and in OnDisable
            // rather than going away with this object.
            if (droneModelInstance) Destroy(droneModelInstance);
        }

        private void OnDisable()
        {
            if (droneModelInstance) Destroy(droneModelInstance);
        }

        /// <summary>
        /// radius sets only the heal reach; the blasts in FireDamage use their own 16-unit radius.
        /// </summary>
        [Tooltip("The area of effect.")]
        public float radius = 16f;
        /// <summary>
        /// Fraction of max health healed per regular pulse: 0.05 is 5%.
        /// </summary>
        [Tooltip("Heal amount (based on percentage)")]
        public float healAmount = .05f;
        /// <summary>
        /// Fraction of full barrier added per regular pulse; the final pulse triples it.
        /// </summary>
        [Tooltip("Heal amount (based on percentage)")]
        public float barrierAmount = .05f;
        /// <summary>
        /// Seconds between pulses while Active.
        /// </summary>
        public float tickRate = 1f;
        private void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            // Counts down; it starts at 0 and keeps falling during spawn and flight, so the first
            // pulse fires on the first Active tick.
            this.tickStopwatch -= Time.fixedDeltaTime;
            // Losing the target or the owner ends the drone at once, final burst included.
            if (!this.target || !this.ownerBody)
            {
                SelfDestruct();
            }
            else 
            {
                if (this.subState == SubState.Spawning)
                {
                    // Linear grow-in: at 0.325 s of the 0.65 s spawn, the scale is about halfway
                    // between 0.01 and baseSize.
                    this.droneModelInstance.transform.localScale = Vector3.one * Util.Remap(stopwatch, 0f, spawnDuration, 0.01f, baseSize);
                    if (this.stopwatch >= this.spawnDuration)
                    {
                        this.subState = SubState.Flying;
                        this.stopwatch = 0f;
                        if ((bool)this.target)
                        {
                            // Flight time scales with distance: 10 units or less gives 0.5 s, 35
                            // gives 1 s, and 60 or more gives 1.5 s.
                            this.flyDuration = Mathf.Clamp(Util.Remap(Vector3.Distance(this.droneModelInstance.transform.position, this.target.body.corePosition), 10f, 60f, 0.5f, 1.5f), 0.5f, 1.5f);
                        }
                    }
                }
                else if (this.subState == SubState.Flying)
                {
                    Vector3 targetDestination = (this.target.body.corePosition + new Vector3(0f, 3f, 0f));
                    // Lerps from the current position each tick, so the drone closes a growing
                    // share of the remaining gap and arrives once stopwatch reaches flyDuration.
                    this.droneModelInstance.transform.position = Vector3.Lerp(this.droneModelInstance.transform.position, targetDestination, this.stopwatch / this.flyDuration);
                    if (this.stopwatch >= this.flyDuration)
                    {
                        this.subState = SubState.Active;
                        this.stopwatch = 0f;
                    }
                }
                else
                {
                    Vector3 targetDestination = (this.target.body.corePosition + new Vector3(0f, 3f, 0f));
                    // While Active, the drone snaps to 3 units above the target's core every tick,
                    // following it.
                    this.droneModelInstance.transform.position = targetDestination;
                    if(this.tickStopwatch <= 0f)
                    {
                        this.tickStopwatch = this.tickRate;
                        Fire();
                    }
                    // With tickRate 1, pulses fire at about 0, 1, 2, 3 and 4 s of Active before
                    // the drone self-destructs at 4.9 s.
                    if (this.stopwatch >= 4.9f)
                    {
                       SelfDestruct();
                    }
                }
            }
        }

        /// <summary>
        /// Ends the drone: a final stronger pulse, then sound and a visual burst at the model's
        /// position, then removal of the model and of this component.
        /// </summary>
        public void SelfDestruct()
        {
            Fire(true);

            // A bare object at the drone's position carries the death sounds and is destroyed
            // after 5 s, since the model itself is destroyed right away.
            GameObject explodeObject = new GameObject();
            explodeObject.transform.position = droneModelInstance.transform.position;

            Destroy(explodeObject, 5f);

            GameObject effectToSpawn = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/OmniExplosionVFXCommandoGrenade.prefab").WaitForCompletion();
            // Jelly is checked last, so its effect overrides the healer's when both flags are set.
            if (isHealer) effectToSpawn = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/OmniExplosionVFXEngiTurretDeath.prefab").WaitForCompletion();
            if(isJelly)
            {
                effectToSpawn = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Jellyfish/JellyfishNova.prefab").WaitForCompletion();
                Util.PlaySound("Play_jellyfish_death", explodeObject);
                Util.PlaySound("Play_jellyfish_detonate", explodeObject);
            }
            else
            {
                Util.PlaySound("Play_lemurianBruiser_m1_explode", explodeObject);
                Util.PlaySound("Play_lemurianBruiser_m1_explode", explodeObject);
                Util.PlaySound("Play_lemurianBruiser_m1_explode", explodeObject);
                Util.PlaySound("Play_lemurianBruiser_m1_explode", explodeObject);
                Util.PlaySound("Play_lemurianBruiser_m1_explode", explodeObject);
            }
            
            // Spawned with transmit set, so the effect is sent to other clients as well.
            EffectManager.SpawnEffect(effectToSpawn, new EffectData
            {
                origin = droneModelInstance.transform.position,
                scale = 5f
            }, true);

            if (droneModelInstance) Destroy(droneModelInstance);
            // Removes only this component, not the object it sits on.
            Destroy(this);
        }

        private void Fire(bool isFinal = false)
        {

            if (isHealer)
            {
                FireHeal(isFinal);
            }
            else
            {
                FireDamage(isFinal);
            }
        }
        /// <summary>
        /// Regular pulses heal within radius at base amounts; the final pulse heals three times as
        /// much over a smaller area.
        /// </summary>
        private void FireHeal(bool isFinal = false)
        {
            if (!isFinal)
            {
                Util.PlaySound("sfx_ultron_reload", droneModelInstance);
            }
            else
            {
                if (NetworkServer.active)
                {
                    ReadOnlyCollection<TeamComponent> teamMembers = TeamComponent.GetTeamMembers(this.ownerBody.teamComponent.teamIndex);
                    // Squared distances avoid a square root: 16² = 256, halved to 128, so the
                    // final reach is about 11.3 units.
                    float finalRadius = this.radius * this.radius;
                    finalRadius *= 0.5f;
                    for (int i = 0; i < teamMembers.Count; i++)
                    {
                        if ((teamMembers[i].transform.position - droneModelInstance.transform.position).sqrMagnitude <= finalRadius)
                        {
                            HealthComponent component = teamMembers[i].GetComponent<HealthComponent>();
                            if ((bool)component)
                            {
                                // With defaults, the final pulse heals 15% of max health and adds
                                // 15% of full barrier.
                                component.HealFraction(this.healAmount * 3f, default(ProcChainMask));
                                component.AddBarrier(component.fullBarrier * this.barrierAmount * 3f);
                            }
                        }
                    }
                }
                return;
            }
            if (NetworkServer.active)
            {
                // A zero-damage projectile is fired from the drone on the server alongside each
                // regular heal.
                ProjectileManager.instance.FireProjectile(Plugin.droneHealProjectile, droneModelInstance.transform.position, Quaternion.identity, base.gameObject, 0f, 0f, false, DamageColorIndex.Heal, null, 0f);
                ReadOnlyCollection<TeamComponent> teamMembers = TeamComponent.GetTeamMembers(this.ownerBody.teamComponent.teamIndex);
                float tickRadius = this.radius * this.radius;
                for (int i = 0; i < teamMembers.Count; i++)
                {
                    // A regular pulse reaches the full 16 units and, with defaults, heals 5% and
                    // adds 5% barrier.
                    if ((teamMembers[i].transform.position - droneModelInstance.transform.position).sqrMagnitude <= tickRadius)
                    {
                        HealthComponent component = teamMembers[i].GetComponent<HealthComponent>();
                        if ((bool)component)
                        {
                            component.HealFraction(this.healAmount, default(ProcChainMask));
                            component.AddBarrier(component.fullBarrier * this.barrierAmount);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Spawns a local nova visual every pulse, fires a blast from whichever machine has
        /// authority over the owner, and on regular pulses fires a server-side projectile.
        /// </summary>
        private void FireDamage(bool isFinal = false)
        {
            var effectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Jellyfish/JellyfishNova.prefab").WaitForCompletion();
            // Transmit is false, so each machine that runs this spawns the visual only for itself.
            EffectManager.SpawnEffect(effectPrefab, new EffectData
            {
                origin = droneModelInstance.transform.position,
                scale = 12f
            }, false);

            string reload2 = "sfx_ultron_reload2";
            if (isJelly) reload2 = "Play_jellyfish_detonate";
            if (!isFinal)
            {
                Util.PlaySound(reload2, droneModelInstance);
            }
            else
            {                
                // Only the machine with authority over the owner fires the blast, so clients do
                // not each fire their own.
                if (Util.HasEffectiveAuthority(this.ownerBody.gameObject))
                {
                    // Final blast: 3× owner damage with a 1 s stun over 16 units, falling off
                    // linearly from the centre, with no line-of-sight check and proc coefficient
                    // 1.
                    new BlastAttack
                    {
                        attacker = this.ownerBody.gameObject,
                        inflictor = base.gameObject,
                        teamIndex = this.ownerBody.teamComponent.teamIndex,
                        baseDamage = ownerBody.damage * 3f,
                        damageType = DamageTypeCombo.GenericSecondary | DamageType.Stun1s,
                        baseForce = 0f,
                        position = droneModelInstance.transform.position,
                        radius = 16f,
                        falloffModel = BlastAttack.FalloffModel.Linear,
                        bonusForce = Vector3.zero,
                        crit = this.ownerBody.RollCrit(),
                        procChainMask = default(ProcChainMask),
                        procCoefficient = 1f,
                        losType = BlastAttack.LoSType.None,
                        attackerFiltering = AttackerFiltering.NeverHitSelf,
                        damageColorIndex = DamageColorIndex.Default
                    }.Fire();
                }
                return;
            }
            if (Util.HasEffectiveAuthority(this.ownerBody.gameObject))
            {
                // Regular pulse: 1× owner damage with a 5 s shock, full damage across the 16-unit
                // radius, no line-of-sight check, and proc coefficient 0.75.
                new BlastAttack
                {
                    attacker = this.ownerBody.gameObject,
                    inflictor = base.gameObject,
                    teamIndex = this.ownerBody.teamComponent.teamIndex,
                    baseDamage = ownerBody.damage * 1f,
                    damageType = DamageTypeCombo.GenericSecondary | DamageType.Shock5s,
                    baseForce = 0f,
                    position = droneModelInstance.transform.position,
                    radius = 16f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    bonusForce = Vector3.zero,
                    crit = this.ownerBody.RollCrit(),
                    procChainMask = default(ProcChainMask),
                    procCoefficient = 0.75f,
                    losType = BlastAttack.LoSType.None,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    damageColorIndex = DamageColorIndex.Default
                }.Fire();
            }
            if (NetworkServer.active)
            {
                ProjectileManager.instance.FireProjectile(Plugin.droneDamageProjectile, droneModelInstance.transform.position, Quaternion.identity, base.gameObject, 0f, 0f, false, DamageColorIndex.Default, null, 0f);
            }
        }
        /// <summary>
        /// Phases in the order FixedUpdate steps through them.
        /// </summary>
        enum SubState
        {
            Spawning,
            Flying,
            Active
        }
    }
}
