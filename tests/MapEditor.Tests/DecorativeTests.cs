/*
 * Checks aligning and removing decorative items through DecorativePlacement on the sample map, and
 * that UndoSystem reverts and replays those changes. Items and Z read a type's items through the
 * _GetItems callback: Items formats each as position, rotation and mesh index with at most two
 * decimals and sorts the list, so before and after lists compare regardless of enumeration order;
 * Z returns the height of the item at exactly (x, y), NaN if none and the last one if several.
 */
using System;
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Utils;
using App.MapDecorating;
using Xunit;

namespace MapEditor.Tests
{
	[Collection( "Editor" )]
	public class DecorativeTests
	{
		static DecorativeObjectType Type( string name )
		{
			// Find gives null for a name no type has.
			return DecorativeObjectManager.Instance.Types.Find( t => t.Name == name );
		}

		static List<string> Items( DecorativeObjectType type )
		{
			List<string> items = new List<string>();
			DecorativeObjectManager.Instance._GetItems( type, Bounds.Cleared, delegate( Vec3 position, ushort rotation, byte meshIndex )
			{
				items.Add( string.Format( "{0:0.##},{1:0.##},{2:0.##} {3} {4}", position.X, position.Y, position.Z, rotation, meshIndex ) );
			} );
			items.Sort();
			return items;
		}

		static float Z( DecorativeObjectType type, float x, float y )
		{
			float z = float.NaN;
			DecorativeObjectManager.Instance._GetItems( type, Bounds.Cleared, delegate( Vec3 position, ushort rotation, byte meshIndex )
			{
				if( position.X == x && position.Y == y )
					z = position.Z;
			} );
			return z;
		}

		[Fact]
		public void AlignmentDropsItemsOntoTerrainAndStaticMeshAndUndoes()
		{
			using( Editor.Start() )
			{
				DecorativeObjectType bush = Type( "Bush" );
				List<string> before = Items( bush );
				HeightmapTerrain terrain = (HeightmapTerrain)Entities.Instance.GetByName( "Terrain" );

				// A single Undo below brings the bush list back to its earlier state, so this
				// realignment is one undo step.
				DecorativePlacement.UpdateItemsPositions( null, Rect.Cleared );

				// Heights are compared within a tolerance; the bush at (20, 20) starts at 3, as
				// the check after Undo shows, and must rise to 15, as must the stone at (18, 22).
				Assert.Equal( terrain.GetHeight( new Vec2( -30, 20 ) ), Z( bush, -30, 20 ), .05 );
				Assert.Equal( 15, Z( bush, 20, 20 ), .01 );
				Assert.Equal( 15, Z( Type( "Stone" ), 18, 22 ), .01 );
				UndoSystem.Instance.Undo();
				Assert.Equal( before, Items( bush ) );
				Assert.Equal( 3, Z( bush, 20, 20 ) );
			}
		}

		[Fact]
		public void PickWeightedItemIndexFollowsCertainProbabilities()
		{
			using( Editor.Start() )
			{
				DecorativeObjectType type = new DecorativeObjectType();
				type.Items.Add( new DecorativeObjectType.Item { Probability = 0 } );
				type.Items.Add( new DecorativeObjectType.Item { Probability = 1 } );
				type.Items.Add( new DecorativeObjectType.Item { Probability = 0 } );
				// Items with probability 0 must never be picked; twenty draws that all give index
				// 1 test the weighting without fixing a random seed.
				for( int n = 0; n < 20; n++ )
					Assert.Equal( 1, DecorativePlacement.PickWeightedItemIndex( type ) );
			}
		}

		[Fact]
		public void RemoveItemsOfTypeAndUndoRestoresThem()
		{
			using( Editor.Start() )
			{
				DecorativeObjectType stone = Type( "Stone" );
				List<string> before = Items( stone );

				// Removal is one undoable step: Undo must restore the exact sorted list and Redo
				// must empty it again.
				DecorativePlacement.RemoveItemsOfType( stone );
				Assert.Empty( Items( stone ) );
				UndoSystem.Instance.Undo();
				Assert.Equal( before, Items( stone ) );
				UndoSystem.Instance.Redo();
				Assert.Empty( Items( stone ) );
			}
		}
	}
}
