/*
 * Reads and writes semicolon-separated text. ParseLine splits one line into fields with a regular
 * expression, strips the separators and surrounding quotes, and turns doubled quotes back into
 * single ones. FormatCSV does the reverse, quoting any field that holds a quote or a semicolon.
 * Import and Export apply these to files whose first row holds column names, and
 * ConvertFromDictionary/ConvertToDictionary apply them to key;value lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Quest.MaintenancePlan.PL.Utils.BackupInfo
{
	public class CSVHelper
	{
		/// <summary>
		/// Each match is one field: optional quoted runs, then any non-semicolon characters, then a
		/// terminator (a semicolon, \n or \r).
		/// </summary>
		private static readonly Regex csv = new Regex( "(\".*?\")*[^;]*[;\n\r]" );

		public static DataTable Import( string path )
		{
			// Import
			DataTable source = new DataTable();
			FileInfo file = new FileInfo( path );
			StreamReader reader = file.OpenText();
			bool isFirstLine = true;
			string line;
			while ( ( line = reader.ReadLine() ) != null ) {
				string[] fields = CSVHelper.ParseLine( line );
				if (isFirstLine) {
					foreach ( string field in fields ) {
						// The first line becomes the columns, all typed as string; each later line
						// is added as one row of those values.
						DataColumn column = new DataColumn( field, typeof( string ) );
						source.Columns.Add( column );
					}
					isFirstLine = false;
				} else {
					source.Rows.Add( fields );
				}
			}
			reader.Close();
			return source;
		}

		public static void Export( string path, DataTable source )
		{
			FileInfo file = new FileInfo( path );
			StreamWriter writer = file.CreateText();
			// Name columns:
			object[] columnsNames = new object[source.Columns.Count];
			for ( int i = 0; i < source.Columns.Count; i++ ) {
				columnsNames[i] = source.Columns[i].ColumnName;
			}
			string[] columnsValues = FormatCSV( columnsNames );
			for ( int i = 0; i < columnsValues.Length; i++ ) {
				writer.Write( columnsValues[i] );
				if ( i != columnsValues.Length - 1 ) {
					writer.Write( ";" );
				} else {
					writer.Write( writer.NewLine );
				}
			}

			// Rows:
			foreach ( DataRow row in source.Rows ) {
				string[] rowValues = FormatCSV( row.ItemArray );
				for ( int i = 0; i < rowValues.Length; i++ ) {
					writer.Write( rowValues[i] );
					if ( i != rowValues.Length - 1 ) {
						writer.Write( ";" );
					} else {
						writer.Write( writer.NewLine );
					}
				}
			}
			writer.Close();
		}

		public static string ConvertFromDictionary(Dictionary<string, string> source)
		{
			string resultString = string.Empty;
			foreach ( KeyValuePair<string, string> item in source ) {
				object[] stringItems = new object[2];
				stringItems[0] = item.Key;
				stringItems[1] = item.Value;
				string[] values = FormatCSV( stringItems );
				for ( int i = 0; i < values.Length; i++ ) {
					resultString += values[i];
					if ( i != values.Length - 1 ) {
						resultString += ";";
					} else {
						resultString += Environment.NewLine; //description: window new line character '\r\n'
					}					
				}
			}
			return resultString;
		}

		public static Dictionary<string, string> ConvertToDictionary(string source)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string[] separator = new string[]{ Environment.NewLine };
			// Splits on Environment.NewLine, matching what ConvertFromDictionary writes; blank
			// lines, including the one after the final newline, are skipped.
			string[] lines = source.Split(separator, StringSplitOptions.None);
			foreach ( string line in lines ) {
				if (line.Equals(string.Empty)) {
					continue;
				}
				string[] vals = ParseLine( line );
				// Only the first two fields are used, and a repeated key makes Add throw
				// ArgumentException.
				dictionary.Add( vals[0], vals[1] );
			}
			return dictionary;
		}

		public static string[] ParseLine( string text )
		{
			// The appended "\n\r" terminates the last field. Example: "a;b" matches "a;" and then
			// "b\n\r", giving "a" and "b"; an empty string yields one empty field.
			StringBuilder sb = new StringBuilder( text + "\n\r" );
			List<string> words = new List<string>();
			while ( sb.Length > 0 ) {
				Match m = csv.Match( sb.ToString() );
				if ( m.Success ) {
					sb.Remove( 0, m.Length );
					string str = m.Value;
					if ( str[str.Length - 1] == ';' ) {
						str = str.Substring( 0, str.Length - 1 );
					}
					if ( str.Length > 1 &&
						str[str.Length - 1] == '\r' &&
								 str[str.Length - 2] == '\n' ) {
						str = str.Substring( 0, str.Length - 2 );
					}
					if ( str.Length > 0 && str[0] == '"' ) {
						// Drops the first and last characters, the opening and closing quotes.
						str = str.Substring( 1, str.Length - 2 );
					}
					str = str.Replace( "\"\"", "\"" );
					words.Add( str );
				}
			}
			return words.ToArray();
		}

		private static string[] FormatCSV( object[] elements )
		{
			string[] strArray = new string[elements.Length];
			for ( int i = 0; i < elements.Length; i++ ) {
				strArray[i] = RemoveEscape( Convert.ToString( elements[i] ) );
			}
			return strArray;
		}

		private static string RemoveEscape( string inString )
		{
			string outString = inString;
			bool contains = false;
			// Doubles embedded quotes so that ParseLine's replacement restores them; a field
			// holding a quote or semicolon is then wrapped in quotes, so a;"b becomes "a;""b".
			if ( outString.Contains( "\"" ) ) {
				outString = outString.Replace( "\"", "\"\"" );
				contains = true;
			}
			if ( outString.Contains( ";" ) ) {
				contains = true;
			}
			if ( contains ) {
				outString = "\"" + outString + "\"";
			}
			return outString;
		}
	}
}
