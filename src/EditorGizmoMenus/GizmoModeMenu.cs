/*
 * Switches the shared gizmo between Translate, Rotate, Scale and View modes, either from a context
 * menu or from single-key shortcuts. BuildGizmoMenu appends one item per mode to the given menu;
 * each click handler writes its mode to EditorBase.Gizmo.Instance, and each check mark shows the
 * mode at build time, so the menu must be built again to reflect later changes.
 * TryHandleModeShortcut maps keys to the same modes and reports whether it used the key.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;

namespace EditorGizmoMenus
{
	static class GizmoModeMenu
	{
		public static void BuildGizmoMenu( ContextMenuStrip menu )
		{
			// Item images are fetched by resource name from the resources attached to
			// MainWindowNamespace.EditorHost.
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager( typeof( MainWindowNamespace.EditorHost ) );

			//Move
			ToolStripMenuItem item = new ToolStripMenuItem( TextCodec.DecodeBase64Unicode( "TQBvAHYAZQA=" ), null, delegate( object sender, EventArgs e2 )
			{
				EditorBase.Gizmo.Instance.Mode = EditorBase.Gizmo.Modes.Translate;
			} );
			// The check state is a snapshot taken now; nothing here refreshes it when the mode
			// changes.
			item.Checked = EditorBase.Gizmo.Instance.Mode == EditorBase.Gizmo.Modes.Translate;
			item.Image = (System.Drawing.Image)resources.GetObject( TextCodec.DecodeBase64Unicode( "jqeYZl0C6yygyuN1qWNaGw9d" ) );
			menu.Items.Add( item );

			//Rotate
			item = new ToolStripMenuItem( TextCodec.DecodeBase64Unicode( "UgBvAHQAYQB0AGUA" ), null, delegate( object sender, EventArgs e2 )
			{
				EditorBase.Gizmo.Instance.Mode = EditorBase.Gizmo.Modes.Rotate;
			} );
			item.Checked = EditorBase.Gizmo.Instance.Mode == EditorBase.Gizmo.Modes.Rotate;
			item.Image = (System.Drawing.Image)resources.GetObject( TextCodec.DecodeBase64Unicode( "dABvAG8AbABTAHQAcgBpAHAAQgB1AHQAdABvAG4AUgBvAHQAYQB0AGUALgBJAG0AYQBnAGUA" ) );
			menu.Items.Add( item );

			//Scale
			item = new ToolStripMenuItem( TextCodec.DecodeBase64Unicode( "T5/srcUg8bcDAOs+pB4vqA==" ), null, delegate( object sender, EventArgs e2 )
			{
				EditorBase.Gizmo.Instance.Mode = EditorBase.Gizmo.Modes.Scale;
			} );
			item.Checked = EditorBase.Gizmo.Instance.Mode == EditorBase.Gizmo.Modes.Scale;
			item.Image = (System.Drawing.Image)resources.GetObject( TextCodec.DecodeBase64Unicode( "tLB2dqf5XXGJRLUxL42uUA==" ) );
			menu.Items.Add( item );

			//View
			item = new ToolStripMenuItem( TextCodec.DecodeBase64Unicode( "x1h26H8wrltfOzWQ9ikX3Q==" ), null, delegate( object sender, EventArgs e2 )
			{
				EditorBase.Gizmo.Instance.Mode = EditorBase.Gizmo.Modes.View;
			} );
			item.Checked = EditorBase.Gizmo.Instance.Mode == EditorBase.Gizmo.Modes.View;
			item.Image = (System.Drawing.Image)resources.GetObject( TextCodec.DecodeBase64Unicode( "lSgCHVjeQNsz/J4ZkSLHTQ==" ) );
			menu.Items.Add( item );
		}

		public static bool TryHandleModeShortcut( KeyEvent e )
		{
			// Shortcuts act only while Control is not held, so Control combinations are never used
			// here.
			if( ( System.Windows.Forms.Control.ModifierKeys & Keys.Control ) == 0 )
			{
				switch( e.Key )
				{
				case EKeys.T:
					EditorBase.Gizmo.Instance.Mode = EditorBase.Gizmo.Modes.Translate;
					return true;
				case EKeys.R:
					EditorBase.Gizmo.Instance.Mode = EditorBase.Gizmo.Modes.Rotate;
					return true;
				case EKeys.Y:
					EditorBase.Gizmo.Instance.Mode = EditorBase.Gizmo.Modes.View;
					return true;
				case EKeys.U:
					EditorBase.Gizmo.Instance.Mode = EditorBase.Gizmo.Modes.Scale;
					return true;
				}
			}

			// False tells the caller the key was not used, which covers any key while Control is
			// down.
			return false;
		}
	}
}
