// Engine stand-in: not the game engine's map format. Reads a plain text map of the stand-in's own, one object
// a line (see stubs/Data/Maps/Demo.map):
//   entity <id> <type> <class> [Property=value]...   Parent=<id> (default: the map); entity references by id
//   layer <terrain id> <name> <r,g,b>                 a paint layer (the first is the base)
//   hill <terrain id> <x,y> <radius> <height>         raises the height coefficients in a smooth bump
//   paint <terrain id> <layer index> <x,y> <radius>   paints a layer's mask in a circle
//   decorative <type name> <mesh:probability>...      a decorative object type
//   item <type name> <x,y,z> <rotation> <mesh index>  a decorative item
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Engine.EntitySystem;
using Engine.EntitySystem.LogicSystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.MapSystem
{
	public static class MapLoader
	{
		static float F( string text )
		{
			return float.Parse( text, CultureInfo.InvariantCulture );
		}

		static Vec2 V2( string text )
		{
			string[] p = text.Split( ',' );
			return new Vec2( F( p[ 0 ] ), F( p[ 1 ] ) );
		}

		/// <summary>Loads the map in place of everything the world held.</summary>
		public static Map Load( string path )
		{
			path = Path.GetFullPath( path );
			if( EngineApp.DataDirectory == null )
				EngineApp.DataDirectory = Path.GetDirectoryName( Path.GetDirectoryName( path ) );
			EntityTypes.Instance.LoadTypes();

			UndoSystem.Instance.Clear();
			Entities.Instance.Clear();
			DecorativeObjectManager.Instance.Types.Clear();

			World.Instance = (World)Entities.Instance.Create( "World", null );
			Map.Instance = (Map)Entities.Instance.Create( "Map", World.Instance );
			Map.Instance.Name = "Map";
			Map.Instance.FilePath = path;
			LogicSystemManager.Instance = (LogicSystemManager)Entities.Instance.Create( "LogicSystemManager", Map.Instance );
			Entities.Instance.Create( "LogicClassManager", LogicSystemManager.Instance );

			Dictionary<string, Entity> byId = new Dictionary<string, Entity>();
			byId[ "LogicClassManager" ] = LogicSystemManager.Instance.MapClassManager;
			Dictionary<string, EntityType> replacements = new Dictionary<string, EntityType>();
			List<KeyValuePair<PropertyInfo, KeyValuePair<Entity, string>>> references = new List<KeyValuePair<PropertyInfo, KeyValuePair<Entity, string>>>();

			foreach( string rawLine in File.ReadAllLines( path ) )
			{
				string line = rawLine.Trim();
				if( line.Length == 0 || line.StartsWith( "#" ) )
					continue;
				string[] w = line.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
				switch( w[ 0 ] )
				{
				case "entity":
					{
						EntityType type = EntityTypes.Instance.GetByName( w[ 2 ] );
						if( type == null && !replacements.TryGetValue( w[ 2 ], out type ) )
						{
							bool applyToAll;
							type = EntitySystemWorld.Instance.OnMissingEntityType( w[ 2 ], w[ 3 ], out applyToAll );
							if( applyToAll )
								replacements[ w[ 2 ] ] = type;
						}
						if( type == null )
							break;

						Entity parent = Map.Instance;
						foreach( string pair in w )
							if( pair.StartsWith( "Parent=" ) )
								parent = byId[ pair.Substring( 7 ) ];
						Entity entity = Entities.Instance.Create( type, parent );
						byId[ w[ 1 ] ] = entity;
						for( int n = 4; n < w.Length; n++ )
						{
							int eq = w[ n ].IndexOf( '=' );
							string key = w[ n ].Substring( 0, eq ), value = w[ n ].Substring( eq + 1 );
							if( key == "Parent" )
								continue;
							PropertyInfo property = entity.GetType().GetProperty( key );
							if( property == null )
								Log.Fatal( string.Format( "MapLoader: {0} has no property \"{1}\".", entity.GetType().Name, key ) );
							Type t = property.PropertyType;
							if( typeof( Entity ).IsAssignableFrom( t ) )
								references.Add( new KeyValuePair<PropertyInfo, KeyValuePair<Entity, string>>( property, new KeyValuePair<Entity, string>( entity, value ) ) );
							else if( t == typeof( Vec3 ) )
								property.SetValue( entity, Vec3.Parse( value ), null );
							else if( t == typeof( Type ) )
								property.SetValue( entity, new SystemTypeConverter().ConvertFrom( value ), null );
							else if( t.IsEnum )
								property.SetValue( entity, Enum.Parse( t, value ), null );
							else
								property.SetValue( entity, Convert.ChangeType( value, t, CultureInfo.InvariantCulture ), null );
						}
						entity.PostCreate();
					}
					break;

				case "layer":
					{
						string[] c = w[ 3 ].Split( ',' );
						( (HeightmapTerrain)byId[ w[ 1 ] ] ).AddLayer( w[ 2 ], new ColorValue( F( c[ 0 ] ), F( c[ 1 ] ), F( c[ 2 ] ) ) );
					}
					break;

				case "hill":
				case "paint":
					{
						HeightmapTerrain terrain = (HeightmapTerrain)byId[ w[ 1 ] ];
						bool hill = w[ 0 ] == "hill";
						Vec2 center = V2( w[ hill ? 2 : 3 ] );
						float radius = F( w[ hill ? 3 : 4 ] );
						int size = hill ? terrain.HeightmapSize : terrain.MaskSize;
						for( int y = 0; y < size; y++ )
						{
							for( int x = 0; x < size; x++ )
							{
								Vec2i index = new Vec2i( x, y );
								Vec2 d = ( hill ? terrain.GetPositionXY( index ) : terrain.GetPositionXYByMaskIndex( index ) ) - center;
								float k = d.Length() / radius;
								if( k >= 1 )
									continue;
								if( hill )
									terrain.SetHeightCoefficient( index, Math.Min( 1, terrain.GetHeightCoefficient( index ) + F( w[ 4 ] ) * ( 1 + (float)Math.Cos( k * Math.PI ) ) / 2 ) );
								else
									terrain.Layers[ int.Parse( w[ 2 ] ) ].SetMaskValue( index, 1 );
							}
						}
					}
					break;

				case "decorative":
					{
						DecorativeObjectType type = new DecorativeObjectType { Name = w[ 1 ] };
						for( int n = 2; n < w.Length; n++ )
						{
							string[] p = w[ n ].Split( ':' );
							type.Items.Add( new DecorativeObjectType.Item { MeshName = p[ 0 ], Probability = F( p[ 1 ] ) } );
						}
						DecorativeObjectManager.Instance.Types.Add( type );
					}
					break;

				case "item":
					DecorativeObjectManager.Instance._AddItem( DecorativeObjectManager.Instance.Types.Find( t => t.Name == w[ 1 ] ),
						Vec3.Parse( w[ 2 ] ), ushort.Parse( w[ 3 ] ), byte.Parse( w[ 4 ] ) );
					break;

				default:
					Log.Fatal( "MapLoader: unknown line: " + line );
					break;
				}
			}

			foreach( var r in references )
			{
				Entity target;
				byId.TryGetValue( r.Value.Value, out target );
				r.Key.SetValue( r.Value.Key, target, null );
			}

			foreach( Entity entity in Entities.Instance.EntitiesCollection )
			{
				HeightmapTerrain terrain = entity as HeightmapTerrain;
				if( terrain != null )
				{
					Recti all = new Recti( new Vec2i( 0, 0 ), new Vec2i( terrain.MaskSize, terrain.MaskSize ) );
					terrain.UpdateCollision( new Recti( new Vec2i( 0, 0 ), new Vec2i( terrain.HeightmapSize, terrain.HeightmapSize ) ) );
					terrain.UpdatePaintLayers( all );
				}
			}
			return Map.Instance;
		}
	}
}
