/*
 * Moves a projectile fired by an enemy on each update. Its speed eases toward MinSpeed. It
 * explodes when within 0.52 units of the player, or when any corner of its box at the next
 * position fails the wall test. Otherwise it steps forward and sometimes leaves smoke. Explode
 * hurts a nearby player, spawns a pooled Explosion and removes the projectile from its scene; with
 * no scene stored by OnAttach, the projectile does nothing.
 */
using System;
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Components;
using MonoGame.FourEngine.Interfaces;
using MonoGame.FourEngine.Raycast;
using MonoGame.FourEngine.Resources;
using Raycast.Win32.Scenes;
using Raycast.Win32.Services;

namespace Raycast.Win32.Entities
{
    public
    class EnemyProjectile : RaycastObject, IHaveSizeAndPosition, IHaveReadOnlySizeAndPosition, IRecyclable
    {
        /// <summary>
        /// Half-width of the box whose four corners are wall-tested before each step.
        /// </summary>
        public const float Radius = 0.12f;
        public const float HurtRadius = 0.4f;
        /// <summary>
        /// The speed floor that the per-update easing approaches.
        /// </summary>
        public const float MinSpeed = 0.4f;
        public static readonly Point Size = new Point(34);

        private readonly static Random Random = new Random(DateTime.UtcNow.Millisecond);

        private Vector2 _direction;
        /// <summary>
        /// Distance moved per update; Recycle sets it to 0.8.
        /// </summary>
        public float _speed;
        private RenderedScene _scene;

        /// <summary>
        /// Corner offsets of the collision box around the next position.
        /// </summary>
        private readonly Vector2 Corner1 = new Vector2(-Radius, -Radius);
        private readonly Vector2 Corner2 = new Vector2(+Radius, -Radius);
        private readonly Vector2 Corner3 = new Vector2(-Radius, +Radius);
        private readonly Vector2 Corner4 = new Vector2(+Radius, +Radius);

        protected IPathfindingService Pathfinding
        {
            get { return ServiceLocator.LazyResolver<IPathfindingService>.Resolve(); }
        }

        public Vector2 Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        protected override SpriteDefinition SpriteDefinition
        {
            get
            {
                return new SpriteDefinition
                {
                    FileName = Resources.Sprites.EnemyProjectile,
                    Size = Size
                };
            }
        }

        public EnemyProjectile() : base()
        {
            // Sets a fixed height and registers OnUpdate as a component so that it runs each
            // update.
            VerticalPosition = 0.45f;

            Components.Add(new ActionComponent(OnUpdate));
        }

        public void Recycle()
        {
            // Resets the starting speed to 0.8, which OnUpdate then eases down.
            _speed = 0.8f;
        }

        private void OnUpdate(UpdateEventArgs args)
        {
            // Checks the cell of to, and while from and to lie in different cells, also the
            // halfway points back toward from, down to depthLeft levels. With depth 3 it tests the
            // cells at the end, the midpoint and the quarter point; depth 0 passes without a test.
            bool CheckWalls(Vector2 from, Vector2 to, int depthLeft)
            {
                if (depthLeft == 0)
                {
                    return true;
                }

                Point fromP = from.ToPoint();
                Point toP = to.ToPoint();

                Point delta = toP - fromP;
                if (Math.Abs(delta.X) + Math.Abs(delta.Y) >= 1)
                {
                    Vector2 halfway = (from + to) / 2;
                    if (!CheckWalls(from, halfway, depthLeft - 1))
                    {
                        return false;
                    }
                }

                return Pathfinding.CanPassThrough(toP);
            }

            if (_scene == null)
            {
                return;
            }

            // Closes a quarter of the gap to MinSpeed each update: 0.8, then 0.7, 0.625, 0.569 and
            // so on.
            _speed = (_speed * 3 + MinSpeed) / 4;

            if (_scene?.Player != null)
            {
                // This is inside Explode's 0.8 damage radius, so a direct hit always deals damage.
                if (Math.Abs((Position - _scene.Player.Position).Length()) < 0.52f)
                {
                    Explode();
                    return;
                }
            }

            Vector2 move = Position + Direction * _speed;

            // All four corners of the box at the new position must pass the wall test from the
            // current centre; any blocked corner makes it explode in place.
            if (CheckWalls(Position, move + Corner1, 3)
                && CheckWalls(Position, move + Corner2, 3)
                && CheckWalls(Position, move + Corner3, 3)
                && CheckWalls(Position, move + Corner4, 3))
            {
                Position = move;

                // Leaves smoke on about 30% of moves.
                if (Random.NextDouble() > 0.7)
                {
                    var smoke = RecyclePool<Smoke>.Get();
                    smoke.Position = Position;
                    _scene.AddEntity(smoke);
                }
            }
            else
            {
                Explode();
            }
        }

        private void Hurt(Player player)
        {
            player.Hurt(8);
        }

        private void Explode()
        {
            // Explosion damage reaches up to 0.8 units, so a wall hit near the player still deals
            // 8 damage. Explode reads _scene, which OnUpdate has already checked, and like OnUpdate
            // passes over a scene with no player.
            if (_scene.Player != null && Math.Abs((Position - _scene.Player.Position).Length()) < 0.8f)
            {
                Hurt(_scene.Player);
            }

            // The explosion is placed at the projectile's current position, and the projectile
            // then removes itself from the scene.
            var explosion = RecyclePool<Explosion>.Get();
            explosion.Position = Position;
            _scene.AddEntity(explosion);

            _scene.RemoveEntity(this);
        }

        public override void OnAttach(Scene scene)
        {
            // OnUpdate reads the scene only through _scene; a scene that is not a RenderedScene
            // leaves it null, and the projectile then stays idle.
            _scene = scene as RenderedScene;
        }

        public override void OnDetach(Scene scene)
        {
            _scene = null;
        }

        #region IHaveSizeAndPosition Implementation
        /// <summary>
        /// Reading Position truncates it to a whole cell, and setting it discards the fraction;
        /// Width and Height are stored separately from Size.
        /// </summary>
        Point IHaveSizeAndPosition.Position
        {
            get { return Position.ToPoint(); }
            set { Position = value.ToVector2(); }
        }
        int IHaveSizeAndPosition.Width { get; set; }
        int IHaveSizeAndPosition.Height { get; set; }

        Point IHaveReadOnlySizeAndPosition.Position
        {
            get { return ((IHaveSizeAndPosition)this).Position; }
        }
        int IHaveReadOnlySizeAndPosition.Width
        {
            get { return ((IHaveSizeAndPosition)this).Width; }
        }
        int IHaveReadOnlySizeAndPosition.Height
        {
            get { return ((IHaveSizeAndPosition)this).Height; }
        }
        #endregion
    }
}
