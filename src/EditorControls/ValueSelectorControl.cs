/*
 * Shows a caller-supplied list of values in a drop-down list, preselects one and returns the
 * chosen item, while Enter or Escape sets the host form's result.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.Utils;

namespace EditorControls
{
	class ValueSelectorControl : System.Windows.Forms.UserControl
	{
		System.ComponentModel.IContainer components;
		System.Windows.Forms.ComboBox comboBox1;

		public ValueSelectorControl( List<object> values, object currentValue )
		{
			InitializeComponent();

			comboBox1.BeginUpdate();
			foreach( object obj in values )
				comboBox1.Items.Add( obj );
			comboBox1.SelectedItem = currentValue;
			// If currentValue is not among the items, the index stays -1; falling back to item 0
			// means a value is chosen unless the list is empty.
			if( comboBox1.SelectedIndex == -1 && comboBox1.Items.Count != 0 )
				comboBox1.SelectedIndex = 0;
			comboBox1.EndUpdate();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		void InitializeComponent()
		{
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();

			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new System.Drawing.Point( 0, 0 );
			this.comboBox1.Name = TextCodec.DecodeBase64Unicode( "YwBvAG0AYgBvAEIAbwB4ADEA" );
			this.comboBox1.Size = new System.Drawing.Size( 221, 21 );
			this.comboBox1.TabIndex = 0;
			this.comboBox1.KeyDown += new System.Windows.Forms.KeyEventHandler( comboBox1_KeyDown );

			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.comboBox1 );
			this.Name = TextCodec.DecodeBase64Unicode( "sEEHQ2DJiWCJJAmpcLvUrQ==" );
			this.Size = new System.Drawing.Size( 221, 21 );
			this.ResumeLayout( false );
		}

		public object GetSelectedValue()
		{
			return comboBox1.SelectedItem;
		}

		void comboBox1_KeyDown( object sender, KeyEventArgs e )
		{
			// Casts Parent to Form, so this control must sit directly on a form.
			if( e.KeyCode == Keys.Enter )
				( (Form)this.Parent ).DialogResult = DialogResult.OK;
			if( e.KeyCode == Keys.Escape )
				( (Form)this.Parent ).DialogResult = DialogResult.Cancel;
		}
	}
}
