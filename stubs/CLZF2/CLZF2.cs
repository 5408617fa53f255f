// Stand-in for the CLZF2 compressor: a lossless Compress/Decompress pair on Deflate. Also opens namespace IG.
using System.IO;
using System.IO.Compression;

namespace IG
{
	public static class CLZF2
	{
		public static byte[] Compress(byte[] data)
		{
			MemoryStream output = new MemoryStream();
			using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal))
				deflate.Write(data, 0, data.Length);
			return output.ToArray();
		}

		public static byte[] Decompress(byte[] data)
		{
			MemoryStream output = new MemoryStream();
			using (DeflateStream inflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
				inflate.CopyTo(output);
			return output.ToArray();
		}
	}
}
