/*
 * A drop button whose target is a list box and whose caption mirrors the list's first selected
 * item. It subscribes to the selection event of the list currently set as target and unsubscribes
 * from a list that gets replaced. In both cases it refreshes the caption from the selection.
 */
using System;

using Halfling.Geometry;
using Halfling.Graphics;


namespace Halfling.Gui
{
    public class ListDropper<TChild, TList> : DropButton<TList>
        where TChild :  SelectableButton
        where TList: ListBox<TChild>
    {
        public ListDropper()
            :this(DropButton.DropButtonSettings.Default)
        {

        }
        public ListDropper(DropButton.DropButtonSettings settings)
            : base(settings)
        {
            // The caption starts empty until a target with a selection is attached.
            Text = "";
            TargetClickedHide = true;
        }

        void OnSelectionChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        protected virtual void OnSelectionChanged()
        {
            SetTextToSelected();
        }

        /// <summary>
        /// Uses the first entry of SelectedChildren: with buttons B then A selected, the caption
        /// becomes B's text. With no target or an empty selection, the caption is cleared to an
        /// empty string.
        /// </summary>
        protected virtual void SetTextToSelected()
        {
            if (Target!= null)
            {
                if (Target.SelectedChildren.Count > 0)
                {
                    var selected = Target.SelectedChildren[0];
                    Text = selected.Text;
                }
                else
                {
                    Text = "";
                }
            }
            else
            {
                Text = "";
            }
         
        }


        protected override void OnOldTargetRemoved(TList oldTarget)
        {
            base.OnOldTargetRemoved(oldTarget);
            // Unsubscribing stops a replaced list from still rewriting this caption.
            oldTarget.SelectedChildrenChanged -= OnSelectionChanged;
        }
        protected override void OnNewTargetAdded(TList newTarget)
        {
            base.OnNewTargetAdded(newTarget);
            newTarget.SelectedChildrenChanged += OnSelectionChanged;
            // Syncs right away so the caption matches any selection the new list already has.
            SetTextToSelected();
        }
    }
}
