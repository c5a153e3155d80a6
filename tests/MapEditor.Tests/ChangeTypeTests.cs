/*
 * Tests the ChangeTypeForm that the map loader shows for entity types it asks to replace, and the
 * chooser that form opens. Replace builds an answer for the form: pressing its choose button opens
 * the chooser as a nested modal form, which Modal hands the next answer (a Choose), and only after
 * that returns are the apply-to-all box and OK set. Choose stores the chooser's entries in the
 * static listed field, selects one by file name and presses OK.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Engine;
using Engine.EntitySystem;
using EditorDialogs;
using Xunit;

namespace MapEditor.Tests
{
	[Collection( "Editor" )]
	public class ChangeTypeTests
	{
		static void Click( Form form, DialogResult result )
		{
			// First takes the first button with that DialogResult and throws if the form has none.
			form.Controls.OfType<Button>().First( b => b.DialogResult == result ).PerformClick();
		}

		//the ChangeTypeForm's answer: "..." (the next answer handles the chooser), "apply to all", OK
		static Action<Form> Replace( bool applyToAll )
		{
			return delegate( Form form )
			{
				Editor.Field<Button>( form, "chooseTypeButton" ).PerformClick();
				Editor.Field<CheckBox>( form, "applyToAllCheckBox" ).Checked = applyToAll;
				Click( form, DialogResult.OK );
			};
		}

		static string[] listed;

		static Action<Form> Choose( string fileName )
		{
			return delegate( Form chooser )
			{
				ListBox list = chooser.Controls.OfType<ListBox>().Single();
				listed = list.Items.Cast<string>().ToArray();
				// Entries are relative paths such as Types/Pillar.type, so only the file name is
				// matched; First throws if no entry matches.
				list.SelectedItem = list.Items.Cast<string>().First( path => Path.GetFileName( path ) == fileName );
				Click( chooser, DialogResult.OK );
			};
		}

		[Fact]
		public void LoaderAsksOncePerTypeWithApplyToAllAndLeavesOutOnCancel()
		{
			// The map goes into a fresh temp folder that the finally block deletes, while the data
			// directory is pointed at the sample data under the solution root.
			string folder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
			string map = Path.Combine( folder, "Maps", "Test.map" );
			Directory.CreateDirectory( Path.GetDirectoryName( map ) );
			File.WriteAllLines( map, new[] {
				"entity A1 OldCrate MapObject Name=A1",
				"entity A2 OldCrate MapObject Name=A2",
				"entity B1 OldRock MapObject Name=B1",
				"entity B2 OldRock MapObject Name=B2" } );
			EngineApp.DataDirectory = Path.Combine( Editor.Root, "stubs", "Data" );
			int asked = 0;
			// count is joined to each ChangeTypeForm answer with delegate +, so it runs first and
			// counts only those forms, never the choosers.
			Action<Form> count = delegate { asked++; };
			try
			{
				// Expected run: OldCrate on A1 becomes Barrel with apply-to-all, so A2 is not
				// asked; OldRock on B1 becomes Box without it, so B2 is asked again and cancelled,
				// leaving B2 out of the map: three questions in all.
				Editor.Modal( delegate { Program.Start( map ).Dispose(); },
					count + Replace( true ), Choose( "Barrel.type" ),
					count + Replace( false ), Choose( "Box.type" ),
					count + ( form => Click( form, DialogResult.Cancel ) ) );
				Assert.Equal( 3, asked );
				Assert.Equal( "Barrel", Entities.Instance.GetByName( "A1" ).Type.Name );
				Assert.Equal( "Barrel", Entities.Instance.GetByName( "A2" ).Type.Name );
				Assert.Equal( "Box", Entities.Instance.GetByName( "B1" ).Type.Name );
				Assert.Null( Entities.Instance.GetByName( "B2" ) );
			}
			finally
			{
				Directory.Delete( folder, true );
			}
		}

		[Fact]
		public void ChooserListsOnlyTypesOfTheMissingEntitysClass()
		{
			using( Editor.Start() )
			using( ChangeTypeForm form = new ChangeTypeForm( "OldPillar", "StaticMesh" ) )
			{
				Editor.Modal( delegate { Assert.Equal( DialogResult.OK, form.ShowDialog() ); }, Replace( false ), Choose( "Pillar.type" ) );
				// Only Types/Pillar.type may be offered for the StaticMesh class; Path.Combine
				// makes the expected separator match the platform.
				Assert.Equal( new[] { Path.Combine( "Types", "Pillar.type" ) }, listed );
				Assert.Equal( "Pillar", form.GetSelectedType().Name );
			}
		}
	}
}
