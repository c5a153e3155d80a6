/*
 * Edits one part of a logic action when a link in its rich-text rendering is clicked. The link
 * name selects the editor. An argument link with an index opens the action editor for that
 * parameter, and the dot link edits the chained action. The value link of a constant opens a pick
 * list for booleans and enums or a text box otherwise, and the type link picks a local variable's
 * type. Each path returns true only when the user confirmed and the action was changed. It returns
 * false for cancel, a failed conversion or an unknown link.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Engine.EntitySystem.LogicSystem;
using EditorBase;
using LogicActionEditor;
using TypeSelection;

namespace LogicEditorDialogs
{
	internal static class LogicActionEditor
	{
		public static bool ShowActionContextMenu( LogicAction action, string linkName, RichTextBoxEx richTextBox )
		{
			Form owner = richTextBox.FindForm();
			string argumentPrefix = TextCodec.DecodeBase64Unicode( "YQByAGcA" );//"arg"

			if( linkName.StartsWith( argumentPrefix ) )
			{
				// The rest of the name after the prefix must be a decimal index, for example the
				// prefix followed by 2 edits argument 2. int.Parse throws on anything else.
				int index = int.Parse( linkName.Substring( argumentPrefix.Length ) );
				using( ActionEditorForm form = new ActionEditorForm( action, action.ParameterTypes[ index ], false, action.GetArgument( index ) ) )
				{
					if( form.ShowDialog( owner ) != DialogResult.OK )
						return false;
					action.SetArgument( index, form.GetActionInstance() );
					return true;
				}
			}

			if( linkName == TextCodec.DecodeBase64Unicode( "ZABvAHQA" ) )//"dot"
			{
				// The dot link requires an action of this type, and the cast throws for any other.
				LogicAllowCallDotPathAction dotPathAction = (LogicAllowCallDotPathAction)action;
				using( ActionEditorForm form = new ActionEditorForm( action, null, true, dotPathAction.DotPathAction ) )
				{
					if( form.ShowDialog( owner ) != DialogResult.OK )
						return false;
					dotPathAction.DotPathAction = form.GetActionInstance();
					return true;
				}
			}

			// Null for any other action type. The conditions below compare the link name first, so
			// constant is only dereferenced for the value link.
			LogicGetConstantValueAction constant = action as LogicGetConstantValueAction;
			if( linkName == TextCodec.DecodeBase64Unicode( "dgBhAGwAdQBlAA==" ) && ( constant.ValueType == typeof( bool ) || constant.ValueType.IsEnum ) )//"value"
			{
				// Booleans are offered as false and true, and enums list every defined value.
				List<object> values = constant.ValueType.IsEnum ? Enum.GetValues( constant.ValueType ).Cast<object>().ToList() : new List<object> { false, true };
				object value = constant.Value;
				if( !EditorControls.ValueSelectorDialog.Show( constant.ValueType.Name, values, ref value ) )
					return false;
				constant.Value = value;
				return true;
			}

			// A constant of any other type falls through to free text entry.
			if( linkName == TextCodec.DecodeBase64Unicode( "dgBhAGwAdQBlAA==" ) )//"value"
				return EnterConstantValue( constant, owner );

			if( linkName == TextCodec.DecodeBase64Unicode( "dAB5AHAAZQA=" ) )//"type"
				return ChooseVariableType( (LogicDeclareLocalVariableAction)action, owner );

			return false;
		}

		static bool ChooseVariableType( LogicDeclareLocalVariableAction action, Form owner )
		{
			ComboBox comboBox = new ComboBox();
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			TypeSelector.FillTypeComboBoxWithoutVoid( comboBox, null, action.VariableType );
			using( Form form = CreateChooser( TextCodec.DecodeBase64Unicode( "VgBhAHIAaQBhAGIAbABlACAAVAB5AHAAZQA=" ), comboBox ) )//"Variable Type"
			{
				if( form.ShowDialog( owner ) != DialogResult.OK )
					return false;
				action.VariableType = TypeSelector.GetSelectedType( comboBox );
				return true;
			}
		}

		static bool EnterConstantValue( LogicGetConstantValueAction constant, Form owner )
		{
			// The converter is used both ways with the invariant culture, so a number is shown and
			// parsed with a dot whatever the user's locale.
			TypeConverter converter = TypeDescriptor.GetConverter( constant.ValueType );
			TextBox textBox = new TextBox();
			textBox.Text = converter.ConvertToString( null, CultureInfo.InvariantCulture, constant.Value );
			using( Form form = CreateChooser( constant.ValueType.Name, textBox ) )
			{
				if( form.ShowDialog( owner ) != DialogResult.OK )
					return false;
				try
				{
					// Text the converter rejects leaves the constant unchanged and is reported as
					// a log warning instead of an exception.
					constant.Value = converter.ConvertFromString( null, CultureInfo.InvariantCulture, textBox.Text );
				}
				catch( Exception )
				{
					Engine.Log.Warning( string.Format( TextCodec.DecodeBase64Unicode( "IgB7ADAAfQAiACAAaQBzACAAbgBvAHQAIABhACAAdgBhAGwAaQBkACAAewAxAH0AIAB2AGEAbAB1AGUALgA=" ), textBox.Text, constant.ValueType.Name ) );//"\"{0}\" is not a valid {1} value."
					return false;
				}
				return true;
			}
		}

		/// <summary>The small modal form holding the given editor above OK and Cancel.</summary>
		static Form CreateChooser( string text, Control editor )
		{
			Form form = new Form();
			// Fixed layout: the editor spans the top, and OK and Cancel sit in one row beneath it
			// on the right.
			editor.SetBounds( 12, 12, 234, 21 );

			Button buttonOK = new Button();
			buttonOK.Text = TextCodec.DecodeBase64Unicode( "TwBLAA==" );
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.SetBounds( 90, 44, 75, 23 );

			Button buttonCancel = new Button();
			buttonCancel.Text = TextCodec.DecodeBase64Unicode( "QwBhAG4AYwBlAGwA" );//"Cancel"
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.SetBounds( 171, 44, 75, 23 );

			form.Text = text;
			form.ClientSize = new System.Drawing.Size( 258, 79 );
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterParent;
			// Enter and Escape act as OK and Cancel. The caller owns the returned form and
			// disposes it with using.
			form.AcceptButton = buttonOK;
			form.CancelButton = buttonCancel;
			form.Controls.AddRange( new Control[] { editor, buttonOK, buttonCancel } );
			return form;
		}
	}
}
