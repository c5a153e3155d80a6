/*
 * Keeps a list of appended text parts with their start offsets, bold flag and optional link.
 * Colours are applied as parts arrive, or for all parts once the handle is created. After each
 * paint, bold text and link underlines are drawn over the control. A click inside a link part
 * raises LinkClicked with that link.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EditorBase
{
	//Mono's RichTextBox drops colours set before its handle exists, draws no underline and misplaces the text after
	//a bold font, so the parts are coloured once the handle exists and bold text and underlines are drawn over them
	internal class RichTextBoxEx : RichTextBox
	{
		class Part
		{
			public int Start;
			public string Text;
			public bool Bold;
			public string Link;
		}

		readonly List<Part> parts = new List<Part>();

		public override string Text
		{
			get { return base.Text; }
			set
			{
				// The recorded offsets no longer match the new text, so the parts are dropped.
				parts.Clear();
				base.Text = value;
			}
		}

		public void AppendPart( string text, bool bold, string link )
		{
			Part part = new Part();
			// Start is the length before appending, e.g. 12 when 12 characters already exist, so
			// the part covers 12 up to 12 plus its length.
			part.Start = TextLength;
			part.Text = text;
			part.Bold = bold;
			part.Link = link;
			parts.Add( part );
			AppendText( text );
			if( IsHandleCreated )
				SetColor( part );
		}

		void SetColor( Part part )
		{
			Select( part.Start, part.Text.Length );
			SelectionColor = part.Link != null ? Color.Blue : ForeColor;
			// Leaves an empty selection at the end so the appended text is not left selected.
			Select( TextLength, 0 );
		}

		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
			foreach( Part part in parts )
				SetColor( part );
		}

		protected override void WndProc( ref Message m )
		{
			base.WndProc( ref m );
			// Only paint messages (WM_PAINT) get the overdraw, and only after the base control has
			// drawn.
			if( m.Msg != 0x000F )
				return;
			using( Graphics graphics = CreateGraphics() )
			using( Brush brush = new SolidBrush( ForeColor ) )
			{
				foreach( Part part in parts )
				{
					Point start = GetPositionFromCharIndex( part.Start );
					Point end = GetPositionFromCharIndex( part.Start + part.Text.Length );
					if( part.Bold )
						graphics.DrawString( part.Text, Font, brush, start.X + 1, start.Y, StringFormat.GenericTypographic );
					// A link is underlined only when its start and end fall on the same line.
					if( part.Link != null && start.Y == end.Y )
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
				// The end bound is exclusive, so the character just after the part does not count
				// as a click on it.
				if( part.Link != null && index >= part.Start && index < part.Start + part.Text.Length )
				{
					OnLinkClicked( new LinkClickedEventArgs( part.Link ) );
					return;
				}
			}
		}
	}
}
