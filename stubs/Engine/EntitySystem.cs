// Engine stand-in: not the game engine's entity system. Entities with parents, names, types and properties,
// kept in memory; entity types from *.type files and one per entity class.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Engine.EntitySystem
{
	public class Entity
	{
		string name = "";
		Entity parent;
		readonly List<Entity> children = new List<Entity>();
		bool editorExcludedFromWorld;
		bool setDeleted;

		public virtual string Name
		{
			get { return name; }
			set { name = value ?? ""; }
		}

		[Category( "Entity" )]
		public EntityType Type { get; internal set; }

		[Browsable( false )]
		public Entity Parent { get { return parent; } }

		[Browsable( false )]
		public IList<Entity> Children { get { return children.AsReadOnly(); } }

		[Browsable( false )]
		public EntityExtendedProperties ExtendedProperties { get; set; }

		[Browsable( false )]
		public bool IsSetDeleted { get { return setDeleted; } }

		internal void SetParent( Entity newParent )
		{
			if( parent != null )
				parent.children.Remove( this );
			parent = newParent;
			if( parent != null )
				parent.children.Add( this );
		}

		public void _EditorIncludeToWorld()
		{
			editorExcludedFromWorld = false;
		}

		public void _EditorExcludeFromWorld()
		{
			editorExcludedFromWorld = true;
		}

		/// <summary>True while the entity or one of its parents is excluded.</summary>
		public bool IsEditorExcludedFromWorld()
		{
			return editorExcludedFromWorld || ( parent != null && parent.IsEditorExcludedFromWorld() );
		}

		/// <summary>Marks the entity, with its children, for Entities.DeleteDeletedEntities.</summary>
		public void SetDeleted()
		{
			setDeleted = true;
			foreach( Entity child in children )
				child.SetDeleted();
		}

		/// <summary>Called once its properties are set, after creation or loading.</summary>
		public virtual void PostCreate()
		{
		}

		public override string ToString()
		{
			if( !string.IsNullOrEmpty( Name ) )
				return Name;
			return Type != null ? Type.Name : GetType().Name;
		}
	}

	public class EntityExtendedProperties
	{
	}

	[LogicSystemBrowsable( false )]
	public class World : Entity
	{
		readonly EngineRandom random = new EngineRandom();

		public static World Instance { get; internal set; }

		[Browsable( false )]
		public EngineRandom Random { get { return random; } }
	}

	public class EngineRandom
	{
		readonly System.Random random = new System.Random();

		public float NextFloat()
		{
			return (float)random.NextDouble();
		}
	}

	/// <summary>The world of entities; the editor hands in its own implementation.</summary>
	public class EntitySystemWorld
	{
		public static EntitySystemWorld Instance { get; private set; }

		public static void Init( EntitySystemWorld world )
		{
			Instance = world;
		}

		/// <summary>
		/// Called by the map loader for an entity whose type does not exist. Returns the type to use
		/// instead, or null to leave the entity out; applyToAll reuses the answer for the rest of the load.
		/// </summary>
		public virtual EntityType OnMissingEntityType( string typeName, string className, out bool applyToAll )
		{
			applyToAll = false;
			return null;
		}
	}

	public class Entities
	{
		static readonly Entities instance = new Entities();
		readonly List<Entity> entities = new List<Entity>();

		public static Entities Instance { get { return instance; } }

		public IEnumerable<Entity> EntitiesCollection { get { return entities.ToArray(); } }

		public Entity Create( string typeName, Entity parent )
		{
			EntityType type = EntityTypes.Instance.GetByName( typeName );
			if( type == null )
				Log.Fatal( string.Format( "Entities: Create: entity type \"{0}\" is not defined.", typeName ) );
			return Create( type, parent );
		}

		public Entity Create( EntityType type, Entity parent )
		{
			Entity entity = (Entity)Activator.CreateInstance( type.ClassInfo.EntityClassType, true );
			entity.Type = type;
			entity.SetParent( parent );
			entities.Add( entity );
			return entity;
		}

		public Entity GetByName( string name )
		{
			return entities.Find( e => e.Name == name );
		}

		public string GetUniqueName( string prefix )
		{
			for( int n = 1; ; n++ )
			{
				string name = prefix + n.ToString();
				if( GetByName( name ) == null )
					return name;
			}
		}

		public void CompleteEntityDelete( Entity entity )
		{
			entity.SetDeleted();
		}

		/// <summary>Removes the entities marked as deleted from the world and from their parents.</summary>
		public void DeleteDeletedEntities()
		{
			foreach( Entity entity in entities.ToArray() )
			{
				if( !entity.IsSetDeleted )
					continue;
				entity.SetParent( null );
				entities.Remove( entity );
			}
		}

		/// <summary>Deletes every entity: a new map starts from nothing.</summary>
		public void Clear()
		{
			entities.Clear();
		}
	}

	public class EntityType
	{
		[Browsable( false )]
		public EntityTypes.ClassInfo ClassInfo { get; internal set; }

		public string Name { get; internal set; }

		/// <summary>The *.type file, or null for the type made for an entity class.</summary>
		public string FilePath { get; internal set; }

		public string FullName
		{
			get { return FilePath != null ? Path.GetFileName( FilePath ) : ClassInfo.EntityClassType.FullName; }
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public class EntityTypes
	{
		public class ClassInfo
		{
			public Type EntityClassType { get; internal set; }
			public Type TypeClassType { get; internal set; }

			public override string ToString()
			{
				return EntityClassType.Name;
			}
		}

		static readonly EntityTypes instance = new EntityTypes();
		readonly List<ClassInfo> classes = new List<ClassInfo>();
		readonly List<EntityType> types = new List<EntityType>();

		public static EntityTypes Instance { get { return instance; } }

		EntityTypes()
		{
			Assembly assembly = typeof( Entity ).Assembly;
			foreach( Type type in assembly.GetTypes() )
			{
				if( !typeof( Entity ).IsAssignableFrom( type ) || type.IsAbstract )
					continue;
				ClassInfo info = new ClassInfo();
				info.EntityClassType = type;
				for( Type t = type; info.TypeClassType == null; t = t.BaseType )
					info.TypeClassType = assembly.GetType( t.FullName + "Type" );
				classes.Add( info );
				types.Add( CreateType( info, type.Name, null ) );
			}
		}

		public IEnumerable<ClassInfo> Classes { get { return classes; } }

		static EntityType CreateType( ClassInfo info, string name, string filePath )
		{
			EntityType type = (EntityType)Activator.CreateInstance( info.TypeClassType, true );
			type.ClassInfo = info;
			type.Name = name;
			type.FilePath = filePath;
			return type;
		}

		public ClassInfo GetClassInfoByEntityClassName( string name )
		{
			return classes.Find( c => c.EntityClassType.Name == name );
		}

		public EntityType GetByName( string name )
		{
			return types.Find( t => t.Name == name );
		}

		/// <summary>The type of a *.type file, read from the file on the first call. Null if it is not one.</summary>
		public EntityType FindByFilePath( string path )
		{
			if( string.IsNullOrEmpty( path ) )
				return null;
			string fullPath = Path.GetFullPath( Path.IsPathRooted( path ) ? path : Path.Combine( EngineApp.DataDirectory, path ) );
			EntityType type = types.Find( t => t.FilePath == fullPath );
			if( type != null || !File.Exists( fullPath ) || Path.GetExtension( fullPath ) != ".type" )
				return type;

			//a line "class = <entity class name>"
			ClassInfo info = null;
			foreach( string line in File.ReadAllLines( fullPath ) )
			{
				string[] pair = line.Split( '=' );
				if( pair.Length == 2 && pair[ 0 ].Trim() == "class" )
					info = GetClassInfoByEntityClassName( pair[ 1 ].Trim() );
			}
			if( info == null )
				return null;
			type = CreateType( info, Path.GetFileNameWithoutExtension( fullPath ), fullPath );
			types.Add( type );
			return type;
		}

		/// <summary>Reads every *.type file of the data folder.</summary>
		public void LoadTypes()
		{
			foreach( string file in Directory.GetFiles( EngineApp.DataDirectory, "*.type", SearchOption.AllDirectories ) )
				FindByFilePath( file );
		}
	}
}
