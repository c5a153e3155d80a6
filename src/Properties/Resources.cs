/*
 * Exposes bitmaps and one string held in the assembly's embedded resource set
 * "MapEditor.Properties.Resources" through static accessors. Each accessor gets its key from
 * TextCodec.DecodeBase64Unicode, asks the shared ResourceManager for that entry using the culture
 * held in Culture, and casts the result. The manager is built on first use and reused after that.
 * Setting Culture before calling an accessor changes which localized entry is looked up.
 */
namespace MapEditor.Properties 
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal class Resources 
	{
		/// <summary>
		/// Stays null until ResourceManager is first read, then caches the manager for every later
		/// lookup.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceMan;
		
		/// <summary>
		/// Null until Culture is set, and ResourceManager lookups with a null culture fall back to
		/// the current UI culture.
		/// </summary>
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		internal Resources() 
		{
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get 
			{
				// The reference check builds the manager only while the field is null. The temp
				// local means the field is assigned only once construction has finished.
				if (object.ReferenceEquals(resourceMan, null)) 
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MapEditor.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture 
		{
			get 
			{
				return resourceCulture;
			}
			set 
			{
				resourceCulture = value;
			}
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceOne() 
		{
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode(""), resourceCulture);
			// A missing entry comes back as null and passes this cast unchanged. An entry that
			// exists but is not a Bitmap throws InvalidCastException here.
			return ((global::System.Drawing.Bitmap)(obj));
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceTwo() 
		{
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode("QwBhAG0AZQByAGEA"), resourceCulture);
			return ((global::System.Drawing.Bitmap)(obj));
		}
		
		internal static string StringResource() 
		{
			// GetString throws InvalidOperationException when the entry exists but is not a
			// string, so this accessor gives back a string or null.
			return ResourceManager.GetString(TextCodec.DecodeBase64Unicode(""), resourceCulture);
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceThree() 
		{
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode("RQB2AGUAbgB0AHMA"), resourceCulture);
			return ((global::System.Drawing.Bitmap)(obj));
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceFour() 
		{
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode("RgBvAGMAdQBzAEMAYQBtAGUAcgBhAFQAbwBPAGIAagBlAGMAdAA="), resourceCulture);
			return ((global::System.Drawing.Bitmap)(obj));
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceFive() 
		{
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode(""), resourceCulture);
			return ((global::System.Drawing.Bitmap)(obj));
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceSix() 
		{
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode("TwBwAGUAbgA="), resourceCulture);
			return ((global::System.Drawing.Bitmap)(obj));
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceSeven() 
		{
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode(""), resourceCulture);
			return ((global::System.Drawing.Bitmap)(obj));
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceEight() 
		{
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode("UgBhAG4AZABvAG0AUgBvAHQAYQB0AGkAbwBuAA=="), resourceCulture);
			return ((global::System.Drawing.Bitmap)(obj));
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceNine() 
		{
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode("UgB1AG4A"), resourceCulture);
			return ((global::System.Drawing.Bitmap)(obj));
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceTen() 
		{
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode("UwBhAHYAZQA="), resourceCulture);
			return ((global::System.Drawing.Bitmap)(obj));
		}
		
		internal static global::System.Drawing.Bitmap BitmapResourceEleven() 
		{
			// As in the other bitmap accessors, each call fetches the object again from the
			// ResourceManager and does not keep it in this class.
			object obj = ResourceManager.GetObject(TextCodec.DecodeBase64Unicode("VQBwAGQAYQB0AGUATwBiAGoAZQBjAHQAcwBBAGwAaQBnAG4AbQBlAG4AdAA="), resourceCulture);
			return ((global::System.Drawing.Bitmap)(obj));
		}
	}
}
