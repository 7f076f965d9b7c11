/*
 * Base animator driver for a biped entity. SwitchModelAndView must run first: it finds the named
 * model child, that child's Position mesh and its Animator, lets subclasses bind bones and states,
 * then seeds WalkType and IsDead. After that, each frame Update sets layer weights and LateUpdate
 * refreshes layer state and spine rotation, but only while the animator is enabled. Hit, death and
 * reset calls write named animator parameters through setters that do nothing when no animator is
 * bound.
 */
using UnityEngine;

/// <summary>
/// Animator driver for a biped entity. The entity's model holds one child per model name; the
/// biped is the one picked by SwitchModelAndView, and its animator gets the entity's state as
/// parameters.
/// </summary>
public abstract class AvatarBipedController : AvatarController
{
	protected Animator anim;

	protected EntityAlive entity;

	protected AnimatorStateInfo currentBaseState;

	protected Transform bipedTransform;

	protected Transform modelTransform;

	protected Transform meshTransform;

	protected Transform rightHandItemTransform;

	protected Transform rightHand;

	protected Transform pelvis;

	protected Transform spine;

	protected Transform spine1;

	protected Transform spine2;

	protected Transform spine3;

	protected Transform head;

	protected string modelName;

	protected bool bMale;

	protected bool bFPV;

	protected bool m_bVisible;

	protected float idleTime;

	protected float timeAttackAnimationPlaying;

	protected float timeUseAnimationPlaying;

	protected virtual void Awake()
	{
		// entity is read by SwitchModelAndView and ResetAnimations, so the EntityAlive must sit on
		// this same game object.
		entity = GetComponent<EntityAlive>();
		// Find searches only direct children, and SwitchModelAndView needs this Model child to
		// exist.
		modelTransform = transform.Find("Model");
	}

	protected abstract void assignStates();

	protected virtual void assignBodyParts()
	{
	}

	protected abstract void setLayerWeights();

	protected abstract void updateLayerStateInfo();

	protected virtual void updateSpineRotation()
	{
	}

	protected virtual void Update()
	{
		if (anim != null && anim.enabled)
		{
			setLayerWeights();
		}
	}

	protected virtual void LateUpdate()
	{
		if (anim != null && anim.enabled)
		{
			// Runs after Unity has evaluated this frame's animation, so the spine rotation is
			// applied on top of the animated pose.
			updateLayerStateInfo();
			updateSpineRotation();
		}
	}

	/// <summary>Makes the model child of that name the biped and takes its animator.</summary>
	public virtual void SwitchModelAndView(string _modelName, bool _bFPV, bool _bMale)
	{
		modelName = _modelName;
		bFPV = _bFPV;
		bMale = _bMale;
		// _modelName must name a direct child of Model, and that child needs a Position child for
		// meshTransform.
		bipedTransform = modelTransform.Find(_modelName);
		meshTransform = bipedTransform.Find("Position");
		// Takes the first Animator on the biped or below it; by Unity's default, only active
		// objects are searched.
		anim = bipedTransform.GetComponentInChildren<Animator>();
		// Bones and states are bound after anim is set, so subclass overrides can read the new
		// animator.
		assignBodyParts();
		assignStates();
		SetInt("WalkType", entity.GetWalkType());
		SetBool("IsDead", entity.IsDead());
	}

	public virtual void StartAnimationHit(EnumBodyPartHit _bodyPart, int _dir, int _hitDamage, bool _criticalHit, int _movementState, float _random)
	{
		InternalStartAnimationHit(_bodyPart, _dir, _hitDamage, _criticalHit, _movementState, _random);
	}

	protected void InternalStartAnimationHit(EnumBodyPartHit _bodyPart, int _dir, int _hitDamage, bool _criticalHit, int _movementState, float _random)
	{
		idleTime = 0f;
		SetInt("HitBodyPart", (int)_bodyPart);
		SetInt("HitDirection", _dir);
		SetInt("HitDamage", _hitDamage);
		SetBool("isCritical", _criticalHit);
		SetInt("MovementState", _movementState);
		SetFloat("HitRandomValue", _random);
		// The trigger is set last so that the transition it starts reads this hit's body part,
		// direction and damage values.
		SetTrigger("HitTrigger");
	}

	public abstract bool IsAnimationHitRunning();

	public virtual void StartAnimationAttack()
	{
		idleTime = 0f;
	}

	public abstract void SetLookPosition(Vector3 _pos);

	public abstract bool IsAnimationSpecialAttackPlaying();

	public abstract void StartAnimationSpecialAttack(bool _b);

	public abstract bool IsAnimationSpecialAttack2Playing();

	public abstract void StartAnimationSpecialAttack2();

	public abstract bool IsAnimationRagingPlaying();

	public abstract void StartAnimationRaging();

	public abstract bool IsAnimationElectrocutedPlaying();

	public abstract void StartAnimationElectrocuted();

	public virtual void StartDeathAnimation(EnumBodyPartHit _bodyPart, int _movementState, float _random)
	{
		// Death sets a bool rather than a trigger, so it stays set until ResetAnimations copies
		// the entity's state back.
		SetBool("IsDead", true);
		SetInt("HitBodyPart", (int)_bodyPart);
		SetInt("MovementState", _movementState);
		SetFloat("HitRandomValue", _random);
	}

	public virtual bool IsAnimationStunRunning()
	{
		return false;
	}

	public virtual void ResetAnimations()
	{
		// IsDead is copied from the entity rather than forced to false, so resetting a dead entity
		// keeps it dead; HitBodyPart 0 is EnumBodyPartHit.None.
		SetBool("IsDead", entity.IsDead());
		SetInt("HitBodyPart", 0);
		SetBool("isCritical", false);
	}

	public virtual void SetVisible(bool _b)
	{
		m_bVisible = _b;
	}

	public virtual void RemoveLimb(EnumBodyPartHit _bodyPart, bool _restoreState)
	{
	}

	public virtual void TurnIntoCrawler(bool _restoreState)
	{
	}

	public virtual void CrippleLimb(EnumBodyPartHit _bodyPart, bool _restoreState)
	{
	}

	public virtual void BeginStun(EnumEntityStunType _stun, EnumBodyPartHit _bodyPart, Utils.EnumHitDirection _hitDirection, bool _criticalHit, float _random)
	{
	}

	public virtual void EndStun()
	{
	}

	public virtual void StartEating()
	{
	}

	public virtual void StopEating()
	{
	}

	public Transform GetMeshTransform()
	{
		return meshTransform;
	}

	protected void SetBool(string _property, bool _value)
	{
		// Each setter does nothing until SwitchModelAndView binds an animator, so parameter writes
		// made before that are dropped, not kept.
		if (anim != null)
		{
			anim.SetBool(_property, _value);
		}
	}

	protected void SetInt(string _property, int _value)
	{
		if (anim != null)
		{
			anim.SetInteger(_property, _value);
		}
	}

	protected void SetFloat(string _property, float _value)
	{
		if (anim != null)
		{
			anim.SetFloat(_property, _value);
		}
	}

	protected void SetTrigger(string _property)
	{
		if (anim != null)
		{
			anim.SetTrigger(_property);
		}
	}

	protected void ResetTrigger(string _property)
	{
		if (anim != null)
		{
			anim.ResetTrigger(_property);
		}
	}
}
