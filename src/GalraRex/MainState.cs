/*
 * Drives the body in its default flying state. Each fixed step sets the sprint flag from the speed
 * buff. The authority adds vertical movement from the jump and sprint inputs to the
 * RigidbodyMotor, and the three jet transforms stretch while sprinting. Each frame the move input
 * and aim direction feed the walk-parameter calculator, and its forward and right speeds go to the
 * animator.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using EntityStates;

namespace Ultron.GalraRex
{
    public class MainState : FlyState
    {
        /// <summary>
        /// Fetched in OnEnter; FixedUpdate adds vertical movement to its moveVector.
        /// </summary>
        private RigidbodyMotor motor;

        private Transform jetL;
        private Transform jetR;
        private Transform jetCenter;

        protected CharacterAnimParamAvailability characterAnimParamAvailability;

        private CharacterAnimatorWalkParamCalculator animatorWalkParamCalculator;

        protected BodyAnimatorSmoothingParameters.SmoothingParameters smoothingParameters;

        public override void OnEnter()
        {
            base.OnEnter();

            this.motor = base.GetComponent<RigidbodyMotor>();

            base.GetBodyAnimatorSmoothingParameters(out this.smoothingParameters);

            if (modelAnimator)
            {
                this.characterAnimParamAvailability = CharacterAnimParamAvailability.FromAnimator(this.modelAnimator);
            }

            // The jet transforms stay null when the model has no ChildLocator, and FixedUpdate
            // checks each before scaling it.
            ChildLocator childLocator = base.GetModelTransform().GetComponent<ChildLocator>();
            if(childLocator)
            {
                this.jetL = childLocator.FindChild("JetL");
                this.jetR = childLocator.FindChild("JetR");
                this.jetCenter = childLocator.FindChild("JetCenter");
            }
        }

        public override void Update()
        {
            base.Update();

            this.UpdateAnimationParameters();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Sprinting follows the buff rather than the sprint input, since the sprint input here
            // means descend.
            base.characterBody.isSprinting = base.characterBody.HasBuff(Plugin.ultronSpeedBuff);

            if(base.isAuthority)
            {
                Vector3 direction = Vector3.zero;

                // Vertical speed grows with jump count: 12 with one jump, 16 with three. Holding
                // jump and sprint together cancels out.
                float verticalSpeedMultiplier = 1f + 0.2f * base.characterBody.maxJumpCount;
                if (base.inputBank.jump.down) direction.y += 10f * verticalSpeedMultiplier;
                if (base.inputBank.rawSprintInput.down) direction.y -= 10f * verticalSpeedMultiplier;

                // The vertical push is added to whatever moveVector holds at this point in the
                // step.
                this.motor.moveVector += direction;
            }

            Vector3 jetScale = Vector3.one;
            // Jets are stretched five times along y while sprinting and return to unit scale
            // otherwise.
            if (base.characterBody.isSprinting) jetScale.y = 5f;
            if (jetL) jetL.transform.localScale = jetScale;
            if (jetR) jetR.transform.localScale = jetScale;
            if (jetCenter) jetCenter.transform.localScale = jetScale;
        }

        /// <summary>
        /// Smooths the move input against the aim direction, or the transform's forward when there
        /// is no RigidbodyDirection. It sends the x and y results to the forward and right speed
        /// parameters with damping.
        /// </summary>
        protected virtual void UpdateAnimationParameters()
        {
            float deltaTime = base.GetDeltaTime();
            Vector3 moveVector = base.inputBank ? base.inputBank.moveVector : Vector3.zero;
            bool isMoving = moveVector != Vector3.zero && base.characterBody.moveSpeed > Mathf.Epsilon;
            this.animatorWalkParamCalculator.Update(moveVector, base.rigidbodyDirection ? base.rigidbodyDirection.aimDirection : base.transform.forward, ref this.smoothingParameters, deltaTime);
            this.modelAnimator.SetFloat(AnimationParameters.forwardSpeed, this.animatorWalkParamCalculator.animatorWalkSpeed.x, this.smoothingParameters.forwardSpeedSmoothDamp, Time.deltaTime);
            this.modelAnimator.SetFloat(AnimationParameters.rightSpeed, this.animatorWalkParamCalculator.animatorWalkSpeed.y, this.smoothingParameters.rightSpeedSmoothDamp, Time.deltaTime);
        }
    }
}
