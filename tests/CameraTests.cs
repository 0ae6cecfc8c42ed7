using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

// CameraControllerNew in the host's scene, driven by frames and keys.
public class CameraTests : GameTest {
	static Vector3 Cam { get { return GameScene.cam.transform.position; } }

	[Fact]
	public void FollowsTheHeroInsideTheSectionBorders() {
		Engine.Load(GameScene.Build);
		FlowTests.ToPlay();
		Input.Press(KeyCode.D);
		Until(() => GameScene.hero.transform.position.x > 2000, 5);
		// Behind him by the catch-up of its easing; his offset (0, 200) is held above the down border.
		Assert.InRange(GameScene.hero.transform.position.x - Cam.x, 1f, 100f);
		Assert.Equal(240f, Cam.y, 1);
		Tap(KeyCode.J);
		Until(() => Cam.y > 300, 1);
		// Right border at 5000: the centre stops half a screen (960) before it.
		Until(() => GameScene.hero.transform.position.x > 4300, 5);
		Assert.Equal(4040f, Cam.x, 1);
	}

	[Fact]
	public void MaskFadesCallBackAtTheirEndAndAFadeOutHidesIt() {
		Engine.Load(GameScene.Build);
		Until(() => GameScene.title.logo.color.a >= 1, 12);
		Engine.Run(0.1f);
		SpriteRenderer mask = GameScene.cam.mask;
		Tap(KeyCode.J);
		float start = Time.time;
		// The title's white mask fades in from clear over 10 s; its callback pushes the first section.
		Assert.True(mask.enabled);
		Assert.InRange(mask.color.a, 0.001f, 0.01f);
		Until(() => GameScene.logic.currGameSection == GameScene.firstSection, 10.1f);
		Assert.InRange(Time.time - start, 9.95f, 10.05f);
		Assert.Equal(Color.white, mask.color);
		// Then it fades out over 10 s: hidden at its end, its callback puts the black back.
		Until(() => !mask.enabled, 10.1f);
		Assert.InRange(Time.time - start, 19.95f, 20.05f);
		Assert.Equal(Color.black, mask.color);
	}

	[Fact]
	public void TitlePutsTheCameraOnItsAnchorWithItsOwnEffects() {
		Engine.Load(GameScene.Build);
		Engine.Run(3f);
		Assert.Equal(new Vector3(0, 5000, -10), Cam);
		Assert.Equal(0.1f, GameScene.cam.GetComponent<BloomOptimized>().intensity);
		VignetteAndChromaticAberration vignette = GameScene.cam.GetComponent<VignetteAndChromaticAberration>();
		Assert.Equal(0f, vignette.intensity);
		Until(() => GameScene.title.logo.color.a >= 1, 9);
		Engine.Run(0.1f);
		Tap(KeyCode.J);
		Assert.Equal(0.5f, GameScene.cam.GetComponent<BloomOptimized>().intensity);
		Engine.Run(8f);
		Assert.Equal(3f, vignette.intensity);
		Assert.False(vignette.enabled);
		Assert.Equal(new Vector3(0, 5000, -10), Cam);
		Until(() => GameScene.logic.currGameSection == GameScene.firstSection, 2.1f);
		Assert.True(vignette.enabled);
	}
}
