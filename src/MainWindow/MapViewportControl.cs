/*
 * Draws the map from above in a WinForms control and forwards input to the active editing area. A
 * 30 ms timer ticks that area and requests repaints. Each paint finds the terrain and fits the
 * engine camera's view rectangle to the control. It then draws a cached bitmap of terrain heights
 * and paint layers, outlines of static meshes and dots for decorative items, and finally the
 * area's debug lines and texts. World X runs right and world Y runs up with one scale for both,
 * and ToPixel converts every world point. Mouse and key events update the engine input state
 * before the area may handle them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using EditorGizmoMenus;
using MapEditing;

namespace MainWindowNamespace
{
	/// <summary>A top-down view of the map; hands input, a tick and rendering to the active FunctionalityArea first.</summary>
	class MapViewportControl : Control
	{
		/// <summary>
		/// A WinForms timer, so ticks run on the UI thread between paints.
		/// </summary>
		readonly Timer timer = new Timer();
		readonly Stopwatch stopwatch = Stopwatch.StartNew();
		readonly ContextMenuStrip contextMenu = new ContextMenuStrip();
		readonly GuiRenderer guiRenderer = new GuiRenderer();
		/// <summary>
		/// The area seen on the previous tick, used to notice it going away.
		/// </summary>
		FunctionalityArea lastArea;
		HeightmapTerrain terrain;
		/// <summary>
		/// Built lazily on paint, and discarded whenever the terrain or its geometry changes.
		/// </summary>
		Bitmap terrainBitmap;
		/// <summary>
		/// Pixels per world unit, recomputed by UpdateView on each paint.
		/// </summary>
		float scale = 1;

		public MapViewportControl()
		{
			DoubleBuffered = true;
			SetStyle( ControlStyles.ResizeRedraw | ControlStyles.Selectable, true );
			timer.Interval = 30;
			timer.Tick += OnTimerTick;
			timer.Start();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				timer.Dispose();
				contextMenu.Dispose();
				// The terrain can outlive the control, so its handler is removed here.
				if( terrain != null )
					terrain.GeometryChanged -= OnTerrainGeometryChanged;
				if( terrainBitmap != null )
					terrainBitmap.Dispose();
			}
			base.Dispose( disposing );
		}

		static Camera Camera
		{
			get { return RendererWorld.Instance.DefaultCamera; }
		}

		static FunctionalityArea Area
		{
			get { return MapEditorInterface.Instance.FunctionalityArea; }
		}

		void OnTimerTick( object sender, EventArgs e )
		{
			// Seconds since the previous tick. Restarting the stopwatch makes each delta cover
			// just one interval.
			float delta = (float)stopwatch.Elapsed.TotalSeconds;
			stopwatch.Restart();
			FunctionalityArea area = Area;
			if( area != null )
				area.DoTick( delta );
			// Repaints every tick while an area is active, and once more on the tick after it goes
			// away so its drawing is cleared.
			if( area != null || area != lastArea )
				Invalidate();
			lastArea = area;
		}

		void OnTerrainGeometryChanged( object sender, EventArgs e )
		{
			if( terrainBitmap != null )
				terrainBitmap.Dispose();
			terrainBitmap = null;
			Invalidate();
		}

		void UpdateTerrain()
		{
			HeightmapTerrain found = null;
			foreach( Entity entity in Entities.Instance.EntitiesCollection )
				if( entity is HeightmapTerrain && !entity.IsEditorExcludedFromWorld() )
					found = (HeightmapTerrain)entity;
			if( found == terrain )
				return;
			if( terrain != null )
				terrain.GeometryChanged -= OnTerrainGeometryChanged;
			terrain = found;
			// Drops the old bitmap so the new terrain is drawn fresh, and repaints.
			OnTerrainGeometryChanged( null, EventArgs.Empty );
			if( terrain != null )
				terrain.GeometryChanged += OnTerrainGeometryChanged;
		}

		//the terrain's square fitted to the control
		void UpdateView()
		{
			// Without a terrain the current camera rectangle is the area to fit, so it is only
			// reshaped to the control.
			Rect square = terrain != null ? new Rect( terrain.Position.ToVec2(), terrain.Position.ToVec2() + new Vec2( terrain.HorizontalSize, terrain.HorizontalSize ) ) : Camera.ViewRect;
			float centerX = ( square.Minimum.X + square.Maximum.X ) / 2, centerY = ( square.Minimum.Y + square.Maximum.Y ) / 2;
			// The smaller ratio keeps the whole square visible. A 100-unit terrain in a 400 by 200
			// control gives scale 2, and the view becomes 200 by 100 units around the terrain's
			// centre.
			scale = Math.Min( Width / ( square.Maximum.X - square.Minimum.X ), Height / ( square.Maximum.Y - square.Minimum.Y ) );
			float halfWidth = Width / scale / 2, halfHeight = Height / scale / 2;
			Camera.ViewRect = new Rect( centerX - halfWidth, centerY - halfHeight, centerX + halfWidth, centerY + halfHeight );
		}

		PointF ToPixel( float x, float y )
		{
			// Pixel Y grows downward, so Y is measured from the view's top edge.
			return new PointF( ( x - Camera.ViewRect.Minimum.X ) * scale, ( Camera.ViewRect.Maximum.Y - y ) * scale );
		}

		static Color ToColor( ColorValue c )
		{
			// Clamps each channel to 0..1 before scaling it to 0..255.
			Func<float, int> b = v => (int)( Math.Max( 0, Math.Min( 1, v ) ) * 255 );
			return Color.FromArgb( b( c.Alpha ), b( c.Red ), b( c.Green ), b( c.Blue ) );
		}

		float Brightness( float height )
		{
			// Maps the terrain's vertical range onto 0.2..1, so the lowest ground still stands out
			// from the dark background.
			return .2f + .8f * Math.Max( 0, Math.Min( 1, ( height - terrain.Position.Z ) / terrain.VerticalSize ) );
		}

		//heights as grey levels, tinted by the painted layers (not the base layer)
		Bitmap BuildTerrainBitmap()
		{
			int size = terrain.MaskSize;
			Bitmap bitmap = new Bitmap( size, size );
			for( int y = 0; y < size; y++ )
			{
				for( int x = 0; x < size; x++ )
				{
					Vec2i index = new Vec2i( x, y );
					float grey = Brightness( terrain.GetHeight( terrain.GetPositionXYByMaskIndex( index ) ) );
					ColorValue c = new ColorValue( grey, grey, grey );
					// Layer 0 is skipped. Each later layer blends toward its colour by its mask
					// value, on top of the layers before it.
					for( int n = 1; n < terrain.Layers.Count; n++ )
					{
						float m = terrain.Layers[ n ].GetMaskValue( index );
						ColorValue tint = terrain.Layers[ n ].Color;
						// The tint is darkened with the ground. With grey 0.6, k is 0.8, so a tint
						// with red 1 at mask 0.5 turns red 0.6 into 0.6 + (0.8 - 0.6) * 0.5 = 0.7.
						float k = .5f + .5f * grey;
						c = new ColorValue( c.Red + ( tint.Red * k - c.Red ) * m, c.Green + ( tint.Green * k - c.Green ) * m, c.Blue + ( tint.Blue * k - c.Blue ) * m );
					}
					// Rows are flipped so mask row 0 lands at the bottom, matching world Y.
					bitmap.SetPixel( x, size - 1 - y, ToColor( c ) );
				}
			}
			return bitmap;
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );
			Graphics g = e.Graphics;
			g.Clear( Color.FromArgb( 24, 24, 32 ) );
			// Nothing is drawn for a collapsed control.
			if( Width == 0 || Height == 0 )
				return;
			UpdateTerrain();
			UpdateView();

			if( terrain != null )
			{
				if( terrainBitmap == null )
					terrainBitmap = BuildTerrainBitmap();
				g.InterpolationMode = InterpolationMode.NearestNeighbor;
				// Nearest-neighbour sampling with a half-pixel offset keeps each mask cell a sharp
				// square aligned with the terrain's edges.
				g.PixelOffsetMode = PixelOffsetMode.Half;
				// The bitmap's top-left corner is the terrain's far Y edge, since pixel rows run
				// against world Y.
				PointF corner = ToPixel( terrain.Position.X, terrain.Position.Y + terrain.HorizontalSize );
				g.DrawImage( terrainBitmap, corner.X, corner.Y, terrain.HorizontalSize * scale, terrain.HorizontalSize * scale );
				g.PixelOffsetMode = PixelOffsetMode.Default;
			}

			foreach( Entity entity in Entities.Instance.EntitiesCollection )
			{
				StaticMesh mesh = entity as StaticMesh;
				if( mesh == null || mesh.IsEditorExcludedFromWorld() )
					continue;
				PointF corner = ToPixel( mesh.Position.X - mesh.Size.X / 2, mesh.Position.Y + mesh.Size.Y / 2 );
				g.DrawRectangle( Pens.White, corner.X, corner.Y, mesh.Size.X * scale, mesh.Size.Y * scale );
			}

			//an item is filled with the grey of its own height, so that one off the ground stands out; the outline tells its mesh
			foreach( DecorativeObjectType type in DecorativeObjectManager.Instance.Types )
			{
				DecorativeObjectManager.Instance._GetItems( type, Engine.MathEx.Bounds.Cleared, delegate( Vec3 position, ushort rotation, byte meshIndex )
				{
					PointF p = ToPixel( position.X, position.Y );
					// With no terrain there is no height range, so items use mid grey.
					float grey = terrain != null ? Brightness( position.Z ) : .5f;
					using( Brush brush = new SolidBrush( ToColor( new ColorValue( grey, grey, grey ) ) ) )
						g.FillEllipse( brush, p.X - 4, p.Y - 4, 8, 8 );
					// Mesh index 0 is outlined orange, any other cyan.
					g.DrawEllipse( meshIndex == 0 ? Pens.Orange : Pens.Cyan, p.X - 4, p.Y - 4, 8, 8 );
				} );
			}

			FunctionalityArea area = Area;
			if( area == null )
				return;
			// The area adds its lines to the camera's debug geometry during DoRender, and clearing
			// first stops earlier lines from piling up. Only the X and Y of each line are drawn.
			Camera.DebugGeometry.Lines.Clear();
			area.DoRender( Camera );
			g.SmoothingMode = SmoothingMode.AntiAlias;
			foreach( DebugGeometry.Line line in Camera.DebugGeometry.Lines )
				using( Pen pen = new Pen( ToColor( line.Color ) ) )
					g.DrawLine( pen, ToPixel( line.Start.X, line.Start.Y ), ToPixel( line.End.X, line.End.Y ) );

			guiRenderer.Texts.Clear();
			// Text positions are fractions of the control's size and are multiplied back out
			// below.
			guiRenderer.AspectRatio = (float)Width / Height;
			area.DoRenderUI( guiRenderer );
			foreach( GuiRenderer.Text text in guiRenderer.Texts )
				using( Brush brush = new SolidBrush( ToColor( text.Color ) ) )
					g.DrawString( text.String, Font, brush, text.Position.X * Width, text.Position.Y * Height );
		}

		static EMouseButtons ToEngine( MouseButtons button )
		{
			return button == MouseButtons.Right ? EMouseButtons.Right : button == MouseButtons.Middle ? EMouseButtons.Middle : EMouseButtons.Left;
		}

		void SetMousePosition( Point p )
		{
			// The engine's mouse position runs 0..1 across and down the control, and (-1, -1)
			// marks the cursor outside.
			EngineApp.Instance.MousePosition = new Vec2( (float)p.X / Width, (float)p.Y / Height );
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			base.OnMouseMove( e );
			SetMousePosition( e.Location );
		}

		protected override void OnMouseLeave( EventArgs e )
		{
			base.OnMouseLeave( e );
			EngineApp.Instance.MousePosition = new Vec2( -1, -1 );
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			base.OnMouseDown( e );
			// Takes focus so that key events reach this control.
			Focus();
			SetMousePosition( e.Location );
			EngineApp.Instance.SetMouseButtonPressed( ToEngine( e.Button ), true );
			if( Area != null )
				Area.DoMouseDown( ToEngine( e.Button ) );
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			base.OnMouseUp( e );
			SetMousePosition( e.Location );
			EngineApp.Instance.SetMouseButtonPressed( ToEngine( e.Button ), false );
			// The area gets the release first. If it reports the release handled, the context menu
			// is skipped.
			if( Area != null && Area.DoMouseUp( ToEngine( e.Button ) ) )
				return;
			if( e.Button == MouseButtons.Right )
			{
				contextMenu.Items.Clear();
				GizmoModeMenu.BuildGizmoMenu( contextMenu );
				contextMenu.Show( this, e.Location );
			}
		}

		protected override void OnKeyDown( KeyEventArgs e )
		{
			base.OnKeyDown( e );
			// The key code is cast unchanged to the engine's key type.
			EngineApp.Instance.SetKeyPressed( (EKeys)e.KeyCode, true );
			KeyEvent keyEvent = new KeyEvent( (EKeys)e.KeyCode );
			// Gizmo mode shortcuts apply only when no area is active or the area leaves the key
			// unhandled.
			if( Area == null || !Area.DoKeyDown( keyEvent ) )
				GizmoModeMenu.TryHandleModeShortcut( keyEvent );
		}

		protected override void OnKeyUp( KeyEventArgs e )
		{
			base.OnKeyUp( e );
			EngineApp.Instance.SetKeyPressed( (EKeys)e.KeyCode, false );
		}
	}
}
