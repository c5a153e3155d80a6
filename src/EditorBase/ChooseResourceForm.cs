/*
 * Modal picker listing the data files of one resource type. The constructor scans the engine data
 * directory and its subfolders for files with the type's extension. It turns each match into a
 * path relative to that directory, keeps those the filter accepts and shows them sorted. FilePath
 * is read after the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EditorBase
{
	internal class ChooseResourceForm : Form
	{
		ListBox listBox = new ListBox();
		Button okButton = new Button();
		Button cancelButton = new Button();

		public ChooseResourceForm( ResourceType resourceType, bool allowNull, Predicate<string> filter, string currentPath )
		{
			string directory = Engine.EngineApp.DataDirectory;
			foreach( string file in Directory.GetFiles( directory, TextCodec.DecodeBase64Unicode( "KgAuAA==" ) + resourceType.Extension, SearchOption.AllDirectories ) )//"*."
			{
				// Cuts off the data directory prefix and any leading separators, so a file in a
				// subfolder appears as the subfolder followed by the file name.
				string path = file.Substring( directory.Length ).TrimStart( Path.DirectorySeparatorChar );
				if( filter( path ) )
					listBox.Items.Add( path );
			}
			listBox.Sorted = true;
			listBox.Location = new Point( 12, 12 );
			listBox.Size = new Size( 276, 238 );
			// OK stays disabled until an item is selected, so the dialog cannot confirm an empty
			// choice.
			listBox.SelectedIndexChanged += delegate { okButton.Enabled = listBox.SelectedIndex != -1; };
			listBox.DoubleClick += delegate
			{
				// Setting DialogResult closes the modal form, the same as pressing OK.
				if( listBox.SelectedIndex != -1 )
					DialogResult = DialogResult.OK;
			};
			okButton.Enabled = false;
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point( 132, 262 );
			okButton.Text = TextCodec.DecodeBase64Unicode( "TwBLAA==" );
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point( 213, 262 );
			cancelButton.Text = TextCodec.DecodeBase64Unicode( "QwBhAG4AYwBlAGwA" );//"Cancel"
			Controls.AddRange( new Control[] { listBox, okButton, cancelButton } );
			AcceptButton = okButton;
			CancelButton = cancelButton;
			ClientSize = new Size( 300, 297 );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = resourceType.Name;
		}

		public string FilePath
		{
			// Null when nothing is selected.
			get { return (string)listBox.SelectedItem; }
		}
	}
}
