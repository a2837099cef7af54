/*
 * Holds any elements of the given type without caching geometry, drawing each one live in list
 * order, so its geometry hooks are empty.
 */
using System;

namespace Halfling.Graphics.Static
{
    // A « static » render batch that refuses to batch anything, because
    // the elements aren't static.
    public class DynamicRenderBatch<TElement> : BaseStaticRenderBatch<TElement>
        where TElement : IRenderElement
    {
        public override void Draw(Renderer ren)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].Draw(ren);
            }
        }

        /// <summary>
        /// Matches on type alone, with no material check; a null element throws instead of
        /// returning false.
        /// </summary>
        public override bool CanBatch(IRenderElement element) 
        {
            if (element == null)
            { throw new ArgumentNullException("element"); }
            return element is TElement;
        }

        protected override void OnInsertGeometry(int index, TElement element) { }
        protected override void OnUpdateGeometry(int index, TElement element) { }
        protected override void OnRemoveGeometry(int index) { }

        protected override void DisposeGeometry() { }
    }
}
