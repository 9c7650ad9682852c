/*
 * Turns a string dictionary into one Base64 string and back. Serialize writes the dictionary as
 * key;value lines through CSVHelper and wraps that text as a length-prefixed string with
 * BinaryWriter. It then gzips the bytes and Base64-encodes them. Deserialize undoes each step in
 * reverse order, so its input must have exactly this layout.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.IO.Compression;

namespace Quest.MaintenancePlan.PL.Utils.BackupInfo
{
	public class SerializeHelper
	{
		private const int BUFFER_SIZE = 4096;

		public static string Serialize( Dictionary<string, string> dictinary )
		{
			string tmp = CSVHelper.ConvertFromDictionary( dictinary );
			byte[] buffer = BufferConvertToBytes( tmp );
			//used memory stream
			MemoryStream copressBuffer = new MemoryStream();
			// leaveOpen is true so the memory stream outlives the gzip stream; Close must come
			// before reading because it writes the final compressed block, without which the
			// output would be incomplete.
			GZipStream compression = new GZipStream( copressBuffer, CompressionMode.Compress, true );
			compression.Write( buffer, 0, buffer.Length );
			compression.Close();
					
			BinaryReader reader = new BinaryReader ( copressBuffer );
			copressBuffer.Position = 0;
			byte[] compressedBuffer = reader.ReadBytes( (int)copressBuffer.Length );
			string outString = ConvertToString( compressedBuffer );
			reader.Close();
			copressBuffer.Close();
			return outString;			
		}

		public static Dictionary<string, string> Deserialize( string source )
		{
			return Deserialize( source, BUFFER_SIZE );
		}

		public static Dictionary<string, string> Deserialize( string source, int bufferSize )
		{
			byte[] compressedBuffer = ConvertToBytes( source );
			MemoryStream copressBuffer = new MemoryStream( compressedBuffer );
			GZipStream compression = new GZipStream( copressBuffer, CompressionMode.Decompress );
			// The whole decompressed stream is read, bufferSize (4096 by default) bytes at a time.
			MemoryStream buffer = new MemoryStream();
			compression.CopyTo( buffer, bufferSize );
			compression.Close();
			copressBuffer.Close();
			copressBuffer = new MemoryStream( buffer.ToArray() );
			BinaryReader reader = new BinaryReader( copressBuffer );
			// ReadString consumes the length prefix that BufferConvertToBytes wrote, so it returns
			// exactly the original text.
			string convertString = reader.ReadString();
			reader.Close();
			copressBuffer.Close();		
			return CSVHelper.ConvertToDictionary( convertString );
		}
		
		//helper functions
		private static byte[] BufferConvertToBytes( string buffer )
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter( stream );
			// BinaryWriter.Write(string) emits a length prefix followed by the UTF-8 bytes, not
			// just the characters.
			writer.Write( buffer );
			BinaryReader reader = new BinaryReader( stream );
			stream.Position = 0;
			byte[] buffer1 = reader.ReadBytes( (int)stream.Length );
			reader.Close(); writer.Close();	stream.Close();
			return buffer1;
		}
		
		private static byte[] ConvertToBytes(string source)
		{
			return Convert.FromBase64String( source );	
		}
		
		private static string ConvertToString( byte[] byteSource )
		{
			return Convert.ToBase64String( byteSource );	
		}
	}
}
