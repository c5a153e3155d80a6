/*
 * Checks the map viewport's drawing and the order in which keys reach the current functionality
 * area and the gizmo, plus GizmoModeMenu's shortcuts and context menu. KeyDown calls the protected
 * OnKeyDown by reflection, so keys reach the viewport without a focused window; Pixel maps a map
 * point to a bitmap pixel by the formula MouseAt uses in TerrainTests, scaled by the bitmap size.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EditorBase;
using EditorGizmoMenus;
using Engine;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;
using MainWindowNamespace;
using MapEditing;
using Xunit;

namespace MapEditor.Tests
{
	[Collection( "Editor" )]
	public class ViewportTests
	{
		static void KeyDown( Control control, Keys key )
		{
			typeof( Control ).GetMethod( "OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( control, new object[] { new KeyEventArgs( key ) } );
		}

		//Control.ModifierKeys on Mono reads the X11 driver's key state table
		static void HoldControl( bool down )
		{
			// The type is found by name, so this helper needs the X11 driver; the ControlKey entry
			// of the table gets 0x80 while Ctrl is to be held and 0 otherwise.
			object keyboard = typeof( Form ).Assembly.GetType( "System.Windows.Forms.XplatUIX11" ).GetField( "Keyboard", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public ).GetValue( null );
			byte[] table = (byte[])keyboard.GetType().GetField( "key_state_table", BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( keyboard );
			table[ (int)Keys.ControlKey ] = (byte)( down ? 0x80 : 0 );
		}

		static Color Pixel( Bitmap bitmap, float x, float y, int dx = 0 )
		{
			Rect view = RendererWorld.Instance.DefaultCamera.ViewRect;
			// The casts truncate: on a 256-pixel-wide bitmap with the view at -64..64, x = 15
			// gives (79 / 128) * 256 = 158, and dx then shifts by whole columns.
			return bitmap.GetPixel( (int)( ( x - view.Minimum.X ) / ( view.Maximum.X - view.Minimum.X ) * bitmap.Width ) + dx,
				(int)( ( view.Maximum.Y - y ) / ( view.Maximum.Y - view.Minimum.Y ) * bitmap.Height ) );
		}

		[Fact]
		public void ViewportDrawsTheMapAndHandsKeysToTheAreaBeforeTheGizmo()
		{
			using( EditorHost host = Editor.Start() )
			{
				MapViewportControl viewport = host.Viewport;
				using( Bitmap bitmap = new Bitmap( viewport.Width, viewport.Height ) )
				{
					viewport.DrawToBitmap( bitmap, new Rectangle( Point.Empty, viewport.Size ) );
					// Colors are checked loosely: the pixel at (-20, 15) must be more than 50
					// redder than the one at (0, -40), and a pure white pixel must lie within one
					// column of (15, 20).
					Assert.True( Pixel( bitmap, -20, 15 ).R > Pixel( bitmap, 0, -40 ).R + 50 );
					Assert.Contains( Color.White.ToArgb(), new[] { -1, 0, 1 }.Select( dx => Pixel( bitmap, 15, 20, dx ).ToArgb() ) );
				}

				Gizmo.Instance.Mode = Gizmo.Modes.Translate;
				// With no area active, R reaches the gizmo and must switch it to Rotate.
				KeyDown( viewport, Keys.R );
				Assert.Equal( Gizmo.Modes.Rotate, Gizmo.Instance.Mode );

				MapEditorInterface.Instance.FunctionalityArea = new HeightmapTerrainArea( Editor.Find<HeightmapTerrain>( e => true ) );
				// With a terrain area active, Escape must end the area's mode while the gizmo
				// keeps Rotate.
				KeyDown( viewport, Keys.Escape );
				Assert.Null( MapEditorInterface.Instance.FunctionalityArea );
				Assert.Equal( Gizmo.Modes.Rotate, Gizmo.Instance.Mode );
			}
		}

		[Theory]
		[InlineData( EKeys.T, Gizmo.Modes.Translate )]
		[InlineData( EKeys.R, Gizmo.Modes.Rotate )]
		[InlineData( EKeys.Y, Gizmo.Modes.View )]
		[InlineData( EKeys.U, Gizmo.Modes.Scale )]
		public void ShortcutSetsTheMode( EKeys key, object mode )
		{
			// The mode starts at one the key doesn't select, Scale or View when Scale is expected,
			// so the assertion passes only if the shortcut changed it.
			Gizmo.Instance.Mode = (Gizmo.Modes)mode == Gizmo.Modes.Scale ? Gizmo.Modes.View : Gizmo.Modes.Scale;
			Assert.True( GizmoModeMenu.TryHandleModeShortcut( new KeyEvent( key ) ) );
			Assert.Equal( mode, Gizmo.Instance.Mode );
		}

		[Fact]
		public void OtherKeysAndCtrlAreNotShortcuts()
		{
			using( Editor.Start() )
			{
				Gizmo.Instance.Mode = Gizmo.Modes.Scale;
				// Neither Space nor Y with Ctrl held may count as a shortcut, and the mode must
				// stay Scale after both.
				Assert.False( GizmoModeMenu.TryHandleModeShortcut( new KeyEvent( EKeys.Space ) ) );
				HoldControl( true );
				try
				{
					Assert.False( GizmoModeMenu.TryHandleModeShortcut( new KeyEvent( EKeys.Y ) ) );
				}
				finally
				{
					// Releasing Ctrl in finally keeps the key state table from reporting Ctrl held
					// to later tests, even when the assertion fails.
					HoldControl( false );
				}
				Assert.Equal( Gizmo.Modes.Scale, Gizmo.Instance.Mode );
			}
		}

		[Fact]
		public void MenuChecksTheCurrentModeAndChoosingAnItemSetsIt()
		{
			using( Editor.Start() )
			using( ContextMenuStrip menu = new ContextMenuStrip() )
			{
				Gizmo.Instance.Mode = Gizmo.Modes.Scale;
				GizmoModeMenu.BuildGizmoMenu( menu );
				// Four items; with Scale current only item 2 is checked, and clicking item 1 must
				// set Rotate, so items 1 and 2 stand for Rotate and Scale.
				Assert.Equal( 4, menu.Items.Count );
				Assert.Equal( new[] { false, false, true, false }, new[] { 0, 1, 2, 3 }.Select( i => ( (ToolStripMenuItem)menu.Items[ i ] ).Checked ).ToArray() );

				menu.Items[ 1 ].PerformClick();
				Assert.Equal( Gizmo.Modes.Rotate, Gizmo.Instance.Mode );
			}
		}
	}
}
