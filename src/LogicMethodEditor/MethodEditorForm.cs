/*
 * Writes text with embedded links into a rich text box, appending each piece as the parser reports
 * it.
 */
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
				// Plain and comment pieces carry no link. For a link piece the shown text is its
				// value, and the target is the value, a '#' and the text.
				if( kind == LogLineParser.LineKind.Text )
					richTextBox.AppendPart( text, false, null );
				else if( kind == LogLineParser.LineKind.Comment )
					richTextBox.AppendPart( text, true, null );
				else
					richTextBox.AppendPart( value, false, value + '#' + text );
			} );
		}
	}
}
