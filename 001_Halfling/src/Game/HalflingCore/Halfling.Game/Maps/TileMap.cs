using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Graphics;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Game.Maps
{
    /// <summary>
    /// Represents map of type consist of tiles of different types.
    /// </summary>
    [ReflectivePortableHashable]
    public class TileMap<TKey, TTileType> : IEnumerable<Tile<TKey, TTileType>>, IGenericSerializable, IDisposable
        where TKey : struct
        where TTileType : ITileType
    {
        [PortableHash]
        readonly TKey[,] _tiles;
        readonly TileMapNode<TKey, TTileType> _drawRoot;
        readonly Dictionary<Texture, GraphicsList<Quad>> _batches = new Dictionary<Texture, GraphicsList<Quad>>();
        bool _disposed;

        static readonly ShapeRelationTester CONTAINS_TEST = (pos, rect) => pos.Contains(rect);
        static readonly ShapeRelationTester INTERSECTS_TEST = (pos, rect) => pos.IntersectsWith(rect);
        static readonly ShapeRelationTester CONTAINED_BY_TEST = (pos, rect) => rect.Contains(pos);

        /// <summary>
        /// Gets tile from specified X and Y zero based index.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="x"/> is out of range of <see cref="Width"/> or <paramref name="y"/> is out of
        /// range of <see cref="Height"/>
        /// </exception>
        public Tile<TKey, TTileType> this[int x, int y]
        {
            get
            {
                if (x < 0 || x >= Width)
                    throw new ArgumentOutOfRangeException("x");
                if (y < 0 || y >= Height)
                    throw new ArgumentOutOfRangeException("y");
                return new Tile<TKey, TTileType>(x, y, TileSize, _tiles[x, y], TileSet);
            }
        }

        public ITileSet<TKey, TTileType> TileSet { get; private set; }

        /// <summary>
        /// Width and Height in pixels.
        /// </summary>
        public Vector2D PixelSize { get { return new Vector2D(Width * TileSize.X, Height * TileSize.Y); } }

        /// <summary>
        /// Width in tiles.
        /// </summary>
        public int Width { get { return _tiles.GetLength(0); } }

        /// <summary>
        /// Height in tiles.
        /// </summary>
        public int Height { get { return _tiles.GetLength(1); } }

        public Vector2D TileSize { get; private set; }

        public Rect BoundingRect { get { return new Rect(Vector2D.Zero, PixelSize); } }

        public TileMap(ITileSet<TKey, TTileType> tileSet, int width, int height, Vector2D tileSize, Vector2D bspCellSize, TKey blankType)
        {
            if (tileSet == null)
                throw new ArgumentNullException("tileSet");

            TileSet = tileSet;
            TileSize = tileSize;
            _tiles = new TKey[width, height];
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    _tiles[x, y] = blankType;
                }
            }
            Rect nodeRect = BoundingRect;
            int depth =
                (int)(Math.Log(nodeRect.Width / bspCellSize.X, 2) + 0.5) +
                (int)(Math.Log(nodeRect.Height / bspCellSize.Y, 2) + 0.5);
            _drawRoot = new TileMapNode<TKey, TTileType>(nodeRect, depth, tileSize, null);
            FillDrawTree();
            PrepareForStaticRendering();
        }

        public TileMap(ITileSet<TKey, TTileType> tileSet, int width, int height, Vector2D tileSize,
            Vector2D bspCellSize, IRand rand, IList<TKey> randomSet = null)
        {
            if (tileSet == null)
                throw new ArgumentNullException("tileSet");
            if (rand == null)
                throw new ArgumentNullException("rand");

            TileSet = tileSet;
            TileSize = tileSize;
            _tiles = new TKey[width, height];
            if (randomSet != null)
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        _tiles[x, y] = randomSet[rand.Int32(0, randomSet.Count - 1)];
                    }
                }
            }
            else
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        _tiles[x, y] = tileSet.PickRandomKey(rand);
                    }
                }
            }
            Rect nodeRect = BoundingRect;
            int depth =
                (int)(Math.Log(nodeRect.Width / bspCellSize.X, 2) + 0.5) +
                (int)(Math.Log(nodeRect.Height / bspCellSize.Y, 2) + 0.5);
            _drawRoot = new TileMapNode<TKey, TTileType>(nodeRect, depth, tileSize, null);
            FillDrawTree();
            PrepareForStaticRendering();
        }

        public TileMap(ITileSet<TKey, TTileType> tileSet, TKey[,] map, Vector2D tileSize, Vector2D bspCellSize)
        {
            if (tileSet == null)
                throw new ArgumentNullException("tileSet");
            if (map == null)
                throw new ArgumentNullException("map");

            TileSet = tileSet;
            TileSize = tileSize;
            _tiles = (TKey[,])map.Clone();
            Rect nodeRect = BoundingRect;
            int depth =
                (int)(Math.Log(nodeRect.Width / bspCellSize.X, 2) + 0.5) +
                (int)(Math.Log(nodeRect.Height / bspCellSize.Y, 2) + 0.5);
            _drawRoot = new TileMapNode<TKey, TTileType>(nodeRect, depth, tileSize, null);
            FillDrawTree();
            PrepareForStaticRendering();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (var graphicsList in _batches.Values)
                    {
                        graphicsList.Dispose();
                    }
                    _batches.Clear();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Changes tile of map to another type.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="x"/> is out of range of <see cref="Width"/> or <paramref name="y"/> is out of
        /// range of <see cref="Height"/>
        /// </exception>
        /// <exception cref="ArithmeticException">
        /// Thrown if <paramref name="key"/> is not present at tile set tied to this instance of tile map.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public virtual void SetTile(int x, int y, TKey key)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (x < 0 || x >= Width)
                throw new ArgumentOutOfRangeException("x");
            if (y < 0 || y >= Height)
                throw new ArgumentOutOfRangeException("y");
            if (!TileSet.ContainsKey(key))
                throw new ArithmeticException("key");

            if (!_tiles[x, y].Equals(key))
            {
                var nodeRect = new Rect(x * TileSize.X, y * TileSize.Y, TileSize.X, TileSize.Y);
                _drawRoot.ReplaceTile(nodeRect, key, TileSet, RemoveDrawInfo, InsertDrawInfo, ReplaceDrawInfo);
                _tiles[x, y] = key;
            }
        }

        /// <summary>
        /// Changes tile of map to another type.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if <paramref name="x"/> is out of range of <see cref="Width"/> or <paramref name="y"/> is out of
        /// range of <see cref="Height"/>
        /// </exception>
        /// <exception cref="ArithmeticException">
        /// Thrown if <paramref name="type"/> is not present at tile set tied to this instance of tile map.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public void SetTile(int x, int y, TTileType type)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            TKey key = TileSet.KeyOf(type);
            SetTile(x, y, key);
        }

        /// <summary>
        /// Applies all changes created by <see cref="SetTile(int, int, TKey)"/>. May result in big performance boost
        /// if used properly.
        /// </summary>
        public void Apply()
        {
            foreach (var batch in _batches.Values)
            {
                batch.Apply();
            }
        }

        /// <summary>
        /// Draws only tiles that are visible at the renderer's currently active view rectangle.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public void Draw()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            Draw(App.Renderer.GetCurrentViewRect());
        }
        /// <summary>
        /// Draws only tiles that are visible at specified rectangle relative to map coordinate origin.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public virtual void Draw(Rect displayRect)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (_batches.Count <= 1)
            {
                foreach (var batch in _batches.Keys)
                {
                    _drawRoot.Draw(displayRect, batch, DrawBatchRange);
                }
            }
            else
            {
                var drawInfo = _drawRoot.MakeDrawInfo(displayRect);
                Draw(drawInfo);
            }
        }
        /// <summary>
        /// Draws only tiles that are visible at specified rectangle relative to map coordinate origin.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="drawInfo"/> is null
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public virtual void Draw(MapDrawInfo drawInfo)
        {
            if (drawInfo == null)
                throw new ArgumentNullException("drawInfo");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            foreach (var batch in _batches.Keys)
            {
                _drawRoot.Draw(drawInfo, batch, DrawBatchRange);
            }
        }

        /// <summary>
        /// Pre-calculates a draw info for further usage.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public MapDrawInfo MakeDrawInfo()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            return MakeDrawInfo(App.Renderer.GetCurrentViewRect());
        }
        /// <summary>
        /// Pre-calculates a draw info for further usage.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public MapDrawInfo MakeDrawInfo(Rect displayRect)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            return _drawRoot.MakeDrawInfo(displayRect);
        }

        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public IEnumerator<Tile<TKey, TTileType>> GetEnumerator()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    yield return this[x, y];
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public Tile<TKey, TTileType>[,] GetTiles()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            var result = new Tile<TKey, TTileType>[Width, Height];
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    result[x, y] = this[x, y];
                }
            }
            return result;
        }

        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public TKey[,] ToArray()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            return (TKey[,])_tiles.Clone();
        }

        #region Serialization

        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="writer"/> is null
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public virtual void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            writer.Write(_tiles, false, false, progressTracker);
        }

        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="tileSet"/> is null
        /// </exception>
        public static IGenericDeserializer CreateDeserializer(ITileSet<TKey, TTileType> tileSet, Vector2D tileSize,
            Vector2D bspCellSize)
        {
            return new TileMapDeserializer<TKey, TTileType>(tileSet, tileSize, bspCellSize);
        }

        #endregion

        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public bool Contains(int x, int y)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            return x >= 0 && x < Width && y >= 0 && y < Height;
        }
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public bool Contains(int x, int y, TKey key)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            return Contains(x, y) && _tiles[x, y].Equals(key);
        }
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public bool Contains(int x, int y, TTileType type)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            return Contains(x, y) ? TileSet[_tiles[x, y]].Equals(type) : false;
        }

        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public Tile<TKey, TTileType>[] FindAt(Rect pos)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (pos.X % TileSize.X == 0 && pos.Y % TileSize.Y == 0 && pos.Width == TileSize.X && pos.Height == TileSize.Y)
            {
                int x = (int)(pos.X / TileSize.X), y = (int)(pos.Y / TileSize.Y);
                if (!Contains(x, y))
                    return new Tile<TKey, TTileType>[0];
                return new[] { this[x, y] };
            }
            return new Tile<TKey, TTileType>[0];
        }

        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="area"/> is null
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public Tile<TKey, TTileType>[] FindWithin(IShape area)
        {
            if (area == null)
                throw new ArgumentNullException("area");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            return FindWithin(area, CONTAINS_TEST, INTERSECTS_TEST);
        }

        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="contains"/> or <paramref name="intersects"/> are null
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public Tile<TKey, TTileType>[] FindWithin(IShape area, ShapeRelationTester contains, ShapeRelationTester intersects)
        {
            if (contains == null)
                throw new ArgumentNullException("contains");
            if (intersects == null)
                throw new ArgumentNullException("intersects");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            var found = new List<Tile<TKey, TTileType>>();
            IntRect area1 = new IntRect(0, 0, Width, Height);
            Rect area1F = new Rect(0, 0, PixelSize.X, PixelSize.Y);
            FindWithin(area, area1, area1F, found, contains, intersects);
            return found.ToArray();
        }

        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="area"/> is null
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public Tile<TKey, TTileType>[] FindContains(IShape area)
        {
            if (area == null)
                throw new ArgumentNullException("area");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            return FindContains(area, CONTAINED_BY_TEST);
        }

        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="containedBy"/> is null
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public Tile<TKey, TTileType>[] FindContains(IShape area, ShapeRelationTester containedBy)
        {
            if (containedBy == null)
                throw new ArgumentNullException("containedBy");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            var found = new List<Tile<TKey, TTileType>>();
            IntRect area1 = new IntRect(0, 0, Width, Height);
            Rect area1F = new Rect(0, 0, PixelSize.X, PixelSize.Y);
            FindContains(area, area1, area1F, found, containedBy);
            return found.ToArray();
        }

        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="area"/> is null
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public Tile<TKey, TTileType>[] FindIntersectsWith(IShape area)
        {
            if (area == null)
                throw new ArgumentNullException("area");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            return FindIntersectsWith(area, INTERSECTS_TEST);
        }

        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="intersects"/> is null
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if this instance has already been disposed.
        /// </exception>
        public Tile<TKey, TTileType>[] FindIntersectsWith(IShape area, ShapeRelationTester intersects)
        {
            if (intersects == null)
                throw new ArgumentNullException("intersects");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            var found = new List<Tile<TKey, TTileType>>();
            IntRect area1 = new IntRect(0, 0, Width, Height);
            Rect area1F = new Rect(0, 0, PixelSize.X, PixelSize.Y);
            FindIntersectsWith(area, area1, area1F, found, intersects);
            return found.ToArray();
        }

        void FindWithin(IShape pos, IntRect cur, Rect curF, ICollection<Tile<TKey, TTileType>> found, ShapeRelationTester contains, ShapeRelationTester intersects)
        {
            if (contains(pos, curF))
            {
                for (int y = cur.Top; y < cur.Bottom; ++y)
                {
                    for (int x = cur.Left; x < cur.Right; ++x)
                    {
                        found.Add(this[x, y]);
                    }
                }
                return;
            }
            if (intersects(pos, curF))
            {
                if (cur.Width > 1)
                {
                    IntRect left1 = new IntRect(cur.X, cur.Y, cur.Width / 2, cur.Height);
                    Rect left1F = new Rect(curF.X, curF.Y, left1.Width * TileSize.X, curF.Height);
                    FindWithin(pos, left1, left1F, found, contains, intersects);
                    IntRect right1 = new IntRect(left1.Right, cur.Y, cur.Width - left1.Width, cur.Height);
                    Rect right1F = new Rect(right1.X * TileSize.X, curF.Y, right1.Width * TileSize.X, curF.Height);
                    FindWithin(pos, right1, right1F, found, contains, intersects);
                    return;
                }
                if (cur.Height > 1)
                {
                    IntRect top1 = new IntRect(cur.X, cur.Y, cur.Width, cur.Height / 2);
                    Rect top1F = new Rect(curF.X, curF.Y, curF.Width, top1.Height * TileSize.Y);
                    FindWithin(pos, top1, top1F, found, contains, intersects);
                    IntRect bottom1 = new IntRect(cur.X, top1.Bottom, cur.Width, cur.Height - top1.Height);
                    Rect bottom1F = new Rect(curF.X, bottom1.Y * TileSize.Y, curF.Width, bottom1.Height * TileSize.Y);
                    FindWithin(pos, bottom1, bottom1F, found, contains, intersects);
                }
            }
        }

        void FindContains(IShape pos, IntRect cur, Rect curF, ICollection<Tile<TKey, TTileType>> found, ShapeRelationTester containedBy)
        {
            if (containedBy(pos, curF))
            {
                if (cur.Width > 1)
                {
                    IntRect left1 = new IntRect(cur.X, cur.Y, cur.Width / 2, cur.Height);
                    Rect left1F = new Rect(curF.X, curF.Y, left1.Width * TileSize.X, curF.Height);
                    FindContains(pos, left1, left1F, found, containedBy);
                    IntRect right1 = new IntRect(left1.Right, cur.Y, cur.Width - left1.Width, cur.Height);
                    Rect right1F = new Rect(right1.X * TileSize.X, curF.Y, right1.Width * TileSize.X, curF.Height);
                    FindContains(pos, right1, right1F, found, containedBy);
                    return;
                }
                if (cur.Height > 1)
                {
                    IntRect top1 = new IntRect(cur.X, cur.Y, cur.Width, cur.Height / 2);
                    Rect top1F = new Rect(curF.X, curF.Y, curF.Width, top1.Height * TileSize.Y);
                    FindContains(pos, top1, top1F, found, containedBy);
                    IntRect bottom1 = new IntRect(cur.X, top1.Bottom, cur.Width, cur.Height - top1.Height);
                    Rect bottom1F = new Rect(curF.X, bottom1.Y * TileSize.Y, curF.Width, bottom1.Height * TileSize.Y);
                    FindContains(pos, bottom1, bottom1F, found, containedBy);
                    return;
                }
                found.Add(this[cur.X, cur.Y]);
            }
        }

        void FindIntersectsWith(IShape pos, IntRect cur, Rect curF, ICollection<Tile<TKey, TTileType>> found, ShapeRelationTester intersects)
        {
            if (intersects(pos, curF))
            {
                if (cur.Width > 1)
                {
                    IntRect left1 = new IntRect(cur.X, cur.Y, cur.Width / 2, cur.Height);
                    Rect left1F = new Rect(curF.X, curF.Y, left1.Width * TileSize.X, curF.Height);
                    FindIntersectsWith(pos, left1, left1F, found, intersects);
                    IntRect right1 = new IntRect(left1.Right, cur.Y, cur.Width - left1.Width, cur.Height);
                    Rect right1F = new Rect(right1.X * TileSize.X, curF.Y, right1.Width * TileSize.X, curF.Height);
                    FindIntersectsWith(pos, right1, right1F, found, intersects);
                    return;
                }
                if (cur.Height > 1)
                {
                    IntRect top1 = new IntRect(cur.X, cur.Y, cur.Width, cur.Height / 2);
                    Rect top1F = new Rect(curF.X, curF.Y, curF.Width, top1.Height * TileSize.Y);
                    FindIntersectsWith(pos, top1, top1F, found, intersects);
                    IntRect bottom1 = new IntRect(cur.X, top1.Bottom, cur.Width, cur.Height - top1.Height);
                    Rect bottom1F = new Rect(curF.X, bottom1.Y * TileSize.Y, curF.Width, bottom1.Height * TileSize.Y);
                    FindIntersectsWith(pos, bottom1, bottom1F, found, intersects);
                    return;
                }
                found.Add(this[cur.X, cur.Y]);
            }
        }

        void FillDrawTree()
        {
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    Rect nodeRect = new Rect(x * TileSize.X, y * TileSize.Y, TileSize.X, TileSize.Y);
                    NodeTile<TKey> nodeTile = new NodeTile<TKey>(nodeRect, _tiles[x, y], false);
                    _drawRoot.AddTile(nodeTile);
                }
            }
        }

        void PrepareForStaticRendering()
        {
            MakeBatches();
            _drawRoot.PrepareForRendering(AddDrawInfo, TileSet);
            Apply();
        }

        void MakeBatches()
        {
            foreach (var tileType in TileSet)
            {
                if (!_batches.ContainsKey(tileType.Texture))
                {
                    _batches.Add(tileType.Texture, new GraphicsList<Quad>(App.Renderer));
                }
            }
        }

        int AddDrawInfo(TileDrawInfo drawInfo)
        {
            GraphicsList<Quad> batch = _batches[drawInfo.Texture];
            batch.Add(drawInfo.Quad);
            return batch.Count - 1;
        }

        void RemoveDrawInfo(Texture tex, int index)
        {
            GraphicsList<Quad> batch = _batches[tex];
            batch.RemoveAt(index);
        }

        void InsertDrawInfo(int index, TileDrawInfo drawInfo)
        {
            GraphicsList<Quad> batch = _batches[drawInfo.Texture];
            batch.Insert(index, drawInfo.Quad);
        }

        void ReplaceDrawInfo(int index, TileDrawInfo drawInfo)
        {
            GraphicsList<Quad> batch = _batches[drawInfo.Texture];
            batch[index] = drawInfo.Quad;
        }

        void DrawBatchRange(Texture tex, int low, int high)
        {
            GraphicsList<Quad> batch = _batches[tex];
            App.Renderer.SetToMaterial(tex);
            batch.Draw(App.Renderer, low, high - low + 1);
        }
    }
}
