using Halfling.Geometry;
using ZennoVik.Ships.Parts;
using System;
using System.Collections.Generic;

namespace ZennoVik
{
    /// <summary>
    ///     Contains useful extensions for base game types.
    /// </summary>
    internal static class Extensions
    {
        #region Public Methods

        /// <summary>
        ///     Returns a money string.
        /// </summary>
        /// <param name="money">
        ///     The money.
        /// </param>
        /// <returns>
        ///     A string containing the money followed by a currency
        ///     symbol.
        /// </returns>
        public static string ToMoneyString(this int money)
            => $"{money:n0}₡";

        /// <summary>
        ///     Returns a formatted Xml cost string.
        /// </summary>
        /// <param name="cost">
        ///     The cost.
        /// </param>
        /// <returns>
        ///     A string containing the cost in the format of an Xml element.
        /// </returns>
        public static string ToXmlCostString(this int cost)
        {
            if (cost < 0)
            {
                return $@"<cyan>+{(-cost).ToMoneyString()}</cyan>";
            }
            else
            {
                return $@"<green>{cost.ToMoneyString()}</green>";
            }
        }

        /// <summary>
        ///     Returns a formatted Xml cost string.
        /// </summary>
        /// <param name="cost">
        ///     The cost.
        /// </param>
        /// <param name="game">
        ///     The game
        /// </param>
        /// <returns>
        ///     A string containing the cost in the format of an Xml element.
        /// </returns>
        public static string ToXmlCostString(this int cost, Game.GameRoot game)
        {
            if (game is null)
            {
                throw new ArgumentNullException(nameof(game));
            }

            return cost.ToXmlCostString(game.PlayerState.Money);
        }

        /// <summary>
        ///     Returns a formatted Xml cost string.
        /// </summary>
        /// <param name="cost">
        ///     The cost.
        /// </param>
        /// <param name="maxCost">
        ///     The maximum desirable cost. Costs above this cost will be shown
        ///     in red. Costs below it are shown in green.
        /// </param>
        /// <returns>
        ///     A string containing the cost in the format of an Xml element.
        /// </returns>
        public static string ToXmlCostString(this int cost, int maxCost)
        {
            if (cost < 0)
            {
                return $@"<cyan>+{(-cost).ToMoneyString()}</cyan>";
            }
            else if (cost <= maxCost)
            {
                return $@"<green>{cost.ToMoneyString()}</green>";
            }
            else
            {
                return $@"<red>{cost.ToMoneyString()}</red>";
            }
        }

        public static IEnumerable<IntVector2D> GetAdjacentCells(this IntRect rect,
            AdjacencyFlags adjacency = AdjacencyFlags.Sides)
        {
            if ((adjacency & AdjacencyFlags.TopLeft) != 0)
            {
                yield return new IntVector2D(rect.Left - 1, rect.Top - 1);
            }
            if ((adjacency & AdjacencyFlags.Top) != 0)
            {
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    yield return new IntVector2D(x, rect.Top - 1);
                }
            }
            if ((adjacency & AdjacencyFlags.TopRight) != 0)
            {
                yield return new IntVector2D(rect.Right, rect.Top - 1);
            }
            if ((adjacency & AdjacencyFlags.Right) != 0)
            {
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    yield return new IntVector2D(rect.Right, y);
                }
            }
            if ((adjacency & AdjacencyFlags.BottomRight) != 0)
            {
                yield return new IntVector2D(rect.Right, rect.Bottom);
            }
            if ((adjacency & AdjacencyFlags.Bottom) != 0)
            {
                for (int x = rect.Right - 1; x >= rect.Left; x--)
                {
                    yield return new IntVector2D(x, rect.Bottom);
                }
            }
            if ((adjacency & AdjacencyFlags.BottomLeft) != 0)
            {
                yield return new IntVector2D(rect.Left - 1, rect.Bottom);
            }
            if ((adjacency & AdjacencyFlags.Left) != 0)
            {
                for (int y = rect.Bottom - 1; y >= rect.Top; y--)
                {
                    yield return new IntVector2D(rect.Left - 1, y);
                }
            }
        }
        #endregion Public Methods
    }
}
