// Engine stand-in: not the game engine's physics. A ray cast against the bodies of the terrain and static meshes.
using System.Collections.Generic;
using Engine.EntitySystem;
using Engine.MathEx;

namespace Engine.PhysicsSystem
{
	public delegate bool RayCastFunction( Ray ray, out Vec3 position );

	public class Body
	{
		internal readonly RayCastFunction RayCast;

		public Body( Entity owner, RayCastFunction rayCast )
		{
			Owner = owner;
			RayCast = rayCast;
		}

		public Entity Owner { get; private set; }
	}

	public class Shape
	{
		public Shape( Body body )
		{
			Body = body;
		}

		public Body Body { get; private set; }
	}

	public class RayCastResult
	{
		public Shape Shape { get; internal set; }
		public Vec3 Position { get; internal set; }
		public float Distance { get; internal set; }
	}

	public class PhysicsWorld
	{
		static readonly PhysicsWorld instance = new PhysicsWorld();

		public static PhysicsWorld Instance { get { return instance; } }

		/// <summary>Every body of an entity in the world that the ray hits, nearest first.</summary>
		public RayCastResult[] RayCastPiercing( Ray ray, int contactGroup )
		{
			List<RayCastResult> results = new List<RayCastResult>();
			foreach( Entity entity in Entities.Instance.EntitiesCollection )
			{
				Engine.MapSystem.MapObject mapObject = entity as Engine.MapSystem.MapObject;
				Body body = mapObject != null ? mapObject.Body : null;
				Vec3 position;
				if( body == null || entity.IsEditorExcludedFromWorld() || !body.RayCast( ray, out position ) )
					continue;
				Vec3 d = position - ray.Origin;
				float distance = (float)System.Math.Sqrt( d.X * d.X + d.Y * d.Y + d.Z * d.Z );
				results.Add( new RayCastResult { Shape = new Shape( body ), Position = position, Distance = distance } );
			}
			results.Sort( ( a, b ) => a.Distance.CompareTo( b.Distance ) );
			return results.ToArray();
		}
	}
}
