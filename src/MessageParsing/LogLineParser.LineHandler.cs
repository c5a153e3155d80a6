/*
 * Declares a callback type taking a line kind, its text and a value.
 */
namespace MessageParsing
{
	internal partial class LogLineParser
	{
		public delegate void LineHandler( LineKind kind, string text, string value );
	}
}
