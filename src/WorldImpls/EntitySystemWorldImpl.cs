/*
 * Supplies the editor's entity system world. It keeps a list of extended entity properties and
 * handles a missing entity type by asking the user in a dialog.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Engine.EntitySystem;

namespace WorldImpls
{
	/// <summary>The editor's world, handed to the engine at the start.</summary>
	class EntitySystemWorldImpl : EntitySystemWorld
	{
		readonly List<EntityExtendedProperties> extendedPropertiesList = new List<EntityExtendedProperties>();

		public List<EntityExtendedProperties> ExtendedPropertiesList
		{
			get { return extendedPropertiesList; }
		}

		public override EntityType OnMissingEntityType( string typeName, string className, out bool applyToAll )
		{
			using( EditorDialogs.ChangeTypeForm form = new EditorDialogs.ChangeTypeForm( typeName, className ) )
			{
				bool ok = form.ShowDialog() == DialogResult.OK;
				// applyToAll is read from the form whether or not the dialog was accepted.
				applyToAll = form.GetApplyToAll();
				// Returns null when the dialog closes with any result other than OK.
				return ok ? form.GetSelectedType() : null;
			}
		}
	}
}
