/*
 * Drives the logic action editor and the type selector as a user would. ClickValue opens the
 * context menu of a constant action's "value" link inside Editor.Modal, lets a caller-given answer
 * fill the chooser, presses its accept button and closes any second modal form that follows; it
 * returns what ShowActionContextMenu reported. The last two tests, on a log line parse and the
 * type combo box order, run without starting the editor.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using EditorBase;
using Engine.EntitySystem;
using Engine.EntitySystem.LogicSystem;
using MainWindowNamespace;
using Xunit;

namespace MapEditor.Tests
{
	[Collection( "Editor" )]
	public class ActionEditorTests
	{
		static bool ClickValue( LogicGetConstantValueAction constant, Action<Form> answer )
		{
			bool changed = false;
			// The third answer closes whatever modal form comes up after the chooser, if any;
			// Modal never calls an answer no form asks for, so runs where no second form appears
			// still finish.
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
			// The constant is created under the sample map's "Open" logic method, and Find throws
			// if there is none; the ValueType set next decides which chooser the tests expect: a
			// combo box in a ValueSelectorControl for bool, a plain text box for float.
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
				// Single makes the test fail if the chooser holds more than one
				// ValueSelectorControl or that control more than one combo box.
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
				// "abc" must be refused and leave the new constant at its default 0, and the same
				// constant must then take "2.5", so a refusal doesn't block a later edit.
				Assert.False( ClickValue( constant, chooser => chooser.Controls.OfType<TextBox>().Single().Text = "abc" ) );
				Assert.Equal( 0f, constant.Value );
				Assert.True( ClickValue( constant, chooser => chooser.Controls.OfType<TextBox>().Single().Text = "2.5" ) );
				Assert.Equal( 2.5f, constant.Value );
			}
		}

		[Fact]
		public void LinkedTextWithNoSpacesBeforeTheClosingMarkerIsRefusedAsInvalid()
		{
			// The text joins a fixed prefix, a piece decoded at run time and " a b"; the parser
			// must throw InvalidOperationException for it, and the empty delegate means no parsed
			// output is inspected.
			string linkedText = "<!<!x" + TextCodec.DecodeBase64Unicode("IQA+ACEAPgA=") + " a b";
			Assert.Throws<InvalidOperationException>( () => MessageParsing.LogLineParser.Parse( linkedText, delegate { } ) );
		}

		[Fact]
		public void TypeSelectorOrdersBasicTypesFirstThenByNameAndLeavesOutStaticClasses()
		{
			using( ComboBox comboBox = new ComboBox() )
			{
				TypeSelection.TypeSelector.FillTypeComboBox( comboBox, null, null, true );
				string[] names = comboBox.Items.Cast<object>().Select( i => i.ToString() ).ToArray();
				// The first ten entries are fixed in this order; everything after them must
				// already be in current-culture order, since comparing it with its own OrderBy
				// copy fails on any out-of-order pair.
				Assert.Equal( new[] { "Void", "Object", "String", "Boolean", "Int32", "Single", "EMouseButtons", "Vec3", "Entity", "EntityType" }, names.Take( 10 ) );
				Assert.Equal( names.Skip( 10 ).OrderBy( n => n, StringComparer.CurrentCulture ), names.Skip( 10 ) );
				Assert.Contains( "MapObject", names );
				Assert.DoesNotContain( "MathFunctions", names );
			}
		}
	}
}
