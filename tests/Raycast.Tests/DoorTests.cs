/*
 * Drives the demo map's only door through real input frames and checks three views of it at each
 * step: cell (10, 5) of the first wall layer, the door entity and its sound, and the pathfinding
 * service. Pressing E out of reach does nothing. Pressing E next to the door starts the opening. A
 * fixed number of frames later the cell is cleared, and the player can walk through it.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Components;
using Raycast.Win32.Entities;
using Raycast.Win32.Services;
using Xunit;
using static Raycast.Tests.TestGame;

namespace Raycast.Tests
{
    public class DoorTests
    {
        [Fact]
        public void EWithinReachSlidesTheDoorOpenThenClearsItsCellSoThePlayerWalksThrough()
        {
            Run(() =>
            {
                // Restart builds a fresh scene, so the door is present and its cell holds 2
                // whatever earlier tests did.
                var scene = Restart();
                var door = scene.Entities.OfType<Door>().Single();
                var sound = door.Components.OfType<SfxComponent>().Single();
                var cells = scene.Map.Layers[0].Data;
                var pathfinding = ServiceLocator.LazyResolver<IPathfindingService>.Resolve();

                // From the start position (3.5, 7.5) the door is out of reach, so E leaves the
                // cell unchanged.
                Frame(Input(new[] { Keys.E }));
                Assert.Equal(2, cells[10, 5]);

                scene.Player.Position = new Vector2(9.5f, 5.5f);
                Frame(Input(new[] { Keys.E }));
                // Within reach, the cell turns to 3 at once and the door entity leaves the scene.
                // Pathfinding keeps the cell blocked until the opening ends.
                Assert.Equal(3, cells[10, 5]);
                Assert.Equal(SoundState.Playing, sound.State);
                Assert.DoesNotContain(door, scene.Entities);
                Assert.False(pathfinding.CanPassThrough(new Point(10, 5)));

                // Eleven more frames of 1/30 s each finish the opening. The cell then holds 0 and
                // pathfinding lets walkers through it.
                Hold(11);
                Assert.Equal(0, cells[10, 5]);
                Assert.True(pathfinding.CanPassThrough(new Point(10, 5)));

                // Ten frames of W carry the player from x 9.5 past x 11, which needs the cleared
                // door cell.
                Hold(10, Keys.W);
                Assert.True(scene.Player.Position.X > 11);
            });
        }
    }
}
