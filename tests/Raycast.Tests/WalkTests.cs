/*
 * Each test runs inside Run and starts from Restart, so every assertion begins from the same fresh
 * scene and player. The tests then advance the game with Hold or Frame and check the player's
 * position, heading and turn speed, the view transformation, and how far the sky has scrolled.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Components;
using Raycast.Win32.Entities;
using Xunit;
using static Raycast.Tests.TestGame;

namespace Raycast.Tests
{
    public class WalkTests
    {
        [Fact]
        public void KeysWalkAndStrafeAndWallsStopThePlayer()
        {
            Run(() =>
            {
                var player = Restart().Player;

                Hold(1, Keys.W);
                Hold(1, Keys.Up);
                // Facing +X, W and Up each move forward 0.24, so two frames take X from 3.5 to
                // 3.98.
                Assert.Equal(new Vector2(3.98f, 7.5f), player.Position);

                Hold(1, Keys.S);
                Hold(1, Keys.D);
                // S takes back one step to 3.74, and D strafes 0.24 toward -Y, to 7.26.
                Assert.Equal(new Vector2(3.74f, 7.26f), player.Position);

                Hold(1, Keys.A);
                Hold(1, Keys.Down);
                // A and Down cancel the strafe and the remaining forward step, which returns the
                // player to the starting point.
                Assert.Equal(new Vector2(3.5f, 7.5f), player.Position);

                // The border wall fills column 0: the player's edge, 0.4 from its centre, stops short of it.
                Hold(20, Keys.S);
                Assert.Equal(1.58f, player.Position.X, 3);
            });
        }

        [Fact]
        public void KeysAndSticksTurnTheViewWhichTiltsWithTheTurnAndSwaysWithSpeed()
        {
            Run(() =>
            {
                var scene = Restart();
                var player = scene.Player;

                Hold(3, Keys.Left);
                Assert.True(player.Direction.Y > 0);
                Assert.True(player.RotationSpeed > 0);

                var view = new SpriteDrawEventArgs();
                // The surface's single transformation writes the camera tilt into a blank
                // draw-args object, so a left turn shows up as a positive rotation.
                TestGame.Scene.GameSurface.Transformations.Single()(view);
                Assert.True(view.Rotation > 0);

                Hold(10, Keys.Right);
                Assert.True(player.RotationSpeed < 0);

                var stick = new GamePadState(new GamePadThumbSticks(new Vector2(0, 1), new Vector2(1, 0)), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
                var direction = player.Direction;
                var position = player.Position;
                Frame(Input(new Keys[0], gamePad: stick, previousGamePad: stick));
                // Full left-stick Y moves the player exactly MaxMoveSpeed along the old heading in
                // one frame, and right-stick X turns the view.
                Assert.Equal(position + direction * Player.MaxMoveSpeed, player.Position);
                Assert.NotEqual(direction, player.Direction);

                view = new SpriteDrawEventArgs();
                TestGame.Scene.GameSurface.Transformations.Single()(view);
                // Moving at speed sways the view down by more than 50 pixels.
                Assert.True(view.DestinationRectangle.Y < -50);
            });
        }

        [Fact]
        public void SkiesFollowTheCameraHeading()
        {
            Run(() =>
            {
                var scene = Restart();
                var plane = new PlaneSkyBox2D(scene.Player, "Sky.png", new Point(2048, 512));
                scene.AddEntity(plane);

                Hold(1);
                var copies = plane.Components.OfType<SpriteComponent>().ToArray();
                // Facing +X, half a turn from -X, where the sky starts.
                Assert.Equal(new Point(1024, 0), copies[0].Position);
                // The second copy sits one 2048-pixel width behind the first, so the two copies
                // tile.
                Assert.Equal(new Point(-1024, 0), copies[1].Position);

                var sky = TestGame.Scene.SkyBox.Components.Single();
                // Reflection reads the private _percent field of the nested sky component. It is
                // 0.5 here, half a turn.
                var percent = typeof(PlaneSkyBox2D).Assembly.GetType("Raycast.Win32.Entities.SegmentedSkyBox2D+SkyBox2DComponent").GetField("_percent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Assert.Equal(0.5f, (float)percent.GetValue(sky));

                Hold(5, Keys.Left);
                Assert.True(copies[0].Position.X > 1024);
                // As the sky scrolls, the two copies stay one width apart.
                Assert.Equal(copies[0].Position.X - 2048, copies[1].Position.X);
                Assert.True((float)percent.GetValue(sky) > 0.5f);
            });
        }
    }
}
