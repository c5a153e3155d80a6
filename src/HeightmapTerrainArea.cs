/*
 * Sculpts a heightmap terrain's heights and paints its layer masks with a brush that follows the
 * mouse on the terrain surface. A left click that hits the terrain records the hit point and
 * starts a stroke. On each tick while the button stays held, either ModifyGeometryTick or
 * ModifyMaskTick applies a falloff-weighted change to every cell inside the brush and records the
 * old values for undo. Releasing the button, the button no longer being held, or destroying the
 * area calls OnMouseOperationCompleted, which finishes the deferred geometry update and commits
 * pending undo actions. Tool settings are static Config fields, so every instance shares them, and
 * the constructor clamps them.
 */
#region Using

using System;
using Engine;
using Engine.MathEx;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.EntitySystem;
using Engine.Utils;
using HeightmapEditor;
using App.TerrainEditing;
using MapEditing;
#endregion

namespace MapEditor
{
	/// <summary>
	/// A functionality of editor for terrain editing.
	/// </summary>
	public class HeightmapTerrainArea : FunctionalityArea
	{
		//tool settings
		[Config( "HeightmapTerrainEditor", "toolType" )]
		public static ToolTypes toolType = ToolTypes.Geometry_Raise;
		/// <summary>
		/// Chooses how distance from the brush centre is measured: straight-line length for Circle,
		/// the larger of the two axis distances for Square.
		/// </summary>
		[Config( "HeightmapTerrainEditor", "toolShapeType" )]
		public static ToolShapeTypes toolShapeType = ToolShapeTypes.Circle;
		/// <summary>
		/// Outer radius in world units; cells at or beyond it get no change. The constructor clamps
		/// it to 1..100.
		/// </summary>
		[Config( "HeightmapTerrainEditor", "toolOuterRadius" )]
		public static float toolOuterRadius = 10;
		/// <summary>
		/// Cells within the inner radius get the full effect, and between inner and outer the
		/// effect falls linearly to zero. The constructor keeps it no greater than the outer
		/// radius.
		/// </summary>
		[Config( "HeightmapTerrainEditor", "toolInnerRadius" )]
		public static float toolInnerRadius = 6;
		/// <summary>
		/// Clamped to 1..100; the geometry tools square it, while the paint tools scale linearly
		/// with it.
		/// </summary>
		[Config( "HeightmapTerrainEditor", "toolStrength" )]
		public static float toolStrength = 10;
		/// <summary>
		/// Index into terrain.Layers; a value of 0 or below disables painting, because
		/// ModifyMaskTick returns early and OnRender skips the outline for paint tools.
		/// </summary>
		[Config( "HeightmapTerrainEditor", "currentLayerIndex" )]
		public static int currentLayerIndex;

		//

		public enum ToolShapeTypes
		{
			Circle,
			Square,
		}

		/// <summary>
		/// Order matters: EnabledModifyGeometry treats every value before Paint_Paint as a geometry
		/// tool.
		/// </summary>
		public enum ToolTypes
		{
			Geometry_Raise,
			Geometry_Lower,
			Geometry_Smooth,
			Geometry_Flatten,
			Paint_Paint,
			Paint_Clear,
			Paint_Smooth,
			Paint_Flatten,
		}

		HeightmapTerrain terrain;
		HeightmapTerrainForm form;

		/// <summary>
		/// True from a left click that hit the terrain until the stroke completes; OnTick edits
		/// only while it is set.
		/// </summary>
		bool mouseOperationEnabled;
		/// <summary>
		/// Terrain hit point of the click; its Z is the target height for Geometry_Flatten.
		/// </summary>
		Vec3 mouseDownPosition;
		/// <summary>
		/// Union of cells edited during the current stroke, kept for the second geometry update in
		/// OnMouseOperationCompleted and then reset to Cleared.
		/// </summary>
		Recti modifyMaskGeometryRectangle = Recti.Cleared;
		/// <summary>
		/// Union of all cells changed by geometry edits; it only grows here and is used in
		/// OnDestroy for collision and object alignment.
		/// </summary>
		Recti paintLayersRectangle = Recti.Cleared;
		/// <summary>
		/// Undo record for the stroke's height changes, created at the first real change and
		/// committed when the stroke completes.
		/// </summary>
		HeightmapUndoAction heightDeltaItem;
		/// <summary>
		/// Mask value under the click, sampled once per stroke, that Paint_Flatten pulls values
		/// toward.
		/// </summary>
		float paintLayerFlattenMaskValue;

		/// <summary>
		/// Undo record for mask edits; it is tied to a single layer.
		/// </summary>
		PaintEdit maskDeltaItem;

		//

		public HeightmapTerrainArea( HeightmapTerrain terrain )
		{
			// Registers the Config-attributed static fields before they are clamped below.
			EngineApp.Instance.Config.RegisterClassParameters( typeof( HeightmapTerrainArea ) );

			MathFunctions.Clamp( ref toolOuterRadius, 1.0f, 100 );
			MathFunctions.Clamp( ref toolInnerRadius, 1.0f, 100 );
			// Keeps the falloff range non-negative, since the multiplier divides by outer minus
			// inner.
			if( toolInnerRadius > toolOuterRadius )
				toolInnerRadius = toolOuterRadius;
			MathFunctions.Clamp( ref toolStrength, 1.0f, 100 );

			this.terrain = terrain;

			form = new HeightmapTerrainForm( this );
			form.Open();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Commits a stroke still in progress so its undo entries are not lost when the mode is
			// left mid-drag.
			OnMouseOperationCompleted();

			if( !paintLayersRectangle.IsCleared() )
			{
				terrain.UpdateCollision( paintLayersRectangle );

				// Grows the edited rectangle by two cells on each side and clamps it to the
				// terrain, so objects near the edited edges are realigned as well.
				Vec2i mn = paintLayersRectangle.Minimum - new Vec2i( 2, 2 );
				Vec2i mx = paintLayersRectangle.Maximum + new Vec2i( 2, 2 );
				terrain.ClampCellIndex( ref mn );
				terrain.ClampCellIndex( ref mx );

				Rect positionRect = new Rect( terrain.GetPositionXY( mn ), terrain.GetPositionXY( mx ) );

				if( MapEditorController.Instance() != null )
					MapEditorController.Instance().AlignObjectsInRect( positionRect );
			}

			if( form != null )
			{
				form.CloseAndRememberState();
				form = null;
			}
		}

		public override string ToString()
		{
			return "string_1";
		}

		public HeightmapTerrain Terrain
		{
			get { return terrain; }
		}

		protected override bool OnKeyDown( Engine.KeyEvent e )
		{
			if( e.Key == EKeys.Escape || e.Key == EKeys.Space )
			{
				//leave to normal selection mode
				MapEditorInterface.Instance.FunctionalityArea = null;
				return true;
			}

			return base.OnKeyDown( e );
		}

		void DebugRenderCircle( Camera camera, Vec2 center, float radius, ColorValue color )
		{
			camera.DebugGeometry.Color = color;

			Vec3 prevPos = Vec3.Zero;
			// Steps by PI/32, giving 64 segments; the extra PI/64 on the bound lets accumulated
			// float error still reach the closing point at 2*PI.
			for( float a = 0; a <= MathFunctions.PI * 2 + MathFunctions.PI / 64; a += MathFunctions.PI / 32 )
			{
				Vec3 pos = new Vec3( center.X + MathFunctions.Cos16( a ) * radius, center.Y + MathFunctions.Sin16( a ) * radius, 0 );
				// Each vertex follows the terrain height, and the line is drawn 0.3 above it so
				// the surface does not hide it.
				pos.Z = terrain.GetHeight( pos.ToVec2() );

				// The first point only seeds prevPos.
				if( a != 0 )
					camera.DebugGeometry.AddLine( prevPos + new Vec3( 0, 0, .30f ), pos + new Vec3( 0, 0, .30f ) );

				prevPos = pos;
			}
		}

		void DebugRenderLine( Camera camera, Vec2 p1, Vec2 p2, float stepSize, ColorValue color )
		{
			camera.DebugGeometry.Color = color;

			Vec2 dir = p2 - p1;
			// Normalize makes dir a unit vector and returns the original length, which scales the
			// steps below.
			float dirLength = dir.Normalize();

			Vec3 prevPos = Vec3.Zero;
			// stepSize is the segment count, so stepSize+1 points are visited, both ends included;
			// n / stepSize is float division because stepSize is a float.
			for( int n = 0; n <= stepSize; n++ )
			{
				Vec3 pos = new Vec3( p1.X + dir.X * ( ( n / stepSize ) * dirLength ), p1.Y + dir.Y * ( ( n / stepSize ) * dirLength ), 0 );
				pos.Z = terrain.GetHeight( pos.ToVec2() );

				if( n != 0 )
					camera.DebugGeometry.AddLine( prevPos + new Vec3( 0, 0, .30f ), pos + new Vec3( 0, 0, .30f ) );

				prevPos = pos;
			}
		}

		void DebugRenderSquare( Camera camera, Vec2 center, float radius, ColorValue color )
		{
			// One segment per world unit of edge: radius 10 gives 20 segments per side.
			int count = (int)( radius * 2 );

			DebugRenderLine( camera, center + new Vec2( -radius, -radius ), center + new Vec2( -radius, radius ), count, color );
			DebugRenderLine( camera, center + new Vec2( -radius, radius ), center + new Vec2( radius, radius ), count, color );
			DebugRenderLine( camera, center + new Vec2( radius, radius ), center + new Vec2( radius, -radius ), count, color );
			DebugRenderLine( camera, center + new Vec2( radius, -radius ), center + new Vec2( -radius, -radius ), count, color );
		}

		protected override void OnRender( Camera camera )
		{
			base.OnRender( camera );

			//tool render
			{
				CorrectCurrentLayerIndex();
				// The outline is drawn only for a geometry tool or when a paint layer above index
				// 0 is selected.
				if( EnabledModifyGeometry() || currentLayerIndex > 0 )
				{
					if( GetMouseInWorld( out Vec3 pos ) )
					{
						switch( toolShapeType )
						{
						case ToolShapeTypes.Circle:
							DebugRenderCircle( camera, pos.ToVec2(), toolOuterRadius, new ColorValue( 1, 0, 0 ) );
							DebugRenderCircle( camera, pos.ToVec2(), toolInnerRadius, new ColorValue( 1, 1, 0, 1 ) );
							break;
						case ToolShapeTypes.Square:
							DebugRenderSquare( camera, pos.ToVec2(), toolOuterRadius, new ColorValue( 1, 0, 0 ) );
							DebugRenderSquare( camera, pos.ToVec2(), toolInnerRadius, new ColorValue( 1, 1, 0 ) );
							break;
						}
					}
				}
			}

			//render overflows
			terrain._DebugRenderOverflowPaintLayerTiles( camera );
		}

		bool GetMouseInWorld( out Vec3 result )
		{
			result = Vec3.Zero;
			Camera camera = RendererWorld.Instance.DefaultCamera;
			Vec2 mousePosition = EngineApp.Instance.MousePosition;
			// Casts a ray only when the mouse lies inside the viewport's 0..1 coordinates;
			// otherwise the result stays zero and false is returned.
			if( new Rect( 0, 0, 1, 1 ).IsContainsPoint( mousePosition ) )
			{
				Ray ray = camera.GetCameraToViewportRay( mousePosition );
				if( terrain.GetPositionByRay( ray, out result ) )
					return true;
			}
			return false;
		}

		protected override bool OnMouseDown( Engine.EMouseButtons button )
		{
			if( button == EMouseButtons.Left )
			{
				// Starts a stroke only when the click hits the terrain; other clicks fall through
				// to the base handler.
				if( GetMouseInWorld( out mouseDownPosition ) )
				{
					//flatten mask value
					if( toolType == ToolTypes.Paint_Flatten )
					{
						CorrectCurrentLayerIndex();
						if( currentLayerIndex > 0 )
						{
							Vec2i maskIndex = terrain.GetMaskIndexByPosition( mouseDownPosition.ToVec2() );
							terrain.ClampMaskIndex( ref maskIndex );
							var layer = terrain.Layers[ currentLayerIndex ];
							// Sampling at the click makes Paint_Flatten level the area toward the
							// value under the starting point.
							paintLayerFlattenMaskValue = layer.GetMaskValue( maskIndex );
						}
					}

					mouseOperationEnabled = true;
					return true;
				}
			}
			return base.OnMouseDown( button );
		}

		protected override bool OnMouseUp( Engine.EMouseButtons button )
		{
			if( button == EMouseButtons.Left )
				if( mouseOperationEnabled )
				{
					OnMouseOperationCompleted();
					mouseOperationEnabled = false;
				}
			return base.OnMouseUp( button );
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );

			// Ends the stroke when the button is no longer held, even if no OnMouseUp arrived.
			if( mouseOperationEnabled && !EngineApp.Instance.IsMouseButtonPressed( EMouseButtons.Left ) )
			{
				OnMouseOperationCompleted();
				mouseOperationEnabled = false;
			}

			// The else binds to the inner if, so mask painting runs for every non-geometry tool
			// while a stroke is active.
			if( mouseOperationEnabled )
				if( EnabledModifyGeometry() )
					ModifyGeometryTick( delta );
				else
					ModifyMaskTick( delta );
		}

		/// <summary>
		/// Returns a clamped copy so that neighbour lookups can be written inline.
		/// </summary>
		Vec2i ClampCellIndex( Vec2i v )
		{
			terrain.ClampCellIndex( ref v );
			return v;
		}

		Vec2i ClampMaskIndex( Vec2i v )
		{
			terrain.ClampMaskIndex( ref v );
			return v;
		}

		bool EnabledModifyGeometry()
		{
			return toolType < ToolTypes.Paint_Paint;
		}

		void ModifyGeometryTick( float delta )
		{
			if( !GetMouseInWorld( out Vec3 pos ) )
				return;

			//calculate inside flags according tool type and pressed shift
			bool inside = true;
			// Only Raise and Lower read inside; Shift inverts it, turning Raise into Lower and
			// Lower into Raise.
			if( toolType == ToolTypes.Geometry_Raise )
				inside = true;
			else if( toolType == ToolTypes.Geometry_Lower )
				inside = false;
			if( EngineApp.Instance.IsKeyPressed( EKeys.Shift ) )
				inside = !inside;

			// Squaring makes low settings gentle: strength 10 gives (9/100)^2*100 = 0.81, and at
			// delta 0.016 that is a heightStep of about 0.00013 per tick. Strength 1 gives 0, so
			// the floor below keeps every stroke moving.
			float strength = MathFunctions.Pow( ( toolStrength - 1 ) / 100, 2 ) * 100;
			float heightStep = delta * strength * 0.01f;
			if( heightStep < 1.0f / 65536.0f )
				heightStep = 1.0f / 65536.0f;

			//calculate rectangle in a heightmap raster
			Vec2 smallMinLocal = pos.ToVec2() - new Vec2( toolOuterRadius, toolOuterRadius );
			Vec2 smallMaxLocal = pos.ToVec2() + new Vec2( toolOuterRadius, toolOuterRadius );
			Vec2i smallMin = terrain.GetCellIndexByPosition( smallMinLocal );
			// Adding one to the maximum includes the cell that contains the brush edge; the loops
			// below run inclusively over the clamped bounds.
			Vec2i smallMax = terrain.GetCellIndexByPosition( smallMaxLocal ) + new Vec2i( 1, 1 );

			// Converts the click height into the 0..1 coefficient space: with a base Z of 0, a
			// vertical size of 100 and a click Z of 25, toolHeight is 0.25.
			float toolHeight = ( mouseDownPosition.Z - terrain.Position.Z ) / terrain.VerticalSize;

			terrain.ClampCellIndex( ref smallMin );
			terrain.ClampCellIndex( ref smallMax );

			for( int y = smallMin.Y; y <= smallMax.Y; y++ )
			{
				for( int x = smallMin.X; x <= smallMax.X; x++ )
				{
					//check for outer radius
					float oldHeight = terrain.GetHeightCoefficient( new Vec2i( x, y ) );
					Vec2 itemPos = terrain.GetPositionXY( new Vec2i( x, y ) );
					float newHeight = oldHeight;

					//find multiplier
					float multiplier;
					{
						//find radius
						float radius;
						if( toolShapeType == ToolShapeTypes.Circle )
						{
							Vec2 delta2 = itemPos - pos.ToVec2();
							radius = delta2.Length();
						}
						else
							radius = Math.Max( Math.Abs( itemPos.X - pos.X ), Math.Abs( itemPos.Y - pos.Y ) );

						//find multiplier
						if( radius >= toolOuterRadius )
							multiplier = 0;
						else if( radius > toolInnerRadius )
							multiplier = 1 - ( ( radius - toolInnerRadius ) / ( toolOuterRadius - toolInnerRadius ) );
						else
							multiplier = 1;
					}

					//calculate new value height
					switch( toolType )
					{
					// Moves the height toward the average of its four neighbours without
					// overshooting it; clamped neighbour indices make edge cells reuse themselves.
					case ToolTypes.Geometry_Smooth:
						{
							float smoothValue = 0;
							smoothValue += terrain.GetHeightCoefficient( ClampCellIndex( new Vec2i( x - 1, y ) ) );
							smoothValue += terrain.GetHeightCoefficient( ClampCellIndex( new Vec2i( x + 1, y ) ) );
							smoothValue += terrain.GetHeightCoefficient( ClampCellIndex( new Vec2i( x, y - 1 ) ) );
							smoothValue += terrain.GetHeightCoefficient( ClampCellIndex( new Vec2i( x, y + 1 ) ) );
							smoothValue /= 4;
							if( oldHeight > smoothValue )
							{
								newHeight = oldHeight - ( heightStep * multiplier );
								if( newHeight < smoothValue )
									newHeight = smoothValue;
							}
							else if( oldHeight < smoothValue )
							{
								newHeight = oldHeight + ( heightStep * multiplier );
								if( newHeight > smoothValue )
									newHeight = smoothValue;
							}
						}
						break;

					// Moves toward the click height by at most one step and stops exactly at it.
					case ToolTypes.Geometry_Flatten:
						{
							float flatValue = toolHeight;

							if( oldHeight < flatValue )
							{
								newHeight = oldHeight + ( heightStep * multiplier );
								if( newHeight > flatValue )
									newHeight = flatValue;
							}
							else if( oldHeight > flatValue )
							{
								newHeight = oldHeight - ( heightStep * multiplier );
								if( newHeight < flatValue )
									newHeight = flatValue;
							}
						}
						break;

					case ToolTypes.Geometry_Raise:
					case ToolTypes.Geometry_Lower:
						//default tool
						{
							//calculate value delta
							float delta2 = heightStep * multiplier;
							if( !inside )
								delta2 = -delta2;

							newHeight = oldHeight + delta2;
						}
						break;
					}

					//check new value by min/max
					MathFunctions.Clamp( ref newHeight, 0, 1 );

					//apply new value
					if( oldHeight != newHeight )
					{
						//save undo
						if( heightDeltaItem == null )
							heightDeltaItem = new HeightmapUndoAction( terrain );
						heightDeltaItem.Add( new Vec2i( x, y ), oldHeight );

						terrain.SetHeightCoefficient( new Vec2i( x, y ), newHeight );
					}
				}
			}

			//update heightmap geometry
			Recti rectangle = new Recti( smallMin, smallMax );
			// Immediate update for this tick's rectangle; the update with the opposite flags for
			// the whole stroke is deferred to OnMouseOperationCompleted.
			terrain.UpdateVerticesGeometryBuffers( rectangle, true, false );
			modifyMaskGeometryRectangle.Add( rectangle );
			paintLayersRectangle.Add( rectangle );

			MapEditorInterface.Instance.SetMapModified();
		}

		void ModifyMaskTick( float delta )
		{
			CorrectCurrentLayerIndex();
			// Layer 0 and an empty layer list (index -1) cannot be painted.
			if( currentLayerIndex <= 0 )
				return;
			var layer = terrain.Layers[ currentLayerIndex ];

			if( !GetMouseInWorld( out Vec3 pos ) )
				return;

			// Linear scaling: strength 10 at delta 0.016 changes the mask by up to 0.0096 per
			// tick.
			float strength = delta * toolStrength * 0.06f;

			Vec2 smallMinLocal = pos.ToVec2() - new Vec2( toolOuterRadius, toolOuterRadius );
			Vec2 smallMaxLocal = pos.ToVec2() + new Vec2( toolOuterRadius, toolOuterRadius );
			Vec2i smallMin = terrain.GetMaskIndexByPosition( smallMinLocal );
			Vec2i smallMax = terrain.GetMaskIndexByPosition( smallMaxLocal ) + new Vec2i( 1, 1 );

			terrain.ClampMaskIndex( ref smallMin );
			terrain.ClampMaskIndex( ref smallMax );

			for( int y = smallMin.Y; y <= smallMax.Y; y++ )
			{
				for( int x = smallMin.X; x <= smallMax.X; x++ )
				{
					//check for outer radius
					float oldValue = layer.GetMaskValue( new Vec2i( x, y ) );
					Vec2 itemPos = terrain.GetPositionXYByMaskIndex( new Vec2i( x, y ) );
					float newValue = oldValue;

					//find multiplier
					float multiplier;
					{
						//find radius
						float radius;
						if( toolShapeType == ToolShapeTypes.Circle )
						{
							Vec2 delta2 = itemPos - pos.ToVec2();
							radius = delta2.Length();
						}
						else
							radius = Math.Max( Math.Abs( itemPos.X - pos.X ), Math.Abs( itemPos.Y - pos.Y ) );

						//find multiplier
						if( radius >= toolOuterRadius )
							multiplier = 0;
						else if( radius > toolInnerRadius )
							multiplier = 1 - ( ( radius - toolInnerRadius ) / ( toolOuterRadius - toolInnerRadius ) );
						else
							multiplier = 1;
					}

					//calculate new value height
					switch( toolType )
					{
					// Same neighbour averaging as Geometry_Smooth, applied to the mask values of
					// the current layer.
					case ToolTypes.Paint_Smooth:
						{
							float smoothValue = 0;
							smoothValue += layer.GetMaskValue( ClampMaskIndex( new Vec2i( x - 1, y ) ) );
							smoothValue += layer.GetMaskValue( ClampMaskIndex( new Vec2i( x + 1, y ) ) );
							smoothValue += layer.GetMaskValue( ClampMaskIndex( new Vec2i( x, y - 1 ) ) );
							smoothValue += layer.GetMaskValue( ClampMaskIndex( new Vec2i( x, y + 1 ) ) );
							smoothValue /= 4;
							if( oldValue > smoothValue )
							{
								newValue = oldValue - ( strength * multiplier );
								if( newValue < smoothValue )
									newValue = smoothValue;
							}
							else if( oldValue < smoothValue )
							{
								newValue = oldValue + ( strength * multiplier );
								if( newValue > smoothValue )
									newValue = smoothValue;
							}
						}
						break;

					case ToolTypes.Paint_Flatten:
						{
							float flatValue = paintLayerFlattenMaskValue;

							if( oldValue < flatValue )
							{
								newValue = oldValue + ( strength * multiplier );
								if( newValue > flatValue )
									newValue = flatValue;
							}
							else if( oldValue > flatValue )
							{
								newValue = oldValue - ( strength * multiplier );
								if( newValue < flatValue )
									newValue = flatValue;
							}
						}
						break;

					case ToolTypes.Paint_Paint:
					case ToolTypes.Paint_Clear:
						// Paint adds and Clear subtracts; Shift swaps the two.
						bool inside = toolType == ToolTypes.Paint_Paint;
						if( EngineApp.Instance.IsKeyPressed( EKeys.Shift ) )
							inside = !inside;

						//paint tool
						if( inside )
							newValue = oldValue + ( strength * multiplier );
						else
							newValue = oldValue - ( strength * multiplier );

						break;
					}

					//default check new value by min/max
					MathFunctions.Clamp( ref newValue, 0, 1 );

					//apply new value
					if( oldValue != newValue )
					{
						//- save undo
						if( maskDeltaItem == null || maskDeltaItem.GetLayer() != layer )
						{
							if( maskDeltaItem != null )
								UndoSystem.Instance.CommitAction( maskDeltaItem );
							maskDeltaItem = new PaintEdit( terrain, layer );
						}
						maskDeltaItem.Add( new Vec2i( x, y ), oldValue );

						layer.SetMaskValue( new Vec2i( x, y ), newValue );
					}
				}
			}

			//paint layers
			{
				// Refreshes the painted region every tick; mask rectangles are not added to
				// paintLayersRectangle.
				terrain.UpdatePaintLayers( new Recti( smallMin, smallMax ) );
				MapEditorInterface.Instance.SetMapModified();
			}
		}

		public void CorrectCurrentLayerIndex()
		{
			// Only clamps downward; with no layers the index becomes -1, which the > 0 checks
			// treat as no layer.
			if( currentLayerIndex >= terrain.Layers.Count )
				currentLayerIndex = terrain.Layers.Count - 1;
		}

		void OnMouseOperationCompleted()
		{
			if( !modifyMaskGeometryRectangle.IsCleared() )
			{
				// Runs the deferred geometry update once for everything the stroke touched.
				terrain.UpdateVerticesGeometryBuffers( modifyMaskGeometryRectangle, false, true );
				modifyMaskGeometryRectangle = Recti.Cleared;
			}

			if( heightDeltaItem != null )
			{
				UndoSystem.Instance.CommitAction( heightDeltaItem );
				heightDeltaItem = null;
			}

			if( maskDeltaItem != null )
			{
				UndoSystem.Instance.CommitAction( maskDeltaItem );
				maskDeltaItem = null;
			}
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );

			// Shows a red warning whenever the terrain reports overflowing paint layer tiles,
			// matching the tiles drawn in OnRender.
			if( terrain._IsExistsOverflowPaintLayerTiles() )
			{
				renderer.AddText( "string_2",
					renderer.CorrectAspectRatio( new Vec2( .02f, .3f ) ), HorizontalAlign.Left, VerticalAlign.Top, new ColorValue( 1, 0, 0 ) );
			}
		}
	}
}
