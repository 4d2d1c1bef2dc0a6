/*
 * Drives a short-lived drone. It appears above its owner, grows to full size, flies to a target,
 * then hovers over it and pulses heals or damage until it times out or loses its target or owner.
 * Start picks one of four models from the name token of the owner's current skin and shrinks it.
 * FixedUpdate then steps through Spawning, Flying and Active, using one stopwatch that resets at
 * each change of phase and a separate countdown for pulses. Fire sends each pulse to FireHeal or
 * FireDamage according to isHealer. SelfDestruct fires a final, stronger pulse, plays a
 * skin-specific explosion and destroys both the model and this component. The model is a separate
 * object, so disabling or destroying this component removes it too.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using System;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Ultron
{
    public class UltronDroneController : MonoBehaviour
	{
		public CharacterBody ownerBody;
		private void Start()
        {
            if (ownerBody)
            {
                // The skin is matched by exact nameToken. Any token other than the three checked
                // gets the helper drone, and the jelly and wisp flags set here change later sounds
                // and effects.
                ModelSkinController skinController = ownerBody.GetComponentInChildren<ModelSkinController>();
                if (skinController)
                {
                    if (skinController.skins != null && skinController.skins.Length > 0 && skinController.currentSkinIndex < skinController.skins.Length)
                    {
                        SkinDef currentSkin = skinController.skins[skinController.currentSkinIndex];
                        if (currentSkin)
                        {
                            if (currentSkin.nameToken == "Ultron")
                            {
                                droneModelInstance = UnityEngine.Object.Instantiate<GameObject>(Plugin.ultronDrone);
                            } else if (currentSkin.nameToken == "Jellyfish")
                            {
                                droneModelInstance = UnityEngine.Object.Instantiate<GameObject>(Plugin.jellyDrone);
                                isJelly = true;
                                Util.PlaySound("Play_jellyfish_spawn", gameObject);
                            }
                            else if (currentSkin.nameToken == "Wisp")
                            {
                                droneModelInstance = UnityEngine.Object.Instantiate<GameObject>(Plugin.wispDrone);
                                isWisp = true;
                                Util.PlaySound("Play_wisp_spawn", gameObject);
                            }
                            else
                                droneModelInstance = UnityEngine.Object.Instantiate<GameObject>(Plugin.helperDrone);
                        }
                    }
                }

                droneModelInstance.transform.position = ownerBody.corePosition;
                // The prefab's x scale is recorded before shrinking to 0.01, so Spawning can grow
                // the model uniformly back to that size.
                baseSize = droneModelInstance.transform.localScale.x;
                droneModelInstance.transform.localScale = Vector3.one * 0.01f;
                
                // The drone starts 4 units above the owner's core position.
                droneModelInstance.transform.position = ownerBody.corePosition + new Vector3(0f, 4f, 0f);
            }
        }

        /// <summary>
        /// The model instance is not this object, so it has to be destroyed explicitly here and in
        /// OnDisable.
        /// </summary>
        private void OnDestroy()
        {
            if (droneModelInstance)
                UnityEngine.Object.Destroy(droneModelInstance);
        }
        private void OnDisable()
        {
            if (droneModelInstance)
                UnityEngine.Object.Destroy(droneModelInstance);
        }

        /// <summary>
        /// Phases only move forward, Spawning to Flying to Active, and never return.
        /// </summary>
        private enum SubState
        {
            Spawning,
            Flying,
            Active
        }
        public GameObject droneModelInstance;

        /// <summary>
        /// This radius applies only to heal pulses; damage blasts use a fixed radius of 16.
        /// </summary>
        [Tooltip("The area of effect.")]
        public float radius = 16f;

        /// <summary>
        /// A fraction of max health per regular heal pulse; the final pulse uses three times this.
        /// </summary>
        [Tooltip("Heal amount (based on percentage)")]
        public float healAmount = 0.05f;

        /// <summary>
        /// A fraction of fullBarrier per regular heal pulse; the final pulse uses three times this.
        /// </summary>
        [Tooltip("Heal amount (based on percentage)")]
        public float barrierAmount = 0.05f;

        /// <summary>
        /// Measures time within the current phase and is set back to zero at each phase change.
        /// </summary>
        private float stopwatch;

        /// <summary>
        /// Seconds between Active pulses. tickStopwatch counts down through every phase, so it is
        /// already negative when Active begins and the first pulse fires on the first Active tick.
        /// </summary>
        public float tickRate = 1f;
        private float tickStopwatch;

        private SubState subState = SubState.Spawning;

        /// <summary>
        /// Set once when Flying begins, from the distance to the target at that moment.
        /// </summary>
        private float flyDuration;

        /// <summary>
        /// Chooses the heal path over the damage path and selects the engineer-turret explosion
        /// effect, which the jelly or wisp effects still override.
        /// </summary>
        public bool isHealer = false;

        /// <summary>
        /// The drone follows this health component's body; losing it triggers SelfDestruct with a
        /// final pulse.
        /// </summary>
        public HealthComponent target;

        public float spawnDuration = 0.65f;

        private bool isJelly = false;
        private bool isWisp = false;

        private float baseSize;

        private void FixedUpdate()
        {
            // Both timers advance on every tick, whatever the phase.
            stopwatch += Time.fixedDeltaTime;
            tickStopwatch -= Time.fixedDeltaTime;

            // A missing target or owner ends the drone early, still with its final pulse.
            if (!target || !ownerBody)
            {
                SelfDestruct();
                return;
            }

            if(subState == SubState.Spawning)
            {
                // Scale grows linearly from 0.01 to baseSize over spawnDuration. With baseSize 1
                // and 0.325 of 0.65 seconds elapsed, the scale is about 0.505.
                droneModelInstance.transform.localScale = Vector3.one * Util.Remap(stopwatch, 0, spawnDuration, 0.01f, baseSize);

                if(stopwatch >= spawnDuration)
                {
                    subState = SubState.Flying;
                    stopwatch = 0;

                    // Distance maps to fly time: 10 units or less gives 0.5 s, 60 or more gives
                    // 1.5 s, and 35 gives 1.0 s.
                    if(target)
                        flyDuration = Mathf.Clamp(Util.Remap(Vector3.Distance(droneModelInstance.transform.position, target.body.corePosition), 10, 60, 0.5f, 1.5f), 0.5f, 1.5f);
                }
            }
            else if (subState == SubState.Flying)
            {
                Vector3 hoverPosition = target.body.corePosition + new Vector3(0f, 3f, 0f);
                // Each tick lerps from the current position with t equal to stopwatch /
                // flyDuration, so the drone follows a moving target and reaches the hover point
                // exactly when t reaches 1.
                droneModelInstance.transform.position = Vector3.Lerp(droneModelInstance.transform.position, hoverPosition, stopwatch / flyDuration);
               

                if (stopwatch >= flyDuration)
                {
                    subState = SubState.Active;
                    stopwatch = 0f;
                }
            }
            else
            {
                droneModelInstance.transform.position = target.body.corePosition + new Vector3(0f, 3f, 0f);

                if (tickStopwatch <= 0f)
                {
                    // The countdown is reset to tickRate, not added to, so leftover time is
                    // dropped. With tickRate 1, pulses fall at about 0, 1, 2, 3 and 4 seconds,
                    // five in all, before the 4.9 second limit.
                    tickStopwatch = tickRate;
                    Fire();
                }

                // The Active phase lasts 4.9 seconds before the drone ends itself.
                if (stopwatch >= 4.9f)
                {
                    SelfDestruct();
                }
            }
        }

        public void SelfDestruct()
        {
            // The final pulse runs first, while the model still exists, because every Fire path
            // reads the model's position.
            Fire(true);

            // The empty object holds the death sounds at the drone's spot and is destroyed after 5
            // seconds, so the sounds can outlive the model.
            GameObject dummy = new GameObject();
            dummy.transform.position = droneModelInstance.transform.position;
            Destroy(dummy, 5f);

            GameObject effect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/OmniExplosionVFXCommandoGrenade.prefab").WaitForCompletion();

            if (isHealer)
                effect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/OmniExplosionVFXEngiTurretDeath.prefab").WaitForCompletion();

            if (isJelly)
            {
                effect = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Jellyfish/JellyfishNova.prefab").WaitForCompletion();
                Util.PlaySound("Play_jellyfish_death", dummy);
                Util.PlaySound("Play_jellyfish_detonate", dummy);
            }
            else if (isWisp)
            {
                effect = Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Wisp.WispDeath_prefab).WaitForCompletion();
                Util.PlaySound("Play_wisp_death", dummy);
                Util.PlaySound("Play_lemurianBruiser_m1_explode", dummy);
            } else {
                Util.PlaySound("Play_lemurianBruiser_m1_explode", dummy);
                Util.PlaySound("Play_lemurianBruiser_m1_explode", dummy);
                Util.PlaySound("Play_lemurianBruiser_m1_explode", dummy);
                Util.PlaySound("Play_lemurianBruiser_m1_explode", dummy);
                Util.PlaySound("Play_lemurianBruiser_m1_explode", dummy);
            }
            // Unlike the per-pulse nova, this explosion is spawned with network transmission
            // enabled.
            EffectManager.SpawnEffect(effect, new EffectData
            {
                origin = droneModelInstance.transform.position,
                scale = 5f
            }, true);

            if(droneModelInstance)
                Destroy(droneModelInstance);
            // Only this component is removed, not the GameObject it sits on.
            Destroy(this);
        }
        /// <summary>
        /// isFinal marks the closing pulse from SelfDestruct, which is stronger than a regular one.
        /// </summary>
        public void Fire(bool isFinal = false)
        {
            if (isHealer)
            {
                FireHeal(isFinal);
                return;
            }

            FireDamage(isFinal);
        }

        /// <summary>
        /// A regular pulse plays a sound on every machine. On the server it also spawns a
        /// zero-damage heal projectile owned by this object, then heals and adds barrier to every
        /// member of the owner's team within radius. Distances are compared squared: radius 16
        /// gives 256.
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
                    ReadOnlyCollection<TeamComponent> teamMembers = TeamComponent.GetTeamMembers(ownerBody.teamComponent.teamIndex);

                    float sqrRadius = radius * radius;
                    // The final pulse halves the squared radius, from 256 to 128, for an effective
                    // radius of about 11.3. It also triples the heal and the barrier.
                    sqrRadius *= 0.5f;

                    for (int i = 0; i < teamMembers.Count; i++)
                    {
                        if ((teamMembers[i].transform.position - droneModelInstance.transform.position).sqrMagnitude <= sqrRadius)
                        {
                            HealthComponent healthComponent = teamMembers[i].GetComponent<HealthComponent>();
                            if (healthComponent)
                            {
                                healthComponent.HealFraction(healAmount * 3f, default);
                                healthComponent.AddBarrier(healthComponent.fullBarrier * barrierAmount * 3f);
                            }
                        }
                    }
                }
                return;
            }

            if (NetworkServer.active)
            {
                ProjectileManager.instance.FireProjectile(Plugin.droneHealProjectile, droneModelInstance.transform.position, Quaternion.identity, gameObject, 0f, 0f, false, DamageColorIndex.Heal, null, 0f);

                ReadOnlyCollection<TeamComponent> teamMembers = TeamComponent.GetTeamMembers(ownerBody.teamComponent.teamIndex);

                float sqrRadius = radius * radius;

                for (int i = 0; i < teamMembers.Count; i++)
                {
                    if ((teamMembers[i].transform.position - droneModelInstance.transform.position).sqrMagnitude <= sqrRadius)
                    {
                        HealthComponent healthComponent = teamMembers[i].GetComponent<HealthComponent>();
                        if (healthComponent)
                        {
                            healthComponent.HealFraction(healAmount, default);
                            healthComponent.AddBarrier(healthComponent.fullBarrier * barrierAmount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every pulse spawns a nova effect locally without network transmission. A regular pulse
        /// plays a sound and deals one times the owner's damage with Shock5s, no falloff and a proc
        /// coefficient of 0.75, then the server spawns a zero-damage projectile. The final pulse
        /// plays no sound and instead deals three times the owner's damage with Stun1s, linear
        /// falloff and a proc coefficient of 1.
        /// </summary>
        private void FireDamage(bool isFinal = false)
        {
            EffectManager.SpawnEffect(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Jellyfish/JellyfishNova.prefab").WaitForCompletion(), new EffectData
            {
                origin = droneModelInstance.transform.position,
                scale = 12f
            }, false);

            string sound = "sfx_ultron_reload2";
            if (isJelly)
                sound = "Play_jellyfish_detonate";

            if (!isFinal)
            {
                Util.PlaySound(sound, droneModelInstance);
            }
            else
            {
                // The blast runs only where the owner has effective authority, so the attack is
                // computed once. With losType None it hits through walls.
                if (Util.HasEffectiveAuthority(ownerBody.gameObject))
                {
                    BlastAttack blastAttack = new BlastAttack();
                    blastAttack.attacker = ownerBody.gameObject;
                    blastAttack.inflictor = gameObject;
                    blastAttack.teamIndex = ownerBody.teamComponent.teamIndex;
                    blastAttack.baseDamage = ownerBody.damage * 3f;
                    blastAttack.damageType = DamageTypeCombo.GenericSecondary | DamageType.Stun1s;
                    blastAttack.baseForce = 0;
                    blastAttack.position = droneModelInstance.transform.position;
                    blastAttack.radius = 16;
                    blastAttack.falloffModel = BlastAttack.FalloffModel.Linear;
                    blastAttack.bonusForce = Vector3.zero;
                    blastAttack.crit = ownerBody.RollCrit();
                    blastAttack.procChainMask = default;
                    blastAttack.procCoefficient = 1f;
                    blastAttack.losType = BlastAttack.LoSType.None;
                    blastAttack.attackerFiltering = AttackerFiltering.NeverHitSelf;
                    blastAttack.damageColorIndex = DamageColorIndex.Default;
                    blastAttack.Fire();
                }
                return;
            }

            if (Util.HasEffectiveAuthority(ownerBody.gameObject))
            {
                BlastAttack blastAttack = new BlastAttack();
                blastAttack.attacker = ownerBody.gameObject;
                blastAttack.inflictor = gameObject;
                blastAttack.teamIndex = ownerBody.teamComponent.teamIndex;
                blastAttack.baseDamage = ownerBody.damage * 1f;
                blastAttack.damageType = DamageTypeCombo.GenericSecondary | DamageType.Shock5s;
                blastAttack.baseForce = 0;
                blastAttack.position = droneModelInstance.transform.position;
                blastAttack.radius = 16;
                blastAttack.falloffModel = BlastAttack.FalloffModel.None;
                blastAttack.bonusForce = Vector3.zero;
                blastAttack.crit = ownerBody.RollCrit();
                blastAttack.procChainMask = default;
                blastAttack.procCoefficient = 0.75f;
                blastAttack.losType = BlastAttack.LoSType.None;
                blastAttack.attackerFiltering = AttackerFiltering.NeverHitSelf;
                blastAttack.damageColorIndex = DamageColorIndex.Default;
                blastAttack.Fire();
            }

            if (NetworkServer.active)
            {
                ProjectileManager.instance.FireProjectile(Plugin.droneDamageProjectile, droneModelInstance.transform.position, Quaternion.identity, gameObject, 0f, 0f, false, DamageColorIndex.Default, null, 0f);
            }
        }
    }
}
