// Stand-in for the game (RoR2): damage, attacks, target searches, damage macros, effects,
// indicators, and the engine's raycasts against hurtboxes and the ground plane y = 0.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using RoR2;
using UnityEngine;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public HurtBox hurtBox;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) => Raycast(ray, out hit, maxDistance, layerMask, null);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray, out hit, maxDistance, ~0, null);

        /// <summary>The first hurtbox or ground point along the ray; hurtboxes of <paramref name="ignore"/>, and those
        /// the ray starts inside, don't count.</summary>
        internal static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, GameObject ignore, float extraRadius = 0f)
        {
            hit = default;
            float best = float.MaxValue;
            if (ray.direction.y < 0f && ray.origin.y > 0f)
            {
                float d = ray.origin.y / -ray.direction.y;
                if (d <= maxDistance) { best = d; hit = new RaycastHit { point = ray.GetPoint(d), normal = Vector3.up, distance = d }; }
            }
            foreach (var h in HurtBox.All)
            {
                if (ignore && h.healthComponent.gameObject == ignore) continue;
                float d = SphereHit(ray, h.transform.position, h.worldRadius + extraRadius);
                if (d >= 0f && d <= maxDistance && d < best)
                {
                    best = d;
                    hit = new RaycastHit { point = ray.GetPoint(d), normal = (ray.GetPoint(d) - h.transform.position).normalized, distance = d, hurtBox = h };
                }
            }
            return best < float.MaxValue;
        }

        static float SphereHit(Ray ray, Vector3 center, float r)
        {
            Vector3 oc = ray.origin - center;
            if (oc.sqrMagnitude < r * r) return -1f;
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r, disc = b * b - c;
            if (disc < 0f) return -1f;
            float d = -b - Mathf.Sqrt(disc);
            return d >= 0f ? d : -1f;
        }
    }
}

namespace RoR2
{
    [Flags]
    public enum DamageType : uint { Generic = 0, Stun1s = 1 << 5, Shock5s = 1 << 24, BypassArmor = 1 << 1, NonLethal = 1 << 11 }
    public enum DamageSource { NoneSpecified, Primary, Secondary, Utility, Special }
    public enum DamageColorIndex { Default, Bleed, Poison, Heal, Item }
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }
    public enum AttackIdentityIndex { Invalid = -1 }
    [Flags] public enum DamageMacroPhase { PRE_ATTACK = 1, POST_ATTACK = 2 }

    public struct ProcChainMask { public uint mask; }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;
        public AttackIdentityIndex attackIdentityIndex;
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo { damageSource = DamageSource.Primary, attackIdentityIndex = AttackIdentityIndex.Invalid };
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo { damageSource = DamageSource.Secondary, attackIdentityIndex = AttackIdentityIndex.Invalid };
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo { damageType = t, attackIdentityIndex = AttackIdentityIndex.Invalid };
        public static DamageTypeCombo operator |(DamageTypeCombo c, DamageType t) { c.damageType |= t; return c; }
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit, rejected;
        public Vector3 position, force;
        public DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class DamageMacroMethodAttribute : Attribute
    {
        public AttackIdentityIndex index = AttackIdentityIndex.Invalid;
        public string searchableName, assignToStaticReference;
        public DamageMacroPhase phase;
    }

    public struct DamageMacroData
    {
        public DamageInfo damageInfo;
        public CharacterBody attackerBody, victimCharacterBody;
        public DamageMacroPhase currentPhase;
        public float damageCalculation;
    }

    /// <summary>The game's catalog of damage macros: found by their attribute in the loaded assemblies, keyed by
    /// searchable name; each index is written where assignToStaticReference says and into the game's statics.</summary>
    public static class DamageMacros
    {
        public delegate void Macro(ref DamageMacroData data);
        private static readonly List<(DamageMacroMethodAttribute attr, Macro call)> macros = new List<(DamageMacroMethodAttribute, Macro)>();
        public static readonly Dictionary<string, AttackIdentityIndex> BySearchableName = new Dictionary<string, AttackIdentityIndex>();

        public static void Init()
        {
            macros.Clear(); BySearchableName.Clear();
            var host = typeof(DamageMacros).Assembly;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => a == host || a.GetReferencedAssemblies().Any(n => n.Name == host.GetName().Name));
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = m.GetCustomAttribute<DamageMacroMethodAttribute>();
                    if (attr == null) continue;
                    var index = (AttackIdentityIndex)macros.Count;
                    attr.index = index;
                    macros.Add((attr, (Macro)Delegate.CreateDelegate(typeof(Macro), m)));
                    BySearchableName[attr.searchableName] = index;
                    if (attr.assignToStaticReference != null)
                        type.GetField(attr.assignToStaticReference, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(null, index);
                    World.Log($"damage macro {attr.searchableName} = {(int)index}");
                }
            if (BySearchableName.TryGetValue("EngiHealMechanical", out var engi))
                EntityStates.Engi.EngiWeapon.EngiLaserCutter.EngiHealMechanicalAttackIdentityIndex = engi;
        }

        internal static void Run(DamageMacroPhase phase, HealthComponent victim, DamageInfo info)
        {
            int i = (int)info.damageType.attackIdentityIndex;
            if (i < 0 || i >= macros.Count || (macros[i].attr.phase & phase) == 0) return;
            var data = new DamageMacroData
            {
                damageInfo = info, currentPhase = phase, damageCalculation = info.damage,
                attackerBody = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null, victimCharacterBody = victim.body
            };
            macros[i].call(ref data);
            info.damage = data.damageCalculation;
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }
        public GameObject owner, weapon, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public string muzzleName = "";
        public float maxDistance = 200f, minSpread, maxSpread, radius, damage = 1f, procCoefficient = 1f, force;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public bool smartCollision, isCrit, sniper;
        public LayerMask stopperMask, hitMask;
        public uint bulletCount = 1;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
        public ProcChainMask procChainMask;

        /// <summary>Each bullet hits the first hurtbox along its ray within maxDistance (radius counts), not its
        /// owner's; the ground stops it. DefaultBullet falloff: full to 25 m, down to half at 60 m.</summary>
        public void Fire()
        {
            for (uint i = 0; i < bulletCount; i++)
            {
                // All bulletCount bullets share this one unspread ray, so minSpread and maxSpread
                // are never read, unlike RoR2, which spreads each bullet's direction between them.
                var ray = new Ray(origin, aimVector);
                if (!Physics.Raycast(ray, out RaycastHit hit, maxDistance, hitMask.value, owner, radius) || !hit.hurtBox) continue;
                float falloff = falloffModel == FalloffModel.DefaultBullet ? Util.Remap(Mathf.Clamp(hit.distance, 25f, 60f), 25f, 60f, 1f, 0.5f) : 1f;
                if (hitEffectPrefab) EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = hit.point }, true);
                hit.hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = owner, inflictor = weapon, damage = damage * falloff, crit = isCrit, procCoefficient = procCoefficient,
                    position = hit.point, force = aimVector.normalized * force, damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask
                });
            }
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public enum LoSType { None, NearestHit }
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public float baseDamage, baseForce, radius, procCoefficient = 1f;
        public DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
        public Vector3 position, bonusForce;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public bool crit;
        public ProcChainMask procChainMask;
        public LoSType losType;
        public AttackerFiltering attackerFiltering;
        public DamageColorIndex damageColorIndex;

        /// <summary>Hits every body of another team within the radius, once, at the nearest point of its hurtbox.
        /// Linear falls from full at the centre to none at the edge; SweetSpot is full within half the radius, a quarter beyond.</summary>
        public void Fire()
        {
            var hits = new Dictionary<HealthComponent, float>();
            foreach (var h in HurtBox.All)
            {
                // The attacker is always skipped, whatever attackerFiltering says, and losType is
                // never read, so walls don't shield bodies from the blast as they can in RoR2 with
                // NearestHit.
                if (h.teamIndex == teamIndex || (attacker && h.healthComponent.gameObject == attacker)) continue;
                float d = Mathf.Max(0f, Vector3.Distance(h.transform.position, position) - h.worldRadius);
                if (d > radius) continue;
                if (!hits.TryGetValue(h.healthComponent, out float best) || d < best) hits[h.healthComponent] = d;
            }
            foreach (var pair in hits)
            {
                float f = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(pair.Value / radius)
                    : falloffModel == FalloffModel.SweetSpot ? (pair.Value > radius / 2f ? 0.25f : 1f) : 1f;
                // The force is only bonusForce; baseForce is never read, unlike RoR2, which also
                // pushes each body away from the blast centre by baseForce.
                pair.Key.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * f, crit = crit, procCoefficient = procCoefficient,
                    position = position, force = bonusForce, damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask
                });
            }
        }
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public Vector3 searchOrigin, searchDirection;
        public SortMode sortMode = SortMode.Distance;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        private List<HurtBox> candidates = new List<HurtBox>();

        /// <summary>Bullseye hurtboxes of the masked teams within the distance and the angle of the search direction.</summary>
        public void RefreshCandidates()
        {
            // filterByLoS is never read, unlike RoR2, which drops candidates with no clear line of
            // sight from the search origin.
            candidates = HurtBox.All.Where(h => h.isBullseye && teamMaskFilter.HasTeam(h.teamIndex)).Where(h =>
            {
                Vector3 to = h.transform.position - searchOrigin;
                return to.magnitude <= maxDistanceFilter && (maxAngleFilter >= 180f || Vector3.Angle(searchDirection, to) <= maxAngleFilter);
            }).ToList();
            if (sortMode != SortMode.None)
                candidates = candidates.OrderBy(h => sortMode == SortMode.Angle ? Vector3.Angle(searchDirection, h.transform.position - searchOrigin) : (h.transform.position - searchOrigin).sqrMagnitude).ToList();
        }
        public void FilterOutGameObject(GameObject g) => candidates.RemoveAll(h => h.healthComponent.gameObject == g);
        public IEnumerable<HurtBox> GetResults() => candidates;
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        /// <summary>
        /// An empty body in this stub: the child reference is not recorded, unlike RoR2, which
        /// stores it in the effect data.
        /// </summary>
        public void SetChildLocatorTransformReference(GameObject obj, int childIndex) { }
    }

    public class EffectManagerHelper : MonoBehaviour { public EffectPool OwningPool; }
    public class EffectPool { public void ReturnObject(EffectManagerHelper h) { } }

    /// <summary>Effects are logged with their name and place; nothing is pooled.</summary>
    public static class EffectManager
    {
        public static void SpawnEffect(GameObject prefab, EffectData data, bool transmit)
            => World.Log($"effect {(prefab ? prefab.name : "none")} at {data.origin} scale {data.scale:0.##}");
        public static void SimpleMuzzleFlash(GameObject prefab, GameObject obj, string muzzleName, bool transmit)
        {
            var locator = obj.GetComponent<ModelLocator>()?.modelTransform?.GetComponent<ChildLocator>();
            Transform muzzle = locator ? locator.FindChild(muzzleName) : null;
            World.Log($"effect {(prefab ? prefab.name : "none")} at {muzzleName} {(muzzle ? muzzle.position : obj.transform.position)}");
        }
        public static bool ShouldUsePooledEffect(GameObject prefab) => false;
        public static EffectManagerHelper GetAndActivatePooledEffect(GameObject prefab, Vector3 position, Quaternion rotation)
            => UnityEngine.Object.Instantiate(prefab, position, rotation).AddComponent<EffectManagerHelper>();
    }

    /// <summary>Shows a visualizer made from its prefab while active with a target, kept on that target.</summary>
    public class Indicator
    {
        private readonly GameObject owner, visualizerPrefab;
        private bool isActive;
        private Transform target;
        public GameObject visualizerInstance { get; private set; }
        public Transform visualizerTransform => visualizerInstance ? visualizerInstance.transform : null;

        public Indicator(GameObject owner, GameObject visualizerPrefab) { this.owner = owner; this.visualizerPrefab = visualizerPrefab; }
        public bool active { get => isActive; set { isActive = value; Update(); } }
        public Transform targetTransform { get => target; set { target = value; Update(); } }

        private void Update()
        {
            if (isActive && target && visualizerPrefab)
            {
                if (!visualizerInstance)
                {
                    visualizerInstance = UnityEngine.Object.Instantiate(visualizerPrefab, target.position, Quaternion.identity);
                    visualizerInstance.AddComponent<Follow>();
                }
                visualizerInstance.GetComponent<Follow>().target = target;
                visualizerInstance.transform.position = target.position;
            }
            else if (visualizerInstance)
            {
                UnityEngine.Object.Destroy(visualizerInstance);
                visualizerInstance = null;
            }
        }

        private class Follow : MonoBehaviour
        {
            public Transform target;
            void Update() { if (target) transform.position = target.position; }
        }
    }
}
