/*
 * Drives a raycast-rendered enemy through a state machine in which each EnemyState maps to a
 * nested EnemyStateBase component. The State setter calls OnExit on the current component and
 * removes it from Components, then calls OnEnter on the new one and adds it, so only the active
 * state's OnUpdate runs. A state ends by calling GoToNextState, which asks the subclass's Decide
 * for the next state. Hurt routes damage into the Hurt or Death state, and UpdateFrameByCamera
 * picks the sprite column from where the camera is. Every state's update does nothing until
 * OnAttach has stored a RenderedScene.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MonoGame.FourEngine;
using MonoGame.FourEngine.Entities;
using MonoGame.FourEngine.Interfaces;
using MonoGame.FourEngine.Raycast;
using MonoGame.FourEngine.Resources;
using MonoGame.FourEngine.UI;
using Raycast.Win32.Scenes;
using Raycast.Win32.Services;

namespace Raycast.Win32.Entities
{
    public abstract class Enemy : RaycastObject, IHaveSizeAndPosition, IHaveReadOnlySizeAndPosition
    {
        /// <summary>
        /// Seeded with the current millisecond, so there are only 1000 possible seeds; ShootState,
        /// RushState and ChaseState each declare their own Random, which hides this one inside
        /// them.
        /// </summary>
        protected static readonly Random Random = new Random(DateTime.UtcNow.Millisecond);

        private EnemyState _state;
        /// <summary>
        /// Holds the component for _state while it sits in Components; TryGetValue in the State
        /// setter overwrites it, with null when a state has no handler.
        /// </summary>
        private EnemyStateBase _stateComponent;
        /// <summary>
        /// Gates the State setter: it is false before InitializeStateMachine and after
        /// ShutdownStateMachine, and while false every assignment is dropped.
        /// </summary>
        private bool _isEnabled;
        private int _health;
        private Orientation _orientation;
        private Vector2 _direction;

        public abstract string FileName { get; }
        public abstract Point Size { get; }
        public abstract float Radius { get; }
        public abstract float Speed { get; }

        /// <summary>
        /// Maps each state to its range of sprite rows; every state's OnEnter reads Start, and
        /// ChaseState loops its rows below End.
        /// </summary>
        public abstract IDictionary<EnemyState, Range> AnimationMap { get; }
        protected abstract EnemyState Decide();

        public EnemyState State
        {
            get { return _state; }
            set
            {
                if (!_isEnabled)
                {
                    return;
                }

                // Only a component that is actually in Components gets OnExit, so the first
                // assignment and a state without a handler skip this step.
                if (Components.Contains(_stateComponent))
                {
                    _stateComponent.OnExit();
                    Components.Remove(_stateComponent);
                }

                // Assigning the state the enemy is already in still exits and re-enters it, which
                // resets per-entry values such as HurtState's vertical speed.
                _state = value;

                // OnEnter runs before the component joins Components, so frame and direction are
                // set before its first OnUpdate.
                if (StateHandlers != null
                    && StateHandlers.TryGetValue(value, out _stateComponent))
                {
                    _stateComponent.OnEnter();
                    Components.Add(_stateComponent);
                }
            }
        }

        protected
        Dictionary<EnemyState, EnemyStateBase> StateHandlers { get; private set; }

        protected
        void InitializeStateMachine()
        {
            // Each enemy gets its own handlers; Hurt casts the Hurt entry to HurtState, so that
            // entry must stay a HurtState.
            StateHandlers = new Dictionary<EnemyState, EnemyStateBase>
            {
                { EnemyState.Idle, new IdleState(this) },
                { EnemyState.Hurt, new HurtState(this) },
                { EnemyState.Shoot, new ShootState(this) },
                { EnemyState.Rush, new RushState(this) },
                { EnemyState.Chase, new ChaseState(this) },
                { EnemyState.Death, new DeathState(this) },
            };

            // Must be true before the State assignment, or the setter would drop it and no state
            // component would be added.
            _isEnabled = true;
            State = EnemyState.Idle;
        }

        protected
        void ShutdownStateMachine()
        {
            // Cleared first, so a State assignment made from the OnExit below, or any made later,
            // is ignored.
            _isEnabled = false;

            if (Components.Contains(_stateComponent))
            {
                _stateComponent.OnExit();
                Components.Remove(_stateComponent);
            }
        }

        public int Health
        {
            get { return _health; }
            protected set
            {
                // OnDie fires only on the crossing from positive to zero or below, and before the
                // new value is stored. For example, 5 health minus 8 damage calls OnDie once while
                // Health still reads 5, then stores -3, and later hits below zero do not call it
                // again.
                if (_health > 0 && value <= 0)
                {
                    OnDie();
                }

                _health = value;
            }
        }

        /// <summary>
        /// Resting height; the other states pin VerticalPosition to it each update, while HurtState
        /// lets it rise and fall.
        /// </summary>
        public virtual float MinVerticalPosition
        {
            get { return 0; }
        }

        public Orientation Orientation
        {
            get { return _orientation; }
            // Setting Orientation also overwrites Direction with the direction GeographyHelper
            // gives for it, so code that wants an exact vector assigns Direction afterwards.
            set
            {
                _orientation = value;
                Direction = GeographyHelper.GetDirection(Orientation);
            }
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
                    FileName = FileName,
                    Size = Size,
                };
            }
        }

        protected Player Player
        {
            // Null while the enemy is not attached to a RenderedScene.
            get { return Scene?.Player; }
        }

        protected IPathfindingService Pathfinding
        {
            // Each read goes through LazyResolver rather than a stored field.
            get { return ServiceLocator.LazyResolver<IPathfindingService>.Resolve(); }
        }

        protected RenderedScene Scene { get; private set; }

        #region State Definitions

        protected class DeathState : EnemyStateBase
        {
            bool _disabled;
            double _msPassed;

            public DeathState(Enemy enemy)
                : base(enemy)
            {

            }

            public override void OnEnter()
            {
                // Death animates along the column (X) rather than the row, starting at column 0;
                // UpdateFrameByCamera returns early in Death so it does not overwrite the column.
                Enemy.Frame = new Point(0, Enemy.AnimationMap[EnemyState.Death].Start);
                // Raised on each entry to Death; Hurt returns early once the enemy is in Death, so
                // further damage cannot raise it again.
                MessageCenter.TriggerEnemyDead(this, null);
            }

            public override void OnUpdate(UpdateEventArgs args)
            {
                if (Enemy.Scene == null)
                {
                    return;
                }

                if (_disabled)
                {
                    return;
                }

                Enemy.VerticalPosition = Enemy.MinVerticalPosition;

                _msPassed += args.DeltaTime.TotalMilliseconds;

                // Advances one column per 128 ms, so after 300 ms the index is 2. Once the index
                // reaches the sprite's column count, _disabled stops further updates and the last
                // frame shown stays.
                int frameIndex = (int)(_msPassed / 128);
                if (frameIndex < Enemy.Sprite.FrameCount.X)
                {
                    Enemy.Frame = new Point(frameIndex, Enemy.Frame.Y);
                }
                else
                {
                    _disabled = true;
                }
            }
        }

        protected class ShootState : EnemyStateBase
        {
            public const float ShootLength = 10f;

            /// <summary>
            /// The volley fires 600 ms into the state, and the next state is chosen at 1200 ms.
            /// </summary>
            protected const double MsShoot = 600;
            protected const double MsNext = 1200;

            private static readonly Random Random = new Random(DateTime.UtcNow.Millisecond);

            private double _msPassed;

            public ShootState(Enemy enemy)
                : base(enemy)
            {

            }

            public override void OnEnter()
            {
                Enemy.Frame = new Point(Enemy.Frame.X, Enemy.AnimationMap[EnemyState.Shoot].Start);
                _msPassed = 0;

                Enemy.OnAttack();

                // Update direction
                Vector2 defaultDirection = Enemy.Scene.Player.Position - Enemy.Position;
                defaultDirection.Normalize();
                // Orientation is set first because its setter overwrites Direction with its own
                // direction; the next line then restores the exact normalized vector toward the
                // player.
                Enemy.Orientation = GeographyHelper.OrientTo(defaultDirection);
                Enemy.Direction = defaultDirection;
            }

            public override void OnUpdate(UpdateEventArgs args)
            {
                if (Enemy.Scene == null)
                {
                    return;
                }

                Enemy.VerticalPosition = Enemy.MinVerticalPosition;
                var msNow = _msPassed + args.DeltaTime.TotalMilliseconds;

                // Spawn projectiles at MsShoot
                if (_msPassed < MsShoot && msNow >= MsShoot)
                {
                    var mainProjectile = RecyclePool<EnemyProjectile>.Get();
                    mainProjectile.Position = Enemy.Position;
                    mainProjectile.Direction = Enemy.Direction;

                    Enemy.Scene.AddEntity(mainProjectile);

                    var extraProjectile = RecyclePool<EnemyProjectile>.Get();
                    // Each component lies in [-0.5, 0.5) before normalizing, so the second
                    // projectile goes in a random direction unrelated to the aim.
                    Vector2 extraDirection = new Vector2((float)(Random.NextDouble() - 0.5), (float)(Random.NextDouble() - 0.5));
                    extraDirection.Normalize();

                    extraProjectile.Position = Enemy.Position;
                    extraProjectile.Direction = extraDirection;

                    Enemy.Scene.AddEntity(extraProjectile);
                }

                _msPassed = msNow;

                // After 1200 ms the enemy asks Decide for its next state; _msPassed is reset only
                // in OnEnter, which runs again when Decide picks Shoot once more.
                if (msNow >= MsNext)
                {
                    GoToNextState();
                }
            }
        }

        protected class RushState : EnemyStateBase
        {
            /// <summary>
            /// A rush covers at most 4 units, moving at three times the enemy's Speed per update.
            /// </summary>
            public const float RushLength = 4f;
            public const float SpeedModifier = 3f;

            private static readonly Random Random = new Random(DateTime.UtcNow.Millisecond);

            private float _distanceLeft;

            public Point Target { get; set; }

            public RushState(Enemy enemy)
                : base(enemy)
            {

            }

            public override void OnEnter()
            {
                Enemy.Frame = new Point(Enemy.Frame.X, Enemy.AnimationMap[EnemyState.Rush].Start);

                // Adding 0.5 aims at the centre of the Target cell.
                Vector2 defaultDirection = Target.ToVector2() + new Vector2(0.5f) - Enemy.Position;
                _distanceLeft = Math.Abs(defaultDirection.Length());
                Enemy.Orientation = GeographyHelper.OrientTo(defaultDirection);
                defaultDirection.Normalize();
                Enemy.Direction = defaultDirection;
                // _distanceLeft ends as RushLength whatever the distance to Target, so Target sets
                // only the direction.
                _distanceLeft = RushLength;

                Enemy.OnAttack();
            }

            public override void OnUpdate(UpdateEventArgs args)
            {
                // Truncates the probe point to a grid cell and asks the pathfinding service
                // whether that cell can be entered.
                bool CheckMove(float moveX, float moveY)
                {
                    Vector2 probe = new Vector2(moveX, moveY);
                    Point cell = probe.ToPoint();
                    return Pathfinding.CanPassThrough(cell);
                }

                if (Enemy.Scene == null)
                {
                    return;
                }

                Enemy.VerticalPosition = Enemy.MinVerticalPosition;
                Vector2 move = Enemy.Position + Enemy.Direction * Enemy.Speed * SpeedModifier;
                Vector2 prev = move - Enemy.Position;
                // Offsets the probe by Radius toward the side the step moves to, so the leading
                // edge is tested; a zero component counts as negative.
                Vector2 projectOffset = new Vector2(prev.X > 0 ? Enemy.Radius : -Enemy.Radius, prev.Y > 0 ? Enemy.Radius : -Enemy.Radius);
                Vector2 oldPosition = Enemy.Position;

                // X and Y are moved separately, each only if both leading corners are passable.
                // The Y test uses the X already applied, so when one axis is blocked the enemy
                // slides along the wall.
                if (CheckMove(move.X + projectOffset.X, Enemy.Position.Y + Enemy.Radius)
                    && CheckMove(move.X + projectOffset.X, Enemy.Position.Y - Enemy.Radius))
                {
                    Enemy.Position = new Vector2(move.X, Enemy.Position.Y);
                }

                if (CheckMove(Enemy.Position.X + Enemy.Radius, move.Y + projectOffset.Y)
                    && CheckMove(Enemy.Position.X - Enemy.Radius, move.Y + projectOffset.Y))
                {
                    Enemy.Position = new Vector2(Enemy.Position.X, move.Y);
                }

                prev = Enemy.Position - oldPosition;
                float distance = Math.Abs(prev.Length());
                _distanceLeft -= distance;
                // The planned step is 3 × Speed, so moving no more than 0.75 × Speed means a wall
                // cut it short and the enemy re-decides. For example, Speed 0.05 plans 0.15 per
                // update and gives up at 0.0375 or less.
                if (_distanceLeft <= 0 || distance <= Enemy.Speed * 0.75f)
                {
                    GoToNextState();
                }

                // Check if we hit the player
                prev = Enemy.Scene.Player.Position - Enemy.Position;
                // Contact counts at two radii apart; it deals 3 damage to the player and
                // re-decides.
                if (Math.Abs(prev.Length()) <= Enemy.Radius * 2f)
                {
                    Enemy.Scene.Player.Hurt(3);
                    GoToNextState();
                }
            }
        }

        protected class ChaseState : EnemyStateBase
        {
            private static readonly Random Random = new Random(DateTime.UtcNow.Millisecond);

            private float _distanceLeft;
            /// <summary>
            /// Not reset in OnEnter, so the walk animation carries on across repeated chases.
            /// </summary>
            private double _msPassed;

            public Point Target { get; set; }

            public ChaseState(Enemy enemy)
                : base(enemy)
            {

            }

            public override void OnEnter()
            {
                Enemy.Frame = new Point(Enemy.Frame.X, (int)(_msPassed / 128) + Enemy.AnimationMap[EnemyState.Chase].Start);
                Vector2 defaultDirection = Target.ToVector2() + new Vector2(0.5f) - Enemy.Position;
                _distanceLeft = Math.Abs(defaultDirection.Length());
                Enemy.Orientation = GeographyHelper.OrientTo(defaultDirection);
                defaultDirection.Normalize();
                Enemy.Direction = defaultDirection;
                // Each chase runs for a random 0.5 to 1.5 units before Decide is asked again; this
                // replaces the length computed above.
                _distanceLeft = 0.5f + (float)Random.NextDouble();
            }

            public override void OnUpdate(UpdateEventArgs args)
            {
                bool CheckMove(float moveX, float moveY)
                {
                    Vector2 probe = new Vector2(moveX, moveY);
                    Point cell = probe.ToPoint();
                    return Pathfinding.CanPassThrough(cell);
                }

                if (Enemy.Scene == null)
                {
                    return;
                }

                Enemy.VerticalPosition = Enemy.MinVerticalPosition;

                _msPassed += args.DeltaTime.TotalMilliseconds;

                // Rows loop from Start to End - 1 at 128 ms each. With Start 4 and End 8, 300 ms
                // gives row 6; at 512 ms the id reaches 8, so the timer resets and the row shown
                // stays at 7 for that update.
                int frameId = (int)(_msPassed / 128) + Enemy.AnimationMap[EnemyState.Chase].Start;
                if (frameId < Enemy.AnimationMap[EnemyState.Chase].End)
                {
                    Enemy.Frame = new Point(Enemy.Frame.X, frameId);
                }
                else
                {
                    _msPassed = 0;
                }

                // Uses the same axis-separated wall test as RushState, but at plain Speed.
                Vector2 move = Enemy.Position + Enemy.Direction * Enemy.Speed;
                Vector2 prev = move - Enemy.Position;
                Vector2 projectOffset = new Vector2(prev.X > 0 ? Enemy.Radius : -Enemy.Radius, prev.Y > 0 ? Enemy.Radius : -Enemy.Radius);
                Vector2 oldPosition = Enemy.Position;

                if (CheckMove(move.X + projectOffset.X, Enemy.Position.Y + Enemy.Radius)
                    && CheckMove(move.X + projectOffset.X, Enemy.Position.Y - Enemy.Radius))
                {
                    Enemy.Position = new Vector2(move.X, Enemy.Position.Y);
                }

                if (CheckMove(Enemy.Position.X + Enemy.Radius, move.Y + projectOffset.Y)
                    && CheckMove(Enemy.Position.X - Enemy.Radius, move.Y + projectOffset.Y))
                {
                    Enemy.Position = new Vector2(Enemy.Position.X, move.Y);
                }

                prev = Enemy.Position - oldPosition;
                float distance = Math.Abs(prev.Length());
                _distanceLeft -= distance;
                // Re-decides when the random distance is used up or a wall cut the step to 0.75 ×
                // Speed or less.
                if (_distanceLeft <= 0 || distance <= Enemy.Speed * 0.75f)
                {
                    GoToNextState();
                }
            }
        }

        protected class HurtState : EnemyStateBase
        {
            /// <summary>
            /// Each update the vertical speed drops by this much before it is added to the height.
            /// </summary>
            const float VerticalAcceleration = 0.015f;

            float _verticalSpeed;

            /// <summary>
            /// Enemy.Hurt sets HurtDirection and HurtSpeed on this shared instance before it
            /// switches into Hurt.
            /// </summary>
            public Vector2 HurtDirection;
            public float HurtSpeed;

            public HurtState(Enemy enemy)
                : base(enemy)
            {

            }

            public override void OnEnter()
            {
                Enemy.Frame = new Point(Enemy.Frame.X, Enemy.AnimationMap[EnemyState.Hurt].Start);

                // Raises the enemy to 0.1 above its resting height when it is below 0.1.
                if (Enemy.VerticalPosition < 0.1f)
                {
                    Enemy.VerticalPosition = Enemy.MinVerticalPosition + 0.1f;
                }

                _verticalSpeed = 0.1f;
            }

            public override void OnUpdate(UpdateEventArgs args)
            {
                bool CheckMove(float moveX, float moveY)
                {
                    Vector2 probe = new Vector2(moveX, moveY);
                    Point cell = probe.ToPoint();
                    return Pathfinding.CanPassThrough(cell);
                }
                if (Enemy.Scene == null)
                {
                    return;
                }

                // Starting 0.1 above the rest height, the hop climbs 0.085, then 0.07, and so on
                // per update. On the 14th update it drops below MinVerticalPosition, which clamps
                // the height and re-decides.
                _verticalSpeed -= VerticalAcceleration;
                Enemy.VerticalPosition += _verticalSpeed;

                if (Enemy.VerticalPosition < Enemy.MinVerticalPosition)
                {
                    Enemy.VerticalPosition = Enemy.MinVerticalPosition;
                    GoToNextState();
                }
                else
                {
                    if (HurtSpeed > 0)
                    {
                        // Knockback shrinks by 10% before each step, so a speed of 0.5 moves 0.45,
                        // then 0.405, and so on. It never reaches zero, so only landing ends the
                        // movement.
                        HurtSpeed *= 0.9f;

                        Vector2 move = Enemy.Position + HurtDirection * HurtSpeed;
                        Vector2 prev = move - Enemy.Position;
                        Vector2 projectOffset = new Vector2(prev.X > 0 ? Enemy.Radius : -Enemy.Radius, prev.Y > 0 ? Enemy.Radius : -Enemy.Radius);

                        if (CheckMove(move.X + projectOffset.X, Enemy.Position.Y + Enemy.Radius)
                            && CheckMove(move.X + projectOffset.X, Enemy.Position.Y - Enemy.Radius))
                        {
                            Enemy.Position = new Vector2(move.X, Enemy.Position.Y);
                        }

                        if (CheckMove(Enemy.Position.X + Enemy.Radius, move.Y + projectOffset.Y)
                            && CheckMove(Enemy.Position.X - Enemy.Radius, move.Y + projectOffset.Y))
                        {
                            Enemy.Position = new Vector2(Enemy.Position.X, move.Y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base for all states: a Component bound to one enemy, whose OnEnter and OnExit the
        /// Enemy.State setter calls around adding and removing it.
        /// </summary>
        protected abstract class EnemyStateBase : Component
        {
            protected Enemy Enemy { get; }
            protected IPathfindingService Pathfinding
            {
                get { return ServiceLocator.LazyResolver<IPathfindingService>.Resolve(); }
            }

            public EnemyStateBase(Enemy enemy)
            {
                Enemy = enemy;
            }

            public virtual void OnEnter()
            {

            }

            public virtual void OnExit()
            {

            }

            protected void GoToState(EnemyState state)
            {
                Enemy.State = state;
            }
            protected void GoToNextState()
            {
                // Assigning State from inside the running state's OnUpdate removes this component
                // and adds the next one.
                Enemy.State = Enemy.Decide();
            }
        }

        /// <summary>
        /// Has no transition of its own; only a State assignment from outside, such as Hurt, moves
        /// the enemy on.
        /// </summary>
        protected class IdleState : EnemyStateBase
        {
            public IdleState(Enemy enemy)
                : base(enemy)
            {

            }

            public override void OnEnter()
            {
                Enemy.Frame = new Point(Enemy.Frame.X, Enemy.AnimationMap[EnemyState.Idle].Start);
            }

            public override void OnUpdate(UpdateEventArgs args)
            {
                if (Enemy.Scene == null)
                {
                    return;
                }
                
                Enemy.VerticalPosition = Enemy.MinVerticalPosition;
            }
        }

        #endregion

        public enum
        EnemyState
        {
            Idle,
            Hurt,
            Shoot,
            Rush,
            Chase,
            Death
        }

        /// <summary>
        /// Hooks for subclasses: OnAttack runs on entering Shoot or Rush, OnHurt runs before damage
        /// is applied, and OnDie is called from the Health setter.
        /// </summary>
        public virtual
        void OnAttack()
        {

        }

        public virtual
        void OnHurt()
        {

        }

        public virtual
        void OnDie()
        {

        }

        public
        void Hurt(int damage, Vector2 direction, float speed)
        {
            // A dead enemy ignores hits, so OnHurt, Health and OnDie are untouched after death.
            if (State == EnemyState.Death)
            {
                return;
            }

            OnHurt();

            Health -= damage;

            if (Health <= 0)
            {
                State = EnemyState.Death;
            }
            else
            {
                // The Hurt handler keeps the knockback values. A hit while already in Hurt
                // re-enters the state, which restarts the upward hop.
                HurtState s = (HurtState)StateHandlers[EnemyState.Hurt];
                s.HurtDirection = direction;
                s.HurtSpeed = speed;
                State = EnemyState.Hurt;
            }
        }

        public override
        void UpdateFrameByCamera(IRaycastCamera camera)
        {
            // Death animates the columns itself, so the camera must not overwrite them.
            if (State == EnemyState.Death)
            {
                return;
            }

            Vector2 offset = Position - camera.Position;
            Point point;

            // The dominant axis of the enemy-to-camera offset picks a base column: 3 or 1 along X,
            // 0 or 2 along Y. West flips the sign, and South and North shift the column by -1 and
            // +1. For example, offset (2, 0.5) facing North gives 3 + 1 = 4, which wraps to 0 with
            // four columns.
            if (Math.Abs(offset.X) > Math.Abs(offset.Y))
            {
                if (Orientation == Orientation.West)
                {
                    offset.X *= -1;
                }

                point = new Point(offset.X > 0 ? 3 : 1, Frame.Y);

                if (Orientation == Orientation.South)
                {
                    point.X -= 1;
                }

                if (Orientation == Orientation.North)
                {
                    point.X += 1;
                }
            }
            else
            {
                if (Orientation == Orientation.West)
                {
                    offset.Y *= -1;
                }

                point = new Point(offset.Y > 0 ? 0 : 2, Frame.Y);

                if (Orientation == Orientation.South)
                {
                    point.X -= 1;
                }

                if (Orientation == Orientation.North)
                {
                    point.X += 1;
                }
            }

            // Wraps once into the sprite's column range; Y is kept from Frame and wrapped the same
            // way.
            if (point.X < 0)
            {
                point.X += Sprite.FrameCount.X;
            }
            if (point.X >= Sprite.FrameCount.X)
            {
                point.X -= Sprite.FrameCount.X;
            }


            if (point.Y < 0)
            {
                point.Y += Sprite.FrameCount.Y;
            }
            if (point.Y >= Sprite.FrameCount.Y)
            {
                point.Y -= Sprite.FrameCount.Y;
            }

            Frame = point;
        }

        public override
        void OnAttach(Scene scene)
        {
            // A scene that is not a RenderedScene leaves Scene null, and every state's update then
            // does nothing.
            Scene = scene as RenderedScene;
        }

        public override
        void OnDetach(Scene scene)
        {
            Scene = null;
        }

        public override
        void Dispose()
        {
            // Runs after base.Dispose; it calls OnExit on the active state and disables the State
            // setter, so later transitions are dropped.
            base.Dispose();
            ShutdownStateMachine();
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

        /// <summary>
        /// InitializeStateMachine enters Idle, and the enemy then switches at once to Chase. Target
        /// is still (0,0) at this point, so the first chase aims toward the centre of cell 0,0.
        /// </summary>
        public Enemy()
        {
            InitializeStateMachine();
            State = EnemyState.Chase;
        }
    }
}
