/*
 * Undo step for adding or deleting groups of decorative items, each group tied to one object type.
 * The created flag tells which state the world is in now: true means the items are present. Every
 * undo or redo removes or re-adds all items and then flips the flag, so both calls share one body.
 */
using System.Collections.Generic;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Utils;
using MainWindowNamespace;

namespace DecorativeUndo
{
	internal class PlacementUndoAction : UndoSystem.Action
	{
		internal class ItemChange
		{
			public ItemChange( DecorativeObjectType type )
			{
				Type = type;
			}

			public DecorativeObjectType Type { get; private set; }

			public List<DecorativeObjectType.Instance> Items { get; } = new List<DecorativeObjectType.Instance>();

			public void AddItem( Vec3 position, ushort rotation, byte meshIndex )
			{
				Items.Add( new DecorativeObjectType.Instance { Position = position, Rotation = rotation, MeshIndex = meshIndex } );
			}
		}

		List<ItemChange> changes;
		bool created;

		public PlacementUndoAction( List<ItemChange> changes, bool created )
		{
			this.changes = changes;
			this.created = created;
			// For a deletion the constructor removes the items itself, so building the action
			// carries out the delete.
			if( !created )
				RemoveItems();
		}

		void AddItems()
		{
			foreach( ItemChange change in changes )
				foreach( DecorativeObjectType.Instance item in change.Items )
					DecorativeObjectManager.Instance._AddItem( change.Type, item.Position, item.Rotation, item.MeshIndex );
		}

		/// <summary>
		/// Items are removed by type and position only. Rotation and mesh index are kept in the
		/// change so AddItems can restore them.
		/// </summary>
		void RemoveItems()
		{
			foreach( ItemChange change in changes )
				foreach( DecorativeObjectType.Instance item in change.Items )
					DecorativeObjectManager.Instance._RemoveItem( change.Type, item.Position );
		}

		protected override void DoUndo()
		{
			if( created )
				RemoveItems();
			else
				AddItems();
			// Flipping the flag makes the next call do the opposite of this one.
			created = !created;
			EditorHost.Instance().InvalidateMapModifiedLightingUndoneIgnored( true );
		}

		protected override void DoRedo()
		{
			// Because DoUndo flips the flag, running it again reverses whatever the previous call
			// did.
			DoUndo();
		}

		protected override void Destroy()
		{
		}
	}
}
