/*
 * Loads a byte blob once in the static constructor, from an embedded resource whose name is stored
 * in Base64, passing the stream and 97 to VTJ.I. Get returns length-prefixed UTF-16 strings from
 * that blob by offset.
 */
using System;
using System.Reflection;
namespace A
{
    internal class WTJ
    {
        internal static readonly System.Byte[] data;
		static WTJ()
		{
			if (data == null)
			{
				string base64 = "U3BhY2VDbGVhblVwJA==";
				byte[] bytes = Convert.FromBase64String(base64);
				base64 = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				System.IO.Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(base64);
				data = VTJ.I(97L, s);
			}
		}

		internal static string Get(int offset)
		{
			int l;
			// If the top bit of the first byte is clear, that byte is the length. Top bits 10 give
			// a 14-bit length over two bytes, and top bits 11 give a 30-bit length over four
			// bytes. The length counts bytes, so 0x0A yields 5 characters.
			if ((data[offset] & 128) == 0)
			{
				l = data[offset];
				offset++;
			}
			else if ((data[offset] & 64) == 0)
			{
				l = (data[offset] & ~ 128) << 8;
				l |= data[offset + 1];
				offset += 2;
			}
			else
			{
				l = (data[offset] & ~ 192) << 24;
				l |= data[offset + 1] << 16;
				l |= data[offset + 2] << 8;
				l |= data[offset + 3];
				offset += 4;
			}
			if (l < 1)
			{
				return string.Empty;
			}

			string result = System.Text.Encoding.Unicode.GetString(data, offset, l);
			// Interning makes repeated reads of the same text share one string instance.
			return string.Intern(result);
		}
    }
}
