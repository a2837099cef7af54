/*
 * Rebuilds a tile map from serialized data. The constructor stores the tile set, tile size and bsp
 * cell size for later use. CanRead accepts only the exact closed TileMap type. Read pulls the
 * two-dimensional key array from the reader and passes it to the TileMap constructor that takes a
 * key array.
 */
using System;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Game.Maps
{
    internal class TileMapDeserializer<TKey, TTileType> : IGenericDeserializer
        where TKey : struct
        where TTileType : ITileType
    {
        readonly ITileSet<TKey, TTileType> _tileSet;
        readonly Vector2D _tileSize, _bspCellSize;

        public TileMapDeserializer(ITileSet<TKey, TTileType> tileSet, Vector2D tileSize, Vector2D bspCellSize)
        {
            if (tileSet == null)
                throw new ArgumentNullException("tileSet");

            _tileSet = tileSet;
            _tileSize = tileSize;
            _bspCellSize = bspCellSize;
        }

        public bool CanRead(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Exact type equality, so subclasses of TileMap are rejected.
            return type == typeof(TileMap<TKey, TTileType>);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (type == null)
                throw new ArgumentNullException("type");

            TKey[,] tiles = reader.Read<TKey[,]>(false, false, false, progressTracker);
            // The constructor copies the array and rebuilds the draw tree and texture batches, so
            // the returned map is ready to draw.
            return new TileMap<TKey, TTileType>(_tileSet, tiles, _tileSize, _bspCellSize);
        }
    }
}
