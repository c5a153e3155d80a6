/*
 * Edits the sample map's heightmap terrain through HeightmapTerrainArea as the viewport's mouse
 * would, then reads heights and layer masks back cell by cell. Tool settings are static fields of
 * HeightmapTerrainArea, written before an area is created, and they stay set for any test that
 * runs later; every test leaves MapEditorInterface.Instance.FunctionalityArea null when done.
 * Stroke is the only input path: it places the mouse through MouseAt, presses, drags, ticks and
 * releases, and the tests compare before and after arrays, several also through UndoSystem.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Engine;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using HeightmapEditor;
using MainWindowNamespace;
using MapEditing;
using Xunit;

namespace MapEditor.Tests
{
	[Collection( "Editor" )]
	public class TerrainTests
	{
		static HeightmapTerrain Terrain
		{
			get { return Editor.Find<HeightmapTerrain>( e => true ); }
		}

		static FunctionalityArea StartArea( HeightmapTerrainArea.ToolTypes tool, int layer )
		{
			HeightmapTerrainArea.toolType = tool;
			HeightmapTerrainArea.toolShapeType = HeightmapTerrainArea.ToolShapeTypes.Circle;
			HeightmapTerrainArea.toolOuterRadius = 10;
			HeightmapTerrainArea.toolInnerRadius = 6;
			HeightmapTerrainArea.toolStrength = 100;
			HeightmapTerrainArea.currentLayerIndex = layer;
			// Assigning the area makes it the editor's current mode; the value is read back so the
			// test drives the object the editor holds.
			MapEditorInterface.Instance.FunctionalityArea = new HeightmapTerrainArea( Terrain );
			return MapEditorInterface.Instance.FunctionalityArea;
		}

		static void MouseAt( float x, float y )
		{
			Rect view = RendererWorld.Instance.DefaultCamera.ViewRect;
			// The inverse of the camera's viewport-to-ray mapping: X grows with the map's X, Y is
			// measured down from the view's top edge. With the view at -64..64 on both axes, the
			// map point (0, -40) becomes (0.5, 0.8125), as (64 + 40) / 128 = 0.8125.
			EngineApp.Instance.MousePosition = new Vec2( ( x - view.Minimum.X ) / ( view.Maximum.X - view.Minimum.X ), ( view.Maximum.Y - y ) / ( view.Maximum.Y - view.Minimum.Y ) );
		}

		//mouse down at (x0, y0), drag to (x1, y1), five ticks of a tenth of a second, mouse up
		static void Stroke( FunctionalityArea area, float x0, float y0, float x1, float y1 )
		{
			MouseAt( x0, y0 );
			// The button is marked pressed in EngineApp before DoMouseDown and until after the
			// ticks, so code reading the button state during the stroke finds it held; it is
			// released before DoMouseUp.
			EngineApp.Instance.SetMouseButtonPressed( EMouseButtons.Left, true );
			Assert.True( area.DoMouseDown( EMouseButtons.Left ) );
			MouseAt( x1, y1 );
			// Five ticks of 0.1 s give half a second of tool time at (x1, y1); with equal start
			// and end the stroke stays on one spot.
			for( int n = 0; n < 5; n++ )
				area.DoTick( .1f );
			EngineApp.Instance.SetMouseButtonPressed( EMouseButtons.Left, false );
			area.DoMouseUp( EMouseButtons.Left );
		}

		static float[,] Heights()
		{
			// Arrays are indexed [x, y], the reverse of the loop nesting, to match Vec2i(x, y).
			float[,] heights = new float[ Terrain.HeightmapSize, Terrain.HeightmapSize ];
			for( int y = 0; y < Terrain.HeightmapSize; y++ )
				for( int x = 0; x < Terrain.HeightmapSize; x++ )
					heights[ x, y ] = Terrain.GetHeightCoefficient( new Vec2i( x, y ) );
			return heights;
		}

		static float[,] Mask( int layer )
		{
			float[,] mask = new float[ Terrain.MaskSize, Terrain.MaskSize ];
			for( int y = 0; y < Terrain.MaskSize; y++ )
				for( int x = 0; x < Terrain.MaskSize; x++ )
					mask[ x, y ] = Terrain.Layers[ layer ].GetMaskValue( new Vec2i( x, y ) );
			return mask;
		}

		[Fact]
		public void RaiseStrokeChangesHeightsInsideTheOuterRadiusAndUndoes()
		{
			using( EditorHost host = Editor.Start() )
			{
				// Opening the mode through the Terrain menu's first item must make a
				// HeightmapTerrainArea current and show a HeightmapTerrainForm owned by the main
				// window.
				ToolStripMenuItem terrainMenu = host.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First( i => i.Text == "Terrain" );
				terrainMenu.DropDownItems[ 0 ].PerformClick();
				FunctionalityArea area = MapEditorInterface.Instance.FunctionalityArea;
				Assert.IsType<HeightmapTerrainArea>( area );
				Assert.Contains( Application.OpenForms.Cast<Form>(), f => f is HeightmapTerrainForm && f.Owner == host );
				HeightmapTerrainArea.toolType = HeightmapTerrainArea.ToolTypes.Geometry_Raise;
				HeightmapTerrainArea.toolStrength = 100;
				float[,] before = Heights();

				Stroke( area, 0, -40, 0, -40 );
				float[,] after = Heights();
				for( int y = 0; y < Terrain.HeightmapSize; y++ )
				{
					for( int x = 0; x < Terrain.HeightmapSize; x++ )
					{
						// Each cell's distance from the stroke point picks the check: at or beyond
						// the outer radius nothing may change, within the inner radius the
						// coefficient must rise by more than 0.1, and the ring between is not
						// checked.
						Vec2 d = Terrain.GetPositionXY( new Vec2i( x, y ) ) - new Vec2( 0, -40 );
						if( d.Length() >= HeightmapTerrainArea.toolOuterRadius )
							Assert.Equal( before[ x, y ], after[ x, y ] );
						else if( d.Length() <= HeightmapTerrainArea.toolInnerRadius )
							Assert.True( after[ x, y ] > before[ x, y ] + .1f );
					}
				}

				UndoSystem.Instance.Undo();
				// Whole-array equality means Undo must restore every cell exactly and Redo must
				// reproduce the stroke exactly.
				Assert.Equal( before, Heights() );
				UndoSystem.Instance.Redo();
				Assert.Equal( after, Heights() );
				MapEditorInterface.Instance.FunctionalityArea = null;
			}
		}

		[Fact]
		public void FlattenMovesTowardTheHeightWhereTheStrokeBegan()
		{
			using( Editor.Start() )
			{
				// The height at the stroke's start, (-20, 15), as a height coefficient: minus the
				// terrain's Z position, divided by its vertical size.
				float start = ( Terrain.GetHeight( new Vec2( -20, 15 ) ) - Terrain.Position.Z ) / Terrain.VerticalSize;
				Vec2i cell = Terrain.GetCellIndexByPosition( new Vec2( 0, -40 ) );
				Assert.Equal( 0, Terrain.GetHeightCoefficient( cell ) );

				FunctionalityArea area = StartArea( HeightmapTerrainArea.ToolTypes.Geometry_Flatten, 0 );
				// The stroke starts at (-20, 15) and drags to (0, -40), so that cell, at 0 before,
				// is pulled toward the start height: past 0.3 after one stroke and to it within
				// three decimals after a second.
				Stroke( area, -20, 15, 0, -40 );
				Assert.True( Terrain.GetHeightCoefficient( cell ) > .3f );
				Stroke( area, -20, 15, 0, -40 );
				Assert.Equal( start, Terrain.GetHeightCoefficient( cell ), 3 );
				MapEditorInterface.Instance.FunctionalityArea = null;
			}
		}

		[Fact]
		public void PaintOnLayerZeroChangesNothingAndOnLayerOneUndoes()
		{
			using( Editor.Start() )
			{
				float[][,] before = Enumerable.Range( 0, Terrain.Layers.Count ).Select( Mask ).ToArray();
				// Painting layer 0 must change no layer's mask and commit nothing to the undo
				// history.
				FunctionalityArea area = StartArea( HeightmapTerrainArea.ToolTypes.Paint_Paint, 0 );
				Stroke( area, 0, -40, 0, -40 );
				Assert.Equal( before, Enumerable.Range( 0, Terrain.Layers.Count ).Select( Mask ).ToArray() );
				Assert.False( UndoSystem.Instance.CanUndo );

				HeightmapTerrainArea.currentLayerIndex = 1;
				Stroke( area, 0, -40, 0, -40 );
				// On layer 1 the mask under the stroke must reach 1, and one Undo must restore
				// that layer's whole mask.
				Assert.Equal( 1, Terrain.Layers[ 1 ].GetMaskValue( Terrain.GetMaskIndexByPosition( new Vec2( 0, -40 ) ) ) );
				UndoSystem.Instance.Undo();
				Assert.Equal( before[ 1 ], Mask( 1 ) );
				MapEditorInterface.Instance.FunctionalityArea = null;
			}
		}

		[Fact]
		public void LeavingTheModeClosesTheFormAndRealignsItemsInTheEditedRectangle()
		{
			using( Editor.Start() )
			{
				DecorativeObjectType bush = DecorativeObjectManager.Instance.Types.Find( t => t.Name == "Bush" );
				Func<float> bushZ = delegate
				{
					float z = float.NaN;
					DecorativeObjectManager.Instance._GetItems( bush, Bounds.Cleared, delegate( Vec3 position, ushort rotation, byte meshIndex )
					{
						if( position.X == 0 && position.Y == 0 )
							z = position.Z;
					} );
					return z;
				};
				// The bush at (0, 0) starts at height 2 and must follow the terrain once the mode
				// ends.
				Assert.Equal( 2, bushZ() );

				FunctionalityArea area = StartArea( HeightmapTerrainArea.ToolTypes.Geometry_Raise, 0 );
				Stroke( area, 0, 0, 0, 0 );
				// Escape must be handled by the area; ending the mode clears the current area,
				// closes the terrain form and realigns the bush under the stroke, which ends at
				// the raised terrain height within two decimals.
				Assert.True( area.DoKeyDown( new KeyEvent( EKeys.Escape ) ) );

				Assert.Null( MapEditorInterface.Instance.FunctionalityArea );
				Assert.DoesNotContain( Application.OpenForms.Cast<Form>(), f => f is HeightmapTerrainForm );
				Assert.True( Terrain.GetHeight( new Vec2( 0, 0 ) ) > 5 );
				Assert.Equal( Terrain.GetHeight( new Vec2( 0, 0 ) ), bushZ(), 2 );
			}
		}
	}
}
