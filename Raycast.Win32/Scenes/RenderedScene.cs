/*
 * Runs the playfield. It fills the object pools, loads the demo map into a raycast view entity,
 * adds the player's gun and the background music, and listens for hurt and kill messages. Damage
 * raises the opacity of a red overlay that is drawn over the whole surface after the scene, and
 * that opacity decays on each update. Kills are counted for the score label.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Attributes;
using MonoGame.FourEngine.Entities;
using MonoGame.FourEngine.Resources;
using MonoGame.FourEngine.Raycast.Tiled;
using Raycast.Win32.Entities;
using System;

namespace Raycast.Win32.Scenes
{
    public class RenderedScene : Scene
    {
        /// <summary>
        /// The result is 800 by 600; ScaleScene centres this surface on the 700 by 500 window, so
        /// 50 pixels hang over each edge.
        /// </summary>
        public static readonly Point Size = Configuration.Size + new Point(100);

        // Damage overlay
        private ColoredRectangle _redOverlay;

        private float _overlayOpacity;

        public RaycastTiledMap Map { get; }

        public ShooterViewEntity View { get; }

        public int KillCount { get; private set; }

        public Player Player
        {
            get { return View.Component.Player; }
        }

        public RenderedScene()
        {
            // Init pool
            RecyclePool<Smoke>.Init(200);
            // Init always builds fresh instances, so each new scene starts with new pooled
            // objects.
            RecyclePool<Rocket>.Init(100);
            RecyclePool<BloodSplash>.Init(100);
            RecyclePool<Explosion>.Init(100);
            RecyclePool<EnemyProjectile>.Init(50);

            _redOverlay = new ColoredRectangle(Color.Red);

            // Map is assigned inside the argument list so that the next argument, Map.Camera,
            // reads the new map.
            View = new ShooterViewEntity(Map = new RaycastTiledMap(this, Resources.Maps.Demo), Map.Camera, Size);
            AddEntity(View);

            // Add player gun
            AddEntity(new PlayerGun(Player));

            // The music entity is started before it is added to the scene.
            var music = new MusicEntity();
            music.Play(Resources.Music.Game);
            AddEntity(music);

            // Subscribe to broadcast messages
            MessageCenter.PlayerHurt += OnPlayerHurt;
            MessageCenter.EnemyDead += OnEnemyDead;
        }

        private void OnPlayerHurt(object sender, int damage)
        {
            // Each damage point adds 0.1 opacity, so 5 damage adds 0.5.
            _overlayOpacity += damage / 10F;
        }

        private void OnEnemyDead(object sender, EventArgs e)
        {
            KillCount += 1;
        }

        public override void OnUpdate(UpdateEventArgs args)
        {
            // While the player lives, the overlay fades by dividing by 1.1 on each update. After
            // death it fades only while above 0.5 and then holds there, so the screen stays
            // tinted.
            if (Player.Health > 0 || _overlayOpacity > 0.5F)
            {
                _overlayOpacity /= 1.1F;
            }

            base.OnUpdate(args);
        }

        public override void OnDraw(DrawEventArgs args)
        {
            base.OnDraw(args);

            if (DrawingSurface != null)
            {
                // Drawn after base.OnDraw so it covers the scene, with Color.White scaled by the
                // opacity as the tint.
                args.Batch.Draw(_redOverlay, new Rectangle(0, 0, DrawingSurface.Width, DrawingSurface.Height), Color.White * _overlayOpacity);
            }
        }
    }
}
