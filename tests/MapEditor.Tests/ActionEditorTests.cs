using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EditorBase;
using Engine.EntitySystem;
using Engine.EntitySystem.LogicSystem;
using Engine.Utils;
using LogicActionEditor;
using MainWindowNamespace;
using MessageParsing;
using Xunit;

namespace MapEditor.Tests
{
	[Collection( "Editor" )]
	public class ActionEditorTests
	{
		static IEnumerable<TreeNode> AllNodes( TreeNodeCollection nodes )
		{
			return nodes.Cast<TreeNode>().SelectMany( n => new[] { n }.Concat( AllNodes( n.Nodes ) ) );
		}

		static LogicAction Choose( ActionEditorForm form, Func<object, bool> tag )
		{
			TreeView tree = Editor.Field<TreeView>( form, "treeViewActions" );
			tree.SelectedNode = AllNodes( tree.Nodes ).First( n => tag( n.Tag ) );
			typeof( ActionEditorForm ).GetMethod( "acceptButton_Click", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( form, null );
			return form.GetActionInstance();
		}

		static void ClickLink( ActionEditorForm form, string shown )
		{
			RichTextBoxEx details = Editor.Field<RichTextBoxEx>( form, "richTextBoxActionData" );
			Point point = details.GetPositionFromCharIndex( details.Text.IndexOf( shown ) + 1 );
			typeof( Control ).GetMethod( "OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( details,
				new object[] { new MouseEventArgs( MouseButtons.Left, 1, point.X + 1, point.Y + 3, 0 ) } );
		}

		static void AddAction( EditorHost host, LogicMethod method, params Action<Form>[] answers )
		{
			MapEditing.MapEditorController.Instance().SelectEntity( method, true, false );
			ToolStripMenuItem logic = host.MainMenuStrip.Items.Cast<ToolStripMenuItem>().First( i => i.Text == "Logic" );
			Editor.Modal( logic.DropDownItems.Cast<ToolStripItem>().First( i => i.Text == "Add Action" ).PerformClick, answers );
		}

		[Fact]
		public void AddActionKeepsTheChosenActionUnderTheMethodAndCancelLeavesNothing()
		{
			using( EditorHost host = Editor.Start() )
			{
				LogicMethod open = Editor.Find<LogicMethod>( m => m.MethodName == "Open" );
				AddAction( host, open,
					delegate( Form form )
					{
						Choose( (ActionEditorForm)form, t => "Get Entity".Equals( t ) );
						ClickLink( (ActionEditorForm)form, "[String]" );
					},
					delegate( Form argumentForm )
					{
						Assert.IsType<LogicCallGetEntityMethodAction>( Choose( (ActionEditorForm)argumentForm, t => "Constant".Equals( t ) ).Parent );
						argumentForm.AcceptButton.PerformClick();
					},
					delegate( Form form ) { form.AcceptButton.PerformClick(); } );

				LogicCallGetEntityMethodAction action = Assert.IsType<LogicCallGetEntityMethodAction>( open.Children.Single() );
				Assert.IsType<LogicGetConstantValueAction>( action.GetArgument( 0 ) );
				Assert.NotNull( host.EntitiesView().GetNode( action ) );
				UndoSystem.Instance.Undo();
				Assert.True( action.IsEditorExcludedFromWorld() );

				LogicMethod start = Editor.Find<LogicMethod>( m => m.MethodName == "Start" );
				AddAction( host, start, delegate( Form form )
				{
					Choose( (ActionEditorForm)form, t => "Comment".Equals( t ) );
					( (Button)form.CancelButton ).PerformClick();
				} );
				Assert.Empty( start.Children );
			}
		}

		[Fact]
		public void EachMendedItemCreatesItsOwnActionAndNullCreatesNone()
		{
			using( EditorHost host = Editor.Start() )
			{
				LogicDesignerMethod open = Editor.Find<LogicDesignerMethod>( m => m.MethodName == "Open" );
				Func<Func<object, bool>, LogicAction> choose = delegate( Func<object, bool> tag )
				{
					using( ActionEditorForm form = new ActionEditorForm( open, null, null ) )
						return Choose( form, tag );
				};
				Assert.IsType<LogicCallGetEntityMethodAction>( choose( t => "Get Entity".Equals( t ) ) );
				Assert.True( Assert.IsType<LogicCallThisMethodAction>( choose( t => "Owner".Equals( t ) ) ).EntityOwnerProperty );
				Assert.IsType<LogicWhileAction>( choose( t => "While".Equals( t ) ) );
				Assert.IsType<LogicCommentAction>( choose( t => "Comment".Equals( t ) ) );
				LogicDeclareLocalVariableAction local = Assert.IsType<LogicDeclareLocalVariableAction>( choose( t => "Declare local variable".Equals( t ) ) );
				Assert.Equal( local.VariableName, Assert.IsType<LogicGetVariableAction>( choose( t => t is LogicLocalVariable ) ).VariableName );

				LogicGetVariableAction isOpen = (LogicGetVariableAction)choose( t => t is LogicVariable );
				using( ActionEditorForm form = new ActionEditorForm( isOpen, null, true, null ) )
					Assert.IsType<LogicAssignVariableAction>( Choose( form, t => "=Variable".Equals( t ) ) );

				LogicAction getEntity = choose( t => "Get Entity".Equals( t ) );
				using( ActionEditorForm form = new ActionEditorForm( getEntity, null, true, null ) )
				{
					Assert.False( Assert.IsType<LogicCallAsIsMethodAction>( Choose( form, t => "is".Equals( t ) ) ).AsCast );
					Assert.Null( Choose( form, t => "Null".Equals( t ) ) );
				}
				using( ActionEditorForm form = new ActionEditorForm( getEntity, typeof( string ), false, null ) )
					Assert.Null( Choose( form, t => "Null".Equals( t ) ) );
			}
		}

		static bool ClickValue( LogicGetConstantValueAction constant, Action<Form> answer )
		{
			bool changed = false;
			Editor.Modal( delegate { changed = LogicEditorDialogs.LogicActionEditor.ShowActionContextMenu( constant, "value", new RichTextBoxEx() ); },
				delegate( Form chooser )
				{
					answer( chooser );
					chooser.AcceptButton.PerformClick();
				},
				delegate( Form warning ) { warning.Close(); } );
			return changed;
		}

		static LogicGetConstantValueAction NewConstant( Type valueType )
		{
			LogicGetConstantValueAction constant = (LogicGetConstantValueAction)Entities.Instance.Create( "LogicGetConstantValueAction",
				Editor.Find<LogicMethod>( m => m.MethodName == "Open" ) );
			constant.ValueType = valueType;
			return constant;
		}

		[Fact]
		public void ValueLinkSetsABoolConstantThroughTheChooser()
		{
			using( EditorHost host = Editor.Start() )
			{
				LogicGetConstantValueAction constant = NewConstant( typeof( bool ) );
				Assert.True( ClickValue( constant, chooser =>
					chooser.Controls.OfType<EditorControls.ValueSelectorControl>().Single().Controls.OfType<ComboBox>().Single().SelectedItem = true ) );
				Assert.Equal( true, constant.Value );
			}
		}

		[Fact]
		public void ValueLinkReadsAnyOtherConstantFromTextAndRefusesTextItsTypeCannotRead()
		{
			using( EditorHost host = Editor.Start() )
			{
				LogicGetConstantValueAction constant = NewConstant( typeof( float ) );
				Assert.False( ClickValue( constant, chooser => chooser.Controls.OfType<TextBox>().Single().Text = "abc" ) );
				Assert.Equal( 0f, constant.Value );
				Assert.True( ClickValue( constant, chooser => chooser.Controls.OfType<TextBox>().Single().Text = "2.5" ) );
				Assert.Equal( 2.5f, constant.Value );
			}
		}

		[Fact]
		public void ParseGivesPlainBoldAndBothLinkKindsAndToleratesATrailingOpening()
		{
			List<string> parts = new List<string>();
			LogLineParser.Parse( "a <!<!font bold B!>!> <!<!value v 1!>!><!<!arg0 a [x y]!>!><!<",
				delegate( LogLineParser.LineKind kind, string text, string value ) { parts.Add( kind + ":" + text + ":" + value ); } );
			Assert.Equal( new[] { "Text:a :", "Comment:B:", "Text: :", "Header:value:1", "Footer:arg0:[x y]", "Text:<!<:" }, parts );
		}

		[Fact]
		public void TypeSelectorOrdersBasicTypesFirstThenByNameAndLeavesOutStaticClasses()
		{
			using( ComboBox comboBox = new ComboBox() )
			{
				TypeSelection.TypeSelector.FillTypeComboBox( comboBox, null, null, true );
				string[] names = comboBox.Items.Cast<object>().Select( i => i.ToString() ).ToArray();
				Assert.Equal( new[] { "Void", "Object", "String", "Boolean", "Int32", "Single", "EMouseButtons", "Vec3", "Entity", "EntityType" }, names.Take( 10 ) );
				Assert.Equal( names.Skip( 10 ).OrderBy( n => n, StringComparer.CurrentCulture ), names.Skip( 10 ) );
				Assert.Contains( "MapObject", names );
				Assert.DoesNotContain( "MathFunctions", names );
			}
		}
	}
}
