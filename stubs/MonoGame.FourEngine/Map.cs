// Stand-in for the maker's MonoGame.FourEngine engine, which is not available: a reader of Tiled maps (TMX with
// CSV layer data).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using MonoGame.FourEngine.Entities;
using MonoGame.FourEngine.Interfaces;
using MonoGame.FourEngine.Pooling;
using MonoGame.FourEngine.Resources;

namespace MonoGame.FourEngine.Tiled
{
    public class Map
    {
        private readonly XElement _map;

        public Map(string fileName)
        {
            _map = XDocument.Load(ContentCache.PathOf(fileName)).Root;
        }

        /// <summary>
        /// A TiledEntity for every non-empty cell of every tile layer, its Layer counted from firstLayer in file
        /// order, then a new entity for every object, of the class named by its type.
        /// </summary>
        public IEnumerable<Entity> GetEntities(int firstLayer)
        {
            int width = (int)_map.Attribute("width");
            var tileSize = new Point((int)_map.Attribute("tilewidth"), (int)_map.Attribute("tileheight"));
            var tileSets = _map.Elements("tileset").Select(x => new
            {
                FirstId = (int)x.Attribute("firstgid"),
                Columns = (int)x.Attribute("columns"),
                Definition = new SpriteDefinition
                {
                    FileName = (string)x.Element("image").Attribute("source"),
                    Size = new Point((int)x.Attribute("tilewidth"), (int)x.Attribute("tileheight"))
                }
            }).OrderBy(x => x.FirstId).ToList();

            int layer = firstLayer;

            foreach (var tileLayer in _map.Elements("layer"))
            {
                var ids = tileLayer.Element("data").Value.Split(',').Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();

                for (int i = 0; i < ids.Length; i++)
                {
                    if (ids[i] == 0)
                    {
                        continue;
                    }

                    var tileSet = tileSets.Last(x => x.FirstId <= ids[i]);
                    int id = ids[i] - tileSet.FirstId;

                    yield return new TiledEntity(tileSet.Definition, new Point(i % width, i / width) * tileSize, new Point(id % tileSet.Columns, id / tileSet.Columns), layer);
                }

                layer++;
            }

            foreach (var item in _map.Elements("objectgroup").Elements("object"))
            {
                var entity = (Entity)Activator.CreateInstance(EntityType((string)item.Attribute("type")));

                if (entity is IHaveSizeAndPosition placed)
                {
                    placed.Position = new Point((int)(float)item.Attribute("x"), (int)(float)item.Attribute("y"));
                    placed.Width = (int)((float?)item.Attribute("width") ?? 0);
                    placed.Height = (int)((float?)item.Attribute("height") ?? 0);
                }

                foreach (var property in item.Elements("properties").Elements("property"))
                {
                    var info = entity.GetType().GetProperty((string)property.Attribute("name"));
                    var value = (string)property.Attribute("value");

                    info.SetValue(entity, info.PropertyType.IsEnum ? Enum.Parse(info.PropertyType, value) : Convert.ChangeType(value, info.PropertyType, CultureInfo.InvariantCulture));
                }

                yield return entity;
            }
        }

        /// <summary>
        /// The entity class of that name, in the engine or in an assembly built on it.
        /// </summary>
        private static Type EntityType(string name)
        {
            var engine = typeof(Entity).Assembly;

            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(x => x == engine || x.GetReferencedAssemblies().Any(y => y.Name == engine.GetName().Name))
                .SelectMany(x => x.GetTypes())
                .First(x => x.Name == name && x.IsSubclassOf(typeof(Entity)));
        }
    }
}
