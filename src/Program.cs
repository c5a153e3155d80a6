using System;
using System.Windows.Forms;
using Engine.EntitySystem;
using Engine.MapSystem;

namespace MapEditor
{
	static class Program
	{
		/// <summary>Starts the editor's parts on the map: the world, the resource types, the map, the controller and the main window.</summary>
		internal static MainWindowNamespace.EditorHost Start( string mapPath )
		{
			// The world and the resource type are set up before the map loads; the controller and
			// the window are made after it.
			EntitySystemWorld.Init( new WorldImpls.EntitySystemWorldImpl() );
			EditorBase.ResourceTypeManager.Instance.Register( new EditorBase.ResourceType( TextCodec.DecodeBase64Unicode("RQBuAHQAaQB0AHkAVAB5AHAAZQA="), TextCodec.DecodeBase64Unicode("dAB5AHAAZQA=") ) );//"type"
			MapLoader.Load( mapPath );
			// Made only for what its constructor does; no reference is kept here.
			new MapEditing.MapEditorController();
			return new MainWindowNamespace.EditorHost();
		}

		[STAThread]
		static int Main( string[] args )
		{
			// Exactly one argument; any other count exits with code 1.
			if( args.Length != 1 )
			{
				Console.Error.WriteLine( TextCodec.DecodeBase64Unicode("VQBzAGEAZwBlADoAIABNAGEAcABFAGQAaQB0AG8AcgAuAGUAeABlACAAPABtAGEAcAAgAGYAaQBsAGUAPgA=") );//"Usage: MapEditor.exe <map file>"
				return 1;
			}
			Application.EnableVisualStyles();
			// Run returns when the window closes; then the exit code is 0.
			Application.Run( Start( args[ 0 ] ) );
			return 0;
		}
	}
}
