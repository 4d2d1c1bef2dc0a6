// Stand-in for the game (RoR2): skill defs, families, skill slots and the state machines they drive.
using System;
using System.Linq;
using EntityStates;
using Host;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData { }
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval = 1f;
        public bool isCombatSkill = true, canceledFromSprinting, forceSprintDuringState, cancelSprintingOnActivation = true,
            fullRestockOnAssign = true, beginSkillCooldownOnSkillEnd, resetCooldownTimerOnUse, mustKeyPress;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnUnassigned(GenericSkill skillSlot) { }
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual bool CanExecute(GenericSkill skillSlot)
            => IsReady(skillSlot) && skillSlot.stateMachine && skillSlot.stateMachine.CanInterruptState(interruptPriority);
        /// <summary>
        /// Unlike the game's SkillDef, this never reads cancelSprintingOnActivation to stop
        /// sprinting and never tells the character body that the skill was activated. It only
        /// queues the state and spends stock.
        /// </summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(EntityStateCatalog.InstantiateState(activationState), interruptPriority);
            skillSlot.DeductStock(stockToConsume);
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable] public struct Variant { public SkillDef skillDef; public UnlockableDef unlockableDef; public ViewablesCatalog.Node viewableNode; }
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public int catalogIndex;
        public SkillDef defaultSkillDef => variants[defaultVariantIndex].skillDef;
    }

    /// <summary>A skill slot: its family's default variant (or the loadout's), stock and recharge.</summary>
    public class GenericSkill : MonoBehaviour
    {
        public SkillFamily _skillFamily;
        public string skillName;
        public bool hideInCharacterSelect;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; private set; }
        public int stock;
        public float rechargeStopwatch;
        /// <summary>
        /// Only the def's base values count here; the game's GenericSkill also adds stock granted
        /// by the body and scales or reduces the recharge interval, so effects on stock and
        /// cooldown never show up in this stub.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public float cooldownRemaining => stock >= maxStock ? 0f : finalRechargeInterval - rechargeStopwatch;
        public EntityStateMachine stateMachine { get; private set; }

        void Awake() { if (_skillFamily) Assign(_skillFamily.defaultSkillDef); }

        /// <summary>The loadout's choice; a family that was never registered can't be chosen.</summary>
        public void SetLoadoutVariant(int variant)
        {
            if (!R2API.ContentAddition.SkillFamilies.Contains(_skillFamily) || variant < 0 || variant >= _skillFamily.variants.Length)
            {
                World.Log($"loadout: {skillName} variant {variant} can't be chosen");
                return;
            }
            Assign(_skillFamily.variants[variant].skillDef);
        }

        private void Assign(SkillDef def)
        {
            if (skillDef) skillDef.OnUnassigned(this);
            skillDef = def;
            stateMachine = GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == def.activationStateMachineName);
            skillInstanceData = def.OnAssigned(this);
            if (def.fullRestockOnAssign) stock = def.baseMaxStock;
            rechargeStopwatch = 0f;
        }

        public bool CanExecute() => skillDef && skillDef.CanExecute(this);
        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            World.Log($"skill {skillDef.skillNameToken} executed");
            skillDef.OnExecute(this);
            return true;
        }
        public void DeductStock(int count) => stock = Math.Max(0, stock - count);

        void FixedUpdate()
        {
            if (!skillDef || stock >= maxStock) { rechargeStopwatch = 0f; return; }
            // With beginSkillCooldownOnSkillEnd the recharge waits while the skill's own state runs.
            if (skillDef.beginSkillCooldownOnSkillEnd && stateMachine && (stateMachine.nextState ?? stateMachine.state)?.GetType() == skillDef.activationState.stateType) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= finalRechargeInterval - 1e-4f)
            {
                rechargeStopwatch = 0f;
                stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
                World.Log($"skill {skillDef.skillNameToken} stock {stock}");
            }
        }
    }
}

namespace RoR2
{
    public static class ViewablesCatalog { public class Node { } }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable] public struct PassiveSkill { public bool enabled; public string skillNameToken, skillDescriptionToken; public Sprite icon; }
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    public static class EntityStateCatalog
    {
        /// <summary>
        /// Builds the state with its parameterless constructor alone. The game's catalog also fills
        /// the new state's fields from their configured values, which this stub skips.
        /// </summary>
        public static EntityState InstantiateState(SerializableEntityStateType t) => (EntityState)Activator.CreateInstance(t.stateType);
    }

    /// <summary>Runs one entity state at a time: Start enters the initial state, FixedUpdate applies a queued next
    /// state and runs the current one.</summary>
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        internal EntityState nextState;

        void Start()
        {
            if (state == null) SetState(EntityStateCatalog.InstantiateState(initialStateType));
        }

        public void SetNextState(EntityState s) => nextState = s;
        public void SetNextStateToMain() => nextState = EntityStateCatalog.InstantiateState(mainStateType);
        /// <summary>
        /// Only the running state is asked here. The game asks the queued next state first when one
        /// is pending, so here a second interrupt in the same step can replace a queued state that
        /// the game would keep.
        /// </summary>
        public bool CanInterruptState(InterruptPriority p) => state == null || state.GetMinimumInterruptPriority() <= p;
        public bool SetInterruptState(EntityState s, InterruptPriority p)
        {
            if (!CanInterruptState(p)) return false;
            SetNextState(s);
            return true;
        }

        public void SetState(EntityState s)
        {
            nextState = null;
            EntityState old = state;
            old?.OnExit();
            s.outer = this;
            state = s;
            World.Log($"state {name} {customName}: {(old == null ? "none" : old.GetType().Name)} -> {s.GetType().Name}");
            s.OnEnter();
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }
        void Update() => state?.Update();
        void OnDestroy() { state?.OnExit(); state = null; }
    }
}
