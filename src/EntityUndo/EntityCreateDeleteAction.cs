/*
 * An undoable editor action that puts a group of entities into the world or takes them out,
 * switching between the two states on each undo or redo. Removal first uses reflection to scan
 * every world entity, its extended properties, and the world's extended-properties list for
 * writable entity-reference properties that point into the group. It records each one and sets it
 * to null. Re-adding restores those recorded values, then returns the entities to the world and
 * the entities view. The created flag tracks the current state, and disposal finishes deletion
 * only when the group is left removed.
 */
namespace EntityUndo
{
	internal class EntityCreateDeleteAction : Engine.Utils.UndoSystem.Action
	{
		/// <summary>
		/// The group handled as one unit; membership is tested with Array.IndexOf against this
		/// array.
		/// </summary>
		private Engine.EntitySystem.Entity[] entities;
		/// <summary>
		/// True while the group is in the world; a delete action starts false and has already
		/// excluded the group in its constructor.
		/// </summary>
		private bool created;

		/// <summary>
		/// References cleared by the last exclusion, kept so inclusion can put them back; emptied
		/// once restored.
		/// </summary>
		private System.Collections.Generic.List<PropertyLink> propertyLinks = new System.Collections.Generic.List<PropertyLink>();


		/// <summary>
		/// For a deletion the removal happens immediately; for a creation nothing happens until the
		/// first undo.
		/// </summary>
		public EntityCreateDeleteAction( Engine.EntitySystem.Entity[] entities, bool create )
		{
			this.entities = entities;
			created = create;
			if( !create )
			{
				ExcludeEntities();
			}
		}


		private void IncludeEntities()
		{
			foreach( PropertyLink link in propertyLinks )
			{
				link.Property.SetValue( link.Target, link.Value, null );
			}
			foreach( Engine.EntitySystem.Entity entity in entities )
			{
				entity._EditorIncludeToWorld();
				MainWindowNamespace.EditorHost.Instance().EntitiesView().AddEntity( entity );
				MainWindowNamespace.EditorHost.Instance().OnEntityIncluded( entity );
			}
			propertyLinks.Clear();
			MainWindowNamespace.EditorHost.Instance().PropertiesView().RefreshProperties();
		}


		private void ExcludeEntities()
		{
			// Each entity and its ExtendedProperties object are both scanned; a null
			// ExtendedProperties is skipped.
			foreach( Engine.EntitySystem.Entity entity in Engine.EntitySystem.Entities.Instance.EntitiesCollection )
			{
				object[] owners = new object[] { entity, entity.ExtendedProperties };
				foreach( object owner in owners )
				{
					if( owner == null )
					{
						continue;
					}
					foreach( System.Reflection.PropertyInfo property in owner.GetType().GetProperties() )
					{
						// Only settable properties whose type is Entity or derived from it, and
						// which the editor host marks as entity references, are considered.
						if( !property.CanWrite || !typeof(Engine.EntitySystem.Entity).IsAssignableFrom( property.PropertyType ) || !MainWindowNamespace.EditorHost.IsEntityReferenceProperty( property ) )
						{
							continue;
						}
						Engine.EntitySystem.Entity value = (Engine.EntitySystem.Entity)property.GetValue( owner, null );
						// Example: if entity A has a property holding group member B, the link (A,
						// property, B) is saved and A's property is set to null.
						if( value == null || System.Array.IndexOf( entities, value ) == -1 )
						{
							continue;
						}
						PropertyLink link = new PropertyLink();
						link.Target = owner;
						link.Property = property;
						link.Value = value;
						propertyLinks.Add( link );
						property.SetValue( owner, null, null );
					}
				}
			}
			// The world's own extended-properties list is scanned the same way; the cast requires
			// the world instance to be EntitySystemWorldImpl.
			foreach( Engine.EntitySystem.EntityExtendedProperties extendedProperties in ( (WorldImpls.EntitySystemWorldImpl)Engine.EntitySystem.EntitySystemWorld.Instance ).ExtendedPropertiesList )
			{
				foreach( System.Reflection.PropertyInfo property in extendedProperties.GetType().GetProperties() )
				{
					if( !property.CanWrite || !typeof(Engine.EntitySystem.Entity).IsAssignableFrom( property.PropertyType ) || !MainWindowNamespace.EditorHost.IsEntityReferenceProperty( property ) )
					{
						continue;
					}
					Engine.EntitySystem.Entity value = (Engine.EntitySystem.Entity)property.GetValue( extendedProperties, null );
					if( value == null || System.Array.IndexOf( entities, value ) == -1 )
					{
						continue;
					}
					PropertyLink link = new PropertyLink();
					link.Target = extendedProperties;
					link.Property = property;
					link.Value = value;
					propertyLinks.Add( link );
					property.SetValue( extendedProperties, null, null );
				}
			}
			foreach( Engine.EntitySystem.Entity entity in entities )
			{
				// The map controller may be absent, hence the null checks; a selected entity is
				// deselected before it is excluded.
				if( MapEditing.MapEditorController.Instance() != null && MapEditing.MapEditorController.Instance().SelectedEntities().Contains( entity ) )
				{
					MapEditing.MapEditorController.Instance().SelectEntity( entity, false, true );
				}
				MainWindowNamespace.EditorHost.Instance().EntitiesView().RemoveEntity( entity );
				entity._EditorExcludeFromWorld();
				MainWindowNamespace.EditorHost.Instance().OnEntityExcluded( entity );
			}
			if( MapEditing.MapEditorController.Instance() != null )
			{
				MapEditing.MapEditorController.Instance().ShowSelectionProperties();
			}
			MainWindowNamespace.EditorHost.Instance().PropertiesView().RefreshProperties();
		}


		/// <summary>
		/// Excludes a present group or includes an absent one, then flips created so the next call
		/// goes the other way.
		/// </summary>
		protected override void DoUndo()
		{
			if( created )
			{
				ExcludeEntities();
			}
			else
			{
				IncludeEntities();
			}
			created = !created;
		}


		/// <summary>
		/// Redo is the same toggle, since each call reverses the previous one.
		/// </summary>
		protected override void DoRedo()
		{
			DoUndo();
		}


		/// <summary>
		/// A group left excluded is renamed to a unique name, briefly included, then deleted for
		/// good, and the array is dropped; an included group is left untouched.
		/// </summary>
		protected override void Destroy()
		{
			if( !created )
			{
				foreach( Engine.EntitySystem.Entity entity in entities )
				{
					entity.Name = Engine.EntitySystem.Entities.Instance.GetUniqueName( TextCodec.DecodeBase64Unicode("XwBGAGkAeABVAG4AZABvAEQAZQBsAGUAdABlAA==") );
					entity._EditorIncludeToWorld();
					Engine.EntitySystem.Entities.Instance.CompleteEntityDelete( entity );
					Engine.EntitySystem.Entities.Instance.DeleteDeletedEntities();
				}
				entities = null;
			}
		}


		/// <summary>
		/// Text with the entity count; the first placeholder depends on created.
		/// </summary>
		public override string ToString()
		{
			return string.Format( TextCodec.DecodeBase64Unicode("ewAwAH0AOgAgAEUAbgB0AGkAdABpAGUAcwAgAEMAbwB1AG4AdAA6ACAAewAxAH0A"), created ? TextCodec.DecodeBase64Unicode("QwByAGUAYQB0AGUA") : TextCodec.DecodeBase64Unicode(""), entities.Length );
		}


		/// <summary>
		/// One saved reference: the owner object, the property, and the entity it held.
		/// </summary>
		private class PropertyLink
		{
			public object Target;

			public System.Reflection.PropertyInfo Property;

			public Engine.EntitySystem.Entity Value;
		}
	}
}
