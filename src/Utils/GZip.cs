/*
 * Compresses or decompresses by copying one stream through a GZipStream into the other, in chunks
 * of 4096 bytes.
 */
using System.IO;
using System.IO.Compression;

namespace Quest.MaintenancePlan.PL.Utils
{
	public static class GZip
	{
		private static void CopyTo(Stream input, Stream output)
		{
			byte[] buffer = new byte[4096];
			int read;

			// Read returns 0 only at the end of the stream, which ends the loop.
			while ((read = input.Read(buffer, 0, buffer.Length)) != 0)
			{
				output.Write(buffer, 0, read);
			}
		}

		public static void Compress(Stream source, Stream destination)
		{
			// Disposing the GZipStream writes the gzip trailer and also closes destination,
			// because it is built without leaveOpen.
			using (GZipStream gzStream = new GZipStream(destination, CompressionMode.Compress))
			{
				CopyTo(source, gzStream);
			}
		}

		public static void Decompress(Stream source, Stream destination)
		{
			using (GZipStream gzStream = new GZipStream(source, CompressionMode.Decompress))
			{
				CopyTo(gzStream, destination);
			}
		}
	}
}
