/*
 * Drives the game camera through one new game, each step starting from where the previous one left
 * the camera: holding W moves it, E turns it, R and F zoom it, a person picked in the activity
 * panel draws it to them, the camera button follows them until Escape, and Tab toggles primal
 * vision. Because the steps share one camera and one game, their order matters. hold presses a key
 * for a number of frames, then runs 30 more after release so every reading comes after the key is
 * up.
 */
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game camera, as the player drives it with the keys and the panels.
	public class CameraTests
	{
		internal static void hold(KeyCode key, int frames)
		{
			Engine.keyDown(key);
			GameRun.frames(frames);
			Engine.keyUp(key);
			GameRun.frames(30);
		}

		[Fact]
		public void KeysMoveTurnAndZoomThePanelsFocusAndFollow()
		{
			GameRun.start();
			GameRun.newGame();
			GameCamera camera = GameCamera.CurrentInstance;
			Vector3 start = camera.getPosition();
			Vector3 forward = camera.getFlatDirection();

			hold(KeyCode.W, 20);
			// Only the part of the move along the starting flat direction counts, so sideways
			// drift adds nothing; for example, 15 units straight ahead gives 15.
			Assert.True(Vector3.Dot(camera.getPosition() - start, forward) > 10, "moved " + (camera.getPosition() - start));
			float yaw = camera.getRotation().eulerAngles.y;
			hold(KeyCode.E, 20);
			// Rebuilding both rotations from their y angles alone ignores any pitch change, and
			// Quaternion.Angle handles the wrap, so 355 to 5 degrees counts as 10.
			Assert.True(Quaternion.Angle(Quaternion.Euler(0, yaw, 0), Quaternion.Euler(0, camera.getRotation().eulerAngles.y, 0)) > 10, "turned to " + camera.getRotation().eulerAngles);
			hold(KeyCode.R, 20);
			// Twenty frames of R must end exactly at the minimum height, so the zoom stops there.
			Assert.Equal(CameraModeInteractive.MinHeight, camera.getCurrentHeight());
			hold(KeyCode.F, 10);
			Assert.InRange(camera.getCurrentHeight(), CameraModeInteractive.MinHeight + 1, CameraModeInteractive.MaxHeight);

			// a person picked in the activity panel: the camera glides to them
			GameRun.key(KeyCode.Alpha6);
			GameRun.click("icon_primitive_human_adult_female");
			Human human = (Human)Selection.CurrentInstance.getEntity(0);
			GameRun.frames(100);
			Vector3 offset = human.getPosition() - camera.getPosition();
			// Only the horizontal distance is checked, so the camera's height is left out.
			Assert.InRange(new Vector2(offset.x, offset.z).magnitude, 20, 40);
			// A positive dot product puts the person in front of the camera.
			Assert.True(Vector3.Dot(offset, camera.getDirection()) > 0, "the person is behind the camera");

			// the selection's camera button follows the person, with the interface hidden, until Escape
			GameRun.click("icon_camera");
			GameRun.until(() => !camera.isTransitioning(), 100, "follow mode");
			Assert.False(camera.isInteractive());
			Assert.False(GameRun.shows("icon_build"), GameRun.screen());
			// Following keeps the camera within 1 to 15 units of the person, closer than the 20 to
			// 40 units of the focus.
			Assert.InRange((camera.getPosition() - human.getPosition()).magnitude, 1, 15);
			GameRun.key(KeyCode.Escape);
			GameRun.until(() => camera.isInteractive() && GameRun.shows("icon_build"), 100, "back to the interactive camera");

			// primal vision: the world stops while it is on
			GameRun.key(KeyCode.Tab);
			GameRun.frames(100);
			Assert.True(PrimalVisionManager.CurrentInstance.isEnabled());
			Assert.NotNull(GameObject.Find("Primal Vision"));
			double time = EventManager.CurrentInstance.getGameTimeElapsed();
			GameRun.frames(50);
			// The same game time 50 frames later shows that the world is stopped.
			Assert.Equal(time, EventManager.CurrentInstance.getGameTimeElapsed());
			GameRun.key(KeyCode.Tab);
			GameRun.frames(100);
			Assert.Null(GameObject.Find("Primal Vision"));
			Assert.True(EventManager.CurrentInstance.getGameTimeElapsed() > time);
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}
	}
}
