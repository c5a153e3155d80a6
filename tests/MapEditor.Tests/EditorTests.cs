/*
 * Editor starts the map editor through Program.Start on the sample map under the solution root,
 * and gives tests reflection access to private fields and a way to answer modal dialogs.
 * EditorTests then checks start-up without arguments, the entities view, and deleting with undo
 * and redo. Every test class here is in the "Editor" collection, so xUnit runs them one after
 * another; they share singletons such as Entities.Instance and UndoSystem.Instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.Utils;
using MainWindowNamespace;
using MapEditing;
using Xunit;

namespace MapEditor.Tests
{
	/// <summary>Starts the editor's parts as Main joins them, on the sample map.</summary>
	static class Editor
	{
		public static string Root
		{
			get
			{
				// Climbs from the test binaries' folder until one holds MapEditor.sln; all sample
				// data paths are built from that folder.
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while( !File.Exists( Path.Combine( dir, "MapEditor.sln" ) ) )
					dir = Path.GetDirectoryName( dir );
				return dir;
			}
		}

		public static EditorHost Start()
		{
			return Program.Start( Path.Combine( Root, "stubs", "Data", "Maps", "Demo.map" ) );
		}

		public static T Find<T>( Func<T, bool> match ) where T : Entity
		{
			// First throws InvalidOperationException when no entity matches, failing the test at
			// the lookup.
			return Entities.Instance.EntitiesCollection.OfType<T>().First( match );
		}

		public static T Field<T>( object owner, string name )
		{
			// With NonPublic and Instance, only fields declared on the owner's runtime type are
			// found, not private fields of its base classes.
			return (T)owner.GetType().GetField( name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( owner );
		}

		/// <summary>Runs the action that shows a modal dialog; each answer handles the next modal form that comes up.</summary>
		public static void Modal( Action show, params Action<Form>[] answers )
		{
			int next = 0;
			Form last = null;
			// The WinForms timer ticks through the UI thread's message loop, which keeps running
			// inside the modal dialog that show opens, so answers run while show is still blocked.
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				// The last visible modal form in OpenForms is taken as the one on top; a form is
				// answered once until another form has been answered, so a dialog, then a message
				// box, then the same dialog again take three answers, as in LogicClassTests.
				Form form = Application.OpenForms.Cast<Form>().LastOrDefault( f => f.Modal && f.Visible );
				// Once every answer is used, later ticks do nothing.
				if( form == null || form == last || next == answers.Length )
					return;
				last = form;
				Action<Form> answer = answers[ next++ ];
				// BeginInvoke queues the answer to run after this tick returns, on the form's own
				// thread.
				form.BeginInvoke( (Action)delegate { answer( form ); } );
			};
			timer.Start();
			try
			{
				show();
			}
			finally
			{
				// Disposing in finally stops the timer even when show throws, so it can't answer
				// forms of a later test.
				timer.Dispose();
			}
		}
	}

	[Collection( "Editor" )]
	public class EditorTests
	{
		[Fact]
		public void StartWithoutAMapSaysHowToCallIt()
		{
			MethodInfo main = typeof( Program ).GetMethod( "Main", BindingFlags.NonPublic | BindingFlags.Static );
			// Main is non-public, hence the reflection call; with an empty argument list it must
			// return 1.
			Assert.Equal( 1, main.Invoke( null, new object[] { new string[ 0 ] } ) );
		}

		[Fact]
		public void StartListsTheMapsEntitiesInTheEntitiesView()
		{
			using( EditorHost host = Editor.Start() )
			{
				EntitiesTreeView view = host.EntitiesView();
				// Each of these entities must have a tree node whose Tag is the entity itself.
				foreach( Entity entity in new Entity[] { Map.Instance, Editor.Find<HeightmapTerrain>( e => true ), Editor.Find<StaticMesh>( e => true ),
					Editor.Find<MapObject>( e => e.Name == "Door" ), Editor.Find<LogicEntityClass>( e => true ),
					Editor.Find<LogicMethod>( e => e.MethodName == "Open" ), Editor.Find<LogicVariable>( e => e.VariableName == "Score" ) } )
					Assert.Equal( entity, view.GetNode( entity ).Tag );

				// The host is shown before a node is selected; selecting the map's node must put
				// exactly the map in the properties view.
				host.Show();
				view.SelectedNode = view.GetNode( Map.Instance );
				Assert.Equal( new object[] { Map.Instance }, host.PropertiesView().SelectedObjects );
			}
		}

		[Fact]
		public void DeleteClearsReferencesAndUndoRedoRestoreThem()
		{
			using( EditorHost host = Editor.Start() )
			{
				MapObject door = Editor.Find<MapObject>( e => e.Name == "Door" );
				LogicEntityClass doorLogic = door.LogicClass;
				MapEditorController controller = MapEditorController.Instance();

				// With nothing selected, delete must commit nothing, so the undo menu item stays
				// disabled.
				controller.DeleteSelectedEntities();
				Assert.False( Editor.Field<ToolStripMenuItem>( host, "undoItem" ).Enabled );

				// Deleting the door's logic class must also clear the door's reference to it, mark
				// it excluded from the world, drop its tree node and empty the selection.
				controller.SelectEntity( doorLogic, true, false );
				controller.DeleteSelectedEntities();
				Assert.Null( door.LogicClass );
				Assert.True( doorLogic.IsEditorExcludedFromWorld() );
				Assert.Null( host.EntitiesView().GetNode( doorLogic ) );
				Assert.Empty( controller.SelectedEntities() );
				Assert.True( Editor.Field<ToolStripMenuItem>( host, "undoItem" ).Enabled );

				UndoSystem.Instance.Undo();
				Assert.Same( doorLogic, door.LogicClass );
				Assert.False( doorLogic.IsEditorExcludedFromWorld() );
				// Undo must put the reference back and restore the node as the first among its
				// siblings.
				Assert.Equal( 0, host.EntitiesView().GetNode( doorLogic ).Index );

				UndoSystem.Instance.Redo();
				Assert.Null( door.LogicClass );
				Assert.Null( host.EntitiesView().GetNode( doorLogic ) );
			}
		}

		[Fact]
		public void AnUndoneCreationDroppedFromTheHistoryIsDeleted()
		{
			using( EditorHost host = Editor.Start() )
			{
				// After Undo the created class must still exist, so Redo could bring it back.
				LogicClass created = MapEditorController.Instance().CreateLogicClass(
					(LogicClassType)EntityTypes.Instance.GetByName( "LogicClass" ), "Temporary", null );
				UndoSystem.Instance.Undo();
				Assert.Contains( created, Entities.Instance.EntitiesCollection );

				MapEditorController.Instance().SelectEntity( Editor.Find<MapObject>( e => e.Name == "Crate" ), true, false );
				// Deleting the crate commits a new action, and UndoSystem.CommitAction destroys
				// every action on the redo list; the undone creation, destroyed this way, must
				// leave the entity collection and lose its parent.
				MapEditorController.Instance().DeleteSelectedEntities();
				Assert.DoesNotContain( created, Entities.Instance.EntitiesCollection );
				Assert.Null( created.Parent );
			}
		}
	}
}
