/*
 * Keeps a single-cell part's sprite matched to which of its eight neighbours it blends with and to
 * its current damage. The constructor hooks the part's attach, detach and built events. Attaching
 * creates the quad on the rules' layer and subscribes to health changes and to built/unbuilt
 * notifications for the eight surrounding cells; detaching blanks the sprite and removes those
 * subscriptions. Whenever the part or a neighbour is built or unbuilt, the eight-bit neighbour
 * code is recomputed. The sprite is then looked up in the rules by that code and chosen by the
 * relevant damage fraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZennoVik.Ships.Rendering;
using Halfling.Scene;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using ZennoVik.Ships.Parts.Ammo;

namespace ZennoVik.Ships.Parts.Graphics
{
    /// <summary>
    /// Represents a component that blends a <see cref="Part" />'s sprite with those of adjacent parts.
    /// </summary>
    internal class PartBlendSprite : ChainablePartComponent
    {
        #region Fields

        /// <summary>
        /// Null before attach and after detach; every update checks it, so events arriving then
        /// change nothing.
        /// </summary>
        ManagedShipQuad _quad;

        /// <summary>
        /// Holds one bit per neighbouring cell, set by RecalculateSitCode, and is serialized under
        /// the alias given.
        /// </summary>
        [Serial(Alias = "SitCode")]
        Byte _sitCode;

        #endregion

        #region Properties

        /// <summary>
        /// Hides the base Rules with the concrete type, so layer, categories and sprite lookup are
        /// reachable without casts.
        /// </summary>
        public new PartBlendSpriteRules Rules
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public PartBlendSprite(Part part, PartBlendSpriteRules rules)
            : base(part, rules, false)
        {
            // The neighbour code covers exactly eight surrounding cells, which only describes the
            // ring around a single cell.
            if (part.Size != IntVector2D.One)
            {
                throw new InvalidOperationException("A part blend sprite cannot be attached to a part whose size is not 1x1.");
            }

            this.Rules = rules;

            ((Component)part).Attached += OnPartAttached;
            ((Component)part).Detaching += OnPartDetaching;
            // Built drives the first neighbour-code calculation; before it, _sitCode keeps its
            // default or deserialized value.
            part.Built += OnPartBuilt;
            LocationChanged += OnLocationChanged;
        }

        #endregion

        #region Event Handlers

        private void OnPartAttached(Object sender, NodeEventArgs e)
        {
            // These subscriptions are removed again in OnPartDetaching, so they exist only while
            // attached.
            this.Part.OperationalHealthChanged += OnPartHealthChanged;
            this.Part.StructuralHealthChanged += OnPartHealthChanged;
            RegisterAdjacentCellHandlers();
            // The quad must exist first, because UpdateSprite does nothing while _quad is null;
            // the current _sitCode is used as is.
            CreateQuad();
            UpdateSprite();
        }

        private void OnPartDetaching(Object sender, NodeEventArgs e)
        {
            // The quad is blanked before the reference is dropped, so nothing stays drawn and
            // later updates become no-ops.
            ClearSprite();
            _quad = null;

            this.Part.OperationalHealthChanged -= OnPartHealthChanged;
            this.Part.StructuralHealthChanged -= OnPartHealthChanged;
            // The cells come from Part.Location, so this only removes the handlers registered
            // earlier if the location is unchanged since attach.
            UnregisterAdjacentCellHandlers();
        }

        private void OnPartBuilt(Object sender, EventArgs e)
        {
            RecalculateSitCode();
            UpdateSprite();
        }

        private void OnPartHealthChanged(Object sender, EventArgs e)
        {
            UpdateSprite();
        }

        private void OnLocationChanged(Object sender, EventArgs e)
        {
            // Only the quad position follows; neighbour code and cell handlers are not
            // recalculated here.
            if (_quad != null)
            {
                _quad.Location = Location;
            }
        }

        /// <summary>
        /// The cell argument is unused; any neighbour change recomputes all eight bits.
        /// </summary>
        private void OnAdjacentCellBuiltOrUnbuilt(IntVector2D cell)
        {
            RecalculateSitCode();
            UpdateSprite();
        }

        #endregion

        #region Methods

        private void RegisterAdjacentCellHandlers()
        {
            foreach (IntVector2D adjacentCell in GetEightAdjacentCells())
            {
                // Both notifications go to the same handler, so building and removing a neighbour
                // are treated alike.
                Ship.Parts.RegisterCellBuiltHandler(adjacentCell, OnAdjacentCellBuiltOrUnbuilt);
                Ship.Parts.RegisterCellUnbuiltHandler(adjacentCell, OnAdjacentCellBuiltOrUnbuilt);
            }
        }

        /// <summary>
        /// Removes the adjacent-cell handlers.
        /// </summary>
        private void UnregisterAdjacentCellHandlers()
        {
            foreach (IntVector2D adjacentCell in GetEightAdjacentCells())
            {
                Ship.Parts.UnregisterCellBuiltHandler(adjacentCell, OnAdjacentCellBuiltOrUnbuilt);
                Ship.Parts.UnregisterCellUnbuiltHandler(adjacentCell, OnAdjacentCellBuiltOrUnbuilt);
            }
        }

        private void ClearSprite()
        {
            if (_quad != null)
            {
                _quad.Sprite = null;
            }
        }

        private void CreateQuad()
        {
            // The quad starts without a sprite; UpdateSprite assigns one.
            _quad = new ManagedShipQuad(
                Ship.Renderer.GetLayerQuads(
                Rules.Layer),
                null,
                false,
                this.Location,
                Vector2D.Zero,
                Direction.Zero,
                Halfling.Timing.Time.Zero);
        }

        private void UpdateSprite()
        {
            if (_quad != null)
            {
                // With operational integrity, ShowWithoutStructure and the operational damage
                // fraction apply; otherwise ShowWithStructure and the structural fraction. A false
                // flag leaves the quad blank.
                if (Part.HasOperationalIntegrity)
                {
                    _quad.Sprite = Rules.ShowWithoutStructure
                        ? Rules.GetUnambiguousSprite(_sitCode).GetAtlasSpriteForDamage(Part.OperationalDamageFraction)
                        : null;
                }
                else
                {
                    _quad.Sprite = Rules.ShowWithStructure
                        ? Rules.GetUnambiguousSprite(_sitCode).GetAtlasSpriteForDamage(Part.StructuralDamageFraction)
                        : null;
                }
            }
        }

        private void RecalculateSitCode()
        {
            // Bits run clockwise from the top-left: bit 7 is (-1,-1), then (0,-1), (1,-1), (1,0),
            // (1,1), (0,1), (-1,1), and bit 0 is (-1,0). For example, blending neighbours only
            // above and below give 64 + 4 = 68.
            _sitCode = 0;
            if (CanBlendWith(Part.Location + new IntVector2D(-1, -1)))
            {
                _sitCode |= (1 << 7);
            }
            if (CanBlendWith(Part.Location + new IntVector2D(0, -1)))
            {
                _sitCode |= (1 << 6);
            }
            if (CanBlendWith(Part.Location + new IntVector2D(1, -1)))
            {
                _sitCode |= (1 << 5);
            }
            if (CanBlendWith(Part.Location + new IntVector2D(1, 0)))
            {
                _sitCode |= (1 << 4);
            }
            if (CanBlendWith(Part.Location + new IntVector2D(1, 1)))
            {
                _sitCode |= (1 << 3);
            }
            if (CanBlendWith(Part.Location + new IntVector2D(0, 1)))
            {
                _sitCode |= (1 << 2);
            }
            if (CanBlendWith(Part.Location + new IntVector2D(-1, 1)))
            {
                _sitCode |= (1 << 1);
            }
            if (CanBlendWith(Part.Location + new IntVector2D(-1, 0)))
            {
                _sitCode |= (1 << 0);
            }
        }

        private Boolean CanBlendWith(IntVector2D cell)
        {
            Part part = Ship.Parts[cell];
            // An empty cell never blends; otherwise at least one of the neighbour's type
            // categories must appear in BlendsWithCategories.
            return part != null && part.Rules.TypeCategories.Any(c => Rules.BlendsWithCategories.Contains(c));
        }

        private IEnumerable<IntVector2D> GetEightAdjacentCells()
        {
            // Same clockwise order as bits 7 down to 0 in RecalculateSitCode.
            yield return Part.Location + new IntVector2D(-1, -1);
            yield return Part.Location + new IntVector2D(0, -1);
            yield return Part.Location + new IntVector2D(1, -1);
            yield return Part.Location + new IntVector2D(1, 0);
            yield return Part.Location + new IntVector2D(1, 1);
            yield return Part.Location + new IntVector2D(0, 1);
            yield return Part.Location + new IntVector2D(-1, 1);
            yield return Part.Location + new IntVector2D(-1, 0);
        }

        #endregion
    }
}
