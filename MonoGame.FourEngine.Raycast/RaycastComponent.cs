/*
 * Renders a grid map as a 2.5D view by casting one ray per screen column for each wall layer, then
 * projecting scene objects as scaled sprites. OnUpdate runs Raycast only after OnDraw has run
 * since the last cast, and Raycast redoes the wall and floor work only when the camera moved. For
 * each layer it runs two parallel tasks, one per half of the screen, that fill that layer's
 * per-column source rectangles, destination rectangles, colors and empty flags. Layer 0 also
 * writes a reduced-resolution floor image. OnDraw uploads the floor, draws wall columns from
 * shortest to tallest, and slips each object in once a taller column appears, so nearer things
 * cover farther ones.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.FourEngine.Extensions;
using MonoGame.FourEngine.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace MonoGame.FourEngine.Raycast
{
    ///<summary>Use this component to create the 2.5D style game like Wolfenstein 3D and Doom.</summary>
    public class RaycastComponent : Component, IDisposable
    {
        #region Fields
        /// <summary>Gets the list of all objetcs in the scene that will appear in the raycasting.</summary>
        public List<IRaycastObject> Objects { get; internal set; } = new List<IRaycastObject>();

        /// <summary>
        /// Keyed by index into Objects; holds the object's screen rectangle, or Rectangle.Empty
        /// when it has no sprite or is behind the camera.
        /// </summary>
        private Dictionary<int, Rectangle> _objectOnScreen = new Dictionary<int, Rectangle>();
        /// <summary>
        /// Tint per object index: gray for small, distant sprites and white otherwise. It is read
        /// when the object is drawn.
        /// </summary>
        private Dictionary<int, Color> _objectColor = new Dictionary<int, Color>();
        /// <summary>
        /// Indexes of visible objects ordered by ascending rectangle height, so farthest first.
        /// OnDraw consumes the queue, and Raycast rebuilds it.
        /// </summary>
        private Queue<int> _objectQueue = new Queue<int>();

        /// <summary>
        /// The floor is computed at one column in 4 and one row in 2. With a 320x480 screen this
        /// gives an 80x120 canvas that is stretched over the lower half.
        /// </summary>
        private Point FloorPixelization = new Point(4,2);

        /// <summary>From frames that the Raycast wasn't redrawed because there was no uptade in camera or object, this improoves (very) the performance of the algorithm.</summary>
        public const bool OptimizeIdle = true;
        /// <summary>
        /// Starts true so the first OnUpdate casts. OnUpdate clears it and OnDraw sets it again, so
        /// there is at most one cast per drawn frame.
        /// </summary>
        private bool _drawn = true; //To avoid ghoasting when drawing multiple targets (lights)
        #endregion

        #region Properties
        ///<summary>Width of the screen in pixels</summary>
        public readonly int Width;

        ///<summary>Height of the screen in pixels</summary>
        public readonly int Height;

        ///<summary>Gets the map that will be rendered.</summary>
        public IRaycastMap Map { get; }

        ///<summary>Gets the camera that will render this component.</summary>
        public IRaycastCamera Camera { get; }

        /// <summary>The graphis device. Shouldn't be disposed.</summary>
        protected GraphicsDevice GraphicsDevice;
        /// <summary>The <see cref="SpriteBatch"/> used to render the raycasting.</summary>
        protected SpriteBatch Batch;
        ///<summary>Width and height of the wall texture</summary>
        protected readonly int WallTextureSize;
        /// <summary>Width and height of the floor texture</summary>
        protected readonly int FloorTextureSize;

        /// <summary>The shadow drawned above the floor</summary>
        protected Texture2D FloorShadow { get; }

        /// <summary>For each wall pixel that the raycast found, one slice of texture will be stored by this array</summary>
        protected float[,] TextureOffsets;
        /// <summary>Gets informations about the rendering of the walls.</summary>
        protected RaycastWallLayer[] WallLayers;

        ///<summary><see cref="Rectangle"/>s that direct the rendering of only one pixel wide of texture from the wall</summary>
        private Rectangle[] _slices;

        /// <summary>Useful values stores here to avoid unecessary calculus every frame.</summary>
        private float[] _cameraX, _floorDistance;

        /// <summary>Where the floor is renderized to before being drawn in the game</summary>
        private Texture2D _floorCanvas;

        /// <summary>The floor's data</summary>
        private Color[] _floorData;

        /// <summary>The floor's <see cref="Texture2D"/> height. <see cref="Height"/> divided by 2</summary>
        private int _floorHeight;

        /// <summary>Where the projection of the floor is stored before being drawed on the <see cref="_floorCanvas"/></summary>
        private Color[] _floorProjection;

        /// <summary>This is used to avoid unecessary calculus every frame when the player don't moves</summary>
        private Vector2 _prevCameraPosition, _prevCameraPlane, _prevCameraDirection;

        /// <summary>
        /// Source of the entities that Raycast filters into Objects each cast.
        /// </summary>
        private Scene _scene;

        /// <summary>Is there no floor?</summary>
        private bool _hasFloor;
        #endregion

        #region Constructor
        /// <summary>Instantiates a new raycast module.</summary>
        public RaycastComponent(IRaycastMap map, Scene scene, IRaycastCamera camera, Point resolution)
        {
            // The texture sizes must be known before InitializeArrays, because slices and the
            // floor projection are sized from them.
            GraphicsDevice = FourEngineGame.Current.GraphicsDevice;
            // SpriteBatchFactory is virtual and is read here, so an override runs before the
            // derived constructor body.
            Batch = SpriteBatchFactory.Create(GraphicsDevice);

            Map = map;
            Camera = camera;

            // Width and Height are the render resolution. Every per-column array has Width
            // entries, and the horizon sits at Height / 2.
            Width = resolution.X;
            Height = resolution.Y;
            _floorHeight = Height / 2;

            _scene = scene;

            // Without a floor, the floor canvas, projection, shadow and CastFloor are all skipped.
            _hasFloor = Map.Floor != null;

            // Every wall layer must use square tiles, because a tile's width and height are both
            // taken from one size.
            foreach (var layer in Map.Layers)
            {
                if (layer.TileSet.Size.X != layer.TileSet.Size.Y)
                    throw new ArgumentException("Wall textures should have a square size");
            }

            if (_hasFloor && Map.Floor.TileSet.Size.X != Map.Floor.TileSet.Size.Y)
                throw new ArgumentException("Floor textures should have a square size");

            // Layer 0 must exist. Its tile size is the width of one wall tile in the strip, and it
            // is also the reference size for object sprites.
            WallTextureSize = map.Layers[0].TileSet.Size.X;

            if (_hasFloor)
            {
                FloorTextureSize = map.Floor.TileSet.Size.X;
                FloorShadow = GenerateFloorTexture();
            }

            InitializeArrays();
        }
        #endregion

        /// <summary>Called before the start of the raycast</summary>
        protected virtual void OnBeginCast() {}

        /// <summary>Called after an object was cast</summary>
        protected virtual void OnCastedObject(IRaycastObject obj, Rectangle destinationRect, int i) { }

        protected virtual ISpriteBatchFactory SpriteBatchFactory => ServiceLocator.SpriteBatchFactory;

        #region Initializer
        /// <summary>Initialize all the arrays</summary>
        private void InitializeArrays()
        {
            // Sized like layer 0's grid and indexed by map cell. A positive value shifts that
            // cell's wall texture sideways in CastLevel.
            TextureOffsets = new float[Map.Layers[0].Data.GetLength(0), Map.Layers[0].Data.GetLength(1)];
            // One RaycastWallLayer per map layer, each with Width-long arrays that the cast tasks
            // write by column.
            WallLayers = CreateLevels().ToArray();

            _slices = CreateSlices().ToArray();

            if (_hasFloor)
            {
                // For example, Width 320 and Height 480 give an 80x120 canvas, one texel per
                // computed floor sample.
                _floorCanvas = new Texture2D(GraphicsDevice, Width / FloorPixelization.X, _floorHeight / FloorPixelization.Y);
                _floorData = new Color[Map.Floor.TileSet.Texture.Width * Map.Floor.TileSet.Texture.Height];
                // The whole floor tile strip is copied to the CPU, so CastFloor can sample pixels
                // directly.
                Map.Floor.TileSet.Texture.GetData(_floorData);

                _floorDistance = new float[_floorHeight];

                for (int i = 0; i < _floorHeight; i++)
                {
                    // Floor-row distance: row offset i below the horizon maps to Height/(2i). With
                    // Height 480, i = 60 gives 4 map units.
                    _floorDistance[i] = Height / (2.0f * i);
                }

                _floorProjection = new Color[(Width / FloorPixelization.X) * _floorHeight / FloorPixelization.Y];

                for (int i = 0; i < _floorProjection.Length; i++)
                {
                    // Every projection cell starts as the same floor texture pixel until CastFloor
                    // overwrites it.
                    _floorProjection[i] = _floorData[this.FloorTextureSize + 1];
                }
            }

            _cameraX = new float[Width];

            for (int i = 0; i < Width; i++)
                _cameraX[i] = 2 * i / (float) Width - 1;
        }

        /// <summary>
        /// Builds a half-screen gradient that is opaque black at the horizon and fades to clear at
        /// the bottom. It is drawn over the floor to darken distant rows.
        /// </summary>
        private Texture2D GenerateFloorTexture()
        {
            var texture = new Texture2D(GraphicsDevice, Width, _floorHeight);
            var colors = new Color[texture.Width * texture.Height];

            for (int y = 0; y < texture.Height; y++)
            {
                // Color.Black times a factor scales every channel, alpha included. With a height
                // of 240, row 120 gets factor 0.5.
                Color color = Color.Black * (1.0f - y / (float) texture.Height);

                for (int x = 0; x < texture.Width; x++)
                {
                    int index = x + y * texture.Width;

                    colors[index] = color;
                }
            }

            texture.SetData(colors);
            return texture;
        }

        /// <summary>One texture of <see cref="Rectangle"/>s that will de drawed as an wall slice</summary>
        private IEnumerable<Rectangle> CreateSlices()
        {
            // One rectangle per texel column of a single tile. CastLevel adds the tile index times
            // the size to pick the tile in the strip.
            for (int i = 0; i < WallTextureSize; i++)
                yield return new Rectangle(i, 0, 1, WallTextureSize);
        }
        #endregion

        #region Others

        /// <summary>
        /// Released resources are set to null, so a second Dispose skips them.
        /// </summary>
        public void Dispose()
        {
            if (_floorCanvas != null)
            {
                _floorCanvas.Dispose();
                _floorCanvas = null;
            }

            FloorShadow?.Dispose();

            if(Batch != null)
            {
                Batch.Dispose();
                Batch = null;
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// The cast waits until a draw has consumed the previous results. The previous camera state
        /// is saved after the cast, so Raycast compares against the last cast.
        /// </summary>
        public override void OnUpdate(UpdateEventArgs args)
        {
            if (_drawn)
            {
                OnBeginCast();
                Raycast();

                _prevCameraDirection = Camera.Direction;
                _prevCameraPlane = Camera.Plane;
                _prevCameraPosition = Camera.Position;
            }

            _drawn = false;
        }

        /// <summary>Raycast all map</summary>
        public void Raycast()
        {
            // recast is true only when direction, plane or position changed since the last update. When
            // it is false, the wall and floor arrays keep their previous contents.
            bool recast = !OptimizeIdle || (Camera.Direction != _prevCameraDirection || Camera.Plane != _prevCameraPlane || Camera.Position != _prevCameraPosition);

            // Two slots per layer: even slots hold the left half of the columns and odd slots the
            // right half.
            Task[] tasks = new Task[WallLayers.Length * 2];

            if (recast)
            {
                for (int l = WallLayers.Length - 1; l >= 0; l--)
                {
                    // These are copied into locals so each lambda captures its own layer index and
                    // not the loop variable.
                    int level = l;
                    int widthOver2 = Width / 2;

                    (tasks[level * 2] = new Task(() =>
                    {
                        // Each column writes only its own entries in the layer arrays, and floor
                        // columns map to separate projection cells, so the two halves share no
                        // writes.
                        for (int i = 0; i < widthOver2; i++)
                        {
                            CastLevel(i, Map.Layers[level].Data, WallLayers[level].SourceRect, WallLayers[level].DestinationRect, WallLayers[level].Color, level);
                        }
                    })).Start();

                    (tasks[level * 2 + 1] = new Task(() =>
                    {
                        for (int i = widthOver2; i < Width; i++)
                        {
                            CastLevel(i, Map.Layers[level].Data, WallLayers[level].SourceRect, WallLayers[level].DestinationRect, WallLayers[level].Color, level);
                        }
                    })).Start();
                }
            }

            // Task slots are filled only when recast is true. Waiting on the unfilled array would meet
            // null entries.
            if (recast)
                Task.WaitAll(tasks);

            // The object list is rebuilt on every cast, even when walls are not recast, because
            // objects can move while the camera stays still.
            Objects = _scene.Entities
                .Filter<IRaycastObject>()
                .ToList();

            for (int i = 0; i < Width; i++)
            {
                // CastObjects does not read its column argument. Each pass rewrites the same
                // per-object entries from the current camera.
                CastObjects(i, Map.Layers[0].Data);
            }

            // Objects with zero height are dropped and the rest are ordered by height, smallest
            // first. OnDraw relies on this order to draw far objects before near walls cover them.
            _objectQueue = new Queue<int>(
                    Objects.Select((o, i) => new { index = i, dist = _objectOnScreen[i].Height })
                        .Where((o, i) => _objectOnScreen[i].Height > 0)
                        .OrderBy(x => x.dist).Select(x => x.index)
                );
        }

        /// <summary>Forces the raycast algorithm to be run in the next frame</summary>
        protected void ForceRedraw()
        {
            // Zeroed vectors differ from any normal camera state, so recast becomes true on the next
            // cast.
            _prevCameraDirection = default(Vector2);
            // Any one differing vector is enough, because Raycast checks the three with OR.
            _prevCameraPlane = default(Vector2);
            _prevCameraPosition = default(Vector2);
        }

        /// <summary>Cast all the objects</summary>
        private void CastObjects(int x, int[,] grid)
        {
            // Entries are keyed by position in Objects, so they match only the list built in the
            // same Raycast.
            for (int i = 0; i < Objects.Count; i++)
            {
                var o = Objects[i];

                if (o.Sprite == null)
                {
                    _objectOnScreen[i] = Rectangle.Empty;
                    continue;
                }

                // Lets the object pick its animation frame from the camera before its rectangle is
                // computed.
                o.UpdateFrameByCamera(Camera);

                Vector2 dir = o.Position - Camera.Position;

                // Inverse determinant of the camera matrix built from plane and direction. It is
                // used to move the object's offset into camera space.
                float multiplier = 1.0f / (Camera.Plane.X * Camera.Direction.Y - Camera.Direction.X * Camera.Plane.Y);

                // transX is the sideways offset along the plane, and transY is the depth along the
                // view direction.
                float transX = multiplier * (Camera.Direction.Y * dir.X - Camera.Direction.X * dir.Y);
                float transY = multiplier * (-Camera.Plane.Y * dir.X + Camera.Plane.X * dir.Y);

                // Objects at or behind the camera plane get an empty rectangle, which Raycast then
                // filters out of the queue.
                if (transY <= 0)
                {
                    _objectOnScreen[i] = Rectangle.Empty;
                    continue;
                }

                // Perspective divide to a screen column. For example, Width 320 with transX/transY
                // = 0.5 gives column 240.
                int xScreen = (int) ((Width / 2) * (1 + transX / transY));

                // Projected height shrinks with depth. With Height 480, depth 4 gives 120 and
                // depth 8 gives 60.
                int size = (int) (Height / transY);

                // Math.Abs throws on int.MinValue, so that result is skipped.
                if (size != int.MinValue)
                {
                    size = Math.Abs(size);

                    int top = -size / 2 + _floorHeight;

                    // The width keeps the sprite's aspect ratio. A 64x32 sprite at size 120
                    // becomes 240 wide.
                    double scale = (double) size / o.Sprite.Size.Y;

                    int width = (int) (o.Sprite.Size.X * scale);

                    xScreen -= width / 2;

                    // VerticalPosition raises the sprite by a world amount scaled by the same
                    // perspective as its height.
                    int vMove = (int) (Height * o.VerticalPosition / transY);

                    Rectangle rect = new Rectangle(
                        xScreen,
                        top - vMove,
                        width,
                        size
                    );

                    _objectOnScreen[i] = rect;

                    if (size < 85)
                    {
                        // Sizes below 85 are darkened linearly. Size 60 gives gray 180, and the
                        // largest gray is 84*3 = 252.
                        int gray = size * 3;
                        _objectColor[i] = new Color(gray, gray, gray);
                    }
                    else
                    {
                        _objectColor[i] = Color.White;
                    }

                    OnCastedObject(o, rect, i);
                }
            }
        }

        private enum Hit
        {
            None = 0,
            Wall = 1,
            Bound = 2,
        }

        /// <summary>Makes one row-only cast</summary>
        private void CastLevel(int x, int[,] grid, Rectangle[] sourceRect, Rectangle[] destinationRect, Color[] color, int levelIndex, Vector2? rayStart = null, Point? ignore = null, int depth = 0)
        {
            // Ray direction for this column: the view direction plus the plane scaled by the
            // column's cameraX.
            Vector2 dir = Camera.Direction + Camera.Plane * _cameraX[x];
            Vector2 start;

            if (rayStart != null)
                start = rayStart.Value;
            else
                start = Camera.Position;

            Point pos = start.ToPoint();

            // Distance the ray travels between two vertical grid lines, equal to |dir|/|dir.X|.
            // For dir (1,1) this is sqrt(2). A zero component never crosses those lines.
            float distX = dir.X == 0 ? float.MaxValue : FastSqrt(1 + (dir.Y * dir.Y) / (dir.X * dir.X));
            float distY = dir.Y == 0 ? float.MaxValue : FastSqrt(1 + (dir.X * dir.X) / (dir.Y * dir.Y));

            Hit hit = Hit.None;
            bool side = false;

            #region DDA
            float distanceX, distanceY;
            sbyte stepX, stepY;

            if (dir.X < 0)
            {
                stepX = -1;
                // Distance from the camera to the first grid line in each axis. These start the
                // DDA walk.
                distanceX = (Camera.Position.X - pos.X) * distX;
            }
            else
            {
                stepX = 1;
                distanceX = (pos.X + 1.0f - Camera.Position.X) * distX;
            }

            if (dir.Y < 0)
            {
                stepY = -1;
                distanceY = (Camera.Position.Y - pos.Y) * distY;
            }
            else
            {
                stepY = 1;
                distanceY = (pos.Y + 1.0f - Camera.Position.Y) * distY;
            }

            while (hit == Hit.None)
            {
                // Steps into whichever grid line is nearer. side is true when an X line was
                // crossed.
                if (distanceX < distanceY)
                {
                    distanceX += distX;
                    pos.X += stepX;
                    side = true;
                }
                else
                {
                    distanceY += distY;
                    pos.Y += stepY;
                    side = false;
                }

                // Leaving the grid clamps the cell back inside and stops the walk. The clamped
                // cell may be empty, which later marks the column empty.
                if (pos.X < 0) { hit = Hit.Bound; pos.X = 0; }
                else if (pos.X > grid.GetUpperBound(0)) { hit = Hit.Bound; pos.X = grid.GetUpperBound(0); }

                if (pos.Y < 0) { hit = Hit.Bound; pos.Y = 0; }
                else if (pos.Y > grid.GetUpperBound(1)) { hit = Hit.Bound; pos.Y = grid.GetUpperBound(1); }
                else if (grid[pos.X, pos.Y] > 0 && ignore != pos) { hit = Hit.Wall; }
            }
            #endregion

            // Distance to the wall measured along the view direction, not along the ray. Example:
            // side, pos.X 5, start.X 2.5, stepX 1, dir.X 1 gives 2.5.
            double perpendicularDistance = side ?
                ((pos.X - start.X + (1 - stepX) / 2) / (double) dir.X) :
                ((pos.Y - start.Y + (1 - stepY) / 2) / (double) dir.Y);

            // With Height 480 and distance 2.5: height 192 and top 144, so the slice is centered
            // on the horizon.
            int height = (int) (Height / perpendicularDistance);
            int top = -height / 2 + _floorHeight;

            // A cell value of 1 selects the first tile in the strip. 0 yields -1, which marks the
            // column empty so OnDraw skips it.
            int index = grid[pos.X, pos.Y] - 1;

            WallLayers[levelIndex].IsEmpty[x] = index < 0;

            // World coordinate along the wall where the ray lands. Its integer part re-derives the
            // hit cell, within the grid, for the offset lookup and the floor.
            double wall = side ? (start.Y + perpendicularDistance * dir.Y) : (start.X + perpendicularDistance * dir.X);

            if (!side && (int) wall >= 0 && (int) wall <= grid.GetUpperBound(0))
                pos.X = (int) wall;

            if (side && (int) wall >= 0 && (int) wall <= grid.GetUpperBound(1))
                pos.Y = (int) wall;

            wall -= Math.Truncate(wall);

            wall = Math.Abs(wall);

            // The fractional hit position picks the texel column. For example, 0.25 with size 64
            // gives 16.
            int texX = (int) (wall * WallTextureSize);

            if (side && dir.X > 0)
                texX = WallTextureSize - texX - 1;

            if (!side && dir.Y < 0)
                texX = WallTextureSize - texX - 1;

            sourceRect[x] = _slices[texX];
            // Moves to the tile in the horizontal strip. Index 2, texel 16 and size 64 give X 144.
            sourceRect[x].X += index * WallTextureSize;

            if (TextureOffsets[pos.X, pos.Y] > 0)
            {
                // For example, an offset of 0.5 with size 64 gives shift 32 and left 32. Texel 10
                // draws as 42, while texel 40 falls in the opened part.
                int shift = (int) (TextureOffsets[pos.X, pos.Y] * WallTextureSize);
                int left = WallTextureSize - shift;

                if (sourceRect[x].X % WallTextureSize < left)
                {
                    sourceRect[x].X += shift;
                }
                else if (pos != ignore && depth < 4)
                {
                    // In the opened part, the ray is cast again ignoring this cell to find the
                    // wall behind it. At most four nested casts are made, after which the shifted
                    // cell is drawn as is.
                    CastLevel(x, grid, sourceRect, destinationRect, color, levelIndex, start, pos, depth + 1);
                    return;
                }
            }

            destinationRect[x].Height = height;
            // Each higher layer is stacked one wall height above the previous one. With height 192
            // and top 144, layer 1 starts at -48.
            destinationRect[x].Y = top - height * levelIndex;

            // Slices shorter than Height/8 are darkened. With Height 480 the threshold is 60, and
            // height 40 gives gray 140.
            if (height < Height / 8)
            {
                int gray = (int) (height * 3.5f);
                color[x] = new Color(gray, gray, gray);
            }
            else
            {
                color[x] = Color.White;
            }

            // Only layer 0 drives the floor, starting below its wall slice.
            if (_hasFloor && levelIndex == 0)
                CastFloor(x, dir, pos, perpendicularDistance, side, wall);
        }

        /// <summary>Evil magic!</summary>
        [StructLayout(LayoutKind.Explicit)]
        struct EvilMagic
        {
            /// <summary>
            /// Both fields sit at offset 0, so writing Float and reading Int reinterprets the same
            /// four bytes.
            /// </summary>
            [FieldOffset(0)]
            public float Float;

            [FieldOffset(0)]
            public int Int;
        }

        /// <summary>Fast approximation of the square root.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float FastSqrt(float number)
        {
            if (number == 0) return 0;

            var evilMagic = new EvilMagic();

            float y = number * 0.5f;

            evilMagic.Float = number;
            // Bit manipulation on the reinterpreted value, then one Newton step for
            // 1/sqrt(number). Multiplying by number gives an approximate square root.
            evilMagic.Int = 0x5f375a86 - (evilMagic.Int >> 1);
            evilMagic.Float = evilMagic.Float * (1.5f - y * evilMagic.Float * evilMagic.Float);

            return evilMagic.Float * number;
        }
        /// <summary>Casts the floor for that X index. It's very expensive.</summary>
        private void CastFloor(int x, Vector2 rayDirection, Point mapPoint, double perpendicularDistance, bool side, double wallX)
        {
            // Only one column in FloorPixelization.X is sampled. Each one fills one canvas column.
            if (x % FloorPixelization.X != 0)
                return;

            // Floor rows start right below the layer-0 wall slice that CastLevel has just written
            // for this column.
            int start = WallLayers[0].DestinationRect[x].Bottom;

            double floorWallX, floorWallY;

            // Picks the floor point at the base of the hit wall, on the cell edge the ray crossed.
            if (side && rayDirection.X > 0)
            {
                floorWallX = mapPoint.X;
                floorWallY = mapPoint.Y + wallX;
            }
            else if (side && rayDirection.X < 0)
            {
                floorWallX = mapPoint.X + 1.0;
                floorWallY = mapPoint.Y + wallX;
            }
            else if (!side && rayDirection.Y > 0)
            {
                floorWallX = mapPoint.X + wallX;
                floorWallY = mapPoint.Y;
            }
            else
            {
                floorWallX = mapPoint.X + wallX;
                floorWallY = mapPoint.Y + 1.0;
            }

            double distanceWall = perpendicularDistance;

            // Rows within Height/20 of the horizon use a single texel per tile, because fine
            // sampling there would only shimmer.
            int floorLimitHeight = _floorHeight + Height / 20;

            for (int i = start; i < Height; i++)
            {
                if (i %FloorPixelization.Y != 0)
                    continue;

                // Weight from the camera (0) toward the wall base (1). With Height 480, row offset
                // 60 gives 4, and a wall at 8 gives 0.5, halfway.
                double currentDist = _floorDistance[i - _floorHeight] / distanceWall;

                if (currentDist == 1)
                    currentDist += 1e-7f;

                double currentFloorX = currentDist * floorWallX + (1.0 - currentDist) * Camera.Position.X;
                double currentFloorY = currentDist * floorWallY + (1.0 - currentDist) * Camera.Position.Y;

                // The sample point is truncated to a cell of the floor grid, and the tile number
                // follows the same one-based convention as walls.
                int tile = Map.Floor.Data[(int) currentFloorX, (int) currentFloorY] - 1;

                // Index in the reduced canvas. With Width 320, x=8 and row offset 6 give 2 + 3*80
                // = 242.
                int screenXY = (x / FloorPixelization.X) +  (((i - _floorHeight)/ FloorPixelization.Y) * (Width / FloorPixelization.X));

                if (tile >= 0) // The same as skipping void floors (value of <= 0)
                {
                    Point texPoint = i < floorLimitHeight ?
                        new Point(FloorTextureSize / 2 + tile * FloorTextureSize, FloorTextureSize / 2) :
                        new Point(((int) (currentFloorX * FloorTextureSize) % FloorTextureSize) + tile * FloorTextureSize, ((int) (currentFloorY * FloorTextureSize) % FloorTextureSize));

                    int indexPixel = texPoint.X + texPoint.Y * Map.Floor.TileSet.Texture.Width;

                    // Samples that would fall beyond the floor pixel copy are skipped, so the cell
                    // keeps its previous color.
                    if (_floorData.Length > indexPixel)
                        _floorProjection[screenXY] = _floorData[indexPixel];
                }
                else
                {
                    // Cells with no floor tile are cleared so that whatever lies behind them shows
                    // through.
                    _floorProjection[screenXY] = Color.Transparent;
                }
            }
        }
        #endregion
        #region Draw
        public override void OnDraw(DrawEventArgs args)
        {
            // Point sampling keeps texels sharp when one-pixel slices and the small floor canvas
            // are stretched.
            Batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, null);

            if (_hasFloor)
            {
                // The floor is re-uploaded every draw, even when the cast was skipped and its
                // contents are unchanged.
                _floorCanvas.SetData(_floorProjection);

                Batch.Draw(_floorCanvas, new Rectangle(0, _floorHeight, Width, _floorHeight), _floorCanvas.Bounds, Color.White);

                Batch.Draw(FloorShadow, new Vector2(0, _floorHeight), Color.White);
            }

            // Column indexes ordered by layer-0 slice height, shortest (farthest) first, so nearer
            // columns are drawn over farther ones.
            int[] sorted = WallLayers[0].DestinationRect
                .Select((r, x) => new { i = x, h = r.Height })
                .OrderBy(r => r.h)
                .Select(x => x.i)
                .ToArray();

            Rectangle prevTopRect = Rectangle.Empty;
            Rectangle biggest = Rectangle.Empty;

            foreach (var i in sorted)
            {
                for (int l = WallLayers.Length - 1; l >= 0; l--)
                {
                    if (!WallLayers[l].IsEmpty[i])
                    {
                        // Ends as the lowest non-empty layer's rectangle in this column.
                        prevTopRect = WallLayers[l].DestinationRect[i];

                        Batch.Draw(
                            Map.Layers[l].TileSet.Texture,
                            prevTopRect,
                            WallLayers[l].SourceRect[i],
                            WallLayers[l].Color[i]
                        );
                    }
                }

                while (_objectQueue.Any())
                {
                    int indexSorted = _objectQueue.Peek();
                    var objectRect = _objectOnScreen[indexSorted];

                    // An object is drawn once a column is taller than it, right after the farther
                    // walls. For example, with an object 50 high and columns 40 then 60, it is
                    // drawn after the 60 column. The check against biggest stops it when the
                    // previous column was already taller.
                    if (biggest.Height > objectRect.Height || prevTopRect.Height <= objectRect.Height)
                        break;

                    DrawObject();
                }

                // Holds this column's rectangle for the next column's check.
                biggest = prevTopRect;
            }

            // Objects nearer than every wall column are drawn last, on top.
            while (_objectQueue.Any())
            {
                DrawObject();
            }

            Batch.End();

            _drawn = true;
        }

        private void DrawObject()
        {
            int indexSorted = _objectQueue.Dequeue();
            var o = Objects[indexSorted];

            Rectangle rect = _objectOnScreen[indexSorted];
            // The source is the sprite's size offset by that size times Frame, which picks the
            // frame cell in the sheet.
            Rectangle realSource = new Rectangle(o.Sprite.Size * o.Frame, o.Sprite.Size);

            if (o.Sprite.Size.X != WallTextureSize || o.Sprite.Size.Y != WallTextureSize)
            {
                // Sprites not matching the wall tile size are scaled relative to it, centered
                // horizontally, and kept resting on the rectangle's bottom. For example, a 32x32
                // sprite with 64 tiles is drawn at half the width and height.
                int width = (int) (rect.Width * (float) o.Sprite.Size.X / WallTextureSize);
                int height = (int) (rect.Height * (float) o.Sprite.Size.Y / WallTextureSize);

                int left = rect.X + (rect.Width - width) / 2;
                int bottom = rect.Bottom - height;

                rect = new Rectangle(left, bottom, width, height);
            }

            // Zero-sized rectangles are skipped, though the object still leaves the queue.
            if (rect.Width > 0 && rect.Height > 0)
                o.Draw(Batch, rect, realSource, _objectColor[indexSorted]);
        }

        /// <summary>
        /// Creates one set of per-column arrays per map layer. The count matches Map.Layers, which
        /// CastLevel and OnDraw index in parallel.
        /// </summary>
        private IEnumerable<RaycastWallLayer> CreateLevels()
        {
            for (int i = 0; i < Map.Layers.Count; i++)
            {
                RaycastWallLayer result = new RaycastWallLayer
                {
                    DestinationRect = CreateLevelDestinationRectangles().ToArray(),
                    SourceRect = new Rectangle[Width],
                    Color = new Color[Width],
                    IsEmpty = new bool[Width]
                };

                yield return result;
            }
        }

        private IEnumerable<Rectangle> CreateLevelDestinationRectangles()
        {
            for (int i = 0; i < Width; i++)
            {
                // Each destination starts one pixel wide at its own column. CastLevel only
                // rewrites Y and Height.
                yield return new Rectangle(i, 0, 1, Height);
            }
        }
        #endregion
    }
}
