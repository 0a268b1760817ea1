/*
 * Tests the raycast renderer by sampling the rendered scene's off-screen GameSurface. Wall layers
 * stack above one another, the floor is shaded, and a nearer sprite covers a farther one. A camera
 * moved by an update that had no draw after it is cast at the next draw. RaycastComponent refuses
 * a non-square wall or floor texture. The view entity builds its component on attach and disposes
 * of it on detach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Raycast;
using MonoGame.FourEngine.Resources;
using Raycast.Win32.Entities;
using Xunit;
using static Raycast.Tests.TestGame;

namespace Raycast.Tests
{
    public class RaycastTests
    {
        /// <summary>
        /// Reads from the GameSurface of the window scene, where the 3D view is drawn, rather than
        /// from the window itself.
        /// </summary>
        private static Color ViewPixel(int x, int y)
        {
            return Pixel(x, y, TestGame.Scene.GameSurface);
        }

        [Fact]
        public void TheFloorEachWallLayerStackedAboveTheLastAndTheSpritesByDistanceAreDrawnShaded()
        {
            Run(() =>
            {
                var scene = Restart();
                Hold(1);

                // Straight ahead, the border 11.5 tiles away carries both wall layers, 52 pixels each, shaded.
                var shadedWall = new Color(100, 100, 100);
                // Row 218 lies above the upper layer and stays transparent. Rows 226 to 324 span
                // both layers and all read the same grey.
                Assert.Equal(Color.Transparent, ViewPixel(400, 218));
                Assert.Equal(shadedWall, ViewPixel(400, 226));
                Assert.Equal(shadedWall, ViewPixel(400, 300));
                Assert.Equal(shadedWall, ViewPixel(400, 324));
                // The floor at the bottom left is checked by range, not by exact colour.
                Assert.InRange(ViewPixel(20, 590).R, 0x60, 0x6b);
                Assert.InRange(ViewPixel(20, 590).B, 0x3e, 0x45);

                // A skull nine tiles ahead, in front of the border, shows its colour at the centre
                // of the view.
                scene.AddEntity(new Skull { Position = new Vector2(12.5f, 7.5f) });
                Hold(1);
                Assert.InRange(ViewPixel(400, 268).R, 0xa0, 0xc0);

                scene.AddEntity(new Skull { Position = new Vector2(6.5f, 7.5f) });
                Hold(1);
                // A nearer skull at x 6.5 now covers the far one at the same pixel with its exact
                // colour.
                Assert.Equal(new Color(0xe0, 0xd0, 0xb0), ViewPixel(400, 268));
            });
        }

        [Fact]
        public void ACameraMovedByAnUpdateThatCouldNotCastIsCastAfterTheNextDraw()
        {
            Run(() =>
            {
                var player = Restart().Player;
                Hold(1);

                // Two updates before a draw, as a slow frame runs them; the camera moves between them.
                FourEngineGame.Current.Surface.Scene.OnUpdate(Input(new Keys[0]));
                player.Position = new Vector2(13.5f, 7.5f);
                Hold(2);

                // 1.5 tiles from the border, its stacked wall layers reach far above the horizon.
                Assert.NotEqual(Color.Transparent, ViewPixel(400, 60));
            });
        }

        [Fact]
        public void NonSquareWallOrFloorTexturesAreRefused()
        {
            Run(() =>
            {
                // A 64×64 tile is square; the 64×32 one is not.
                var square = new RaycastLayer(new int[1, 1], new Sprite(new SpriteDefinition { FileName = "Walls.png", Size = new Point(64) }));
                var flat = new RaycastLayer(new int[1, 1], new Sprite(new SpriteDefinition { FileName = "Walls.png", Size = new Point(64, 32) }));
                var camera = Rendered.Player;

                // Both orders throw: a non-square floor, then a non-square wall layer.
                Assert.Throws<ArgumentException>(() => new RaycastComponent(new LayerMap(square, flat), new Scene(), camera, new Point(80, 60)));
                Assert.Throws<ArgumentException>(() => new RaycastComponent(new LayerMap(flat, square), new Scene(), camera, new Point(80, 60)));
            });
        }

        [Fact]
        public void TheViewMakesOneComponentOnAttachAndDisposesItOnDetach()
        {
            Run(() =>
            {
                var scene = Restart();
                var view = scene.View;
                var first = view.Component;
                Assert.Same(first, view.Components.Single());

                // Removing the view from the scene empties its components.
                scene.RemoveEntity(view);
                Assert.Empty(view.Components);
                // Reflection reads the private Batch field of the old component; detaching has set
                // it to null.
                Assert.Null(typeof(RaycastComponent).GetField("Batch", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(first));

                scene.AddEntity(view);
                // Re-adding the view builds a new component rather than reusing the disposed one.
                Assert.NotSame(first, Assert.Single(view.Components));
            });
        }

        /// <summary>
        /// Builds a map from one floor layer and one wall layer, so the component's constructor can
        /// be fed chosen textures.
        /// </summary>
        private class LayerMap : RaycastMap
        {
            public LayerMap(RaycastLayer floor, RaycastLayer wall)
            {
                Floor = floor;
                Layers = new List<RaycastLayer> { wall };
            }
        }
    }
}
