using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EditorBase
{
	//Mono keeps no formatting set before the handle exists and draws no underline, so the parts are kept and drawn here
	internal class RichTextBoxEx : RichTextBox
	{
		class Part
		{
			public int Start;
			public int Length;
			public FontStyle Style;
			public string Link;
		}

		readonly List<Part> parts = new List<Part>();

		public override string Text
		{
			get { return base.Text; }
			set
			{
				parts.Clear();
				base.Text = value;
			}
		}

		public void AppendText( string text, FontStyle style, string link )
		{
			Part part = new Part();
			part.Start = TextLength;
			part.Length = text.Length;
			part.Style = style;
			part.Link = link;
			parts.Add( part );
			AppendText( text );
			if( IsHandleCreated )
				Format( part );
		}

		void Format( Part part )
		{
			Select( part.Start, part.Length );
			SelectionFont = new Font( Font, part.Style );
			SelectionColor = part.Link != null ? Color.Blue : ForeColor;
			Select( TextLength, 0 );
		}

		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
			foreach( Part part in parts )
				Format( part );
		}

		protected override void WndProc( ref Message m )
		{
			base.WndProc( ref m );
			if( m.Msg != 0x000F )
				return;
			using( Graphics graphics = CreateGraphics() )
			{
				foreach( Part part in parts )
				{
					if( part.Link == null )
						continue;
					Point start = GetPositionFromCharIndex( part.Start );
					Point end = GetPositionFromCharIndex( part.Start + part.Length );
					if( start.Y == end.Y )
						graphics.DrawLine( Pens.Blue, start.X, start.Y + Font.Height - 1, end.X, start.Y + Font.Height - 1 );
				}
			}
		}

		protected override void OnMouseClick( MouseEventArgs e )
		{
			base.OnMouseClick( e );
			int index = GetCharIndexFromPosition( e.Location );
			foreach( Part part in parts )
			{
				if( part.Link != null && index >= part.Start && index < part.Start + part.Length )
				{
					OnLinkClicked( new LinkClickedEventArgs( part.Link ) );
					return;
				}
			}
		}
	}
}
