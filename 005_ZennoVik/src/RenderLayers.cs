namespace ZennoVik
{
    /// <summary>
    /// Layers used for rendering different types of dim-2 objects.
    /// </summary>
    static class RenderLayers
    {
        public const int Ships = 1;
        public const uint ShipsMask = 1u << Ships;
        public const int Blueprints = 2;
        public const uint BlueprintsMask = 1u << Blueprints;
        public const int Grid = 3;
        public const uint GridMask = 1u << Grid;
    }
}
