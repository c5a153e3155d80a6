/*
 * Floating tool window holding the heightmap editing settings. Each setting is a labelled row
 * whose control writes straight into a static field of HeightmapTerrainArea on every change. The
 * form therefore keeps no state of its own beyond its last location. Rows are stacked by counting
 * the controls already added. Open places the window beside the main window, or where
 * CloseAndRememberState last left it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MainWindowNamespace;
using MapEditor;

namespace HeightmapEditor
{
	public class HeightmapTerrainForm : Form
	{
		/// <summary>
		/// Static, so the position survives from one instance of the form to the next.
		/// </summary>
		static Point? rememberedLocation;

		public HeightmapTerrainForm( HeightmapTerrainArea area )
		{
			Text = TextCodec.DecodeBase64Unicode( "VABlAHIAcgBhAGkAbgA=" );//"Terrain"
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;

			// The list index is cast straight to the enum, so it matches only while the members'
			// values run 0, 1, 2 and so on in order.
			AddComboBox( TextCodec.DecodeBase64Unicode( "VABvAG8AbAA=" ),//"Tool"
				Enum.GetNames( typeof( HeightmapTerrainArea.ToolTypes ) ), (int)HeightmapTerrainArea.toolType,
				delegate( int index ) { HeightmapTerrainArea.toolType = (HeightmapTerrainArea.ToolTypes)index; } );
			AddComboBox( TextCodec.DecodeBase64Unicode( "UwBoAGEAcABlAA==" ),//"Shape"
				Enum.GetNames( typeof( HeightmapTerrainArea.ToolShapeTypes ) ), (int)HeightmapTerrainArea.toolShapeType,
				delegate( int index ) { HeightmapTerrainArea.toolShapeType = (HeightmapTerrainArea.ToolShapeTypes)index; } );
			AddNumber( TextCodec.DecodeBase64Unicode( "TwB1AHQAZQByACAAcgBhAGQAaQB1AHMA" ), HeightmapTerrainArea.toolOuterRadius,//"Outer radius"
				delegate( float value ) { HeightmapTerrainArea.toolOuterRadius = value; } );
			AddNumber( TextCodec.DecodeBase64Unicode( "SQBuAG4AZQByACAAcgBhAGQAaQB1AHMA" ), HeightmapTerrainArea.toolInnerRadius,//"Inner radius"
				delegate( float value ) { HeightmapTerrainArea.toolInnerRadius = value; } );
			AddNumber( TextCodec.DecodeBase64Unicode( "UwB0AHIAZQBuAGcAdABoAA==" ), HeightmapTerrainArea.toolStrength,//"Strength"
				delegate( float value ) { HeightmapTerrainArea.toolStrength = value; } );
			// Runs before the layer row reads currentLayerIndex as its selected item.
			area.CorrectCurrentLayerIndex();
			AddComboBox( TextCodec.DecodeBase64Unicode( "TABhAHkAZQByAA==" ),//"Layer"
				area.Terrain.Layers.Select( layer => layer.Name ).ToArray(), HeightmapTerrainArea.currentLayerIndex,
				delegate( int index ) { HeightmapTerrainArea.currentLayerIndex = index; } );

			// Each row adds a label and a control, so Count / 2 is the row count. Six rows give 8
			// + 6 * 28 = 176 pixels.
			ClientSize = new Size( 250, 8 + Controls.Count / 2 * 28 );
		}

		void AddRow( string caption, Control control )
		{
			// Row n starts at 8 + n * 28. The third row, with four controls already present,
			// starts at y = 64. The label sits 3 pixels lower to line up with the control's text.
			int y = 8 + Controls.Count / 2 * 28;
			Controls.Add( new Label { Text = caption, Location = new Point( 8, y + 3 ), AutoSize = true } );
			control.SetBounds( 100, y, 140, 21 );
			Controls.Add( control );
		}

		void AddComboBox( string caption, string[] items, int index, Action<int> set )
		{
			ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			comboBox.Items.AddRange( items );
			comboBox.SelectedIndex = index;
			comboBox.SelectedIndexChanged += delegate { set( comboBox.SelectedIndex ); };
			AddRow( caption, comboBox );
		}

		void AddNumber( string caption, float value, Action<float> set )
		{
			// The stored field must already lie between 1 and 100, because NumericUpDown rejects a
			// Value outside its range.
			NumericUpDown number = new NumericUpDown { Minimum = 1, Maximum = 100, DecimalPlaces = 1, Value = (decimal)value };
			number.ValueChanged += delegate { set( (float)number.Value ); };
			AddRow( caption, number );
		}

		public void Open()
		{
			Form owner = EditorHost.Instance();
			// The first opening puts the window 40 pixels in from the owner's right edge and 100
			// below its top.
			Location = rememberedLocation ?? new Point( owner.Right - Width - 40, owner.Top + 100 );
			Show( owner );
		}

		public void CloseAndRememberState()
		{
			rememberedLocation = Location;
			Close();
		}
	}
}
