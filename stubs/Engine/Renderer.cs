// Engine stand-in: not the game engine's renderer. It renders nothing: it collects the debug lines and
// texts that the editor's viewport draws, and turns a viewport point into a straight-down ray.
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	public enum HorizontalAlign
	{
		Left,
		Center,
		Right,
	}

	public enum VerticalAlign
	{
		Top,
		Center,
		Bottom,
	}

	public class DebugGeometry
	{
		public struct Line
		{
			public Vec3 Start, End;
			public ColorValue Color;
		}

		public ColorValue Color { get; set; } = new ColorValue( 1, 1, 1 );

		public List<Line> Lines { get; } = new List<Line>();

		public void AddLine( Vec3 start, Vec3 end )
		{
			Lines.Add( new Line { Start = start, End = end, Color = Color } );
		}
	}

	public class Camera
	{
		public DebugGeometry DebugGeometry { get; } = new DebugGeometry();

		/// <summary>The part of the map's XY plane that the viewport shows.</summary>
		public Rect ViewRect { get; set; } = new Rect( -64, -64, 64, 64 );

		/// <summary>Viewport point (0..1, Y down) to a ray looking straight down at the map.</summary>
		public Ray GetCameraToViewportRay( Vec2 point )
		{
			float x = ViewRect.Minimum.X + point.X * ( ViewRect.Maximum.X - ViewRect.Minimum.X );
			float y = ViewRect.Maximum.Y - point.Y * ( ViewRect.Maximum.Y - ViewRect.Minimum.Y );
			return new Ray( new Vec3( x, y, 10000 ), new Vec3( 0, 0, -20000 ) );
		}
	}

	public class RendererWorld
	{
		static readonly RendererWorld instance = new RendererWorld();

		public static RendererWorld Instance { get { return instance; } }

		public Camera DefaultCamera { get; } = new Camera();
	}

	public class GuiRenderer
	{
		public struct Text
		{
			public string String;
			public Vec2 Position;
			public HorizontalAlign HorizontalAlign;
			public VerticalAlign VerticalAlign;
			public ColorValue Color;
		}

		/// <summary>Viewport width divided by height.</summary>
		public float AspectRatio { get; set; } = 1;

		public List<Text> Texts { get; } = new List<Text>();

		public void AddText( string text, Vec2 position, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, ColorValue color )
		{
			Texts.Add( new Text { String = text, Position = position, HorizontalAlign = horizontalAlign, VerticalAlign = verticalAlign, Color = color } );
		}

		/// <summary>Screen units measured in viewport heights to 0..1 units on both axes.</summary>
		public Vec2 CorrectAspectRatio( Vec2 value )
		{
			return new Vec2( value.X / AspectRatio, value.Y );
		}
	}
}
