/*
 * Provides the base animator driver for zombies. It sets layer weights, reads per-layer state
 * info, and counts down short timers that report whether attack, special attack, rage and
 * electrocution animations are still playing. Start registers this object as the callback of an
 * OnAnimatorIKForwardCall child so OnAnimatorIK is invoked. SetLookPosition sets a target weight;
 * LateUpdate eases currentLookWeight toward it, and OnAnimatorIK applies it. While
 * bBlockLookPosition is set by a hit, the weight is forced to zero.
 */
using UnityEngine;

public class AvatarZombieController : AvatarBipedController, IOnAnimatorIKCallback
{
    /// <summary>
    /// Vector3.zero means no look target.
    /// </summary>
    private Vector3 lookTargetPos = Vector3.zero;

    /// <summary>
    /// Layer 0 is the base layer, 1 is override, 2 is full body, and 3 is treated as additive.
    /// </summary>
    protected const int cOverrideLayerIndex = 1;

    protected const int cFullBodyLayerIndex = 2;

    protected AnimatorStateInfo currentOverrideLayer;

    protected AnimatorStateInfo currentFullBodyOverlayLayer;

    protected AnimatorStateInfo currentAdditiveLayer;

    private float currentLookWeight;

    private float lookWeightTarget;

    /// <summary>
    /// Set when a hit starts and cleared by LateUpdate once the hit animation is running; while
    /// true, look weight is held at 0.
    /// </summary>
    protected bool bBlockLookPosition;

    /// <summary>
    /// These timers get a fixed duration when their animation starts and are decremented in Update.
    /// The matching Is...Playing method returns true while the timer is above 0.
    /// </summary>
    protected float timeSpecialAttackPlaying;

    protected float timeSpecialAttack2Playing;

    protected float timeRagePlaying;

    protected float timeElectrocutionPlaying;

    protected void Start()
    {
        // Without this hookup, OnAnimatorIK on this controller is never called.
        OnAnimatorIKForwardCall componentInChildren = base.transform.GetComponentInChildren<OnAnimatorIKForwardCall>();
        if (componentInChildren != null)
        {
            componentInChildren.Callback = this;
        }
    }

    protected override void assignStates()
    {
    }

    protected override void setLayerWeights()
    {
        anim.SetLayerWeight(cOverrideLayerIndex, 1f);
        // The full-body layer is disabled here; subclasses can enable it.
        anim.SetLayerWeight(cFullBodyLayerIndex, 0f);
        anim.SetLayerWeight(3, 1f);
    }

    protected override void updateLayerStateInfo()
    {
        currentBaseState = anim.GetCurrentAnimatorStateInfo(0);
        currentOverrideLayer = anim.GetCurrentAnimatorStateInfo(cOverrideLayerIndex);
        // The base reads layer 3 as the full-body overlay, so IsAnimationHitRunning looks at layer
        // 3's tag here.
        currentFullBodyOverlayLayer = anim.GetCurrentAnimatorStateInfo(3);
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        if (!bipedTransform.gameObject.activeInHierarchy)
        {
            return;
        }
        if (!anim.enabled)
        {
            return;
        }

        // Once the hit animation is running and its layer is not transitioning, clears HitBodyPart
        // so the hit does not restart, and unblocks look-at.
        if (!anim.IsInTransition(cFullBodyLayerIndex) && anim.GetInteger("HitBodyPart") != 0 && IsAnimationHitRunning())
        {
            SetInt("HitBodyPart", 0);
            SetBool("isCritical", false);
            bBlockLookPosition = false;
        }
        // Lerp uses deltaTime as the fraction, so each frame closes that share of the remaining
        // gap. At 60 fps going from 0 toward 1, the first frame reaches about 0.017.
        currentLookWeight = Mathf.Lerp(currentLookWeight, lookWeightTarget, Time.deltaTime);
        if (bBlockLookPosition || !isAllowLookPosition())
        {
            currentLookWeight = 0f;
        }
    }

    public override void StartAnimationHit(EnumBodyPartHit _bodyPart, int _dir, int _hitDamage, bool _criticalHit, int _movementState, float random)
    {
        base.StartAnimationHit(_bodyPart, _dir, _hitDamage, _criticalHit, _movementState, random);
        bBlockLookPosition = true;
    }

    protected virtual bool isAllowLookPosition()
    {
        return true;
    }

    public override bool IsAnimationHitRunning()
    {
        return currentFullBodyOverlayLayer.tagHash == AvatarController.hitTag;
    }

    public override void StartAnimationAttack()
    {
        base.StartAnimationAttack();
        if (!bipedTransform.gameObject.activeInHierarchy)
        {
            return;
        }
        // Picks a random attack index from entity.rand in the 1 to 3 range, then fires the
        // trigger.
        SetInt("Attack", entity.rand.RandomRange(1, 3));
        SetTrigger("AttackTrigger");
    }

    public override void SetLookPosition(Vector3 _pos)
    {
        // Vectors of length 0.01 or less (sqrMagnitude 0.0001) clear the target instead of setting
        // it.
        if (_pos.sqrMagnitude > 0.0001f)
        {
            lookWeightTarget = 1f;
            lookTargetPos = _pos;
        }
        else
        {
            lookWeightTarget = 0f;
            lookTargetPos = Vector3.zero;
        }
    }

    public override bool IsAnimationSpecialAttackPlaying()
    {
        return timeSpecialAttackPlaying > 0f;
    }

    public override void StartAnimationSpecialAttack(bool _b)
    {
        if (_b)
        {
            idleTime = 0f;
            SetTrigger("SpecialAttack");
            timeSpecialAttackPlaying = 0.3f;
        }
    }

    public override bool IsAnimationSpecialAttack2Playing()
    {
        return timeSpecialAttack2Playing > 0f;
    }

    public override void StartAnimationSpecialAttack2()
    {
        idleTime = 0f;
        SetTrigger("SpecialAttack2");
        timeSpecialAttack2Playing = 0.3f;
    }

    public override bool IsAnimationRagingPlaying()
    {
        return timeRagePlaying > 0f;
    }

    public override void StartAnimationRaging()
    {
        idleTime = 0f;
        SetTrigger("Rage");
        timeRagePlaying = 0.3f;
    }

    public override bool IsAnimationElectrocutedPlaying()
    {
        return timeElectrocutionPlaying > 0f;
    }

    public override void StartAnimationElectrocuted()
    {
        idleTime = 0f;
        SetTrigger("IsElectrocuted");
        // Electrocution counts as playing for 3.2 seconds; the other timers use 0.3.
        timeElectrocutionPlaying = 3.2f;
    }

    protected override void Update()
    {
        base.Update();
        // Timers are decremented before the active and enabled checks, so they keep counting down
        // while the object is hidden or the animator is off.
        if (timeAttackAnimationPlaying > 0f)
        {
            timeAttackAnimationPlaying -= Time.deltaTime;
        }
        if (timeUseAnimationPlaying > 0f)
        {
            timeUseAnimationPlaying -= Time.deltaTime;
        }
        if (timeSpecialAttackPlaying > 0f)
        {
            timeSpecialAttackPlaying -= Time.deltaTime;
        }
        if (timeSpecialAttack2Playing > 0f)
        {
            timeSpecialAttack2Playing -= Time.deltaTime;
        }
        if (timeRagePlaying > 0f)
        {
            timeRagePlaying -= Time.deltaTime;
        }
        if (timeElectrocutionPlaying > 0f)
        {
            timeElectrocutionPlaying -= Time.deltaTime;
        }
        if (!bipedTransform.gameObject.activeInHierarchy)
        {
            return;
        }
        if (!anim.enabled)
        {
            return;
        }
        // Climbing and elevator rides share one animator state, driven by the entity's vertical
        // speed.
        if (entity.IsInElevator() || entity.Climbing)
        {
            SetBool("IsClimbing", true);
            SetFloat("VerticalSpeed", entity.speedVertical);
        }
        else
        {
            SetBool("IsClimbing", false);
            SetFloat("VerticalSpeed", 0f);
        }
    }

    public void OnAnimatorIK(int layerIndex)
    {
        // Body weight is 0 and head weight is 1, so only the head turns, scaled by
        // currentLookWeight.
        anim.SetLookAtWeight(currentLookWeight, 0f, 1f);
        // The look position is set only while a target exists; otherwise only the weight is
        // applied.
        if (lookWeightTarget > 0f && lookTargetPos != Vector3.zero)
        {
            anim.SetLookAtPosition(lookTargetPos);
        }
    }

    public override void StartDeathAnimation(EnumBodyPartHit _bodyPart, int _movementState, float random)
    {
        base.StartDeathAnimation(_bodyPart, _movementState, random);
        // The death trigger is skipped when there is no active biped or no animator.
        if (bipedTransform == null || !bipedTransform.gameObject.activeInHierarchy)
        {
            return;
        }
        if (anim != null)
        {
            SetTrigger("DeathTrigger");
        }
    }
}
