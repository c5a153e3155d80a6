/*
 * Shows a list of values in a modal window and, on OK, writes the chosen one back through the ref
 * argument.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EditorControls
{
	/// <summary>The small modal chooser holding a ValueSelectorControl: Enter or OK accepts, Escape cancels.</summary>
	static class ValueSelectorDialog
	{
		public static bool Show( string caption, List<object> values, ref object value )
		{
			using( Form form = new Form() )
			{
				ValueSelectorControl control = new ValueSelectorControl( values, value );
				Button ok = new Button();
				ok.Text = TextCodec.DecodeBase64Unicode("TwBLAA==");
				ok.DialogResult = DialogResult.OK;
				// Puts the button under the selector's right edge. The form's client height is
				// then taken from the button's bottom plus a 6-pixel margin.
				ok.Location = new Point( control.Width - 75, control.Height + 6 );
				form.Text = caption;
				form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
				form.StartPosition = FormStartPosition.CenterParent;
				form.ShowInTaskbar = false;
				form.ClientSize = new Size( control.Width, ok.Bottom + 6 );
				form.Controls.Add( control );
				form.Controls.Add( ok );
				form.AcceptButton = ok;
				form.KeyPreview = true;
				// Closing a modal form this way leaves its result as Cancel, so Escape makes Show
				// return false.
				form.KeyDown += delegate( object sender, KeyEventArgs e ) { if( e.KeyCode == Keys.Escape ) form.Close(); };
				// value is left untouched unless the dialog ends with OK.
				if( form.ShowDialog( Form.ActiveForm ) != DialogResult.OK )
					return false;
				value = control.GetSelectedValue();
				return true;
			}
		}
	}
}
