/*
 * Drives the animator for a zombie whose head and limb segments can be removed and which can
 * switch to crippled or crawling movement. RemoveLimb sets one flag per part, and those flags
 * decide which attack index StartAnimationAttack sends to the animator. TurnIntoCrawler and
 * CrippleLimb change the WalkType parameter. TurnIntoCrawler also records crawlerTime and sets
 * suppressPainLayer; setLayerWeights reads that flag to zero the full-body layer, and LateUpdate
 * clears it after two seconds. assignBodyParts has to run before RemoveLimb, because RemoveLimb
 * scales the bones it found and spawns gore under the gore transforms it found.
 */
using System;
using UnityEngine;

public class AvatarZombie01Controller : AvatarZombieController
{
	/// <summary>
	/// Set once by CrippleLimb; nothing here resets it.
	/// </summary>
	protected bool isCrippled;

	protected bool isCrawler;

	/// <summary>
	/// Forces the first SetVisible call to apply renderer state even when m_bVisible already equals
	/// the requested value.
	/// </summary>
	protected bool visInit;

	/// <summary>
	/// While true, setLayerWeights keeps the full-body layer at weight 0 so pain and hit reactions
	/// do not play over the crawl transition.
	/// </summary>
	protected bool suppressPainLayer;

	/// <summary>
	/// Time.time when the zombie became a crawler. For two seconds after it, hit animations are
	/// skipped and the pain layer stays suppressed.
	/// </summary>
	protected float crawlerTime;

	/// <summary>
	/// Each dismembered flag makes RemoveLimb act only once per part; it also feeds the arm checks
	/// used for attack selection.
	/// </summary>
	protected bool headDismembered;

	protected bool leftUpperArmDismembered;

	protected bool leftLowerArmDismembered;

	protected bool rightUpperArmDismembered;

	protected bool rightLowerArmDismembered;

	protected bool leftUpperLegDismembered;

	protected bool leftLowerLegDismembered;

	protected bool rightUpperLegDismembered;

	protected bool rightLowerLegDismembered;

	/// <summary>
	/// Bone transforms that RemoveLimb scales to zero, which also collapses their child bones.
	/// </summary>
	protected Transform neck;

	protected Transform leftUpperArm;

	protected Transform leftLowerArm;

	protected Transform rightLowerArm;

	protected Transform rightUpperArm;

	protected Transform leftUpperLeg;

	protected Transform leftLowerLeg;

	protected Transform rightLowerLeg;

	protected Transform rightUpperLeg;

	/// <summary>
	/// Gore anchor transforms found by tag. If one is null, SpawnLimbGore does nothing for that
	/// part.
	/// </summary>
	protected Transform neckGore;

	protected Transform leftUpperArmGore;

	protected Transform leftLowerArmGore;

	protected Transform rightUpperArmGore;

	protected Transform rightLowerArmGore;

	protected Transform leftUpperLegGore;

	protected Transform leftLowerLegGore;

	protected Transform rightLowerLegGore;

	protected Transform rightUpperLegGore;

	/// <summary>
	/// Stops StartEating and StopEating from firing their triggers twice in a row.
	/// </summary>
	private bool isEating;

	public bool IsCrawler
	{
		get
		{
			return isCrawler;
		}
	}

	public bool IsCrippled
	{
		get
		{
			return isCrippled;
		}
	}

	#region Crawler

	/// <summary>
	/// An arm counts as lost when either its upper or lower segment is gone.
	/// </summary>
	private bool rightArmDismembered
	{
		get
		{
			return rightUpperArmDismembered || rightLowerArmDismembered;
		}
	}

	private bool leftArmDismembered
	{
		get
		{
			return leftUpperArmDismembered || leftLowerArmDismembered;
		}
	}

	#endregion

	/// <summary>
	/// Does not call the base, so AvatarZombieController's own random attack choice and trigger are
	/// not used.
	/// </summary>
	public override void StartAnimationAttack()
	{
		if (!bipedTransform.gameObject.activeInHierarchy)
		{
			return;
		}
		idleTime = 0f;
		// The base Update counts this down; while it stays above zero the attack counts as
		// playing.
		timeAttackAnimationPlaying = 0.3f;

		#region Crawler

		// TELRIRIX Special Attack section for crawlers

		int attackIndex = 6;

		// Walk types 4 and 8 use the crawling attack set. All other walk types use standing
		// attacks. With both arms gone the index stays 6.
		switch (this.entity.GetWalkType())
		{
			case 4:
			case 8:

				// Crawling	
				if (!this.rightArmDismembered && !this.leftArmDismembered)
				{
					// Both arms intact while crawling: a random index from entity.rand in the 1 to
					// 3 range.
					attackIndex = this.entity.rand.RandomRange(1, 3);
				}
				else if (!this.rightArmDismembered)
				{
					// Only the right arm remains: index 1; only the left arm remains: index 2.
					attackIndex = 1;
				}
				else if (!this.leftArmDismembered)
				{
					attackIndex = 2;
				}
				break;

			default:

				if (!this.rightArmDismembered && !this.leftArmDismembered)
				{
					// Door breaking uses indices 4 and 5 instead of 1 and 2. For example, a lost
					// left forearm while breaking doors yields 4, and while not breaking doors
					// yields 1.
					if (this.entity.IsBreakingDoors)
					{
						attackIndex = this.entity.rand.RandomRange(4, 6);
					}
					else
					{
						attackIndex = this.entity.rand.RandomRange(1, 4);
					}
				}
				else if (!this.rightArmDismembered)
				{
					if (this.entity.IsBreakingDoors)
					{
						attackIndex = 4;
					}
					else
					{
						attackIndex = 1;
					}
				}
				else if (!this.leftArmDismembered)
				{
					if (this.entity.IsBreakingDoors)
					{
						attackIndex = 5;
					}
					else
					{
						attackIndex = 2;
					}
				}
				break;
		}

		#endregion

		// The index has to be set before the trigger fires so the transition reads the new value.
		SetInt("Attack", attackIndex);
		SetTrigger("AttackTrigger");
	}

	/// <summary>
	/// Calls InternalStartAnimationHit directly rather than the AvatarZombieController override.
	/// </summary>
	public override void StartAnimationHit(EnumBodyPartHit _bodyPart, int _dir, int _hitDamage, bool _criticalHit, int _movementState, float random)
	{
		#region Crawler
		// A crawler ignores hit animations until two seconds after crawlerTime. Lower limb parts
		// are mapped to their upper limb before use.
		if (!this.isCrawler || Time.time - this.crawlerTime > 2f)
		{
			InternalStartAnimationHit(_bodyPart.LowerToUpperLimb(), _dir, _hitDamage, _criticalHit, _movementState, random);
		}
		#endregion

		// Set even when the hit is skipped; AvatarZombieController.LateUpdate clears it only after
		// a hit animation is seen running.
		bBlockLookPosition = true;
	}

	public override bool IsAnimationStunRunning()
	{
		// Stun is detected by the base layer's state tag.
		if (currentBaseState.tagHash == AvatarController.stunTag)
		{
			return true;
		}
		return false;
	}

	public override void ResetAnimations()
	{
		base.ResetAnimations();
		// Snaps the override and full-body layers to their "None" state at normalized time 0.
		anim.Play("None", cOverrideLayerIndex, 0f);
		anim.Play("None", cFullBodyLayerIndex, 0f);
	}

	/// <summary>
	/// Left empty so no spine rotation is applied for this zombie.
	/// </summary>
	protected override void updateSpineRotation()
	{
	}

	/// <summary>
	/// Returning false makes the base LateUpdate hold currentLookWeight at 0, so OnAnimatorIK
	/// applies no head look-at.
	/// </summary>
	protected override bool isAllowLookPosition()
	{
		return false;
	}
	
	protected override void setLayerWeights()
	{
		#region Crawler
		// The suppression flag survives only while the full-body layer is transitioning or still
		// in a non-empty state. Once both stop it stays false until TurnIntoCrawler sets it again.
		suppressPainLayer =
			suppressPainLayer
			&& (anim.IsInTransition(cFullBodyLayerIndex) || currentFullBodyOverlayLayer.fullPathHash != 0);
		anim.SetLayerWeight(cOverrideLayerIndex, 1f);
		// The full-body layer is off while suppressed or while the body is stunned (CurrentStun
		// non-zero).
		anim.SetLayerWeight(cFullBodyLayerIndex, suppressPainLayer || entity.bodyDamage.CurrentStun != 0 ? 0 : 1);
		#endregion
		// Layer 3 is set only when the controller has it; the base version sets it
		// unconditionally.
		if (anim.layerCount > 3)
		{
			anim.SetLayerWeight(3, 1f);
		}
	}

	protected override void updateLayerStateInfo()
	{
		currentBaseState = anim.GetCurrentAnimatorStateInfo(0);
		currentOverrideLayer = anim.GetCurrentAnimatorStateInfo(cOverrideLayerIndex);
		// Unlike the base, the full-body state comes from layer 2, so IsAnimationHitRunning checks
		// the hit tag on that layer.
		currentFullBodyOverlayLayer = anim.GetCurrentAnimatorStateInfo(cFullBodyLayerIndex);
		if (anim.layerCount > 3)
		{
			currentAdditiveLayer = anim.GetCurrentAnimatorStateInfo(3);
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		#region Crawler
		// Ends suppression two seconds after conversion even if the full-body layer is still busy.
		// For example, crawlerTime 10.0 and Time.time 12.1 give 2.1, which is over 2, so the flag
		// clears.
		if (isCrawler && Time.time - crawlerTime > 2f)
		{
			suppressPainLayer = false;
		}
		#endregion
	}

	protected override void assignBodyParts()
	{
		// Bones are found by name under bipedTransform; gore anchors are found by tag through
		// GameUtils.FindTagInChilds.
		head = bipedTransform.FindInChilds("Head");
		neck = bipedTransform.FindInChilds("Neck");
		rightHand = bipedTransform.FindInChilds(entity.GetRightHandTransformName());
		leftUpperLeg = bipedTransform.FindInChilds("LeftUpLeg");
		leftLowerLeg = bipedTransform.FindInChilds("LeftLeg");
		rightUpperLeg = bipedTransform.FindInChilds("RightUpLeg");
		rightLowerLeg = bipedTransform.FindInChilds("RightLeg");
		leftUpperArm = bipedTransform.FindInChilds("LeftArm");
		leftLowerArm = bipedTransform.FindInChilds("LeftForeArm");
		rightUpperArm = bipedTransform.FindInChilds("RightArm");
		rightLowerArm = bipedTransform.FindInChilds("RightForeArm");
		neckGore = GameUtils.FindTagInChilds(bipedTransform, "L_HeadGore");
		leftUpperArmGore = GameUtils.FindTagInChilds(bipedTransform, "L_LeftUpperArmGore");
		leftLowerArmGore = GameUtils.FindTagInChilds(bipedTransform, "L_LeftLowerArmGore");
		rightUpperArmGore = GameUtils.FindTagInChilds(bipedTransform, "L_RightUpperArmGore");
		rightLowerArmGore = GameUtils.FindTagInChilds(bipedTransform, "L_RightLowerArmGore");
		leftUpperLegGore = GameUtils.FindTagInChilds(bipedTransform, "L_LeftUpperLegGore");
		leftLowerLegGore = GameUtils.FindTagInChilds(bipedTransform, "L_LeftLowerLegGore");
		rightUpperLegGore = GameUtils.FindTagInChilds(bipedTransform, "L_RightUpperLegGore");
		rightLowerLegGore = GameUtils.FindTagInChilds(bipedTransform, "L_RightLowerLegGore");
	}

	public override void SetVisible(bool _b)
	{
		// Renderers are toggled only when visibility changes, or on the first call.
		if (m_bVisible != _b
			|| !visInit)
		{
			m_bVisible = _b;
			visInit = true;
			Transform meshTransform = GetMeshTransform();
			if (meshTransform != null)
			{
				// Sets enabled on every Renderer under the mesh transform, including inactive
				// children? No — GetComponentsInChildren without arguments skips inactive objects.
				foreach (var component in meshTransform.GetComponentsInChildren<Renderer>())
				{
					component.enabled = _b;
				}
			}
		}
	}

	protected void SpawnLimbGore(Transform parent, string path, bool restoreState)
	{
		if (parent == null)
		{
			return;
		}
		// Loads the prefab from Resources by path, instantiates it, then parents it under the
		// anchor at zero local offset and rotation.
		GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load(path) as GameObject, Vector3.zero, Quaternion.identity) as GameObject;
		gameObject.transform.parent = parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localRotation = Quaternion.identity;
		// Copies the anchor's own local scale onto the gore object.
		gameObject.transform.localScale = parent.localScale;

		GorePrefab gorePrefab = gameObject.GetComponent<GorePrefab>();
		if (gorePrefab != null)
		{
			// Passes restoreState on to the GorePrefab component when the prefab has one.
			gorePrefab.restoreState = restoreState;
		}
	}

	public override void RemoveLimb(EnumBodyPartHit _bodyPart, bool restoreState)
	{
		// Only the head and the eight arm and leg segments are handled; any other part returns
		// immediately.
		switch (_bodyPart)
		{
			default:
				return;
			case EnumBodyPartHit.Head:
				if (!headDismembered)
				{
					headDismembered = true;
					// Scaling the bone to zero hides it along with every bone below it. Left and
					// right sides share the same gore prefab.
					neck.localScale = Vector3.zero;
					SpawnLimbGore(neckGore, "Prefabs/HeadGore", restoreState);					
				}
				break;
			case EnumBodyPartHit.LeftUpperLeg:
				if (!leftUpperLegDismembered)
				{
					leftUpperLegDismembered = true;
					leftUpperLeg.localScale = Vector3.zero;
					SpawnLimbGore(leftUpperLegGore, "Prefabs/UpperLegGore", restoreState);
				}
				break;
			case EnumBodyPartHit.LeftLowerLeg:
				if (!leftLowerLegDismembered)
				{
					leftLowerLegDismembered = true;
					leftLowerLeg.localScale = Vector3.zero;
					SpawnLimbGore(leftLowerLegGore, "Prefabs/LowerLegGore", restoreState);
				}
				break;
			case EnumBodyPartHit.RightUpperLeg:
				if (!rightUpperLegDismembered)
				{
					rightUpperLegDismembered = true;
					rightUpperLeg.localScale = Vector3.zero;
					SpawnLimbGore(rightUpperLegGore, "Prefabs/UpperLegGore", restoreState);
				}
				break;
			case EnumBodyPartHit.RightLowerLeg:
				if (!rightLowerLegDismembered)
				{
					rightLowerLegDismembered = true;
					rightLowerLeg.localScale = Vector3.zero;
					SpawnLimbGore(rightLowerLegGore, "Prefabs/LowerLegGore", restoreState);
				}
				break;
			case EnumBodyPartHit.LeftUpperArm:
				if (!leftUpperArmDismembered)
				{
					leftUpperArmDismembered = true;
					leftUpperArm.localScale = Vector3.zero;
					SpawnLimbGore(leftUpperArmGore, "Prefabs/UpperArmGore", restoreState);
				}
				break;
			case EnumBodyPartHit.LeftLowerArm:
				if (!leftLowerArmDismembered)
				{
					leftLowerArmDismembered = true;
					leftLowerArm.localScale = Vector3.zero;
					SpawnLimbGore(leftLowerArmGore, "Prefabs/LowerArmGore", restoreState);
				}
				break;
			case EnumBodyPartHit.RightUpperArm:
				if (!rightUpperArmDismembered)
				{
					rightUpperArmDismembered = true;
					rightUpperArm.localScale = Vector3.zero;
					SpawnLimbGore(rightUpperArmGore, "Prefabs/UpperArmGore", restoreState);
				}
				break;
			case EnumBodyPartHit.RightLowerArm:
				if (!rightLowerArmDismembered)
				{
					rightLowerArmDismembered = true;
					rightLowerArm.localScale = Vector3.zero;
					SpawnLimbGore(rightLowerArmGore, "Prefabs/LowerArmGore", restoreState);
				}
				break;
		}
	}

	public override void TurnIntoCrawler(bool restoreState)
	{
		#region Crawler
		// Skipped when already a crawler or when the entity's walk type is already 4.
		if (!isCrawler && entity.GetWalkType() != 4)
		{
			isCrawler = true;
			SetInt("WalkType", 4);
			SetTrigger("CrippleDamageTrigger");
			// Clears the pending hit part and the critical flag so a queued hit reaction does not
			// play over the cripple transition.
			SetInt("HitBodyPart", 0);
			SetBool("isCritical", false);
			bBlockLookPosition = false;
			crawlerTime = Time.time;
			suppressPainLayer = true;
		}
		#endregion
	}

	public override void CrippleLimb(EnumBodyPartHit _bodyPart, bool restoreState)
	{
		#region Crawler
		// Only leg parts cripple, only once, and never when the walk type is already 5 or 4
		// (crawling).
		if (_bodyPart.IsLeg() && !isCrippled && entity.GetWalkType() != 5 && entity.GetWalkType() != 4)
		{
			isCrippled = true;
			SetInt("WalkType", 5);
			SetTrigger("LegDamageTrigger");
		}
		#endregion
	}

	public override void BeginStun(EnumEntityStunType stun, EnumBodyPartHit _bodyPart, Utils.EnumHitDirection _hitDirection, bool _criticalHit, float random)
	{
		// All stun parameters are written before BeginStunTrigger so the transition sees them.
		SetInt("StunType", (int)stun);
		SetInt("StunBodyPart", (int)_bodyPart);
		SetInt("HitDirection", (int)_hitDirection);
		SetBool("isCritical", _criticalHit);
		SetFloat("HitRandomValue", random);
		SetTrigger("BeginStunTrigger");
		// Clears a leftover EndStunTrigger so it cannot end the new stun at once.
		ResetTrigger("EndStunTrigger");
	}

	public override void EndStun()
	{
		SetBool("isCritical", false);
		SetTrigger("EndStunTrigger");
	}

	public override void StartEating()
	{
		if (!isEating)
		{
			// Attack is reset to 0 before the eat trigger fires.
			SetInt("Attack", 0);
			SetTrigger("BeginCorpseEat");
			isEating = true;
		}
	}

	public override void StopEating()
	{
		if (isEating)
		{
			SetInt("Attack", 0);
			SetTrigger("EndCorpseEat");
			isEating = false;
		}
	}
}
