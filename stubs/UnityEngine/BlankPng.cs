// Stand-in for the Unity engine: the PNG writer behind Texture2D.EncodeToPNG (a transparent image of a size)
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Encode builds a valid PNG from only a width and height, with every pixel zero RGBA
	/// (transparent), unlike Unity's EncodeToPNG, which writes the texture's own pixels.
	/// </summary>
	internal static class BlankPng
	{
		static readonly uint[] crcTable = MakeTable();

		static uint[] MakeTable()
		{
			var table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}

		internal static byte[] Encode(int width, int height)
		{
			var output = new MemoryStream();
			output.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			var header = new MemoryStream();
			WriteInt(header, width);
			WriteInt(header, height);
			header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5); // 8-bit RGBA
			Chunk(output, "IHDR", header.ToArray());
			var pixels = new MemoryStream();
			using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
			{
				var row = new byte[1 + width * 4];
				for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
			}
			Chunk(output, "IDAT", pixels.ToArray());
			Chunk(output, "IEND", new byte[0]);
			return output.ToArray();
		}

		static void WriteInt(Stream s, int v)
		{
			s.WriteByte((byte)(v >> 24));
			s.WriteByte((byte)(v >> 16));
			s.WriteByte((byte)(v >> 8));
			s.WriteByte((byte)v);
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			WriteInt(s, data.Length);
			byte[] typeBytes = Encoding.ASCII.GetBytes(type);
			s.Write(typeBytes, 0, 4);
			s.Write(data, 0, data.Length);
			uint c = 0xFFFFFFFFu;
			foreach (byte b in typeBytes) c = crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
			foreach (byte b in data) c = crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
			WriteInt(s, (int)(c ^ 0xFFFFFFFFu));
		}
	}
}
