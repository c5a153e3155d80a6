/*
 * Splits a text into a stream of typed pieces passed one by one to a handler callback, in the
 * order they appear. Plain text runs go out as Text. Blocks opened by the characters <!<! are
 * split at two spaces into a name, an argument and a value, then reported as Comment, Header or
 * Footer, or dropped, depending on the name and argument. A malformed block logs a fatal message
 * and ends parsing early. Empty input calls the handler zero times.
 */
using System;
namespace MessageParsing
{
    internal partial class LogLineParser
    {
        public enum LineKind
        {
            Text,
            Comment,
            Header,
            Footer,
        }
        public static void Parse(string text, LogLineParser.LineHandler handler)
        {
            int position = 0;
            while (position < text.Length)
            {
                if (position + 3 < text.Length && text[position] == '<' && text[position + 1] == '!' && text[position + 2] == '<' && text[position + 3] == '!')
                {
                    int end = text.IndexOf(TextCodec.DecodeBase64Unicode("IQA+ACEAPgA="), position);
                    int firstSpace = text.IndexOf(' ', position + 1 + 3);
                    int secondSpace = text.IndexOf(' ', firstSpace + 1);
                    // Because secondSpace always lies past firstSpace, the check secondSpace > end
                    // also rejects a first space beyond the closing marker.
                    if (end == -1 || firstSpace == -1 || secondSpace == -1 || secondSpace > end)
                    {
                        Engine.Log.Fatal(TextCodec.DecodeBase64Unicode("VQBwAGQAYQB0AGUAQwB1AHIAcgBlAG4AdABBAGMAdABpAG8AbgBEAGEAdABhADoAIABJAG4AdgBhAGwAaQBkACAAbABpAG4AawBlAGQAVABlAHgAdAA="));
                        return;
                    }
                    // Example: with the block at position 0, firstSpace 8, secondSpace 13 and end
                    // 20, name is characters 4 to 7, argument 9 to 12 and value 14 to 19.
                    string name = text.Substring(position + 1 + 3, firstSpace - position - 1 - 3);
                    string argument = text.Substring(firstSpace + 1, secondSpace - firstSpace - 1);
                    string value = text.Substring(secondSpace + 1, end - secondSpace - 1);
                    // Together with the increment at the bottom of the loop, scanning resumes at
                    // end + 4.
                    position = end + 3;
                    // For this name, the block is reported as a Comment only when the argument
                    // also matches. Any other argument emits nothing.
                    if (name == TextCodec.DecodeBase64Unicode("ZgBvAG4AdAA="))
                    {
                        if (argument == TextCodec.DecodeBase64Unicode("YgBvAGwAZAA="))
                        {
                            handler(LogLineParser.LineKind.Comment, value, null);
                        }
                    }
                    else if (argument == TextCodec.DecodeBase64Unicode("dgA="))
                    {
                        handler(LogLineParser.LineKind.Header, name, value);
                    }
                    else
                    {
                        handler(LogLineParser.LineKind.Footer, name, value);
                    }
                }
                else
                {
                    // The search starts one character ahead, so a text run always contains at
                    // least its first character.
                    int next = text.IndexOf(TextCodec.DecodeBase64Unicode("PAAhADwAIQA="), position + 1);
                    if (next == -1)
                    {
                        handler(LogLineParser.LineKind.Text, text.Substring(position), null);
                        return;
                    }
                    handler(LogLineParser.LineKind.Text, text.Substring(position, next - position), null);
                    // Setting position one before next lets the shared increment land exactly on
                    // the next block.
                    position = next - 1;
                }
                position++;
            }
        }
    }
}
