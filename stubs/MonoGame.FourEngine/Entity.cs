// Stand-in for the maker's MonoGame.FourEngine engine, which is not available: entities, components and scenes.
using System.Collections.Generic;
using System.Linq;
using MonoGame.FourEngine.Components;

namespace MonoGame.FourEngine
{
    public class Entity
    {
        public List<Component> Components { get; } = new List<Component>();

        public virtual void OnAttach(Scene scene)
        {
        }

        public virtual void OnDetach(Scene scene)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public abstract class Component
    {
        public virtual void OnUpdate(UpdateEventArgs args)
        {
        }

        public virtual void OnDraw(DrawEventArgs args)
        {
        }
    }

    public class Scene
    {
        private readonly List<Entity> _entities = new List<Entity>();

        /// <summary>
        /// A snapshot, so entities may be added or removed while it is looped over.
        /// </summary>
        public IReadOnlyList<Entity> Entities => _entities.ToArray();

        /// <summary>
        /// The surface showing this scene.
        /// </summary>
        public DrawingSurface DrawingSurface { get; internal set; }

        /// <summary>
        /// An entity already in the scene is not added twice.
        /// </summary>
        public void AddEntity(Entity entity)
        {
            if (_entities.Contains(entity))
            {
                return;
            }

            _entities.Add(entity);
            entity.OnAttach(this);
        }

        /// <summary>
        /// Detaches the entity without disposing it, so it can come back.
        /// </summary>
        public void RemoveEntity(Entity entity)
        {
            if (_entities.Remove(entity))
            {
                entity.OnDetach(this);
            }
        }

        public void RemoveAllEntities()
        {
            foreach (var entity in Entities)
            {
                RemoveEntity(entity);
            }
        }

        public virtual void OnUpdate(UpdateEventArgs args)
        {
            foreach (var entity in Entities)
            {
                foreach (var component in entity.Components.ToArray())
                {
                    component.OnUpdate(args);
                }
            }
        }

        /// <summary>
        /// Draws every component in insertion order, sprite components by Layer, higher on top.
        /// </summary>
        public virtual void OnDraw(DrawEventArgs args)
        {
            foreach (var component in Entities.SelectMany(x => x.Components).OrderBy(x => (x as SpriteComponent)?.Layer ?? 0))
            {
                component.OnDraw(args);
            }
        }
    }

    /// <summary>
    /// Start and End (exclusive) of a run of frames.
    /// </summary>
    public readonly struct Range
    {
        public Range(int start, int length)
        {
            Start = start;
            End = start + length;
        }

        public int Start { get; }

        public int End { get; }
    }
}

namespace MonoGame.FourEngine.Attributes
{
    /// <summary>
    /// Marks the scene that the game shows first.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class DefaultAttribute : System.Attribute
    {
    }

    /// <summary>
    /// Marks an interface that ServiceLocator.LazyResolver resolves to its implementing class.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Interface)]
    public class ServiceAttribute : System.Attribute
    {
    }
}

namespace MonoGame.FourEngine.Interfaces
{
    using Microsoft.Xna.Framework;

    public interface IHaveSizeAndPosition
    {
        Point Position { get; set; }

        int Width { get; set; }

        int Height { get; set; }
    }

    public interface IHaveReadOnlySizeAndPosition
    {
        Point Position { get; }

        int Width { get; }

        int Height { get; }
    }
}

namespace MonoGame.FourEngine.Extensions
{
    public static class EntityExtensions
    {
        /// <summary>
        /// The entities that are T; T may be an interface.
        /// </summary>
        public static IEnumerable<T> Filter<T>(this IEnumerable<Entity> entities)
        {
            return entities.OfType<T>();
        }
    }
}
