// Engine stand-in: not the game engine's map system. The map, map objects, a heightmap terrain with height
// coefficients and layer masks, static meshes as boxes, and decorative object types with their items.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Renderer;

namespace Engine.MapSystem
{
	public class MapObjectType : EntityType
	{
	}

	public class MapObject : Entity
	{
		public Vec3 Position { get; set; }

		public LogicEntityClass LogicClass { get; set; }

		[Browsable( false )]
		public Body Body { get; protected set; }
	}

	[LogicSystemBrowsable( false )]
	public class Map : Entity
	{
		public static Map Instance { get; internal set; }

		/// <summary>The map file it was loaded from.</summary>
		[Browsable( false )]
		public string FilePath { get; internal set; }

		public StaticMesh GetStaticMeshItemByBody( Body body )
		{
			return body != null ? body.Owner as StaticMesh : null;
		}
	}

	public class StaticMeshType : MapObjectType
	{
	}

	/// <summary>A static mesh, as a box standing on Position with the given Size.</summary>
	public class StaticMesh : MapObject
	{
		public enum EditorAlignmentMethods
		{
			None,
			Ignore,
		}

		public StaticMesh()
		{
			Body = new Body( this, RayCast );
		}

		public Vec3 Size { get; set; } = new Vec3( 4, 4, 4 );

		public EditorAlignmentMethods EditorAlignmentMethod { get; set; }

		bool RayCast( Ray ray, out Vec3 position )
		{
			//slab test against the box
			Vec3 min = Position - new Vec3( Size.X / 2, Size.Y / 2, 0 );
			Vec3 max = Position + new Vec3( Size.X / 2, Size.Y / 2, Size.Z );
			float[] o = { ray.Origin.X, ray.Origin.Y, ray.Origin.Z }, d = { ray.Direction.X, ray.Direction.Y, ray.Direction.Z };
			float[] mn = { min.X, min.Y, min.Z }, mx = { max.X, max.Y, max.Z };
			float t0 = 0, t1 = 1;
			for( int i = 0; i < 3; i++ )
			{
				if( d[ i ] == 0 )
				{
					if( o[ i ] < mn[ i ] || o[ i ] > mx[ i ] )
					{
						position = Vec3.Zero;
						return false;
					}
					continue;
				}
				float a = ( mn[ i ] - o[ i ] ) / d[ i ], b = ( mx[ i ] - o[ i ] ) / d[ i ];
				t0 = Math.Max( t0, Math.Min( a, b ) );
				t1 = Math.Min( t1, Math.Max( a, b ) );
			}
			position = ray.GetPointOnRay( t0 );
			return t0 <= t1;
		}
	}

	/// <summary>
	/// A square heightmap terrain. Position is its minimum corner and base height; a height coefficient 0..1 per
	/// cell gives Position.Z + coefficient * VerticalSize. Layer 0 is the base; the others have a mask each.
	/// </summary>
	public class HeightmapTerrain : MapObject
	{
		public class Layer
		{
			internal float[,] mask;

			public string Name { get; set; }

			/// <summary>The colour the viewport tints the painted ground with.</summary>
			public ColorValue Color { get; set; }

			public float GetMaskValue( Vec2i index )
			{
				return mask[ index.X, index.Y ];
			}

			public void SetMaskValue( Vec2i index, float value )
			{
				mask[ index.X, index.Y ] = value;
			}
		}

		/// <summary>Tiles of the masks that hold more painted layers than this are overflows.</summary>
		public const int MaxLayersPerTile = 2;
		public const int TileSize = 8;

		float[,] heights;
		float[,] collisionHeights;
		readonly List<Layer> layers = new List<Layer>();
		readonly HashSet<Vec2i> overflowTiles = new HashSet<Vec2i>();

		public HeightmapTerrain()
		{
			Body = new Body( this, ( Ray ray, out Vec3 position ) => RayCast( ray, collisionHeights, out position ) );
		}

		public float HorizontalSize { get; set; } = 128;
		public float VerticalSize { get; set; } = 20;

		/// <summary>Height samples per side.</summary>
		public int HeightmapSize { get; set; } = 65;

		/// <summary>Mask values per side.</summary>
		public int MaskSize { get; set; } = 64;

		[Browsable( false )]
		public IList<Layer> Layers { get { return layers; } }

		/// <summary>Raised when the view of the terrain changed.</summary>
		public event EventHandler GeometryChanged;

		public override void PostCreate()
		{
			base.PostCreate();
			heights = new float[ HeightmapSize, HeightmapSize ];
			collisionHeights = new float[ HeightmapSize, HeightmapSize ];
		}

		public Layer AddLayer( string name, ColorValue color )
		{
			Layer layer = new Layer { Name = name, Color = color, mask = new float[ MaskSize, MaskSize ] };
			if( layers.Count == 0 )
				for( int y = 0; y < MaskSize; y++ )
					for( int x = 0; x < MaskSize; x++ )
						layer.mask[ x, y ] = 1;
			layers.Add( layer );
			return layer;
		}

		public static HeightmapTerrain GetTerrainByBody( Body body )
		{
			return body != null ? body.Owner as HeightmapTerrain : null;
		}

		float CellSize { get { return HorizontalSize / ( HeightmapSize - 1 ); } }

		public Vec2 GetPositionXY( Vec2i cell )
		{
			return new Vec2( Position.X + cell.X * CellSize, Position.Y + cell.Y * CellSize );
		}

		public Vec2i GetCellIndexByPosition( Vec2 position )
		{
			return new Vec2i( (int)Math.Round( ( position.X - Position.X ) / CellSize ), (int)Math.Round( ( position.Y - Position.Y ) / CellSize ) );
		}

		public void ClampCellIndex( ref Vec2i cell )
		{
			cell = new Vec2i( Math.Max( 0, Math.Min( HeightmapSize - 1, cell.X ) ), Math.Max( 0, Math.Min( HeightmapSize - 1, cell.Y ) ) );
		}

		public float GetHeightCoefficient( Vec2i cell )
		{
			return heights[ cell.X, cell.Y ];
		}

		public void SetHeightCoefficient( Vec2i cell, float value )
		{
			heights[ cell.X, cell.Y ] = value;
		}

		public float GetHeight( Vec2 position )
		{
			return GetHeight( position, heights );
		}

		//bilinear between the four cells around the position
		float GetHeight( Vec2 position, float[,] h )
		{
			float fx = Math.Max( 0, Math.Min( HeightmapSize - 1.001f, ( position.X - Position.X ) / CellSize ) );
			float fy = Math.Max( 0, Math.Min( HeightmapSize - 1.001f, ( position.Y - Position.Y ) / CellSize ) );
			int x = (int)fx, y = (int)fy;
			fx -= x;
			fy -= y;
			float a = h[ x, y ] + ( h[ x + 1, y ] - h[ x, y ] ) * fx;
			float b = h[ x, y + 1 ] + ( h[ x + 1, y + 1 ] - h[ x, y + 1 ] ) * fx;
			return Position.Z + ( a + ( b - a ) * fy ) * VerticalSize;
		}

		bool IsInside( Vec2 p )
		{
			return p.X >= Position.X && p.Y >= Position.Y && p.X <= Position.X + HorizontalSize && p.Y <= Position.Y + HorizontalSize;
		}

		//marches along the ray inside the terrain's height range, then bisects
		bool RayCast( Ray ray, float[,] h, out Vec3 position )
		{
			position = Vec3.Zero;
			float top = Position.Z + VerticalSize, bottom = Position.Z;
			float t0 = 0, t1 = 1;
			if( ray.Direction.Z != 0 )
			{
				float a = ( top - ray.Origin.Z ) / ray.Direction.Z, b = ( bottom - ray.Origin.Z ) / ray.Direction.Z;
				t0 = Math.Max( 0, Math.Min( a, b ) );
				t1 = Math.Min( 1, Math.Max( a, b ) );
			}
			const int steps = 256;
			float prev = t0;
			for( int n = 0; n <= steps; n++ )
			{
				float t = t0 + ( t1 - t0 ) * n / steps;
				Vec3 p = ray.GetPointOnRay( t );
				if( IsInside( p.ToVec2() ) && p.Z <= GetHeight( p.ToVec2(), h ) )
				{
					for( int i = 0; i < 16; i++ )
					{
						float mid = ( prev + t ) / 2;
						Vec3 m = ray.GetPointOnRay( mid );
						if( m.Z <= GetHeight( m.ToVec2(), h ) )
							t = mid;
						else
							prev = mid;
					}
					p = ray.GetPointOnRay( t );
					position = new Vec3( p.X, p.Y, GetHeight( p.ToVec2(), h ) );
					return true;
				}
				prev = t;
			}
			return false;
		}

		public bool GetPositionByRay( Ray ray, out Vec3 position )
		{
			return RayCast( ray, heights, out position );
		}

		public Vec2i GetMaskIndexByPosition( Vec2 position )
		{
			return new Vec2i( (int)Math.Floor( ( position.X - Position.X ) / HorizontalSize * MaskSize ), (int)Math.Floor( ( position.Y - Position.Y ) / HorizontalSize * MaskSize ) );
		}

		public Vec2 GetPositionXYByMaskIndex( Vec2i index )
		{
			float size = HorizontalSize / MaskSize;
			return new Vec2( Position.X + ( index.X + .5f ) * size, Position.Y + ( index.Y + .5f ) * size );
		}

		public void ClampMaskIndex( ref Vec2i index )
		{
			index = new Vec2i( Math.Max( 0, Math.Min( MaskSize - 1, index.X ) ), Math.Max( 0, Math.Min( MaskSize - 1, index.Y ) ) );
		}

		/// <summary>Copies the heights of the cells in the rectangle to the physics body.</summary>
		public void UpdateCollision( Recti rectangle )
		{
			Vec2i min = rectangle.Minimum, max = rectangle.Maximum;
			ClampCellIndex( ref min );
			ClampCellIndex( ref max );
			for( int y = min.Y; y <= max.Y; y++ )
				for( int x = min.X; x <= max.X; x++ )
					collisionHeights[ x, y ] = heights[ x, y ];
		}

		public void UpdateVerticesGeometryBuffers( Recti rectangle, bool positions, bool normals )
		{
			OnGeometryChanged();
		}

		/// <summary>Finds the overflow tiles among those touching the rectangle of mask indices.</summary>
		public void UpdatePaintLayers( Recti rectangle )
		{
			Vec2i min = rectangle.Minimum, max = rectangle.Maximum;
			ClampMaskIndex( ref min );
			ClampMaskIndex( ref max );
			for( int ty = min.Y / TileSize; ty <= max.Y / TileSize; ty++ )
			{
				for( int tx = min.X / TileSize; tx <= max.X / TileSize; tx++ )
				{
					int count = 1;
					for( int n = 1; n < layers.Count; n++ )
					{
						bool painted = false;
						for( int y = ty * TileSize; y < Math.Min( MaskSize, ( ty + 1 ) * TileSize ) && !painted; y++ )
							for( int x = tx * TileSize; x < Math.Min( MaskSize, ( tx + 1 ) * TileSize ) && !painted; x++ )
								painted = layers[ n ].mask[ x, y ] > 0;
						if( painted )
							count++;
					}
					if( count > MaxLayersPerTile )
						overflowTiles.Add( new Vec2i( tx, ty ) );
					else
						overflowTiles.Remove( new Vec2i( tx, ty ) );
				}
			}
			OnGeometryChanged();
		}

		public bool _IsExistsOverflowPaintLayerTiles()
		{
			return overflowTiles.Count != 0;
		}

		public void _DebugRenderOverflowPaintLayerTiles( Camera camera )
		{
			camera.DebugGeometry.Color = new ColorValue( 1, 0, 0 );
			float size = HorizontalSize / MaskSize * TileSize;
			foreach( Vec2i tile in overflowTiles )
			{
				Vec2 a = new Vec2( Position.X + tile.X * size, Position.Y + tile.Y * size );
				Vec3[] corners = { new Vec3( a.X, a.Y, 0 ), new Vec3( a.X + size, a.Y, 0 ), new Vec3( a.X + size, a.Y + size, 0 ), new Vec3( a.X, a.Y + size, 0 ) };
				for( int n = 0; n < 4; n++ )
					camera.DebugGeometry.AddLine( corners[ n ], corners[ ( n + 1 ) % 4 ] );
			}
		}

		void OnGeometryChanged()
		{
			if( GeometryChanged != null )
				GeometryChanged( this, EventArgs.Empty );
		}
	}

	public class DecorativeObjectType
	{
		public class Item
		{
			public string MeshName { get; set; }
			public float Probability { get; set; }
		}

		public struct Instance
		{
			public Vec3 Position;
			public ushort Rotation;
			public byte MeshIndex;
		}

		internal readonly List<Instance> instances = new List<Instance>();

		public string Name { get; set; }

		public List<Item> Items { get; } = new List<Item>();

		public override string ToString()
		{
			return Name;
		}
	}

	public delegate void DecorativeItemCallback( Vec3 position, ushort rotation, byte meshIndex );

	public class DecorativeObjectManager
	{
		static readonly DecorativeObjectManager instance = new DecorativeObjectManager();

		public static DecorativeObjectManager Instance { get { return instance; } }

		public List<DecorativeObjectType> Types { get; } = new List<DecorativeObjectType>();

		/// <summary>The types that have items on the map.</summary>
		public List<DecorativeObjectType> _GetUsingTypes()
		{
			return Types.Where( t => t.instances.Count != 0 ).ToList();
		}

		/// <summary>The items of the type inside the bounds; all of them for cleared bounds.</summary>
		public void _GetItems( DecorativeObjectType type, Bounds bounds, DecorativeItemCallback callback )
		{
			foreach( DecorativeObjectType.Instance item in type.instances.ToArray() )
				if( bounds.IsCleared() || bounds.IsContainsPoint( item.Position ) )
					callback( item.Position, item.Rotation, item.MeshIndex );
		}

		int FindItem( DecorativeObjectType type, Vec3 position )
		{
			return type.instances.FindIndex( i => Math.Abs( i.Position.X - position.X ) < .0001f && Math.Abs( i.Position.Y - position.Y ) < .0001f && Math.Abs( i.Position.Z - position.Z ) < .0001f );
		}

		/// <summary>
		/// Moves the item at the old position and sets its rotation and mesh; gives the rotation and mesh it held
		/// before, which is what an undo puts back.
		/// </summary>
		public void _UpdateItem( DecorativeObjectType type, Vec3 oldPosition, Vec3 newPosition, ushort rotation, byte meshIndex, out ushort oldRotation, out byte oldMeshIndex )
		{
			int index = FindItem( type, oldPosition );
			if( index == -1 )
				Log.Fatal( "DecorativeObjectManager: _UpdateItem: no item at " + oldPosition.ToString() );
			oldRotation = type.instances[ index ].Rotation;
			oldMeshIndex = type.instances[ index ].MeshIndex;
			DecorativeObjectType.Instance item = new DecorativeObjectType.Instance();
			item.Position = newPosition;
			item.Rotation = rotation;
			item.MeshIndex = (byte)Math.Min( meshIndex, Math.Max( 0, type.Items.Count - 1 ) );
			type.instances[ index ] = item;
		}

		public void _AddItem( DecorativeObjectType type, Vec3 position, ushort rotation, byte meshIndex )
		{
			type.instances.Add( new DecorativeObjectType.Instance { Position = position, Rotation = rotation, MeshIndex = meshIndex } );
		}

		public void _RemoveItem( DecorativeObjectType type, Vec3 position )
		{
			int index = FindItem( type, position );
			if( index != -1 )
				type.instances.RemoveAt( index );
		}
	}
}
