/*
 * Works the logic class dialog through its private controls, opened either from the main menu or
 * directly on the map's class manager. Fill writes the name, the class type index and the entity
 * class name; the refusal theory presses OK inside Editor.Modal, closes the modal form that
 * follows, and then expects the same dialog to be the modal form on top.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Engine.EntitySystem;
using LogicClassDialogs;
using MainWindowNamespace;
using MapEditing;
using Xunit;

namespace MapEditor.Tests
{
	[Collection( "Editor" )]
	public class LogicClassTests
	{
		static void Fill( LogicClassDialog dialog, string name, int classType, string entityClass )
		{
			Editor.Field<TextBox>( dialog, "textBoxName" ).Text = name;
			Editor.Field<ComboBox>( dialog, "comboBoxClassType" ).SelectedIndex = classType;
			Editor.Field<ComboBox>( dialog, "comboBoxEntityClassType" ).SelectedItem = entityClass;
		}

		[Fact]
		public void EditClassRenamesTheSelectedClass()
		{
			using( EditorHost host = Editor.Start() )
			{
				LogicClass game = Editor.Find<LogicClass>( c => c.ClassName == "Game" );
				MapEditorController.Instance().SelectEntity( game, true, false );
				// The menu is found by position: main menu item 1 and its drop-down item 1 are
				// taken as the logic menu and its edit command.
				ToolStripMenuItem logicMenu = (ToolStripMenuItem)host.MainMenuStrip.Items[ 1 ];
				bool classTypeEnabled = true;
				Editor.Modal( delegate { logicMenu.DropDownItems[ 1 ].PerformClick(); },
					delegate( Form dialog )
					{
						// The class type combo box must be disabled when an existing class is
						// edited; its state is read before OK closes the dialog.
						classTypeEnabled = Editor.Field<ComboBox>( dialog, "comboBoxClassType" ).Enabled;
						Editor.Field<TextBox>( dialog, "textBoxName" ).Text = "Rules";
						Editor.Field<Button>( dialog, "buttonOK" ).PerformClick();
					} );
				Assert.False( classTypeEnabled );
				Assert.Equal( "Rules", game.ClassName );
				// The rename must reach both the entity and the text of its tree node.
				Assert.Equal( "Rules", host.EntitiesView().GetNode( game ).Text );
			}
		}

		[Fact]
		public void EntityClassListLeavesOutClassesNotBrowsableByTheLogicSystem()
		{
			using( EditorHost host = Editor.Start() )
			using( LogicClassDialog dialog = new LogicClassDialog( LogicSystemManager.Instance.MapClassManager ) )
			{
				// Items are compared with strings, so the combo box must hold class names.
				object[] items = Editor.Field<ComboBox>( dialog, "comboBoxEntityClassType" ).Items.Cast<object>().ToArray();
				Assert.Contains( "MapObject", items );
				Assert.DoesNotContain( "LogicCommentAction", items );
				Assert.DoesNotContain( "Map", items );
			}
		}

		/// <summary>
		/// Cases: a name that starts with a digit, "Game", which the sample map already uses as a
		/// class name, and class type 1 with no entity class chosen.
		/// </summary>
		[Theory]
		[InlineData( "1abc", 0, null )]
		[InlineData( "Game", 0, null )]
		[InlineData( "Mover", 1, null )]
		public void OkIsRefusedForABadNameADuplicateOrAMissingEntityClass( string name, int classType, string entityClass )
		{
			using( EditorHost host = Editor.Start() )
			using( LogicClassDialog dialog = new LogicClassDialog( LogicSystemManager.Instance.MapClassManager ) )
			{
				bool stayedOpen = false;
				DialogResult result = DialogResult.None;
				Editor.Modal( delegate { result = dialog.ShowDialog(); },
					delegate( Form form )
					{
						Fill( dialog, name, classType, entityClass );
						Editor.Field<Button>( dialog, "buttonOK" ).PerformClick();
					},
					delegate( Form message ) { message.Close(); },
					delegate( Form form )
					{
						// Had OK closed the dialog, the form on top here would be another one and
						// stayedOpen would stay false; setting DialogResult to Cancel closes it,
						// so ShowDialog returns Cancel.
						stayedOpen = form == dialog;
						form.DialogResult = DialogResult.Cancel;
					} );
				Assert.True( stayedOpen );
				Assert.Equal( DialogResult.Cancel, result );
			}
		}
	}
}
