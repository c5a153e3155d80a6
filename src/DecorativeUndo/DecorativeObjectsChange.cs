/*
 * Records moved decorative items, grouped by object type, and toggles them between their two
 * positions for both undo and redo. Swap passes each record to
 * DecorativeObjectManager._UpdateItem, which writes the item's previous rotation and mesh index
 * back into that record through out parameters. Swap then exchanges the record's two positions, so
 * the next Swap call restores the other state.
 */
using System.Collections.Generic;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Utils;
using MainWindowNamespace;

namespace DecorativeUndo
{
	internal class DecorativeObjectsChange : UndoSystem.Action
	{
		internal class ObjectTypeChanges
		{
			internal class Change
			{
				public Vec3 NewPosition;
				public Vec3 OldPosition;
				public ushort Rotation;
				public byte MeshIndex;
			}

			public ObjectTypeChanges( DecorativeObjectType type )
			{
				Type = type;
			}

			public DecorativeObjectType Type { get; private set; }

			public List<Change> Batches { get; } = new List<Change>();

			public void AddChange( Vec3 newPosition, Vec3 oldPosition, ushort rotation, byte meshIndex )
			{
				Batches.Add( new Change { NewPosition = newPosition, OldPosition = oldPosition, Rotation = rotation, MeshIndex = meshIndex } );
			}
		}

		/// <summary>
		/// Kept as passed in; Swap edits the Change records inside it in place.
		/// </summary>
		List<ObjectTypeChanges> changes;

		public DecorativeObjectsChange( List<ObjectTypeChanges> changes )
		{
			this.changes = changes;
		}

		//moves every item back to its other position and swaps its rotation and mesh with the stored ones
		void Swap()
		{
			foreach( ObjectTypeChanges typeChanges in changes )
			{
				foreach( ObjectTypeChanges.Change change in typeChanges.Batches )
				{
					// Writing the out values back into the same record means it always holds the
					// rotation and mesh to restore on the next call.
					DecorativeObjectManager.Instance._UpdateItem( typeChanges.Type, change.NewPosition, change.OldPosition, change.Rotation, change.MeshIndex, out change.Rotation, out change.MeshIndex );
					Vec3 position = change.NewPosition;
					change.NewPosition = change.OldPosition;
					change.OldPosition = position;
				}
			}
			// Passes true, while SetMapModified in the map editor passes false for ordinary edits.
			EditorHost.Instance().InvalidateMapModifiedLightingUndoneIgnored( true );
		}

		protected override void DoUndo()
		{
			Swap();
		}

		protected override void DoRedo()
		{
			Swap();
		}

		protected override void Destroy()
		{
		}
	}
}
