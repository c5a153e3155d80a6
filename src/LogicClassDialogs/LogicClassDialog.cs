/*
 * A modal dialog that creates a new logic class or shows an existing one, collecting a name, a
 * class kind and, for the second kind, an entity class from the browsable EntityTypes entries. The
 * editing constructor pre-fills the fields and locks both drop-downs, leaving only the name
 * editable. On OK, OnFormClosing checks the name's syntax, its uniqueness in the manager and the
 * entity choice, and cancels the close on any failure; callers then read GetClassName,
 * GetSelectedClassType and GetSelectedEntityType.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Engine;
using Engine.EntitySystem;
using Engine.Utils;

namespace LogicClassDialogs
{
	class LogicClassDialog : Form
	{
		LogicClassManager classManager;
		/// <summary>
		/// Null when the dialog creates a new class; when set, OnFormClosing uses it to leave the
		/// class itself out of the duplicate check.
		/// </summary>
		LogicClass logicClass;

		System.ComponentModel.IContainer components;
		System.Windows.Forms.Button buttonCancel;
		System.Windows.Forms.Button buttonOK;
		System.Windows.Forms.Label labelName;
		System.Windows.Forms.TextBox textBoxName;
		System.Windows.Forms.Label labelType;
		System.Windows.Forms.ComboBox comboBoxClassType;
		System.Windows.Forms.Label labelEntityClassType;
		System.Windows.Forms.ComboBox comboBoxEntityClassType;

		public LogicClassDialog( LogicClassManager classManager )
		{
			this.classManager = classManager;
			InitializeDialog();
		}

		public LogicClassDialog( LogicClass logicClass )
		{
			this.logicClass = logicClass;
			this.classManager = logicClass.ClassManager;
			InitializeDialog();
		}

		void InitializeDialog()
		{
			InitializeComponent();

			//Name
			if( logicClass != null )
				textBoxName.Text = logicClass.ClassName;

			//Class type( logic system / entity )
			comboBoxClassType.Items.Add( TextCodec.DecodeBase64Unicode( "UwB0AGEAdABpAGMA" ) );
			comboBoxClassType.Items.Add( TextCodec.DecodeBase64Unicode( "RQBuAHQAaQB0AHkA" ) );
			// Setting the index fires comboBoxClassType_SelectedIndexChanged, which disables the
			// entity list while the first kind is selected.
			comboBoxClassType.SelectedIndex = 0;


			if( logicClass != null )
			{
				if( logicClass is LogicEntityClass )
					comboBoxClassType.SelectedIndex = 1;
			}

			if( logicClass != null )
			{
				comboBoxClassType.Enabled = false;
			}


			//Entity class list
			foreach( EntityTypes.ClassInfo info in EntityTypes.Instance.Classes )
			{
				bool browsable = true;
				// A class is hidden if any declared or inherited LogicSystemBrowsable attribute
				// says false; classes without the attribute are listed.
				foreach( LogicSystemBrowsableAttribute a in info.EntityClassType.GetCustomAttributes(
					typeof( LogicSystemBrowsableAttribute ), true ) )
				{
					if( !a.Browsable )
						browsable = false;
				}
				if( !browsable )
					continue;

				comboBoxEntityClassType.Items.Add( info.ToString() );
			}


			if( logicClass != null && logicClass is LogicEntityClass )
			{
				LogicEntityClass logicEntityClass = (LogicEntityClass)logicClass;

				// Matches the stored EntityClassName against the listed ClassInfo texts; if none
				// is equal, no entity class is selected.
				for( int n = 0; n < comboBoxEntityClassType.Items.Count; n++ )
				{
					if( logicEntityClass.EntityClassName == (string)comboBoxEntityClassType.Items[ n ] )
					{
						comboBoxEntityClassType.SelectedIndex = n;
						break;
					}
				}
			}

			if( logicClass != null )
			{
				comboBoxEntityClassType.Enabled = false;
			}
		}

		protected override void OnFormClosing( FormClosingEventArgs e )
		{
			if( DialogResult == DialogResult.OK )
			{

				//correct name
				if( !StringUtils.IsCorrectIdentifierName( GetClassName() ) )
				{
					e.Cancel = true;
					textBoxName.Focus();

					MessageBox.Show( TextCodec.DecodeBase64Unicode( "SQBuAGMAbwByAHIAZQBjAHQAIABuAGEAbQBlAC4A" ), TextCodec.DecodeBase64Unicode( "BXcj8GECS1xnKqU4XUg2Ug==" ) );
					return;
				}

				//duplicate
				foreach( LogicClass lclass in classManager.Classes )
				{
					// The reference comparison skips the class being edited, so keeping its own
					// name is allowed; for a new class logicClass is null and every class is
					// checked.
					if( lclass != logicClass )
					{
						if( lclass.ClassName == GetClassName() )
						{
							e.Cancel = true;
							textBoxName.Focus();

							MessageBox.Show(
								string.Format( TextCodec.DecodeBase64Unicode( "QwBsAGEAcwBzACAAdwBpAHQAaAAgAG4AYQBtAGUAIAAiAHsAMAB9ACIAIABhAGwAcgBlAGEAZAB5ACAAZQB4AGkAcwB0AHMALgA=" ), GetClassName() ), TextCodec.DecodeBase64Unicode( "BXcj8GECS1xnKqU4XUg2Ug==" ), MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
							return;
						}
					}
				}

				//entity class
				if( comboBoxClassType.SelectedIndex == 1 && GetSelectedEntityType() == null )
				{
					e.Cancel = true;
					comboBoxEntityClassType.Focus();

					MessageBox.Show( TextCodec.DecodeBase64Unicode( "1H9gwDd399pRXLYqJd7p+0nbJLU9sxSbzqC4c51sbbK2dRssTKFraFkpXTuaxp8gheU3Svdnjf1s9N9zdrgrO6Hhqm/7rGkd7OQ423TSjJXogVU1ny5WvvLvOh5pOkFW" ), TextCodec.DecodeBase64Unicode( "Bz2RzrlHXchQT8CBxX9lXw==" ), MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
					return;
				}
			}

			// Reached when no check cancelled the close or when DialogResult is not OK, so Cancel
			// skips validation.
			base.OnFormClosing( e );
		}

		private void comboBoxClassType_SelectedIndexChanged( object sender, EventArgs e )
		{
			//Entity class list
			comboBoxEntityClassType.Enabled = ( comboBoxClassType.SelectedIndex == 1 );
			// Clearing the selection makes GetSelectedEntityType return null for the first kind,
			// so an earlier pick is not returned.
			if( !comboBoxEntityClassType.Enabled )
				comboBoxEntityClassType.SelectedIndex = -1;
		}

		public string GetClassName()
		{
			return textBoxName.Text;
		}

		public LogicClassType GetSelectedClassType()
		{
			// Indices 0 and 1 each map to an entity type fetched by name and cast to
			// LogicClassType; any other index, such as -1, yields null.
			switch( comboBoxClassType.SelectedIndex )
			{
			case 0:
				return (LogicClassType)EntityTypes.Instance.GetByName( TextCodec.DecodeBase64Unicode( "gNN5a29s3P1CH3QK5ebOV5GuyPfF0yehopf7wtXcU2pP3CPu6mIqDyTHk+hR4jzN" ) );
			case 1:
				return (LogicClassType)EntityTypes.Instance.GetByName( TextCodec.DecodeBase64Unicode( "ZrG04oEYTkf4DE8ALAX6MHZkLR6Jkc4vnINyjeUIDjPAASBp/9UuHsHaCqbejF1q7DBkJfC+HvmC4ka/Ow8OVw==" ) );
			}
			return null;
		}

		public Type GetSelectedEntityType()
		{
			if( comboBoxEntityClassType.SelectedIndex == -1 )
				return null;

			string name = (string)comboBoxEntityClassType.Items[ comboBoxEntityClassType.SelectedIndex ];
			// The list holds ClassInfo.ToString() texts, so this lookup maps the shown text back
			// to its ClassInfo.
			EntityTypes.ClassInfo info = EntityTypes.Instance.GetClassInfoByEntityClassName( name );

			return info.EntityClassType;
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
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelType = new System.Windows.Forms.Label();
			this.comboBoxClassType = new System.Windows.Forms.ComboBox();
			this.labelEntityClassType = new System.Windows.Forms.Label();
			this.comboBoxEntityClassType = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();

			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point( 253, 41 );
			this.buttonCancel.Name = TextCodec.DecodeBase64Unicode( "" );
			this.buttonCancel.Size = new System.Drawing.Size( 75, 23 );
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = TextCodec.DecodeBase64Unicode( "" );
			this.buttonCancel.UseVisualStyleBackColor = true;

			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point( 253, 12 );
			this.buttonOK.Name = TextCodec.DecodeBase64Unicode( "" );
			this.buttonOK.Size = new System.Drawing.Size( 75, 23 );
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = TextCodec.DecodeBase64Unicode( "TwBLAA==" );
			this.buttonOK.UseVisualStyleBackColor = true;

			this.labelName.AutoSize = true;
			this.labelName.Location = new System.Drawing.Point( 12, 9 );
			this.labelName.Name = TextCodec.DecodeBase64Unicode( "" );
			this.labelName.Size = new System.Drawing.Size( 38, 13 );
			this.labelName.TabIndex = 2;
			this.labelName.Text = TextCodec.DecodeBase64Unicode( "TgBhAG0AZQA6AA==" );

			this.textBoxName.Location = new System.Drawing.Point( 15, 25 );
			this.textBoxName.Name = TextCodec.DecodeBase64Unicode( "" );
			this.textBoxName.Size = new System.Drawing.Size( 213, 20 );
			this.textBoxName.TabIndex = 0;

			this.labelType.AutoSize = true;
			this.labelType.Location = new System.Drawing.Point( 12, 58 );
			this.labelType.Name = TextCodec.DecodeBase64Unicode( "" );
			this.labelType.Size = new System.Drawing.Size( 34, 13 );
			this.labelType.TabIndex = 4;
			this.labelType.Text = TextCodec.DecodeBase64Unicode( "VAB5AHAAZQA6AA==" );

			this.comboBoxClassType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxClassType.FormattingEnabled = true;
			this.comboBoxClassType.Location = new System.Drawing.Point( 15, 74 );
			this.comboBoxClassType.Name = TextCodec.DecodeBase64Unicode( "YwBvAG0AYgBvAEIAbwB4AFQAeQBwAGUA" );
			this.comboBoxClassType.Size = new System.Drawing.Size( 213, 21 );
			this.comboBoxClassType.TabIndex = 1;
			this.comboBoxClassType.SelectedIndexChanged += new System.EventHandler( comboBoxClassType_SelectedIndexChanged );

			this.labelEntityClassType.AutoSize = true;
			this.labelEntityClassType.Location = new System.Drawing.Point( 12, 109 );
			this.labelEntityClassType.Name = TextCodec.DecodeBase64Unicode( "" );
			this.labelEntityClassType.Size = new System.Drawing.Size( 86, 13 );
			this.labelEntityClassType.TabIndex = 6;
			this.labelEntityClassType.Text = TextCodec.DecodeBase64Unicode( "" );

			this.comboBoxEntityClassType.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.comboBoxEntityClassType.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.comboBoxEntityClassType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxEntityClassType.FormattingEnabled = true;
			this.comboBoxEntityClassType.Location = new System.Drawing.Point( 15, 125 );
			this.comboBoxEntityClassType.Name = TextCodec.DecodeBase64Unicode( "YwBvAG0AYgBvAEIAbwB4AEUAbgB0AGkAdAB5AEMAbABhAHMAcwBUAHkAcABlAA==" );
			this.comboBoxEntityClassType.Size = new System.Drawing.Size( 213, 21 );
			this.comboBoxEntityClassType.Sorted = true;
			this.comboBoxEntityClassType.TabIndex = 2;

			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size( 340, 163 );
			this.Controls.Add( this.comboBoxEntityClassType );
			this.Controls.Add( this.labelEntityClassType );
			this.Controls.Add( this.comboBoxClassType );
			this.Controls.Add( this.labelType );
			this.Controls.Add( this.textBoxName );
			this.Controls.Add( this.labelName );
			this.Controls.Add( this.buttonOK );
			this.Controls.Add( this.buttonCancel );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = TextCodec.DecodeBase64Unicode( "" );
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = TextCodec.DecodeBase64Unicode( "" );
			this.ResumeLayout( false );
			this.PerformLayout();
		}
	}
}
