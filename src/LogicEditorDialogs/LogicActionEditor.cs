using System;
using System.Collections.Generic;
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
				LogicAllowCallDotPathAction dotPathAction = (LogicAllowCallDotPathAction)action;
				using( ActionEditorForm form = new ActionEditorForm( action, null, true, dotPathAction.DotPathAction ) )
				{
					if( form.ShowDialog( owner ) != DialogResult.OK )
						return false;
					dotPathAction.DotPathAction = form.GetActionInstance();
					return true;
				}
			}

			LogicGetConstantValueAction constant = action as LogicGetConstantValueAction;
			if( linkName == TextCodec.DecodeBase64Unicode( "dgBhAGwAdQBlAA==" ) && ( constant.ValueType == typeof( bool ) || constant.ValueType.IsEnum ) )//"value"
			{
				List<object> values = constant.ValueType.IsEnum ? Enum.GetValues( constant.ValueType ).Cast<object>().ToList() : new List<object> { false, true };
				object value = constant.Value;
				if( !EditorControls.ValueSelectorDialog.Show( constant.ValueType.Name, values, ref value ) )
					return false;
				constant.Value = value;
				return true;
			}

			if( linkName == TextCodec.DecodeBase64Unicode( "dAB5AHAAZQA=" ) )//"type"
				return ChooseVariableType( (LogicDeclareLocalVariableAction)action, owner );

			return false;
		}

		static bool ChooseVariableType( LogicDeclareLocalVariableAction action, Form owner )
		{
			using( Form form = new Form() )
			{
				ComboBox comboBox = new ComboBox();
				comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
				comboBox.SetBounds( 12, 12, 234, 21 );
				TypeSelector.FillTypeComboBoxWithoutVoid( comboBox, null, action.VariableType );

				Button buttonOK = new Button();
				buttonOK.Text = TextCodec.DecodeBase64Unicode( "TwBLAA==" );//"OK"
				buttonOK.DialogResult = DialogResult.OK;
				buttonOK.SetBounds( 90, 44, 75, 23 );

				Button buttonCancel = new Button();
				buttonCancel.Text = TextCodec.DecodeBase64Unicode( "QwBhAG4AYwBlAGwA" );//"Cancel"
				buttonCancel.DialogResult = DialogResult.Cancel;
				buttonCancel.SetBounds( 171, 44, 75, 23 );

				form.Text = TextCodec.DecodeBase64Unicode( "VgBhAHIAaQBhAGIAbABlACAAVAB5AHAAZQA=" );//"Variable Type"
				form.ClientSize = new System.Drawing.Size( 258, 79 );
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterParent;
				form.AcceptButton = buttonOK;
				form.CancelButton = buttonCancel;
				form.Controls.AddRange( new Control[] { comboBox, buttonOK, buttonCancel } );

				if( form.ShowDialog( owner ) != DialogResult.OK )
					return false;
				action.VariableType = TypeSelector.GetSelectedType( comboBox );
				return true;
			}
		}
	}
}
