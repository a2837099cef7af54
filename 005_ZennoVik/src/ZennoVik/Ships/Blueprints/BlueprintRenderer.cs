using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;
using ZennoVik.Meta.GlobalRules;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Rendering;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Ships.Blueprints
{
    internal class BlueprintRenderer: ShipComponent, IDisposable
    {
        /// <summary>
        ///   Distance extension from the left/right/top/bottom of the bounding rectangle to which the screenshot extends.
        /// </summary>
        private const float BOUNDS_EXTEND = 3;

        [NotNull]
        public ShipBlueprintRules Rules
        {
            get { return Ship.Rules.Blueprints; }
        }

        public PrimitiveManager<AtlasQuad> PartQuads { get; }
            = new PrimitiveManager<AtlasQuad>(App.Graphics, PerformanceMode.VeryFrequent);
        public PrimitiveManager<AtlasQuad> InvalidPartQuads { get; }
            = new PrimitiveManager<AtlasQuad>(App.Graphics, PerformanceMode.VeryFrequent);
        public PrimitiveManager<AtlasQuad> ExternalWallQuads { get; }
            = new PrimitiveManager<AtlasQuad>(App.Graphics, PerformanceMode.VeryFrequent);
        public PrimitiveManager<AtlasQuad> DoorQuads { get; }
            = new PrimitiveManager<AtlasQuad>(App.Graphics, PerformanceMode.VeryFrequent);
        public PrimitiveManager<AtlasQuad> InvalidDoorQuads { get; }
            = new PrimitiveManager<AtlasQuad>(App.Graphics, PerformanceMode.VeryFrequent);
        private readonly HashSet<IGeometryRefreshable> _geometryRefreshes = new HashSet<IGeometryRefreshable>();

        private readonly PrimitiveManager<Quad> _prohibitedQuads
            = new PrimitiveManager<Quad>(App.Graphics, PerformanceMode.VeryFrequent);
        private readonly MultiDictionary<IntVector2D, ManagedPrimitive<Quad>> _prohibitedMPs
            = new MultiDictionary<IntVector2D, ManagedPrimitive<Quad>>(true);
        private readonly HashSet<BlueprintPart> _specialBlueprints = new HashSet<BlueprintPart>();

        public BlueprintRenderer([NotNull] Ship ship)
        {
            if (ship == null)
                throw new ArgumentNullException("ship");
            ship.BlueprintParts.ProhibitedCellAdded += AddProhibitedCell;
            ship.BlueprintParts.ProhibitedCellRemoved += RemoveProhibitedCell;
        }

        public void Dispose()
        {
            PartQuads.Dispose();
            InvalidPartQuads.Dispose();
            ExternalWallQuads.Dispose();
            DoorQuads.Dispose();
            InvalidDoorQuads.Dispose();
        }

        public void DrawBlueprintsAt(Vector2D location, Direction rotation, bool valid,
                                     bool drawSpecialBlueprints)
        {
            if (Ship.BlueprintParts.Count == 0)
                return;
            RefreshGeometry();
            var offset = Ship.BlueprintParts.LocalCenter;
            using (App.Graphics.PushTransform(Matrix.Translation(location)*Matrix.RotationZ(rotation)*
                                              Matrix.Translation(-offset)))
            {
                App.Graphics.SetToMaterial(valid ? Rules.Material : Rules.InvalidMaterial);
                PartQuads.Draw(App.Graphics);
                ExternalWallQuads.Draw(App.Graphics);
                if (InvalidPartQuads.Count > 0 || InvalidDoorQuads.Count > 0)
                {
                    App.Graphics.SetToMaterial(Rules.InvalidMaterial);
                    InvalidPartQuads.Draw(App.Graphics);
                    InvalidDoorQuads.Draw(App.Graphics);
                }
                App.Graphics.SetToMaterial(valid ? Rules.Material : Rules.InvalidMaterial);
                DoorQuads.Draw(App.Graphics);
                if (drawSpecialBlueprints)
                {
                    foreach (var part in _specialBlueprints)
                    {
                        // The +90 degree rotation is not applied to special blueprints so that teuchodarts face the right
                        // way, for example.
                        part.Rules.DrawSpecialBlueprints((Vector2D)part.Location, part.Rotation*DirHelper.Deg90ToRad,
                                                         part.Rotation, Color.White);
                    }
                }
            }
        }

        public void DrawProhibitedZones(float opacity)
        {
            using (App.Graphics.PushTransform(Node.WorldTransform))
            {
                App.Graphics.SetToMaterial(Game.Rules.GameGui.Build.ProhibitedZoneSprite);
                App.Graphics.Color *= new Color(1, 1, 1, opacity);
                _prohibitedQuads.Draw(App.Graphics);
            }
        }

        public void DrawBlueprints(float opacity, bool onlyInvalid = false)
        {
            RefreshGeometry();
            using (App.Graphics.PushTransform(Node.WorldTransform))
            {
                App.Graphics.SetMatrix(ShaderConstantIDs.InvShipRotMatrix, Matrix.RotationZ(-Ship.Rotation));
                Color tinter = new Color(1, 1, 1, opacity);
                if (!onlyInvalid)
                {
                    App.Graphics.SetToMaterial(Rules.Material);
                    App.Graphics.Color *= tinter;
                    PartQuads.Draw(App.Graphics);
                    ExternalWallQuads.Draw(App.Graphics);
                }
                if (InvalidPartQuads.Count > 0 || InvalidDoorQuads.Count > 0)
                {
                    App.Graphics.SetToMaterial(Rules.InvalidMaterial);
                    App.Graphics.Color *= tinter;
                    InvalidPartQuads.Draw(App.Graphics);
                    InvalidDoorQuads.Draw(App.Graphics);
                }
                if (!onlyInvalid)
                {
                    App.Graphics.SetToMaterial(Rules.Material);
                    App.Graphics.Color *= tinter;
                    DoorQuads.Draw(App.Graphics);
                    foreach (var part in _specialBlueprints)
                    {
                        part.Rules.DrawSpecialBlueprints((Vector2D)part.Location,
                                                         part.Rotation*DirHelper.Deg90ToRad, part.Rotation, tinter);
                    }
                }
            }
        }
        /// <summary>
        ///   Flashes the blueprint part at the location of the specified <paramref name="part" /> for the specified
        ///   <paramref name="count" /> of cycles, with each cycle lasting the specified <paramref name="interval" />. If
        ///   <paramref name="flashProhibitedZone" /> is <c>true</c>, the prohibited zone is flashed along the blueprint's
        ///   outline.
        /// </summary>
        public static async Task FlashInvalidPart([NotNull] CommonBasePart part, int count, Time interval,
                                                  bool flashProhibitedZone)
        {
            for (int i = 0; i < count; i++)
            {
                // Stop flashing if the part's been removed from the game in the mean time.
                if (part.Game == null)
                    return;
                await part.Game.Overlays.UntilAfterDrawOverlays();
                float startTime = (float)App.Clock.Time;
                while (App.Clock.Time < startTime + interval)
                {
                    // Stop flashing if the part's been removed from the game in the mean time.
                    if (part.Game == null)
                        return;
                    using (App.Graphics.PushTransform(part.Node.WorldTransform))
                    {
                        if (flashProhibitedZone)
                        {
                            App.Graphics.SetToMaterial(ZennoVikApp.Rules.Game.GameGui.Build.ProhibitedZoneSprite);
                            // Flash the prohibited zone - the cells it occupies.
                            foreach (var cell in part.GetProhibitedCells())
                            {
                                var rect = new Rect(cell, Vector2D.One);
                                var quad = new Quad(rect, ZennoVikApp.Rules.Game.GameGui.Build.ProhibitedZoneSprite);
                                App.Graphics.Draw(ref quad);
                            }
                            // At the same time, if the prohibited zone extends past the physical boundary of the blueprint
                            // part, flash that hitherto remaining section (the outer outline portion).
                            var fullRect = part.Rect;
                            var physicalRect = part.PhysicalRect;
                            if (fullRect != physicalRect)
                            {
                                foreach (var cell in fullRect.Where(c => !physicalRect.Contains(c)))
                                {
                                    var rect = new Rect(cell, Vector2D.One);
                                    var quad = new Quad(rect, ZennoVikApp.Rules.Game.GameGui.Build.ProhibitedZoneSprite);
                                    App.Graphics.Draw(ref quad);
                                }
                            }
                        }
                        // Flash the blueprint itself.
                        // HACK: the false is so the container doesn't draw any parts inside its blueprint (because they
                        // obviously aren't there).
                        part.Rules.DrawBlueprint(part.Rect.TopLeft, DirHelper.Deg90ToRad*part.Rotation,
                                                 part.Rotation, false);
                    }
                    await part.Game.Overlays.UntilAfterDrawOverlays();
                }
                // Wait out the rest of the interval.
                await App.Clock.UntilElapsed(interval);
            }
        }
        /// <summary>
        ///   Flashes the blueprint door at the location of the specified <paramref name="door" />.
        /// </summary>
        public static async Task FlashInvalidDoor([NotNull] CommonBaseDoor door, int count, Time interval)
        {
            for (int i = 0; i < count; i++)
            {
                // Flash it on and off.
                // Stop flashing if the door's been destroyed in the mean time.
                if (door.Node == null)
                    return;
                await door.Game.Overlays.UntilAfterDrawOverlays();
                float startTime = (float)App.Clock.Time;
                while (App.Clock.Time < startTime + interval)
                {
                    // Stop flashing if the door's been destroyed in the mean time.
                    if (door.Node == null)
                        return;
                    using (App.Graphics.PushTransform(door.Node.WorldTransform))
                    {
                        door.Rules.DrawBlueprint(door.Location.Center, 0, door.Location.Orientation, Color.White, false);
                    }
                    await door.Game.Overlays.UntilAfterDrawOverlays();
                }
                // Wait out the rest of the interval.
                await App.Clock.UntilElapsed(interval);
            }
        }

        public void AddProhibitedCell(IntVector2D cell)
        {
            ManagedPrimitive<Quad> mp;
            if (_prohibitedMPs.ContainsKey(cell))
            {
                mp = _prohibitedMPs[cell].First();
                _prohibitedMPs.Add(cell, mp);
            }
            else
            {
                var rect = new Rect(cell, Vector2D.One);
                var quad = new Quad(rect, ZennoVikApp.Rules.Game.GameGui.Build.ProhibitedZoneSprite);
                var newMP = _prohibitedQuads.CreatePrimitive(quad);
                _prohibitedMPs.Add(cell, newMP);
            }
        }

        public void RemoveProhibitedCell(IntVector2D cell)
        {
            var mp = _prohibitedMPs[cell].First();
            _prohibitedMPs[cell].Remove(mp);
            if (!_prohibitedMPs.ContainsKey(cell))
            {
                _prohibitedMPs.Remove(cell);
                mp.Dispose();
            }
        }

        public void AddSpecialBlueprint([NotNull] BlueprintPart blueprintPart)
        {
            if (blueprintPart == null)
                throw new ArgumentNullException("blueprintPart");
            _specialBlueprints.Add(blueprintPart);
        }

        public void RemoveSpecialBlueprint([NotNull] BlueprintPart blueprintPart)
        {
            if (blueprintPart == null)
                throw new ArgumentNullException("blueprintPart");
            _specialBlueprints.Remove(blueprintPart);
        }

        public void CaptureScreenShot([NotNull] RenderTarget rt)
        {
            if (rt == null)
                throw new ArgumentNullException("rt");
            if (Ship.BlueprintParts.Count == 0)
                return;
            RefreshGeometry();
            int renderWidth = rt.SourceSize.X, renderHeight = rt.SourceSize.Y;
            Rect rect = ((Rect)Ship.BlueprintParts.BoundingRect.Value).Inflate(BOUNDS_EXTEND, BOUNDS_EXTEND);
            float scale = Math.Min(renderWidth/rect.Width, renderHeight/rect.Height);
            var oldVP = App.Graphics.Viewport;
            App.Graphics.Viewport = new IntRect(0, 0, renderWidth, renderHeight);
            using (App.Graphics.PushTransform())
            using (App.Graphics.PushClipper())
            using (App.Graphics.PushRenderTarget(rt))
            {
                App.Graphics.Transform = Matrix.Scaling(2f/renderWidth*scale, -2f/renderHeight*scale);
                App.Graphics.Clipper = null;
                App.Graphics.Clear(Color.Zero, null, null);
                DrawBlueprintsAt(Vector2D.Zero, Direction.Zero, true, false);
            }
            App.Graphics.Viewport = oldVP;
        }

        public void SaveFullSizeScreenShotAs([NotNull] string filepath)
        {
            if (filepath == null)
                throw new ArgumentNullException("filepath");
            if (Ship.BlueprintParts.Count == 0)
                return;
            Rect rect = ((Rect)Ship.BlueprintParts.BoundingRect.Value).Inflate(BOUNDS_EXTEND, BOUNDS_EXTEND);
            var renderSize = (IntVector2D)rect.Size*64;
            renderSize.X = Math.Min(renderSize.X, 4096);
            renderSize.Y = Math.Min(renderSize.Y, 4096);
            RenderTarget rt = App.Graphics.CreateRenderTarget(renderSize);
            CaptureScreenShot(rt);
            Bitmap bmp = rt.ToBitmap(true);
            rt.Dispose();
            bmp.Save(filepath);
            bmp.Dispose();
        }

        /// <summary>
        ///   Registers the specified <paramref name="toRefresh" /> so that it may refresh its geometry before the next call
        ///   to <see cref="DrawBlueprints" />. If <paramref name="toRefresh" /> was already registered, nothing happens and
        ///   <c>false</c> is returned.
        /// </summary>
        /// <param name="toRefresh">
        ///   The new <see cref="IGeometryRefreshable" /> to register.
        /// </param>
        /// <returns>
        ///   <c>true</c> if <paramref name="toRefresh" /> wasn't already registered; <c>false</c> if it was.
        /// </returns>
        public bool RegisterGeometryRefresh(IGeometryRefreshable toRefresh)
        {
            return _geometryRefreshes.Add(toRefresh);
        }

        /// <summary>
        ///   Unregisters the specified <paramref name="toRefresh" /> so that it may no longer refresh its geometry before
        ///   the next call to <see cref="DrawBlueprints" />. If <paramref name="toRefresh" /> is not registered, nothing
        ///   happens and <c>false</c> is returned.
        /// </summary>
        /// <param name="toRefresh">
        ///   The new <see cref="IGeometryRefreshable" /> to unregister.
        /// </param>
        /// <returns>
        ///   <c>true</c> if <paramref name="toRefresh" /> was already registered; <c>false</c> if it wasn't.
        /// </returns>
        public bool UnregisterGeometryRefresh(IGeometryRefreshable toRefresh)
        {
            return _geometryRefreshes.Remove(toRefresh);
        }

        private void RefreshGeometry()
        {
            foreach (var toRefresh in _geometryRefreshes)
                toRefresh.RefreshGeometry(Ship);
            _geometryRefreshes.Clear();
        }
    }
}
