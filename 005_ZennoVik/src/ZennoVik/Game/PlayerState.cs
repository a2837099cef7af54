using System;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Game
{
    /// <summary>
    /// Contains serializable and readable information about a player.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    internal class PlayerState
    {
        private DateTime p_totalPlayTimeCalculateDate = DateTime.Now;

        /// <summary>
        /// Which index of players this controls. For single player games,
        /// usually 0. For multiplayer games, usually different from 0.
        /// </summary>
        [Serial(Optional = true, DefaultValue = 0)]
        public Int32 LocalPlayerIndex { get; set; }

        /// <summary>
        /// The money this player has.
        /// </summary>
        [Serial(Optional = true, DefaultValue = 0)]
        public Int32 Money { get; set; }

        /// <summary>
        /// The total amount of time this player has played, including time already played
        /// before.
        /// </summary>
        [Serial(Optional = true)]
        public TimeSpan TotalPlayTime
        {
            get => DateTime.Now - p_totalPlayTimeCalculateDate;
            
            // Internally stored as a virtual time that generates the total play time via
            // what it was previously.
            private set => p_totalPlayTimeCalculateDate = DateTime.Now - value;
        }

        /// <summary>
        /// Writes this instance's state to the specified writer.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <c>null</c>.</exception>
        public virtual void WriteTo(GenericSerialWriter writer)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            writer.ReflectiveWrite(this);
        }
        /// <summary>
        /// Reads this instance's state from the specified reader.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <c>null</c>.</exception>
        public virtual void ReadFrom(GenericSerialReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            reader.ReflectiveRead<PlayerState>(this);
        }
    }
}
