// Engine stand-in: not the game engine. The math types the editor calls, with only the members it uses.
using System;

namespace Engine.MathEx
{
	public struct Vec2
	{
		public float X, Y;

		public static readonly Vec2 Zero = new Vec2( 0, 0 );

		public Vec2( float x, float y )
		{
			X = x;
			Y = y;
		}

		public float Length()
		{
			return (float)Math.Sqrt( X * X + Y * Y );
		}

		public float Normalize()
		{
			float length = Length();
			if( length != 0 )
			{
				X /= length;
				Y /= length;
			}
			return length;
		}

		public static Vec2 operator +( Vec2 a, Vec2 b ) { return new Vec2( a.X + b.X, a.Y + b.Y ); }
		public static Vec2 operator -( Vec2 a, Vec2 b ) { return new Vec2( a.X - b.X, a.Y - b.Y ); }

		public override string ToString()
		{
			return string.Format( "{0} {1}", X, Y );
		}
	}

	public struct Vec3
	{
		public float X, Y, Z;

		public static readonly Vec3 Zero = new Vec3( 0, 0, 0 );

		public Vec3( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vec2 ToVec2()
		{
			return new Vec2( X, Y );
		}

		public static Vec3 operator +( Vec3 a, Vec3 b ) { return new Vec3( a.X + b.X, a.Y + b.Y, a.Z + b.Z ); }
		public static Vec3 operator -( Vec3 a, Vec3 b ) { return new Vec3( a.X - b.X, a.Y - b.Y, a.Z - b.Z ); }
		public static Vec3 operator *( Vec3 a, float s ) { return new Vec3( a.X * s, a.Y * s, a.Z * s ); }

		public static Vec3 Parse( string text )
		{
			string[] p = text.Split( ',' );
			return new Vec3( float.Parse( p[ 0 ], System.Globalization.CultureInfo.InvariantCulture ),
				float.Parse( p[ 1 ], System.Globalization.CultureInfo.InvariantCulture ),
				float.Parse( p[ 2 ], System.Globalization.CultureInfo.InvariantCulture ) );
		}

		public override string ToString()
		{
			return string.Format( "{0} {1} {2}", X, Y, Z );
		}
	}

	public struct Vec2i
	{
		public int X, Y;

		public Vec2i( int x, int y )
		{
			X = x;
			Y = y;
		}

		public static Vec2i operator +( Vec2i a, Vec2i b ) { return new Vec2i( a.X + b.X, a.Y + b.Y ); }
		public static Vec2i operator -( Vec2i a, Vec2i b ) { return new Vec2i( a.X - b.X, a.Y - b.Y ); }
	}

	public struct Rect
	{
		public Vec2 Minimum, Maximum;

		public static readonly Rect Cleared = new Rect( new Vec2( float.MaxValue, float.MaxValue ), new Vec2( float.MinValue, float.MinValue ) );

		public Rect( Vec2 minimum, Vec2 maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public Rect( float left, float top, float right, float bottom )
			: this( new Vec2( left, top ), new Vec2( right, bottom ) )
		{
		}

		public bool IsCleared()
		{
			return Minimum.X > Maximum.X;
		}

		public bool IsContainsPoint( Vec2 p )
		{
			return p.X >= Minimum.X && p.Y >= Minimum.Y && p.X <= Maximum.X && p.Y <= Maximum.Y;
		}
	}

	public struct Recti
	{
		public Vec2i Minimum, Maximum;

		public static readonly Recti Cleared = new Recti( new Vec2i( int.MaxValue, int.MaxValue ), new Vec2i( int.MinValue, int.MinValue ) );

		public Recti( Vec2i minimum, Vec2i maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public bool IsCleared()
		{
			return Minimum.X > Maximum.X;
		}

		public void Add( Recti r )
		{
			if( r.IsCleared() )
				return;
			Minimum = new Vec2i( Math.Min( Minimum.X, r.Minimum.X ), Math.Min( Minimum.Y, r.Minimum.Y ) );
			Maximum = new Vec2i( Math.Max( Maximum.X, r.Maximum.X ), Math.Max( Maximum.Y, r.Maximum.Y ) );
		}
	}

	public struct Bounds
	{
		public Vec3 Minimum, Maximum;

		public static readonly Bounds Cleared = new Bounds( new Vec3( float.MaxValue, float.MaxValue, float.MaxValue ), new Vec3( float.MinValue, float.MinValue, float.MinValue ) );

		public Bounds( Vec3 minimum, Vec3 maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public bool IsCleared()
		{
			return Minimum.X > Maximum.X;
		}

		public bool IsContainsPoint( Vec3 p )
		{
			return p.X >= Minimum.X && p.Y >= Minimum.Y && p.Z >= Minimum.Z && p.X <= Maximum.X && p.Y <= Maximum.Y && p.Z <= Maximum.Z;
		}
	}

	/// <summary>A ray from Origin to Origin + Direction.</summary>
	public struct Ray
	{
		public Vec3 Origin, Direction;

		public Ray( Vec3 origin, Vec3 direction )
		{
			Origin = origin;
			Direction = direction;
		}

		public Vec3 GetPointOnRay( float t )
		{
			return Origin + Direction * t;
		}
	}

	public struct ColorValue
	{
		public float Red, Green, Blue, Alpha;

		public ColorValue( float red, float green, float blue )
			: this( red, green, blue, 1 )
		{
		}

		public ColorValue( float red, float green, float blue, float alpha )
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = alpha;
		}
	}

	public static class MathFunctions
	{
		public const float PI = (float)Math.PI;

		public static void Clamp( ref float value, float min, float max )
		{
			if( value < min )
				value = min;
			if( value > max )
				value = max;
		}

		public static float Cos16( float angle )
		{
			return (float)Math.Cos( angle );
		}

		public static float Sin16( float angle )
		{
			return (float)Math.Sin( angle );
		}

		public static float Pow( float x, float y )
		{
			return (float)Math.Pow( x, y );
		}
	}
}
