/*
 * Runs editor operations on the decorative objects of a map: re-snapping their heights to terrain
 * or unaligned static meshes, re-rolling their mesh variants by weighted probability, and handing
 * every item of a type to an undo action. The height and mesh operations first collect items from
 * DecorativeObjectManager through a callback into pooled chunk lists. They then change each item
 * with _UpdateItem and record old and new state in a DecorativeObjectsChange. When anything
 * changed, the action is committed to UndoSystem and the editor host is told the map was modified.
 */
using System;
using System.Collections.Generic;
using Engine;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.PhysicsSystem;
using Engine.Utils;
using DecorativeUndo;
using MainWindowNamespace;

namespace App.MapDecorating
{
	static class DecorativePlacement
	{
		/// <summary>
		/// Snapshot of one item as reported by _GetItems; items are collected first and only
		/// modified after _GetItems has returned.
		/// </summary>
		public struct PlacedInstance
		{
			public Vec3 Position;
			public ushort Rotation;
			public byte MeshIndex;

			public PlacedInstance( Vec3 position, ushort rotation, byte meshIndex )
			{
				this.Position = position;
				this.Rotation = rotation;
				this.MeshIndex = meshIndex;
			}
		}

		/// <summary>
		/// Static pool shared by every call; lists are allocated inside the _GetItems callbacks and
		/// returned with Free once their items are processed.
		/// </summary>
		static ListAllocator<PlacedInstance> listItemDataAllocator = new ListAllocator<PlacedInstance>();

		/// <summary>
		/// A null type means every type from _GetUsingTypes; a cleared rect means the whole map
		/// rather than an area.
		/// </summary>
		public static void UpdateItemsPositions( DecorativeObjectType type, Rect bounds )
		{
			List<DecorativeObjectType> types;
			if( type != null )
			{
				types = new List<DecorativeObjectType>();
				types.Add( type );
			}
			else
				types = DecorativeObjectManager.Instance._GetUsingTypes();

			List<DecorativeObjectsChange.ObjectTypeChanges> changes = new List<DecorativeObjectsChange.ObjectTypeChanges>();

			foreach( DecorativeObjectType itemType in types )
			{
				DecorativeObjectsChange.ObjectTypeChanges typeChanges = new DecorativeObjectsChange.ObjectTypeChanges( itemType );

				Bounds itemBounds;
				// The 2D rect is widened to a Z range of -100000 to 100000, so items are filtered
				// by X and Y only.
				if( !bounds.IsCleared() )
					itemBounds = new Bounds( new Vec3( bounds.Minimum.X, bounds.Minimum.Y, -100000 ), new Vec3( bounds.Maximum.X, bounds.Maximum.Y, 100000 ) );
				else
					itemBounds = Bounds.Cleared;

				{
					List<List<PlacedInstance>> chunks = new List<List<PlacedInstance>>( 128 );
					List<PlacedInstance> currentChunk = null;
					DecorativeObjectManager.Instance._GetItems( itemType, itemBounds, delegate( Vec3 position, ushort rotation, byte meshIndex )
					{
						// A new chunk starts only once Count exceeds 2048, so each chunk holds up
						// to 2049 items.
						if( currentChunk == null || currentChunk.Count > 2048 )
						{
							currentChunk = listItemDataAllocator.Alloc();
							chunks.Add( currentChunk );
						}
						currentChunk.Add( new PlacedInstance( position, rotation, meshIndex ) );
					} );

					foreach( List<PlacedInstance> list in chunks )
					{
						foreach( PlacedInstance data in list )
						{
							//calculate new height
							float alignHeight;
							// If no ray finds a usable surface, the item is snapped to height 0.
							if( !TryRaycastHeight( data.Position.ToVec2(), out alignHeight ) )
								alignHeight = 0;

							// Items within 0.001 of the target height are skipped, so only items
							// that actually move produce undo entries.
							if( Math.Abs( alignHeight - data.Position.Z ) > .001f )
							{
								Vec3 newPosition = new Vec3( data.Position.X, data.Position.Y, alignHeight );

								ushort newRotation;
								byte newMeshIndex;
								// The old position locates the item; the rotation and mesh index
								// it ends up with are returned and stored in the change.
								DecorativeObjectManager.Instance._UpdateItem( itemType, data.Position, newPosition, data.Rotation, data.MeshIndex, out newRotation, out newMeshIndex );

								typeChanges.AddChange( newPosition, data.Position, newRotation, newMeshIndex );
							}
						}

						// The list goes back to the pool only after every item in it has been
						// handled.
						listItemDataAllocator.Free( list );
					}
				}

				{
					// Types with no moved items are left out; if no type changed, nothing is
					// committed.
					if( typeChanges.Batches.Count != 0 )
						changes.Add( typeChanges );
				}
			}


			if( changes.Count != 0 )
			{
				DecorativeObjectsChange action = new DecorativeObjectsChange( changes );
				UndoSystem.Instance.CommitAction( action );

				EditorHost.Instance().InvalidateMapModifiedLightingUndoneIgnored( true );
			}
		}

		/// <summary>
		/// Gives every item of the type a freshly drawn mesh index and records the changes in a
		/// single ObjectTypeChanges entry.
		/// </summary>
		public static void RandomizeTypeMeshes( DecorativeObjectType type )
		{
			List<DecorativeObjectsChange.ObjectTypeChanges> changes = new List<DecorativeObjectsChange.ObjectTypeChanges>();
			changes.Add( new DecorativeObjectsChange.ObjectTypeChanges( type ) );

			List<List<PlacedInstance>> chunks = new List<List<PlacedInstance>>( 128 );

			{
				List<PlacedInstance> currentChunk = null;
				DecorativeObjectManager.Instance._GetItems( type, Bounds.Cleared, delegate( Vec3 position, ushort rotation, byte meshIndex )
				{
					if( currentChunk == null || currentChunk.Count > 2048 )
					{
						currentChunk = listItemDataAllocator.Alloc();
						chunks.Add( currentChunk );
					}
					currentChunk.Add( new PlacedInstance( position, rotation, meshIndex ) );
				} );
			}

			foreach( List<PlacedInstance> list in chunks )
			{
				foreach( PlacedInstance data in list )
				{
					// The draw can return the current index, in which case the item is left alone.
					byte newMeshIndex = PickWeightedItemIndex( type );
					if( newMeshIndex != data.MeshIndex )
					{
						ushort newRotation;
						byte newMeshIndex2;
						DecorativeObjectManager.Instance._UpdateItem( type, data.Position, data.Position, data.Rotation, newMeshIndex, out newRotation, out newMeshIndex2 );

						// Position is passed as both new and old, since only the mesh changes.
						changes[ 0 ].AddChange( data.Position, data.Position, newRotation, newMeshIndex2 );
					}
				}

				listItemDataAllocator.Free( list );
			}

			{
				if( changes[ 0 ].Batches.Count != 0 )
				{
					DecorativeObjectsChange action = new DecorativeObjectsChange( changes );
					UndoSystem.Instance.CommitAction( action );

					EditorHost.Instance().InvalidateMapModifiedLightingUndoneIgnored( true );
				}
			}
		}

		/// <summary>
		/// Casts up to three rays, each starting at Z 10000 and running about 20000 units down: one
		/// at the point, one shifted 0.1 in X and one shifted 0.1 in Y. The first hit on terrain or
		/// on a static mesh with no alignment method gives the height.
		/// </summary>
		public static bool TryRaycastHeight( Vec2 position, out float height )
		{
			for( int passCount = 0; passCount < 3; passCount++ )
			{
				Vec2 additive = Vec2.Zero;
				switch( passCount )
				{
				case 1:
					additive = new Vec2( .1f, 0 );
					break;
				case 2:
					additive = new Vec2( 0, .1f );
					break;
				}

				RayCastResult[] retArray = PhysicsWorld.Instance.RayCastPiercing( new Ray( new Vec3( position.X + additive.X, position.Y + additive.Y, 10000 ), new Vec3( .001f + additive.X, .001f + additive.Y, -20000 ) ), 4 );
				foreach( RayCastResult result in retArray )
				{
					Body body = result.Shape.Body;
					if( HeightmapTerrain.GetTerrainByBody( body ) != null )
					{
						height = result.Position.Z;
						return true;
					}

					//find mesh object
					StaticMesh staticMesh = Map.Instance.GetStaticMeshItemByBody( body );
					if( staticMesh != null )
					{
						// Static meshes with any other alignment method are passed over, so the
						// search moves on to later hits and rays.
						if( staticMesh.EditorAlignmentMethod == StaticMesh.EditorAlignmentMethods.None )
						{
							height = result.Position.Z;
							return true;
						}
					}
				}
			}

			height = 0;
			return false;
		}

		/// <summary>
		/// Draws r in [0, total) and subtracts weights in order until r fits one. Example: weights
		/// 1 and 3 give total 4; r = 2.5 exceeds 1, leaving 1.5, which is at most 3, so index 1 is
		/// returned.
		/// </summary>
		public static byte PickWeightedItemIndex( DecorativeObjectType type )
		{
			//collect all probability
			float probabilitys = 0;
			foreach( DecorativeObjectType.Item item in type.Items )
				probabilitys += item.Probability;

			float r = World.Instance.Random.NextFloat() * probabilitys;

			int retIndex;
			for( retIndex = 0; retIndex < type.Items.Count; retIndex++ )
			{
				DecorativeObjectType.Item item = type.Items[ retIndex ];
				if( r <= item.Probability )
					break;
				r -= item.Probability;
			}
			// If the loop runs past the last item, the last index is returned.
			if( retIndex >= type.Items.Count )
				retIndex = type.Items.Count - 1;

			return (byte)retIndex;
		}

		/// <summary>
		/// Enumerates every item of the type into one ItemChange. It commits a PlacementUndoAction
		/// with false as the second argument and makes no direct removal call here.
		/// </summary>
		public static void RemoveItemsOfType( DecorativeObjectType type )
		{
			List<PlacementUndoAction.ItemChange> changes = new List<PlacementUndoAction.ItemChange>();
			PlacementUndoAction.ItemChange change = new PlacementUndoAction.ItemChange( type );
			changes.Add( change );

			DecorativeObjectManager.Instance._GetItems( type, Bounds.Cleared, delegate( Vec3 position, ushort rotation, byte meshIndex )
			{
				change.AddItem( position, rotation, meshIndex );
			} );

			PlacementUndoAction action = new PlacementUndoAction( changes, false );
			UndoSystem.Instance.CommitAction( action );

			EditorHost.Instance().InvalidateMapModifiedLightingUndoneIgnored( true );
		}

	}
}
