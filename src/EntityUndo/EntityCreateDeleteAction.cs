namespace EntityUndo
{
	internal class EntityCreateDeleteAction : Engine.Utils.UndoSystem.Action
	{
		private Engine.EntitySystem.Entity[] entities;
		private bool created;

		private System.Collections.Generic.List<EntityCreateDeleteAction.PropertyLink> propertyLinks = new System.Collections.Generic.List<EntityCreateDeleteAction.PropertyLink>();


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
			using( System.Collections.Generic.List<EntityCreateDeleteAction.PropertyLink>.Enumerator enumerator = propertyLinks.GetEnumerator() )
			{
				while( enumerator.MoveNext() )
				{
					EntityCreateDeleteAction.PropertyLink link = enumerator.Current;
					link.Property.SetValue( link.Target, link.Value, null );
				}
			}
			Engine.EntitySystem.Entity[] array = entities;
			foreach( Engine.EntitySystem.Entity entity in array )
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
			foreach( Engine.EntitySystem.Entity entity in Engine.EntitySystem.Entities.Instance.EntitiesCollection )
			{
				object[] owners = new object[] { entity, entity.ExtendedProperties };
				foreach( object owner in owners )
				{
					if( owner == null )
					{
						continue;
					}
					System.Reflection.PropertyInfo[] properties = owner.GetType().GetProperties();
					foreach( System.Reflection.PropertyInfo property in properties )
					{
						if( !property.CanWrite || !typeof(Engine.EntitySystem.Entity).IsAssignableFrom( property.PropertyType ) || !MainWindowNamespace.EditorHost.IsEntityReferenceProperty( property ) )
						{
							continue;
						}
						Engine.EntitySystem.Entity value = (Engine.EntitySystem.Entity)property.GetValue( owner, null );
						if( value == null || System.Array.IndexOf( entities, value ) == -1 )
						{
							continue;
						}
						EntityCreateDeleteAction.PropertyLink link = new EntityCreateDeleteAction.PropertyLink();
						link.Target = owner;
						link.Property = property;
						link.Value = value;
						propertyLinks.Add( link );
						property.SetValue( owner, null, null );
					}
				}
			}
			using( System.Collections.Generic.List<Engine.EntitySystem.EntityExtendedProperties>.Enumerator enumerator = ( (WorldImpls.EntitySystemWorldImpl)Engine.EntitySystem.EntitySystemWorld.Instance ).ExtendedPropertiesList.GetEnumerator() )
			{
				while( enumerator.MoveNext() )
				{
					Engine.EntitySystem.EntityExtendedProperties extendedProperties = enumerator.Current;
					System.Reflection.PropertyInfo[] properties = extendedProperties.GetType().GetProperties();
					foreach( System.Reflection.PropertyInfo property in properties )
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
						EntityCreateDeleteAction.PropertyLink link = new EntityCreateDeleteAction.PropertyLink();
						link.Target = extendedProperties;
						link.Property = property;
						link.Value = value;
						propertyLinks.Add( link );
						property.SetValue( extendedProperties, null, null );
					}
				}
			}
			Engine.EntitySystem.Entity[] array = entities;
			foreach( Engine.EntitySystem.Entity entity in array )
			{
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


		protected override void DoRedo()
		{
			DoUndo();
		}


		protected override void Destroy()
		{
			if( !created )
			{
				Engine.EntitySystem.Entity[] array = entities;
				foreach( Engine.EntitySystem.Entity entity in array )
				{
					entity.Name = Engine.EntitySystem.Entities.Instance.GetUniqueName( TextCodec.DecodeBase64Unicode("XwBGAGkAeABVAG4AZABvAEQAZQBsAGUAdABlAA==") );
					entity._EditorIncludeToWorld();
					Engine.EntitySystem.Entities.Instance.CompleteEntityDelete( entity );
					Engine.EntitySystem.Entities.Instance.DeleteDeletedEntities();
				}
				entities = null;
			}
		}


		public override string ToString()
		{
			return string.Format( TextCodec.DecodeBase64Unicode("ewAwAH0AOgAgAEUAbgB0AGkAdABpAGUAcwAgAEMAbwB1AG4AdAA6ACAAewAxAH0A"), created ? TextCodec.DecodeBase64Unicode("QwByAGUAYQB0AGUA") : TextCodec.DecodeBase64Unicode(""), entities.Length );
		}


		private class PropertyLink
		{
			public object Target;

			public System.Reflection.PropertyInfo Property;

			public Engine.EntitySystem.Entity Value;
		}
	}
}
