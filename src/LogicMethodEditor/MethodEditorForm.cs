using System.Drawing;
using EditorBase;
using MessageParsing;

namespace LogicMethodEditor
{
	internal static class MethodEditorForm
	{
		public static void WriteLinkedText( RichTextBoxEx richTextBox, string linkedText )
		{
			LogLineParser.Parse( linkedText, delegate( LogLineParser.LineKind kind, string text, string value )
			{
				if( kind == LogLineParser.LineKind.Text )
					richTextBox.AppendText( text, FontStyle.Regular, null );
				else if( kind == LogLineParser.LineKind.Comment )
					richTextBox.AppendText( text, FontStyle.Bold, null );
				else
					richTextBox.AppendText( value, FontStyle.Underline, value + '#' + text );
			} );
		}
	}
}
