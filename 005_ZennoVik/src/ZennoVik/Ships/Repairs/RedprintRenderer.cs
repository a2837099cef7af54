using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Repairs
{
    internal class RedprintRenderer : ShipComponent, IDisposable
    {
        public ShipRedprintRules Rules => Ship.Rules.Redprints;

        public PrimitiveManager<AtlasQuad> PartQuads { get; } =
            new PrimitiveManager<AtlasQuad>(
                App.Graphics,
#if DEBUG
                Halfling.Graphics.PerformanceMode.CreateDevelopmentAssets
                | Halfling.Graphics.PerformanceMode.CreateDebugAssetsWhereNeeded
                | 
#endif
                Halfling.Graphics.PerformanceMode.EnableDynamicVertexBuffers);
        
        public PrimitiveManager<AtlasQuad> ExternalWallQuads { get; } =
            new PrimitiveManager<AtlasQuad>(
                App.Graphics,
#if DEBUG
                Halfling.Graphics.PerformanceMode.CreateDevelopmentAssets
                | Halfling.Graphics.PerformanceMode.CreateDebugAssetsWhereNeeded
                | 
#endif
                Halfling.Graphics.PerformanceMode.EnableDynamicVertexBuffers);
        
        public PrimitiveManager<AtlasQuad> DoorQuads { get; } =
            new PrimitiveManager<AtlasQuad>(
                App.Graphics,
#if DEBUG
                Halfling.Graphics.PerformanceMode.CreateDevelopmentAssets
                | Halfling.Graphics.PerformanceMode.CreateDebugAssetsWhereNeeded
                | 
#endif
                Halfling.Graphics.PerformanceMode.EnableDynamicVertexBuffers);
        
        public PrimitiveManager<AtlasQuad> IndicatorQuads { get; } =
            new PrimitiveManager<AtlasQuad>(
                App.Graphics,
#if DEBUG
                Halfling.Graphics.PerformanceMode.CreateDevelopmentAssets
                | Halfling.Graphics.PerformanceMode.CreateDebugAssetsWhereNeeded
                | 
#endif
                Halfling.Graphics.PerformanceMode.EnableDynamicVertexBuffers);

        private readonly HashSet<IGeometryRefreshable> _geometryRefreshes = new HashSet<IGeometryRefreshable>();

        private readonly Dictionary<Part, ManagedShipQuad> _damagedPartQuads =
            new Dictionary<Part, ManagedShipQuad>();

        public RedprintRenderer(Ship ship)
        {
            if (ship == null) throw new ArgumentNullException(nameof(ship));

            ship.Parts.DamagedPartAdded += OnDamagedPartAdded;
            ship.Parts.DamagedPartRemoved += OnDamagedPartRemoved;
        }

        public void Dispose()
        {
            PartQuads.Dispose();
            ExternalWallQuads.Dispose();
            DoorQuads.Dispose();
            IndicatorQuads.Dispose();
        }

        public void DrawRedprintsGhost(Vector2D location, Direction rotation,
            Halfling.Graphics.Color color, float scale = 1, Vector2D? customCenterOffset = null)
        {
            RefreshGeometry();

            var center = customCenterOffset ?? Ship.BlueprintParts.LocalCenter;
            
            using (App.Graphics.PushTransform(
                Matrix.Translation(location) *
                Matrix.RotationZ((float)rotation) *
                Matrix.Scaling(scale, scale) *
                Matrix.Translation(-center)))
            {
	            App.Graphics.SetToMaterial(Rules.Material);
	            App.Graphics.Color = color;
	            
	            PartQuads.Draw(App.Graphics);
	            ExternalWallQuads.Draw(App.Graphics);
	            DoorQuads.Draw(App.Graphics);
            }
        }

        public void DrawRedprints(float opacity)
        {
            RefreshGeometry();

            using (App.Graphics.PushTransform(Node.WorldTransform))
            {
                App.Graphics.SetMatrix(ShaderConstantIDs.InvShipRotMatrix, Matrix.RotationZ(-(float)Ship.Rotation));
	            
                App.Graphics.SetToMaterial(Rules.Material);
                App.Graphics.Color *= new Halfling.Graphics.Color(1, 1, 1, opacity);

                PartQuads.Draw(App.Graphics);
                ExternalWallQuads.Draw(App.Graphics);
                DoorQuads.Draw(App.Graphics);
                
                App.Graphics.SetToMaterial(Rules.IndicatorsMaterial);
                App.Graphics.Color *= new Halfling.Graphics.Color(1, 1, 1, opacity);

                IndicatorQuads.Draw(App.Graphics);
            }
        }

        public bool RegisterGeometryRefresh(IGeometryRefreshable toRefresh)
        {
            return _geometryRefreshes.Add(toRefresh);
        }

        public bool UnregisterGeometryRefresh(IGeometryRefreshable toRefresh)
        {
            return _geometryRefreshes.Remove(toRefresh);
        }

        private void OnDamagedPartAdded(Part part)
        {
            if (part.SpawnedFromDestroyed)
                return;

            var quad = new ManagedShipQuad(IndicatorQuads, Rules.RepairIndicatorSprite, false,
                part.PhysicalRect.Center, Vector2D.Zero, Direction.Zero, App.Clock);

            _damagedPartQuads.Add(part, quad);
        }

        private void OnDamagedPartRemoved(Part part)
        {
            if (part.SpawnedFromDestroyed)
                return;

            var quad = _damagedPartQuads[part];
            quad.Sprite = null;

            _damagedPartQuads.Remove(part);
        }

        private void RefreshGeometry()
        {
            foreach (var obj in _geometryRefreshes)
                obj.RefreshGeometry(Ship);
            _geometryRefreshes.Clear();
        }
    }
}
