/*
 * Checks the blinking light's timing and its reset. After a scene reset and a new light, the
 * LightLOD's bSwitchedOn is expected to flip every half second, and to be on and stay on once the
 * Blinking component is disabled or killed.
 */
using Xunit;

public class BlinkingTests
{
	[Fact]
	public void StateRateTwoBlinksHalfASecondEachWay()
	{
		TestScene.Reset();
		Blinking light = Scene.CreateLight();
		LightLOD lod = light.GetComponent<LightLOD>();
		Assert.False(lod.bSwitchedOn);
		// 0.45 s and then 0.1 s bracket the switch at 0.5 s, so a flip that comes a little early
		// or a little late fails one of the two asserts.
		TestScene.RunFor(0.45f);
		Assert.False(lod.bSwitchedOn);
		TestScene.RunFor(0.1f);
		Assert.True(lod.bSwitchedOn);
		TestScene.RunFor(0.4f);
		Assert.True(lod.bSwitchedOn);
		TestScene.RunFor(0.1f);
		Assert.False(lod.bSwitchedOn);
	}

	[Fact]
	public void DisablingAndKillingRestoreTheStartStateAndStopBlinking()
	{
		TestScene.Reset();
		Blinking light = Scene.CreateLight();
		LightLOD lod = light.GetComponent<LightLOD>();
		light.enabled = false;
		Assert.True(lod.bSwitchedOn);
		TestScene.RunFor(2f);
		Assert.True(lod.bSwitchedOn);

		light.enabled = true;
		TestScene.RunFor(0.55f);
		Assert.False(lod.bSwitchedOn);
		light.Kill();
		Assert.True(lod.bSwitchedOn);
		TestScene.RunFor(2f);
		Assert.True(lod.bSwitchedOn);
	}
}
