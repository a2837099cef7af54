namespace ZennoVik.Ships
{
    enum ShipRenderStage
    {
        /// <summary>
        /// The stage in which sprite and graphics components that are attached to ship are rendered.
        /// </summary>
        Lower,

        /// <summary>
        /// The stage in which particle effects are rendered.
        /// </summary>
        Upper
    }
}
