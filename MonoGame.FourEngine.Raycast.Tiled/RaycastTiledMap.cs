/*
 * Builds a raycast map from a Tiled map file and registers its entities with a scene. Entities on
 * map layer 0 are sorted into tile entities, grouped by their own layer number, a camera, raycast
 * objects and everything else. The tile groups are ordered by layer number: the lowest becomes the
 * floor and the rest become wall layers, each an integer grid of frame index plus one. The camera
 * and objects that implement INeedMap receive this map, and their pixel positions are converted to
 * tile units. Loading finishes before the constructor adds anything to the scene.
 */
using System.Linq;
using MonoGame.FourEngine.Entities;
using MonoGame.FourEngine.Resources;
using MonoGame.FourEngine.Tiled;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace MonoGame.FourEngine.Raycast.Tiled
{
    public class RaycastTiledMap : RaycastMap
    {
        public IRaycastCamera Camera { get; private set; }
        public List<IRaycastObject> Objects { get; private set; } = new List<IRaycastObject>();
        public List<Entity> OtherEntites { get; private set; } = new List<Entity>();
        /// <summary>
        /// Set by CreateLayer from the first sprite of each non-empty layer, so the last such layer
        /// decides the scale used for the camera and object positions.
        /// </summary>
        private Point _tileSize;
        public RaycastTiledMap(Scene scene, MapDefinition def) : this(scene, def.FileName) { }

        public RaycastTiledMap(Scene scene, string fileName)
        {
            LoadMap(fileName);
            Entity entity;
            // The camera is added only if it is also an Entity; implementing IRaycastCamera alone
            // is not enough.
            if ((entity = Camera as Entity) != null) scene.AddEntity(entity);
            foreach (var item in Objects)if ((entity = item as Entity) != null) scene.AddEntity(entity);
            foreach (var item in OtherEntites) scene.AddEntity(item);
        }


        private void LoadMap(string fileName, bool hasFloor = true)
        {
            // Only entities from map layer 0 are read; tile entities carry their own Layer value,
            // which decides their grouping.
            var map = new Map(fileName); int mapLayer = 0;
            //ex: layer,entities
            var tileLayers = new Dictionary<int, List<TiledEntity>>();
            foreach (var rawEntity in map.GetEntities(mapLayer))
            {
                if (rawEntity != null)
                {
                    TiledEntity tiledEntity;
                    IRaycastCamera rayCastCamera;
                    IRaycastObject rayCastObject;
                    if ((tiledEntity = rawEntity as TiledEntity) != null) // is a tiled entity
                        AddTiledEntity(tileLayers, tiledEntity);
                    else if ((rayCastCamera = rawEntity as IRaycastCamera) != null)// is the camera
                    {
                        // If several cameras appear, each one is given the map, but only the last
                        // one is kept.
                        AddMap(rayCastCamera);
                        Camera = rayCastCamera;
                    }
                    else if ((rayCastObject = rawEntity as IRaycastObject) != null)// is npc?
                    {
                        AddMap(rayCastObject);
                        Objects.Add(rayCastObject);
                    }
                    else OtherEntites.Add(rawEntity);
                }
                else OtherEntites.Add(rawEntity);
            }
            Layers = new List<RaycastLayer>(tileLayers.Count);

            var orderedLayers = tileLayers.OrderBy(x => x.Key).Select(x => x.Value).ToArray();
            var allEntities = tileLayers.SelectMany(x => x.Value).ToList();
            // Size in tiles is the largest tile index plus one, e.g. 32-pixel tiles with a largest
            // X of 288 give 288/32+1 = 10 columns. With no tile entities, Max throws before the
            // floor check is reached.
            var mapSize = new Point(allEntities.Max(x => x.Position.X / x.Width) + 1,
                    allEntities.Max(x => x.Position.Y / x.Height) + 1);

            for (int i = 0; i < orderedLayers.Length; i++)
            {
                // With hasFloor set, only the lowest-numbered layer becomes the floor.
                if (i == 0 & hasFloor)
                    Floor = CreateLayer(orderedLayers[i], mapSize);
                else Layers.Add(CreateLayer(orderedLayers[i], mapSize));
            }
            if (Floor == null) throw new ArgumentException("Map has no floor! Consider setting hasFloor to false.");
            if (!Layers.Any()) throw new ArgumentException("Map has no layers! Please add a layer to the map.");
            if (Camera == null) throw new ArgumentException("Map has no camera! Please add IRaycastCamera to the map.");
            // Converts pixels to tile units, e.g. a camera at (96,64) with 32x32 tiles ends at
            // (3,2).
            Camera.Position /= _tileSize.ToVector2();
            foreach (var obj in Objects) obj.Position /= _tileSize.ToVector2();
        }

        private static void AddTiledEntity(Dictionary<int, List<TiledEntity>> tileLayers, TiledEntity tiledEntity)
        {
            int layer = tiledEntity.Layer;
            if (!tileLayers.ContainsKey(layer)) tileLayers.Add(layer, new List<TiledEntity>());
            tileLayers[layer].Add(tiledEntity);
        }

        private RaycastLayer CreateLayer(List<TiledEntity> entities, Point mapSize)
        {
            Sprite tileSet = null;
            if (entities.Any())
            {
                tileSet = entities.First().SpriteComponent.Sprite;
                _tileSize = tileSet.Size;
            }
            // Dividing the position by the sprite size gives the grid cell, e.g. (64,32) with
            // 32x32 sprites is cell (2,1).
            var entityDetails = entities.Select(x => new { Position = x.Position / x.SpriteComponent.Sprite.Size, x.Frame }).ToList();
            int[,] entIds = new int[mapSize.X, mapSize.Y];//Default value is 0 (no wall)
            foreach (var ent in entityDetails)//x,y = id + 1
            {
                // Tilesets must be a single row of frames.
                if (ent.Frame.Y != 0) throw new NotImplementedException("Sorry, only 1 dimensional tilemaps yet");
                // Frame index plus one, so frame 0 is stored as 1 and 0 still means an empty cell.
                entIds[ent.Position.X, ent.Position.Y] = ent.Frame.X + 1;
            }
            return new RaycastLayer(entIds, tileSet);
        }
        /// <summary>
        /// Objects that do not implement INeedMap are left unchanged.
        /// </summary>
        private void AddMap(object obj) { var mapUser = obj as INeedMap; if (mapUser != null) mapUser.Map = this; }
    }

    /// <summary>
    /// Set-only, so the map can hand itself to entities without exposing a getter.
    /// </summary>
    public interface INeedMap { IRaycastMap Map { set; } }
}
