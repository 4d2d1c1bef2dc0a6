// Stand-in for the game's entity states (EntityStates): the base states the plugin builds on, and
// the game's own states and statics that it names.
using System;
using Host;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        [SerializeField] private string _typeName;
        public SerializableEntityStateType(Type t) { _typeName = t?.AssemblyQualifiedName; }
        public Type stateType => _typeName == null ? null : Type.GetType(_typeName);
        public static SerializableEntityStateType FromString(string typeName) => new SerializableEntityStateType(AssetText.FindType(typeName));
    }

    /// <summary>An effect prefab that a state names in its serialized fields.</summary>
    public class EntityStateGameObject
    {
        public GameObject gameObject;
        public static implicit operator GameObject(EntityStateGameObject e) => e?.gameObject;
        public static implicit operator EntityStateGameObject(GameObject g) => new EntityStateGameObject { gameObject = g };
        public static implicit operator bool(EntityStateGameObject e) => e != null && e.gameObject;
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;
        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub; in the game it depends on the object's network authority.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public RigidbodyMotor rigidbodyMotor => GetComponent<RigidbodyMotor>();
        public RigidbodyDirection rigidbodyDirection => GetComponent<RigidbodyDirection>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public Animator modelAnimator => GetModelAnimator();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public T GetComponent<T>() => outer.GetComponent<T>();
        protected static void Destroy(UnityEngine.Object o) => UnityEngine.Object.Destroy(o);
        protected float GetDeltaTime() => Time.fixedDeltaTime;
        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() { var t = GetModelTransform(); return t ? t.GetComponent<Animator>() : null; }
        protected ChildLocator GetModelChildLocator() { var t = GetModelTransform(); return t ? t.GetComponent<ChildLocator>() : null; }
        protected Transform FindModelChild(string n) { var l = GetModelChildLocator(); return l ? l.FindChild(n) : null; }
        protected TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        protected virtual Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        protected void GetBodyAnimatorSmoothingParameters(out BodyAnimatorSmoothingParameters.SmoothingParameters p) => p = BodyAnimatorSmoothingParameters.defaultParameters;

        protected void PlayAnimation(string layer, string anim) => Anim(layer, anim);
        /// <summary>
        /// The parameter and duration are ignored here; the game's version also sets that animator
        /// parameter so the clip fits the duration.
        /// </summary>
        protected void PlayAnimation(string layer, string anim, string param, float duration) => Anim(layer, anim);
        protected void PlayAnimation(string layer, string anim, string param, float duration, float transition) => Anim(layer, anim);
        protected void PlayCrossfade(string layer, string anim, float fade) => Anim(layer, anim);
        protected void PlayCrossfade(string layer, string anim, string param, float duration, float fade) => Anim(layer, anim);
        private void Anim(string layer, string anim) { var a = GetModelAnimator(); if (a) a.Play(anim, a.GetLayerIndex(layer)); }
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;
        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed; damageStat = characterBody.damage;
                critStat = characterBody.crit; moveSpeedStat = characterBody.moveSpeed;
            }
        }
        protected bool RollCrit() => characterBody && characterBody.RollCrit();
        /// <summary>
        /// AddRecoil and both StartAimMode overloads do nothing in this stub; in the game they add
        /// camera recoil and hold the body in aim mode.
        /// </summary>
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
        protected void StartAimMode(float duration = 2f, bool snap = false) { }
        protected void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false) { }
    }

    public class BaseSkillState : BaseState { public GenericSkill activatorSkillSlot; }

    /// <summary>The game's main state for flyers: moves the body by its input at its move speed through the
    /// RigidbodyMotor, and turns held skill buttons into skill activations.</summary>
    public class FlyState : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !inputBank) return;
            var motor = rigidbodyMotor;
            if (motor) motor.moveVector = inputBank.moveVector * characterBody.moveSpeed;
            var skills = skillLocator;
            if (!skills) return;
            Perform(skills.primary, inputBank.skill1);
            Perform(skills.secondary, inputBank.skill2);
            Perform(skills.utility, inputBank.skill3);
            Perform(skills.special, inputBank.skill4);
        }
        private static void Perform(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && skill.skillDef && (skill.skillDef.mustKeyPress ? button.justPressed : button.down)) skill.ExecuteIfReady();
        }
    }

    public class Idle : EntityState { }
    /// <summary>
    /// Here GenericCharacterMain is the flyer's FlyState; in the game it is the grounded main state
    /// with walking and jumping.
    /// </summary>
    public class GenericCharacterMain : FlyState { }

    /// <summary>The game's spawn state: the body arrives, then the machine goes to its main state.</summary>
    public class SpawnTeleporterState : BaseState
    {
        public static float duration = 0.5f;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    namespace AI.Walker { public class Wander : EntityState { } }

    namespace GolemMonster
    {
        public class FireLaser : BaseState
        {
            public static GameObject tracerEffectPrefab = AssetText.Game.Load<GameObject>("RoR2/Base/Golem/TracerGolem.prefab");
            public static GameObject hitEffectPrefab = AssetText.Game.Load<GameObject>("RoR2/Base/Golem/ExplosionGolem.prefab");
        }
    }

    namespace Commando.CommandoWeapon
    {
        public class FireBarrage : BaseState
        {
            public static GameObject hitEffectPrefab = AssetText.Game.Load<GameObject>("RoR2/Base/Commando/HitsparkCommandoBarrage.prefab");
        }
    }

    namespace Captain.Weapon
    {
        public class FireTazer : BaseState
        {
            public static GameObject projectilePrefab = AssetText.Game.Load<GameObject>("RoR2/Base/Captain/CaptainTazer.prefab");
        }
    }

    namespace Engi.EngiWeapon
    {
        public class EnterEngiLaserCutter : BaseState
        {
            public static float baseDuration = 0.6f;
            public static string enterSoundString = "Play_engi_lasercutter_charge";
            public static EntityStateGameObject chargeEffectPrefab = AssetText.Game.Load<GameObject>("RoR2/Base/Engi/ChargeEngiLaserCutter.prefab");
        }
        public class EngiLaserCutter : BaseState
        {
            public static float staticHealCoefficient = 1f;
            public static AttackIdentityIndex EngiHealMechanicalAttackIdentityIndex = AttackIdentityIndex.Invalid;
        }
    }
}
