// Stand-in for the game (RoR2): projectiles, skins and the crosshair's UI parts.
using System;
using System.Linq;
using Host;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo { public Collider collider; public Vector3 estimatedPointOfImpact, estimatedImpactNormal; }
    public interface IProjectileImpactBehavior { void OnProjectileImpact(ProjectileImpactInfo impactInfo); }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
    }

    /// <summary>
    /// No behaviour in this stub, unlike RoR2, where ProjectileSimple moves the projectile forward
    /// and destroys it after lifetime; here FireProjectile only copies desiredForwardSpeed once,
    /// and lifetime is never used.
    /// </summary>
    public class ProjectileSimple : MonoBehaviour { public float desiredForwardSpeed = 40f, lifetime = 5f; }
    /// <summary>
    /// An empty class in this stub, unlike RoR2, where a dot zone damages targets inside it at
    /// intervals.
    /// </summary>
    public class ProjectileDotZone : MonoBehaviour { }

    /// <summary>Flies straight at its speed; on touching a hurtbox of another team, or the ground, every
    /// IProjectileImpactBehavior on it gets OnProjectileImpact.</summary>
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab, owner;
        public string ghostPrefabAddress;
        public AssetOrDirectReference<GameObject> ghostAssetOrDirectReference;
        public Audio.LoopSoundDef flightSoundLoop;
        public ProcChainMask procChainMask;
        public float speed;
        public float radius = 0.5f;
        private bool impacted;
        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        /// <summary>
        /// In this stub the controller moves the projectile itself, one raycast per fixed step,
        /// unlike RoR2, where movement goes through the projectile's rigidbody and impacts come
        /// from physics collisions.
        /// </summary>
        void FixedUpdate()
        {
            if (impacted || speed <= 0f || !GetComponents<IProjectileImpactBehavior>().Any()) return;
            float step = speed * Time.fixedDeltaTime;
            var ray = new Ray(transform.position, transform.forward);
            Physics.Raycast(ray, out RaycastHit hit, step, ~0, owner, radius);
            while (hit.hurtBox && hit.hurtBox.teamIndex == teamFilter.teamIndex)
            {
                // Hurtboxes of its own team don't stop it: look on past them.
                ray.origin = hit.point + ray.direction * (2f * hit.hurtBox.worldRadius + 2f * radius);
                float left = step - Vector3.Distance(transform.position, ray.origin);
                hit = default;
                if (left > 0f) Physics.Raycast(ray, out hit, left, ~0, owner, radius);
            }
            if (hit.distance == 0f && !hit.hurtBox && hit.normal == Vector3.zero) { transform.position += transform.forward * step; return; }
            impacted = true;
            // It touches a hurtbox on the hurtbox's surface.
            if (hit.hurtBox) hit.point = hit.hurtBox.transform.position + hit.normal * hit.hurtBox.worldRadius;
            transform.position = hit.point;
            World.Log($"projectile {name} impact on {(hit.hurtBox ? hit.hurtBox.healthComponent.name : "the ground")} at {hit.point}");
            var info = new ProjectileImpactInfo { estimatedPointOfImpact = hit.point, estimatedImpactNormal = hit.normal };
            foreach (var b in GetComponents<IProjectileImpactBehavior>()) b.OnProjectileImpact(info);
        }
    }

    public class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public float blastRadius = 8f, blastDamageCoefficient = 1f, blastProcCoefficient = 1f, lifetime = 10f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public GameObject impactEffect;
        private float age;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            var controller = GetComponent<ProjectileController>();
            var damage = GetComponent<ProjectileDamage>();
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            new BlastAttack
            {
                attacker = controller.owner, inflictor = gameObject, teamIndex = controller.teamFilter.teamIndex, position = transform.position,
                baseDamage = damage.damage * blastDamageCoefficient, crit = damage.crit, radius = blastRadius, falloffModel = falloffModel,
                procCoefficient = blastProcCoefficient, damageType = damage.damageType, damageColorIndex = damage.damageColorIndex
            }.Fire();
            Destroy(gameObject);
        }

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Destroy(gameObject);
        }
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>A live copy with owner, team, damage, crit, force and speed; the owner's skin may replace its ghost.</summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            // target is never read in this stub, unlike RoR2, which hands it to the projectile's
            // target component.
            var p = UnityEngine.Object.Instantiate(prefab, position, rotation);
            var controller = p.GetComponent<ProjectileController>();
            controller.owner = owner;
            var team = owner ? owner.GetComponent<TeamComponent>() : null;
            (p.GetComponent<TeamFilter>() ?? p.AddComponent<TeamFilter>()).teamIndex = team ? team.teamIndex : TeamIndex.Neutral;
            var d = p.GetComponent<ProjectileDamage>();
            if (d) { d.damage = damage; d.force = force; d.crit = crit; d.damageColorIndex = damageColorIndex; }
            var simple = p.GetComponent<ProjectileSimple>();
            controller.speed = speedOverride > 0f ? speedOverride : simple ? simple.desiredForwardSpeed : 0f;
            var skins = owner ? owner.GetComponentInChildren<ModelSkinController>() : null;
            if (skins && skins.currentSkinIndex < skins.skins.Length)
                foreach (var r in skins.skins[skins.currentSkinIndex].skinDefParams.projectileGhostReplacements)
                    if (r.projectilePrefab == prefab) controller.ghostPrefab = r.projectileGhostReplacementPrefab;
            World.Log($"projectile {prefab.name} fired by {(owner ? owner.name : "nothing")} from {position} damage {damage:0.####}{(crit ? " (crit)" : "")} speed {controller.speed:0.##} ghost {(controller.ghostPrefab ? controller.ghostPrefab.name : "none")}");
        }
    }
}

namespace RoR2
{
    public class AssetOrDirectReference<T> where T : UnityEngine.Object
    {
        public string address, _address;
        public T directRef, _directRef;
        public bool loadOnAssigned;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;
        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class SkinDefParams : ScriptableObject
    {
        [Serializable] public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }
        [Serializable] public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        [Serializable] public struct ProjectileGhostReplacement { public GameObject projectilePrefab, projectileGhostReplacementPrefab; }
        [Serializable] public struct MinionSkinReplacement { public GameObject minionBodyPrefab; public SkinDef minionSkin; }
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public ProjectileGhostReplacement[] projectileGhostReplacements = new ProjectileGhostReplacement[0];
        public MinionSkinReplacement[] minionSkinReplacements = new MinionSkinReplacement[0];
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public UnlockableDef unlockableDef;
        public SkinDefParams skinDefParams;

        /// <summary>Applies the skin to a model copied from rootObject: its parts are found by their path under it.</summary>
        public void Apply(GameObject model)
        {
            T Map<T>(T part) where T : Component
            {
                var o = Find(model, part.gameObject);
                return o ? o.GetComponents<T>().ElementAtOrDefault(Array.IndexOf(part.gameObject.GetComponents<T>(), part)) : null;
            }
            var infos = skinDefParams.rendererInfos.Select(i => { i.renderer = Map(i.renderer); return i; }).ToArray();
            var characterModel = model.GetComponent<CharacterModel>();
            if (characterModel) { characterModel.baseRendererInfos = infos; characterModel.ApplyMaterials(); }
            foreach (var m in skinDefParams.meshReplacements)
                if (Map(m.renderer) is SkinnedMeshRenderer smr) smr.sharedMesh = m.mesh;
            foreach (var a in skinDefParams.gameObjectActivations) Find(model, a.gameObject)?.SetActive(a.shouldActivate);
        }

        private GameObject Find(GameObject model, GameObject part)
        {
            string path = "";
            for (Transform t = part.transform; t != rootObject.transform; t = t.parent) path = t.name + (path == "" ? "" : "/" + path);
            return path == "" ? model : model.transform.Find(path)?.gameObject;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex;
        public Animator animator;
        public CharacterModel characterModel;

        public void ApplySkin(int index)
        {
            if (index < 0 || index >= skins.Length) { World.Log($"skin {index} doesn't exist"); return; }
            currentSkinIndex = index;
            skins[index].Apply(gameObject);
            World.Log($"skin {skins[index].nameToken} applied");
        }
    }
}

namespace RoR2.Audio { public class LoopSoundDef : UnityEngine.ScriptableObject { } }
namespace RoR2.Orbs { internal class NamespaceMarker { } }
namespace RoR2.Navigation { internal class NamespaceMarker { } }
namespace RoR2.ContentManagement { internal class NamespaceMarker { } }
namespace RoR2.AsyncManagement { internal class NamespaceMarker { } }
namespace RoR2.Networking { internal class NamespaceMarker { } }

namespace RoR2.UI
{
    public class HudElement : MonoBehaviour
    {
        public CharacterBody targetCharacterBody;
        public GameObject targetBodyObject { get => targetCharacterBody ? targetCharacterBody.gameObject : null; set => targetCharacterBody = value ? value.GetComponent<CharacterBody>() : null; }
    }

    public class CrosshairController : MonoBehaviour
    {
        public float minSpreadAlpha, maxSpreadAlpha, maxSpreadAngle;
        public HudElement hudElement => GetComponent<HudElement>();
    }
}

namespace UnityEngine.UI
{
    public class RawImage : Behaviour
    {
        public Texture texture;
        public Color color = Color.white;
    }
}
