// Stand-in for the game (RoR2): bodies, their stats, buffs, health, teams, model parts, input
// and motion.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EntityStates;
using Host;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex { None = -1, Neutral = 0, Player = 1, Monster = 2, Lunar = 3, Void = 4, Count = 5 }

    public struct TeamMask
    {
        public int mask;
        public static TeamMask all => new TeamMask { mask = ~0 };
        public bool HasTeam(TeamIndex t) => t >= 0 && (mask & (1 << (int)t)) != 0;
    }

    public class TeamComponent : MonoBehaviour
    {
        private static readonly Dictionary<TeamIndex, List<TeamComponent>> members = new Dictionary<TeamIndex, List<TeamComponent>>();
        [SerializeField] private TeamIndex _teamIndex = TeamIndex.None;
        private bool listed;

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set { Unlist(); _teamIndex = value; if (isActiveAndEnabled) List(); }
        }
        void OnEnable() => List();
        void OnDisable() => Unlist();
        void List() { Members(_teamIndex).Add(this); listed = true; }
        void Unlist() { if (listed) Members(_teamIndex).Remove(this); listed = false; }
        static List<TeamComponent> Members(TeamIndex t) => members.TryGetValue(t, out var l) ? l : members[t] = new List<TeamComponent>();
        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex t) => Members(t).AsReadOnly();
    }

    public class TeamFilter : MonoBehaviour { public TeamIndex teamIndex = TeamIndex.None; }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isHidden;
        public Sprite iconSprite;
        public ScriptableObject eliteDef;
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef Slow50 = Make("bdSlow50", true), HiddenInvincibility = Make("bdHiddenInvincibility", false);
            static BuffDef Make(string name, bool debuff) { var b = ScriptableObject.CreateInstance<BuffDef>(); b.name = name; b.isDebuff = debuff; return b; }
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags { None = 0, IgnoreFallDamage = 1, Mechanical = 2, ImmuneToExecutes = 4, Masterless = 8 }

        public string baseNameToken, subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public BodyFlags bodyFlags;
        public float baseMaxHealth = 100f, levelMaxHealth, baseRegen, levelRegen, baseMaxShield;
        public float baseMoveSpeed = 7f, baseAcceleration = 80f, baseDamage = 12f, levelDamage, baseAttackSpeed = 1f, baseCrit, armor;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public AnimationCurve spreadBloomCurve;
        public float spreadBloomDecayTime, spreadBloomInternal;
        public GameObject _defaultCrosshairPrefab, sprintCrosshairPrefabOverride, preferredPodPrefab;
        public SerializableEntityStateType preferredInitialStateType;

        public float maxHealth, maxShield, moveSpeed, acceleration, damage, attackSpeed, crit;
        public int maxJumpCount;
        public CharacterMaster master;
        private bool sprinting;
        private readonly List<BuffDef> buffs = new List<BuffDef>();
        private readonly List<(BuffDef buff, float until)> timedBuffs = new List<(BuffDef, float)>();

        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public GameObject defaultCrosshairPrefab => _defaultCrosshairPrefab;
        public Vector3 corePosition => transform.position;
        public IEnumerable<BuffDef> activeBuffs => buffs.Distinct();

        public bool isSprinting
        {
            get => sprinting;
            // Stats are recalculated at once here, as in AddBuff and RemoveBuff, whereas the game
            // only marks them dirty and recalculates on its next FixedUpdate.
            set { if (sprinting == value) return; sprinting = value; RecalculateStats(); }
        }

        void Awake() => RecalculateStats();
        void Start() { RecalculateStats(); healthComponent?.Fill(); }

        public void RecalculateStats() => On.RoR2.CharacterBody.Invoke(this, RecalculateStatsOriginal);

        /// <summary>Level-1 stats from the base values, then the game's own buffs.</summary>
        private static void RecalculateStatsOriginal(CharacterBody self)
        {
            // Level fields such as levelMaxHealth and levelDamage, armor, regen and items are all
            // ignored, so every body gets its level-1 values; the game scales stats by level and
            // items.
            self.maxHealth = self.baseMaxHealth;
            self.maxShield = self.baseMaxShield;
            self.damage = self.baseDamage;
            self.attackSpeed = self.baseAttackSpeed;
            self.crit = self.baseCrit;
            self.acceleration = self.baseAcceleration;
            self.maxJumpCount = self.baseJumpCount;
            self.moveSpeed = self.baseMoveSpeed * (self.isSprinting ? self.sprintingSpeedMultiplier : 1f);
            if (self.HasBuff(RoR2Content.Buffs.Slow50)) self.moveSpeed *= 0.5f;
        }

        public bool HasBuff(BuffDef b) => b != null && buffs.Contains(b);
        public void AddBuff(BuffDef b)
        {
            if (b == null || (!b.canStack && HasBuff(b))) return;
            buffs.Add(b);
            World.Log($"buff +{b.name} on {name}");
            RecalculateStats();
        }
        public void RemoveBuff(BuffDef b)
        {
            if (!buffs.Remove(b)) return;
            World.Log($"buff -{b.name} on {name}");
            RecalculateStats();
        }
        public void AddTimedBuff(BuffDef b, float duration)
        {
            if (b == null) return;
            if (!b.canStack && HasBuff(b)) timedBuffs.RemoveAll(t => t.buff == b);
            else AddBuff(b);
            timedBuffs.Add((b, World.Time + duration));
            World.Log($"buff {b.name} on {name} for {duration:0.##} s");
        }

        void FixedUpdate()
        {
            foreach (var t in timedBuffs.Where(t => t.until <= World.Time + 1e-4f).ToList())
            {
                timedBuffs.Remove(t);
                if (!timedBuffs.Any(o => o.buff == t.buff)) RemoveBuff(t.buff);
            }
        }

        public bool RollCrit() => Util.CheckRoll(crit, master);
        /// <summary>
        /// These four do nothing here; in the game they set the aim timer, change the crosshair
        /// spread bloom and raise the global jump event.
        /// </summary>
        public void SetAimTimer(float t) { }
        public void AddSpreadBloom(float v) { }
        public void SetSpreadBloom(float v, bool canOnlyIncrease = true) { }
        public void TriggerJumpEventGlobally() { }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health, shield, barrier;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float fullBarrier => fullCombinedHealth;
        public float combinedHealth => health + shield + barrier;
        public bool alive => health > 0f;

        internal void Fill() { if (health <= 0f) health = fullHealth; }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive) return;
            DamageMacros.Run(DamageMacroPhase.PRE_ATTACK, this, damageInfo);
            On.RoR2.HealthComponent.Invoke(this, damageInfo, TakeDamageProcessOriginal);
            DamageMacros.Run(DamageMacroPhase.POST_ATTACK, this, damageInfo);
        }

        /// <summary>The game's own process: a rejected hit, or one between members of one team, does nothing;
        /// else a crit doubles it, and it takes barrier first, then health.</summary>
        private static void TakeDamageProcessOriginal(HealthComponent self, DamageInfo info)
        {
            CharacterBody attacker = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null;
            if (info.rejected || self.body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return;
            if (attacker && attacker.teamComponent && self.body.teamComponent && attacker.teamComponent.teamIndex == self.body.teamComponent.teamIndex) return;
            // No armor reduction and no shield step happen here; the game reduces damage by the
            // target's armor and takes it from shield before health.
            float amount = info.damage * (info.crit ? 2f : 1f);
            float fromBarrier = Mathf.Min(self.barrier, amount);
            self.barrier -= fromBarrier;
            self.health = Mathf.Max(0f, self.health - (amount - fromBarrier));
            World.Log($"damage {amount:0.####} to {self.name} from {(info.attacker ? info.attacker.name : "nothing")}{(info.crit ? " (crit)" : "")}{DamageText(info.damageType)}, health {self.health:0.####}/{self.fullHealth:0.####}");
            if (self.health <= 0f)
            {
                World.Log($"{self.name} dies");
                // Death is a plain Destroy here; in the game it runs through the body's death
                // state and the global death events instead.
                Destroy(self.gameObject);
            }
        }
        static string DamageText(DamageTypeCombo t) => t.damageType == DamageType.Generic ? "" : $" [{t.damageType}]";

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float healed = Mathf.Min(amount, fullHealth - health);
            if (healed <= 0f) return 0f;
            health += healed;
            World.Log($"heal {healed:0.####} to {name}, health {health:0.####}/{fullHealth:0.####}");
            return healed;
        }
        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullHealth, procChainMask);
        public void AddBarrier(float amount)
        {
            if (!alive) return;
            // Barrier never decays here, while in the game it drains over time.
            barrier = Mathf.Min(barrier + amount, fullBarrier);
            World.Log($"barrier +{amount:0.####} to {name}, barrier {barrier:0.####}");
        }
        public void AddBarrierAuthority(float amount) => AddBarrier(amount);
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public Loadout loadout = new Loadout();

        /// <summary>Spawns the body and applies this master's loadout to its skills and skin.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation, TeamIndex team)
        {
            var g = Instantiate(bodyPrefab, position, rotation);
            var body = g.GetComponent<CharacterBody>();
            body.master = this;
            body.teamComponent.teamIndex = team;
            foreach (var skill in g.GetComponents<RoR2.Skills.GenericSkill>())
                if (loadout.variants.TryGetValue(skill.skillName, out int v)) skill.SetLoadoutVariant(v);
            var skins = g.GetComponentInChildren<ModelSkinController>();
            if (skins) skins.ApplySkin(loadout.skin);
            body.RecalculateStats();
            return body;
        }
    }

    /// <summary>The player's choices: a variant per skill slot (by skill name) and a skin.</summary>
    public class Loadout
    {
        public Dictionary<string, int> variants = new Dictionary<string, int>();
        public int skin;
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool d) { wasDown = down; down = d; }
        }
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 moveVector;
        public ButtonState skill1, skill2, skill3, skill4, jump, rawSprintInput;
        public Vector3 aimOrigin => transform.position;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class RigidbodyMotor : MonoBehaviour
    {
        public Vector3 moveVector;
        void FixedUpdate()
        {
            var rb = GetComponent<Rigidbody>();
            var body = GetComponent<CharacterBody>();
            if (!rb || !body) return;
            rb.velocity = Vector3.MoveTowards(rb.velocity, moveVector, body.acceleration * Time.fixedDeltaTime);
            transform.position += rb.velocity * Time.fixedDeltaTime;
        }
    }

    public class RigidbodyDirection : MonoBehaviour { public Vector3 aimDirection = Vector3.forward; }
    public class EquipmentSlot : MonoBehaviour { }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable] public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public Transform FindChild(string n) => transformPairs.FirstOrDefault(p => p.name == n).transform;
        public int FindChildIndex(string n) => Array.FindIndex(transformPairs, p => p.name == n);
        /// <summary>The asset list's "+ ChildLocator all=true" names every descendant by its own name.</summary>
        public bool all { get => transformPairs.Length > 0; set { if (value) transformPairs = World.Subtree(gameObject).Skip(1).Select(g => new NameTransformPair { name = g.name, transform = g.transform }).ToArray(); } }
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup;
        public int indexInGroup;
        public float radius = 0.5f;
        public TeamIndex teamIndex => healthComponent && healthComponent.body && healthComponent.body.teamComponent ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
        /// <summary>Live hurtboxes, each a sphere of its radius (times its scale) at its position.</summary>
        public static IEnumerable<HurtBox> All => World.Live.SelectMany(g => g.GetComponents<HurtBox>()).Where(h => h.isActiveAndEnabled && h.healthComponent && h.healthComponent.alive);
        public float worldRadius => radius * Mathf.Abs(transform.lossyScale.x);
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays, hideOnDeath, ignoresMaterialOverrides;
        }
        [Serializable] public struct LightInfo { public Light light; public Color defaultColor; }
        public CharacterBody body;
        public bool autoPopulateLightInfos = true;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public LightInfo[] baseLightInfos = new LightInfo[0];
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;

        /// <summary>
        /// Materials are set only once, at Start, in this version.
        /// </summary>
        void Start() => ApplyMaterials();
        /// <summary>Gives each renderer its info's default material, as the game's model does each frame.</summary>
        public void ApplyMaterials()
        {
            foreach (var info in baseRendererInfos) if (info.renderer) info.renderer.material = info.defaultMaterial;
        }
    }

    public class ScaleParticleSystemDuration : MonoBehaviour { public float newDuration = 1f; }
    public class AimAnimator : MonoBehaviour { public class DirectionOverrideRequest { } }

    public struct CharacterAnimParamAvailability
    {
        /// <summary>
        /// Gives the default value and ignores the animator, while the game reads which parameters
        /// the animator actually has.
        /// </summary>
        public static CharacterAnimParamAvailability FromAnimator(Animator a) => new CharacterAnimParamAvailability();
    }
    public class BodyAnimatorSmoothingParameters : MonoBehaviour
    {
        public struct SmoothingParameters { public float walkMagnitudeSmoothDamp, walkAngleSmoothDamp, forwardSpeedSmoothDamp, rightSpeedSmoothDamp; }
        public static SmoothingParameters defaultParameters => new SmoothingParameters { walkMagnitudeSmoothDamp = 0.2f, walkAngleSmoothDamp = 0.2f, forwardSpeedSmoothDamp = 0.1f, rightSpeedSmoothDamp = 0.1f };
    }
    public struct CharacterAnimatorWalkParamCalculator
    {
        public Vector2 animatorWalkSpeed { get; private set; }
        public void Update(Vector3 worldMoveVector, Vector3 animatorForward, ref BodyAnimatorSmoothingParameters.SmoothingParameters p, float dt)
        {
            // The smoothing parameters and dt are ignored here, so the walk speed jumps straight
            // to the projected move vector; the game smooth-damps it.
            Vector3 f = animatorForward.normalized, r = Vector3.Cross(Vector3.up, f);
            animatorWalkSpeed = new Vector2(Vector3.Dot(worldMoveVector, f), Vector3.Dot(worldMoveVector, r));
        }
    }
    public static class AnimationParameters
    {
        /// <summary>
        /// Fixed small integers here; the game uses Animator.StringToHash of each parameter name.
        /// </summary>
        public static readonly int forwardSpeed = 1, rightSpeed = 2;
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab, displayPrefab;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken, cachedName;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
        public Color primaryColor;
        public bool hidden;
    }
    public class UnlockableDef : ScriptableObject { }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => AssetText.Game.Load<T>(path);
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => new LayerMask { value = 1 << intVal };
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 }, entityPrecise = new LayerIndex { intVal = 14 };
        public static class CommonMasks
        {
            public static readonly LayerMask bullet = new LayerMask { value = world.mask.value | entityPrecise.mask.value };
            public static readonly LayerMask laser = bullet;
        }
    }

    public static class Util
    {
        public static uint PlaySound(string sound, GameObject obj) => AkSoundEngine.PostEvent(sound, obj);
        /// <summary>
        /// attackSpeed is ignored here; the game also sets the sound's attack-speed parameter.
        /// </summary>
        public static uint PlayAttackSpeedSound(string sound, GameObject obj, float attackSpeed) => AkSoundEngine.PostEvent(sound, obj);
        /// <summary>
        /// master is ignored here; the game's roll also applies the master's luck.
        /// </summary>
        public static bool CheckRoll(float percent, CharacterMaster master = null) => percent > 0f && (percent >= 100f || UnityEngine.Random.value * 100f < percent);
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-12f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        public static float Remap(float value, float inMin, float inMax, float outMin, float outMax) => outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
        /// <summary>
        /// True for any object that exists here; the game checks network authority.
        /// </summary>
        public static bool HasEffectiveAuthority(GameObject obj) => obj;
        /// <summary>A raycast that passes through the body's own hurtboxes.</summary>
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hit, float maxDistance, LayerMask mask, QueryTriggerInteraction q)
            => Physics.Raycast(ray, out hit, maxDistance, mask.value, bodyObject);
    }
}
