/*
 * A map door that acts only through Open. While the door is attached to a RenderedScene, Open
 * plays the opening sound and raises the tile value at the door's cell in the map's first layer by
 * one. It then tells the view component which cell is opening and removes the door entity from the
 * scene. While detached, Open returns without doing anything.
 */
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Framework;
using MonoGame.FourEngine.Interfaces;
using MonoGame.FourEngine.Raycast;
using Raycast.Win32.Scenes;

namespace Raycast.Win32.Entities
{
    public class Door : RaycastObject, IRaycastObject, IHaveSizeAndPosition, IHaveReadOnlySizeAndPosition
    {
        private RenderedScene _scene;
        private SfxComponent _sfx;

        public Door()
        {
            // The sound component is kept in a field so that Open can play it.
            this.Components.Add(this._sfx = new SfxComponent(Resources.Sfx.DoorOpen));
        }

        public void Open()
        {
            if (this._scene == null)
            {
                return;
            }

            this._sfx.Play();

            // Truncates the position to the tile coordinates that index the layer data.
            var position = this.Position.ToPoint();
            this._scene.View.Map.Layers[0].Data[position.X, position.Y]++;
            this._scene.View.Component.OpeningDoor = position;
            this._scene.RemoveEntity(this);
        }

        public override void OnAttach(Scene scene)
        {
            this._scene = scene as RenderedScene;
        }

        public override void OnDetach(Scene scene)
        {
            this._scene = null;
        }

        Point IHaveSizeAndPosition.Position
        {
            get => this.Position.ToPoint();
            set => this.Position = value.ToVector2();
        }

        /// <summary>
        /// These are plain stored values and are not derived from the sprite.
        /// </summary>
        int IHaveSizeAndPosition.Width { get; set; }
        int IHaveSizeAndPosition.Height { get; set; }

        Point IHaveReadOnlySizeAndPosition.Position => ((IHaveSizeAndPosition) this).Position;
        int IHaveReadOnlySizeAndPosition.Width => ((IHaveSizeAndPosition) this).Width;
        int IHaveReadOnlySizeAndPosition.Height => ((IHaveSizeAndPosition) this).Height;
    }
}
