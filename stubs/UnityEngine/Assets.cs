// Stands in for UnityEngine's assets (Texture, Texture2D, Material, Shader, AudioClip): blank objects that keep the values set on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture : Object
	{
		/// <summary>
		/// A plain field left at 0 unless set; in Unity, width reports the texture's pixel width.
		/// </summary>
		public int width;
	}

	public class Texture2D : Texture
	{
		// A blank texture: one transparent pixel, written as a real PNG file.
		public byte[] EncodeToPNG()
		{
			// Gives the same blank image whatever was drawn, unlike Unity, which encodes the
			// texture's own pixels.
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			// 1 x 1, 8-bit RGBA
			WriteChunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 });
			byte[] row = new byte[] { 0, 0, 0, 0, 0 };
			MemoryStream z = new MemoryStream();
			z.WriteByte(0x78);
			z.WriteByte(0x9C);
			using (DeflateStream deflate = new DeflateStream(z, CompressionMode.Compress, true)) {
				deflate.Write(row, 0, row.Length);
			}
			uint a = 1, b = 0;
			for (int i = 0; i < row.Length; i++) {
				a = (a + row[i]) % 65521;
				b = (b + a) % 65521;
			}
			WriteUInt(z, (b << 16) | a);
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			WriteUInt(s, (uint)data.Length);
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
			Array.Copy(data, 0, body, 4, data.Length);
			s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 0; i < body.Length; i++) {
				crc ^= body[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			WriteUInt(s, crc ^ 0xFFFFFFFF);
		}

		static void WriteUInt(Stream s, uint v)
		{
			s.WriteByte((byte)(v >> 24));
			s.WriteByte((byte)(v >> 16));
			s.WriteByte((byte)(v >> 8));
			s.WriteByte((byte)v);
		}
	}

	public class Material : Object
	{
		public int renderQueue = 2000;
		Dictionary<string, float> floats;

		public void SetFloat(string propertyName, float value)
		{
			if (floats == null) floats = new Dictionary<string, float>();
			floats[propertyName] = value;
		}
	}

	public class Shader : Object
	{
	}

	public class AudioClip : Object
	{
	}
}
