/*
 * Static text helpers: one flips each character against 255, one decodes Base64 into UTF-16
 * little-endian text.
 */
using System;
using System.Text;

internal class TextCodec
{
	static bool _state;
	static bool _with_FM = false;
	static bool _with_tileedge = false;
	static bool _with_logi = false;

	internal static void SetState(bool v)
	{
	}

	internal static string InvertCharacters(string x)
	{
		string res = "";
		// The byte cast keeps only the low 8 bits, so results stay within 0–255; for example, 'A'
		// (65) becomes char 190.
		for (int i = 0; i < x.Length; i++) res = res + (char)(255 - (byte)x[i]);
		return res;
	}

	internal static string DecodeBase64Unicode(string strEncr)
	{
		// Input that is not valid Base64 throws FormatException.
		Byte[] byteArr = Convert.FromBase64String(strEncr);
		string val = System.Text.Encoding.Unicode.GetString(byteArr, 0, byteArr.Length);
		return val;
	}

	internal static int GetZeroValue()
	{
		return 0;
	}

	internal static object GetEmptyValue()
	{
		return null;
	}

	internal static void ClearState()
	{
	}
}
