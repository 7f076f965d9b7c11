/*
 * Drives zombie avatar controllers through a test scene and checks the Animator parameters, layer
 * weights and transforms they leave behind. Each test builds a fresh zombie through the zombie
 * helper, which resets the scene and runs one frame before any assertion. Timed behaviour is
 * checked by advancing the clock with TestScene.RunFor, and per-frame behaviour by calling
 * EngineLoop.RunFrame directly.
 */
using UnityEngine;
using Xunit;

public class ZombieTests
{
	private static AvatarZombie01Controller zombie(out Animator _anim, out EntityAlive _entity)
	{
		TestScene.Reset();
		AvatarZombie01Controller controller = Scene.CreateZombie<AvatarZombie01Controller>();
		_anim = controller.GetComponentInChildren<Animator>();
		_entity = controller.GetComponent<EntityAlive>();
		// One frame runs before the controller is returned, so every test starts from a state the
		// engine loop has already updated once.
		EngineLoop.RunFrame();
		return controller;
	}

	private static int attack(AvatarZombie01Controller _zombie, Animator _anim)
	{
		// The trigger is cleared first so the check below sees a trigger set by this call, not one
		// left over from an earlier call.
		_anim.ResetTrigger("AttackTrigger");
		_zombie.StartAnimationAttack();
		Assert.True(_anim.GetBool("AttackTrigger"));
		return _anim.GetInteger("Attack");
	}

	[Fact]
	public void AttackIndexFollowsWalkTypeDoorsAndArms()
	{
		AvatarZombie01Controller z = zombie(out Animator anim, out EntityAlive entity);
		// Twenty draws must all land in 1 to 3, which checks the whole range of a choice rather
		// than a single value.
		for (int i = 0; i < 20; i++)
		{
			Assert.InRange(attack(z, anim), 1, 3);
		}
		// Breaking doors moves the index to 4 or 5, and losing the right lower arm then pins it at
		// 5.
		entity.IsBreakingDoors = true;
		Assert.InRange(attack(z, anim), 4, 5);
		z.RemoveLimb(EnumBodyPartHit.RightLowerArm, false);
		Assert.Equal(5, attack(z, anim));
		// With doors off and the right arm gone the index is 2, walk type 4 alone keeps it at 2,
		// and losing the left upper arm as well gives 6.
		entity.IsBreakingDoors = false;
		Assert.Equal(2, attack(z, anim));
		entity.walkType = 4;
		Assert.Equal(2, attack(z, anim));
		z.RemoveLimb(EnumBodyPartHit.LeftUpperArm, false);
		Assert.Equal(6, attack(z, anim));
	}

	[Fact]
	public void CrawlerSkipsHitsForTwoSecondsAndLowerLimbsMapUp()
	{
		AvatarZombie01Controller z = zombie(out Animator anim, out EntityAlive entity);
		// A lower-arm hit is reported as the upper arm, and the critical flag is passed through.
		z.StartAnimationHit(EnumBodyPartHit.LeftLowerArm, 1, 10, true, 0, 0.5f);
		Assert.Equal((int)EnumBodyPartHit.LeftUpperArm, anim.GetInteger("HitBodyPart"));
		Assert.True(anim.GetBool("isCritical"));

		// Becoming a crawler clears HitBodyPart and sets WalkType to 4, and a hit right after
		// still leaves HitBodyPart at 0.
		z.TurnIntoCrawler(false);
		Assert.Equal(0, anim.GetInteger("HitBodyPart"));
		Assert.Equal(4, anim.GetInteger("WalkType"));
		z.StartAnimationHit(EnumBodyPartHit.RightLowerLeg, 1, 10, false, 0, 0.5f);
		Assert.Equal(0, anim.GetInteger("HitBodyPart"));
		// After 2.1 seconds a lower-leg hit is reported again, mapped up to the upper leg.
		TestScene.RunFor(2.1f);
		z.StartAnimationHit(EnumBodyPartHit.RightLowerLeg, 1, 10, false, 0, 0.5f);
		Assert.Equal((int)EnumBodyPartHit.RightUpperLeg, anim.GetInteger("HitBodyPart"));
	}

	[Fact]
	public void LimbIsRemovedOnceWithItsGoreUnderTheAnchor()
	{
		AvatarZombie01Controller z = zombie(out Animator anim, out EntityAlive entity);
		Transform arm = z.transform.FindInChilds("LeftArm");
		Transform anchor = arm.Find("L_LeftUpperArmGore");
		// Removing the same limb twice must leave one gore child under the anchor, scaled like the
		// anchor, with the arm scaled to zero.
		z.RemoveLimb(EnumBodyPartHit.LeftUpperArm, false);
		z.RemoveLimb(EnumBodyPartHit.LeftUpperArm, false);
		Assert.Equal(Vector3.zero, arm.localScale);
		Assert.Equal(1, anchor.childCount);
		Assert.Equal("UpperArmGore", anchor.GetChild(0).name);
		Assert.Equal(anchor.localScale, anchor.GetChild(0).localScale);
	}

	[Fact]
	public void CrippleAndCrawlHappenOnceAndNotAfterEachOther()
	{
		AvatarZombie01Controller z = zombie(out Animator anim, out EntityAlive entity);
		// An arm alone does not cripple; a lower leg does and sets WalkType to 5; a second leg
		// does not fire LegDamageTrigger again.
		z.CrippleLimb(EnumBodyPartHit.LeftUpperArm, false);
		Assert.False(z.IsCrippled);
		z.CrippleLimb(EnumBodyPartHit.LeftLowerLeg, false);
		Assert.True(z.IsCrippled);
		Assert.Equal(5, anim.GetInteger("WalkType"));
		anim.ResetTrigger("LegDamageTrigger");
		z.CrippleLimb(EnumBodyPartHit.RightLowerLeg, false);
		Assert.False(anim.GetBool("LegDamageTrigger"));

		// On a second zombie, crippling a leg after the crawl must leave both IsCrawler and
		// IsCrippled false.
		AvatarZombie01Controller crawler = zombie(out anim, out entity);
		entity.walkType = 4;
		crawler.TurnIntoCrawler(false);
		crawler.CrippleLimb(EnumBodyPartHit.LeftLowerLeg, false);
		Assert.False(crawler.IsCrawler);
		Assert.False(crawler.IsCrippled);
	}

	[Fact]
	public void StunBeginsAndEndsWithItsTriggers()
	{
		AvatarZombie01Controller z = zombie(out Animator anim, out EntityAlive entity);
		// EndStunTrigger is set beforehand so the check shows that BeginStun clears it.
		anim.SetTrigger("EndStunTrigger");
		z.BeginStun(EnumEntityStunType.Prone, EnumBodyPartHit.Head, Utils.EnumHitDirection.Back, true, 0.25f);
		Assert.True(anim.GetBool("BeginStunTrigger"));
		Assert.False(anim.GetBool("EndStunTrigger"));
		Assert.Equal((int)EnumEntityStunType.Prone, anim.GetInteger("StunType"));
		Assert.Equal((int)Utils.EnumHitDirection.Back, anim.GetInteger("HitDirection"));
		z.EndStun();
		Assert.True(anim.GetBool("EndStunTrigger"));
		Assert.False(anim.GetBool("isCritical"));
	}

	[Fact]
	public void SpecialAttackRageAndElectrocutionTimersCountDown()
	{
		AvatarZombie01Controller z = zombie(out Animator anim, out EntityAlive entity);
		// Special attack and rage still play at 0.25 seconds and have stopped by 0.35, while
		// electrocution outlasts them and ends within 3.35 seconds.
		z.StartAnimationSpecialAttack(true);
		z.StartAnimationRaging();
		z.StartAnimationElectrocuted();
		Assert.True(anim.GetBool("Rage"));
		TestScene.RunFor(0.25f);
		Assert.True(z.IsAnimationSpecialAttackPlaying() && z.IsAnimationRagingPlaying());
		TestScene.RunFor(0.1f);
		Assert.False(z.IsAnimationSpecialAttackPlaying() || z.IsAnimationRagingPlaying());
		Assert.True(z.IsAnimationElectrocutedPlaying());
		TestScene.RunFor(3f);
		Assert.False(z.IsAnimationElectrocutedPlaying());
	}

	[Fact]
	public void PainLayerIsMutedByStunAndWhileTheCrawlSettles()
	{
		AvatarZombie01Controller z = zombie(out Animator anim, out EntityAlive entity);
		Assert.Equal(1f, anim.GetLayerWeight(2));
		// Layer 2 starts at weight 1 and drops to 0 one frame after a stun is set.
		entity.bodyDamage.CurrentStun = EnumEntityStunType.Kneel;
		EngineLoop.RunFrame();
		Assert.Equal(0f, anim.GetLayerWeight(2));
		entity.bodyDamage.CurrentStun = EnumEntityStunType.None;

		// While layer 2 reports a Crawl state after the crawl starts its weight stays 0, and it is
		// back at 1 two frames after that state clears.
		anim.SetCurrentAnimatorStateInfo(2, new AnimatorStateInfo(0, Animator.StringToHash("Crawl")));
		EngineLoop.RunFrame();
		z.TurnIntoCrawler(false);
		EngineLoop.RunFrame();
		EngineLoop.RunFrame();
		Assert.Equal(0f, anim.GetLayerWeight(2));
		anim.SetCurrentAnimatorStateInfo(2, new AnimatorStateInfo(0, 0));
		EngineLoop.RunFrame();
		EngineLoop.RunFrame();
		Assert.Equal(1f, anim.GetLayerWeight(2));
	}

	[Fact]
	public void UmaModelFallsBackFromFirstPersonAndCollapsesLimbs()
	{
		TestScene.Reset();
		AvatarZombieUMAController z = Scene.CreateZombie<AvatarZombieUMAController>();
		// These flags give IsFPV true and IsMale false, and the Position child serves as the mesh
		// transform.
		z.SwitchModelAndView("zombie01", true, false);
		Animator anim = z.GetComponentInChildren<Animator>();
		Assert.True(anim.GetBool("IsFPV"));
		Assert.False(anim.GetBool("IsMale"));
		Assert.Same(z.transform.FindInChilds("Position"), z.GetMeshTransform());

		Transform leg = z.transform.FindInChilds("LeftUpLeg");
		// One frame after removal the leg has no Collider, Rigidbody or CharacterJoint, and its
		// last child is the gore.
		z.RemoveLimb(EnumBodyPartHit.LeftUpperLeg, false);
		EngineLoop.RunFrame();
		Assert.Null(leg.GetComponent<Collider>());
		Assert.Null(leg.GetComponent<Rigidbody>());
		Assert.Null(leg.GetComponent<CharacterJoint>());
		Assert.Equal("UpperLegGore", leg.GetChild(leg.childCount - 1).name);
	}
}
