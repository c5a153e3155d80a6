// Engine stand-in: not the game engine. A plain in-memory replacement of the members the editor calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using Engine.MathEx;
using Engine.Utils;

namespace Engine
{
	public static class Log
	{
		public static void Warning( string text )
		{
			System.Windows.Forms.MessageBox.Show( text, "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning );
		}

		public static void Fatal( string text )
		{
			throw new InvalidOperationException( text );
		}
	}

	[AttributeUsage( AttributeTargets.Class | AttributeTargets.Event, Inherited = true )]
	public class LogicSystemBrowsableAttribute : Attribute
	{
		public LogicSystemBrowsableAttribute( bool browsable )
		{
			Browsable = browsable;
		}

		public bool Browsable { get; private set; }
	}

	public enum EMouseButtons
	{
		Left,
		Right,
		Middle,
	}

	//values as System.Windows.Forms.Keys, so that a key code converts by a cast
	public enum EKeys
	{
		Shift = 16,
		Escape = 27,
		Space = 32,
		R = 82,
		T = 84,
		U = 85,
		Y = 89,
	}

	public class KeyEvent
	{
		public KeyEvent( EKeys key )
		{
			Key = key;
		}

		public EKeys Key { get; private set; }
	}

	public class EngineConfig
	{
		readonly Dictionary<string, FieldInfo> parameters = new Dictionary<string, FieldInfo>();

		public void RegisterClassParameters( Type type )
		{
			foreach( FieldInfo field in type.GetFields( BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic ) )
				foreach( ConfigAttribute a in field.GetCustomAttributes( typeof( ConfigAttribute ), false ) )
					parameters[ a.Section + "/" + a.Name ] = field;
		}
	}

	/// <summary>The application's input state; the editor's viewport feeds it.</summary>
	public class EngineApp
	{
		static readonly EngineApp instance = new EngineApp();
		readonly HashSet<EMouseButtons> pressedButtons = new HashSet<EMouseButtons>();
		readonly HashSet<EKeys> pressedKeys = new HashSet<EKeys>();

		public static EngineApp Instance { get { return instance; } }

		/// <summary>The data folder: entity types (*.type) and maps.</summary>
		public static string DataDirectory { get; set; }

		public EngineConfig Config { get; } = new EngineConfig();

		/// <summary>Mouse position in the viewport, 0..1 on both axes.</summary>
		public Vec2 MousePosition { get; set; } = new Vec2( -1, -1 );

		public bool IsMouseButtonPressed( EMouseButtons button )
		{
			return pressedButtons.Contains( button );
		}

		public void SetMouseButtonPressed( EMouseButtons button, bool pressed )
		{
			if( pressed )
				pressedButtons.Add( button );
			else
				pressedButtons.Remove( button );
		}

		public bool IsKeyPressed( EKeys key )
		{
			return pressedKeys.Contains( key );
		}

		public void SetKeyPressed( EKeys key, bool pressed )
		{
			if( pressed )
				pressedKeys.Add( key );
			else
				pressedKeys.Remove( key );
		}
	}
}
