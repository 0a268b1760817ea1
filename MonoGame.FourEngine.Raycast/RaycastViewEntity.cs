/*
 * Wraps a raycast rendering component in an entity, building a fresh one from the stored map,
 * camera and resolution on every attach and disposing it on detach.
 */
using Microsoft.Xna.Framework;

namespace MonoGame.FourEngine.Raycast
{
    public class RaycastViewEntity : Entity
    {
        private RaycastComponent _component;

        public IRaycastMap Map { get; }
        public IRaycastCamera Camera { get; }
        public Point Resolution { get; }

        public RaycastViewEntity(IRaycastMap map, IRaycastCamera camera, Point resolution)
        {
            Map = map;
            Camera = camera;
            Resolution = resolution;
        }

        /// <summary>
        /// Override to supply a derived component; it is called on every attach.
        /// </summary>
        protected virtual RaycastComponent CreateComponent(IRaycastMap map, Scene scene, IRaycastCamera camera, Point resolution)
        {
            return new RaycastComponent(map, scene, camera, resolution);
        }

        public override void OnAttach(Scene scene)
        {
            base.OnAttach(scene);

            // Dispose any component left from an earlier attach and clear the list, so only the
            // new component remains.
            _component?.Dispose();
            Components.Clear();
            Components.Add(_component = CreateComponent(Map, scene, Camera, Resolution));
        }

        public override void OnDetach(Scene scene)
        {
            base.OnDetach(scene);

            _component?.Dispose();
            Components.Clear();
            // Clearing the field stops a later attach or detach from disposing it again.
            _component = null;
        }
    }
}
