/*
 * The scene marked Default hosts the game. It renders a RenderedScene into a DrawingSurface, shows
 * a sky box, a health label and a kill label around it, and tilts and shifts the surface with the
 * player's movement. Restart rebuilds all of this after clearing every message subscription, and
 * it runs both at construction and whenever a restart message arrives.
 */
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Attributes;
using MonoGame.FourEngine.Resources;
using Raycast.Win32.Entities;
using System;
using System.Globalization;

namespace Raycast.Win32.Scenes
{
    [Default]
    public class ScaleScene : Scene
    {
        private NumericLabel _healthLabel;

        private NumericLabel _scoreLabel;

        private TextLabel _text;

        public DrawingSurface GameSurface { get; private set; }

        public SegmentedSkyBox2D SkyBox
        {
            get;
            private set;
        }

        private RenderedScene _scene;

        public Player Player
        {
            get { return _scene.Player; }
        }

        private Vector2 _smoothedPlayerSpeed;

        public ScaleScene()
        {
            GameSurface = new DrawingSurface(RenderedScene.Size);
            // ScaleField is registered as a transformation of the surface and sets where and at
            // what angle the surface is drawn.
            GameSurface.Transformations.Add(ScaleField);

            Restart();
        }

        private void OnRestartCommand(object sender, EventArgs e)
        {
            Restart();
        }

        private void Restart()
        {
            // Reset drops every subscriber, including the previous RenderedScene's handlers and
            // this scene's own, so the restart handler is added back at once. The new
            // RenderedScene then subscribes afresh.
            MessageCenter.Reset();
            MessageCenter.RestartCommand += OnRestartCommand;

            RemoveAllEntities();

            // The scene is created before the sky box because SkyBox reads Player from it.
            _scene = GameSurface.NavigateTo<RenderedScene>();

            AddEntity(SkyBox = new SegmentedSkyBox2D(Player, Resources.Textures.Sky, new Point(2048, 512)));

            // The game configurable window
            AddEntity(GameSurface);

            AddEntity(_healthLabel = new NumericLabel
            {
                Color = Color.White
            });

            AddEntity(_scoreLabel = new NumericLabel
            {
                Color = Color.White,
                Position = new Point(4, 4)
            });

            AddEntity(_text = new TextLabel
            {
                Color = Color.Black
            });
        }

        public override void OnUpdate(UpdateEventArgs args)
        {
            base.OnUpdate(args);

            _healthLabel.Text = Player.VisibleHealth.ToString(CultureInfo.InvariantCulture);
            // Centres the label horizontally and places it 4 pixels above the window's bottom
            // edge. The position is recomputed on every update because the label's width follows
            // its text.
            _healthLabel.Position = new Point((Configuration.Size.X - _healthLabel.Width) / 2, Configuration.Size.Y - _healthLabel.Height - 4);

            _scoreLabel.Text = _scene.KillCount.ToString(CultureInfo.InvariantCulture);
        }

        private void ScaleField(SpriteDrawEventArgs args)
        {
            // Each call keeps three quarters of the old value and adds a quarter of the current
            // speed. A jump from 0 to 4 reads 1, then 1.75, then 2.3125.
            _smoothedPlayerSpeed = (_smoothedPlayerSpeed * 3 + Player.CurrentSpeed) / 4;

            // (700 - 800) / 2 and (500 - 600) / 2 give (-50, -50), which centres the larger
            // surface on the window.
            Point offsets = new Point((Configuration.Size.X - RenderedScene.Size.X) / 2, (Configuration.Size.Y - RenderedScene.Size.Y) / 2);

            // The Y component of the smoothed speed shifts the view vertically by 16 pixels per
            // unit.
            offsets.Y += (int)(_smoothedPlayerSpeed.Y * 16);

            args.DestinationRectangle = new Rectangle(offsets, RenderedScene.Size);
            // The tilt combines half the rotation speed with an eighth of the smoothed X speed and
            // rotates about (0.5, 0.5).
            args.Rotate(Player.RotationSpeed / 2 + _smoothedPlayerSpeed.X / 8, new Vector2(0.5F));
        }
    }
}
