/*
 * Provides the property editor for PartRules values: a drop-down list with one button for each
 * part in ShipRules.Player.Parts. CreateGui builds the list, preselects the current value and
 * reports the user's pick through onValueChanged. The onUpdate delegate it hands back lets the
 * host push in a new value without that change being reported back as an edit.
 */
#region Using Statements

using System;
using System.Linq;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui;
using ZennoVik.Ships.Parts;

#endregion

namespace ZennoVik.Ships.Generators.Editor
{
	internal class PartChoiceEditor
		: EditorBase
	{
		/// <summary>
		/// Private, so the shared Instance is the only editor. It keeps no per-GUI state, because
		/// CreateGui holds everything in locals and closures.
		/// </summary>
		private PartChoiceEditor() { }

		public override bool CanEdit(EditorCreator ec, Type type)
		{
			return type == typeof(PartRules);
		}

		public static readonly PartChoiceEditor Instance = new PartChoiceEditor();

		public override IGui CreateGui(EditorCreator ec, System.Type type, object curValue, EditorFlags flags, ValueChangedCallback onValueChanged, out GuiUpdater onUpdate, ref GuiFormFactor formFactor)
		{
			formFactor = GuiFormFactor.Tiny;

			var dropper = new ListDropper<DataButton<PartRules>, DataBox<PartRules>>
						  {
							  DockMode = DockMode.Fill,
							  DrawFlags = DrawFlags.Border,
							  Enabled = (flags & EditorFlags.ReadOnly) == 0,
							  MinTargetSize = new IntVector2D(0, 100),
							  Target = new DataBox<PartRules>
									   {
										   AutoHeight = true,
									   }
						  };

			var targetDropper = dropper.Target;
			foreach (var part in ShipRules.Player.Parts)
			{
				var partButton = new DataButton<PartRules>(part)
								 {
									 Text = part.Name,
									 Size = new IntVector2D(0, 20),
								 };
				targetDropper.Add(partButton);
			}


			// Preselects the button whose data matches the current value, so the list opens
			// showing it.
			targetDropper.SetSelected(targetDropper.GetChildren((PartRules)curValue));
			// The list is registered with the GUI master as a drop target only while it is shown,
			// and is removed again when it is hidden.
			targetDropper.VisibleChanged += (sender, args) =>
			{
				if (targetDropper.Visible)
					dropper.Parent.GuiMaster.AddDropTarget(targetDropper);
				else
					dropper.Parent.GuiMaster.RemoveDropTarget(targetDropper);
			};


			// Set while onUpdate changes the selection, so that a programmatic change does not
			// fire onValueChanged as if the user had edited the value.
			bool updating = false;
			targetDropper.SelectedChildrenChanged += (sender, e) =>
			{
				if (updating)
					return;

				// Only the first selected part is reported as the new value.
				onValueChanged(targetDropper.SelectedData.First());
			};

			onUpdate = newValue =>
			{
				updating = true;
				targetDropper.SetSelected(targetDropper.GetChildren((PartRules)newValue));
				updating = false;
			};

			return dropper;
		}
	}
}
