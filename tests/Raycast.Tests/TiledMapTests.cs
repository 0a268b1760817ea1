/*
 * Loads Tiled maps with RaycastTiledMap and checks the result. The checks cover the floor and wall
 * grids and their tile sets, the player camera's position and direction, and objects placed at
 * cell centres and added to the scene after the camera. An object implementing INeedMap is handed
 * the map. A map lacking a wall layer, a camera or any tile layer is refused.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Raycast;
using MonoGame.FourEngine.Raycast.Tiled;
using MonoGame.FourEngine.Resources;
using Raycast.Win32.Entities;
using Xunit;
using static Raycast.Tests.TestGame;

namespace Raycast.Tests
{
    public class TiledMapTests
    {
        [Fact]
        public void TheFloorWallLayersCameraAndObjectsComeFromTheMapInTiles()
        {
            Run(() =>
            {
                // A bare Scene holds nothing before the map loads, so its entities are exactly
                // what the map adds.
                var scene = new Scene();
                var map = new RaycastTiledMap(scene, "Demo.tmx");

                // The grid is 16 cells by 12. Data is indexed [x, y], with the first index
                // reaching 15.
                Assert.Equal(new[] { 16, 12 }, new[] { map.Floor.Data.GetLength(0), map.Floor.Data.GetLength(1) });
                Assert.All(map.Floor.Data.Cast<int>(), x => Assert.Equal(1, x));
                // The floor tile set is 64 pixels wide; both wall tile sets are 192.
                Assert.Equal(new[] { 64, 192, 192 }, new[] { map.Floor, map.Layers[0], map.Layers[1] }.Select(x => x.TileSet.Texture.Width));
                // In layer 0, the border holds 1 at (0, 0), open ground holds 0 at (1, 1), and the
                // door cell (10, 5) holds 2.
                Assert.Equal(new[] { 1, 0, 2 }, new[] { map.Layers[0].Data[0, 0], map.Layers[0].Data[1, 1], map.Layers[0].Data[10, 5] });
                // Layer 1 has a tile at (15, 7), on the east border straight ahead of the player,
                // and none at (15, 6).
                Assert.Equal(new[] { 1, 0 }, new[] { map.Layers[1].Data[15, 7], map.Layers[1].Data[15, 6] });

                var player = Assert.IsType<Player>(map.Camera);
                Assert.Equal(new Vector2(3.5f, 7.5f), player.Position);
                Assert.Equal(new Vector2(1, 0), player.Direction);
                // The half-tile offsets put each object at the centre of its cell, in the order
                // the objects are listed.
                Assert.Equal(new[] { new Vector2(10.5f, 5.5f), new Vector2(13.5f, 9.5f), new Vector2(1.5f, 1.5f) }, map.Objects.Select(x => x.Position));
                // The scene receives the camera first, then the objects in order.
                Assert.Equal(new Entity[] { player }.Concat(map.Objects.Cast<Entity>()), scene.Entities);
            });
        }

        [Fact]
        public void AMapFromADefinitionHandsItselfToTheObjectsThatNeedIt()
        {
            Run(() =>
            {
                var map = new RaycastTiledMap(new Scene(), new MapDefinition { FileName = "Small.tmx" });

                // The object that implements INeedMap receives this very map instance.
                Assert.Same(map, map.Objects.OfType<MapUser>().Single().Map);
                Assert.Equal(new Vector2(1.5f, 1.5f), map.Camera.Position);
            });
        }

        [Fact]
        public void AMapWithNoWallLayerOrNoCameraIsRefused()
        {
            Run(() =>
            {
                // A missing wall layer or a missing camera throws ArgumentException. A missing
                // tile layer throws a different exception type.
                Assert.Throws<ArgumentException>(() => new RaycastTiledMap(new Scene(), "NoWalls.tmx"));
                Assert.Throws<ArgumentException>(() => new RaycastTiledMap(new Scene(), "NoCamera.tmx"));
                // With no tile layer at all, the grid size has no tile to come from.
                Assert.Throws<InvalidOperationException>(() => new RaycastTiledMap(new Scene(), "NoLayers.tmx"));
            });
        }

        /// <summary>
        /// A map object that asks for its map through INeedMap, used by Small.tmx.
        /// </summary>
        public class MapUser : RaycastObject, INeedMap
        {
            public IRaycastMap Map { get; set; }
        }
    }
}
