/*
 * Holds one backup job entry as a string-to-string dictionary and turns it into a compact text
 * script. Typed properties read and write fixed keys in that dictionary. When a key is missing,
 * reads fall back to a per-instance table of defaults. List-valued settings are spread over
 * numbered keys such as database0, database1. The database list is cached in m_databases and is
 * only copied into the dictionary when GenerateScript runs, so changes made through Databases
 * reach the output only through that call. GenerateScript then passes the whole dictionary to
 * SerializeHelper.Serialize.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Quest.Shared.Log.WinLog;
using System.Diagnostics;
using System.Collections.Generic;

namespace Quest.MaintenancePlan.PL.Utils.BackupInfo
{
	#region BaseJobSaverItem

	public class BaseJobSaverItem
	{
		#region Constants and Fields

		/// <summary>
		/// Key names as stored in the dictionary; the database, backup path and compression level
		/// lists append an index to their key (for example backup_path0), so changing a name
		/// changes the serialized layout.
		/// </summary>
		private const string AMOUNT_OF_DATA = "amount_of_data";
		private const string AMOUNT_OF_DATA_IS_PERCENT = "amount_of_data_is_percent";
		private const string BACKUP_PATH = "backup_path";
		private const string COMBINE_STRIPES = "combine_stripes";
		private const string COMPRESSION_LEVEL = "compression_level";
		private const string DATABASE = "database";
		private const string DATABASE_SELECTION_TYPE = "database_selection_type";
		private const string DATABASE_SIZE = "database_size";
		private const string DATABASES_EXCLUDED = "databases_excluded";
		private const string ENCRYPTION = "encryption";
		private const string ENCRYPTION_LEVEL = "encryption_level";
		private const string IS_NATIVE = "isNative";
		private const string LOGSHIPPING_EXCLUDED = "logshipping_excluded";
		private const string OFFLINE_EXCLUDED = "offline_excluded";
		private const string SERVER = "server";
		private const string STRIPING = "striping";

		/// <summary>
		/// Backing store for every property: either created lazily by the Dictionary property or
		/// the very dictionary object handed to the constructor, in which case all writes land in
		/// the caller's object.
		/// </summary>
		private Dictionary<string, string> m_dictionary;
		/// <summary>
		/// Built on first use by DefaultValues and consulted only by GetValue.
		/// </summary>
		private Dictionary<string, string> m_defaultValues;
		/// <summary>
		/// Null means the list has not been loaded yet; GetDatabases then fills it from the
		/// numbered database keys.
		/// </summary>
		protected StringCollection m_databases = null;
		/// <summary>
		/// Optional; when null, GetValue still falls back to defaults but writes no log entry.
		/// </summary>
		IWinLogHelper m_winLogHelper = null;
		#endregion

		#region Constructors

		/// <summary>
		/// Adopts an existing key/value set as is; no keys are checked or defaulted here.
		/// </summary>
		public BaseJobSaverItem( Dictionary<string, string> dictionary )
		{
			m_dictionary = dictionary;
		}

		/// <summary>
		/// Builds an entry from a semicolon-separated database list. "*" selects all databases,
		/// "*user" or "*system" select that group, and seeing both group wildcards gives All; plain
		/// names are kept only while the type is still Specific. Example: "db1;*user;db2" keeps
		/// db1, then *user clears the list and sets User, and db2 is ignored, giving User with no
		/// names.
		/// </summary>
		public BaseJobSaverItem( string itemText )
		{
			string[] databases = CSVHelper.ParseLine( itemText );
			BackupInfoDatabaseSelectionType selType =  BackupInfoDatabaseSelectionType.Specific;
			StringCollection  dbs = new StringCollection();
			foreach ( string database in databases ) {
				string value = database.Trim();
				if ( value.Equals( "*" ) ) {
					// Discards names gathered before the wildcard and stops at once, so later
					// tokens are not read.
					dbs = new StringCollection();
					selType = BackupInfoDatabaseSelectionType.All;
					break;
				}
				if ( value.Equals( "*user" ) ) {
					// Reaching the second group wildcard means both user and system databases are
					// selected, so the result becomes All and parsing ends.
					if ( selType == BackupInfoDatabaseSelectionType.System) {
						selType = BackupInfoDatabaseSelectionType.All;
						break;
					} else {
						dbs = new StringCollection();
						selType = BackupInfoDatabaseSelectionType.User;
					}
				} else if ( value.Equals( "*system" ) ) {
					if ( selType == BackupInfoDatabaseSelectionType.User ) {
						selType = BackupInfoDatabaseSelectionType.All;
						break;
					} else {
						dbs = new StringCollection();
						selType = BackupInfoDatabaseSelectionType.System;
					}
				} else if ( selType == BackupInfoDatabaseSelectionType.Specific ) {
					dbs.Add( value );	
				} else {
					//ignore specific databases
				}
			}
			// Server is not set here, so its getter returns the default "." unless it is assigned
			// later.
			IsNative = false;
			BackupInfoDatabaseSelectionType = selType;
			Databases = dbs;
		}

		public BaseJobSaverItem( bool isNative, string server, BackupInfoDatabaseSelectionType type, StringCollection databases )
		{
			IsNative = isNative;
			Server = server;
			BackupInfoDatabaseSelectionType = type;
			Databases = databases;
		}

		public BaseJobSaverItem()
		{
		}

		#endregion Constructors 

		#region Methods

		// Public Methods

		public virtual string GenerateScript()
		{
			// Must run before serializing: the database list lives only in m_databases until this
			// copies it into database0..databaseN-1 and removes stale higher indices.
			SetDatabases( m_databases );
			return SerializeHelper.Serialize( Dictionary );

		}


		// Protected Methods

		protected static string ToString( bool value )
		{
			// Flags written this way are stored as "1"/"0" and read back by ToBoolean, while the
			// bool.ToString() properties below store "True"/"False", so one key must keep to one
			// of the two formats.
			return value ? "1" : "0";
		}

		protected static string ToString( BackupInfoDatabaseSelectionType value )
		{
			return Convert.ToString( (int) value );
		}

		protected static bool ToBoolean( string value )
		{
			// Parses the text as an integer and treats any nonzero value as true, so "1" and "2"
			// both give true; text that is not a number throws FormatException.
			return Convert.ToBoolean( Convert.ToInt32( value ) );
		}

		protected static BackupInfoDatabaseSelectionType ToDatabaseSelectionType( string value )
		{
			// The integer is cast without a range check, so an unknown number yields an enum value
			// with no named member rather than an error.
			return (BackupInfoDatabaseSelectionType)Convert.ToInt32( value );
		}

		// Private Methods

		private string GetValueIfExist( string key )
		{
			// Unlike GetValue, a missing key gives an empty string with no default and no log
			// entry.
			if (Dictionary.ContainsKey( key )) {
				return Dictionary[key];
			}
			return String.Empty;
		}
		
		private string GetValue( string key )
		{
			// A missing key makes the indexer throw KeyNotFoundException; it is caught, logged as
			// a warning when a log helper is set, and the default table is tried next.
			try {
				return Dictionary[key];
			} catch ( Exception ex ) {
				if (m_winLogHelper != null) {
					m_winLogHelper.WriteEntryToLog( ex.Message + Environment.NewLine  + key, EventLogEntryType.Warning );
				}
			}
			if ( DefaultValues.ContainsKey( key ) ) {
				return DefaultValues[key];
			}
			return String.Empty;
		}

		private void SetValue( string key, string value )
		{
			// Adds or overwrites, so setting a property twice keeps only the last value.
			if ( !Dictionary.ContainsKey( key ) ) {
				Dictionary.Add( key, value );
				return;
			}
			Dictionary[key] = value;
		}

		private static Dictionary<string, string> InitializeDefaultValues()
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// Keys without an entry here, such as amount_of_data_is_percent, make GetValue return
			// an empty string, which the TryParse-based getters turn into false or 0.
			dictionary.Add( IS_NATIVE, ToString( true ) );
			dictionary.Add( DATABASE, String.Empty );
			dictionary.Add( SERVER, "." );
			dictionary.Add( DATABASE_SELECTION_TYPE, ToString( BackupInfoDatabaseSelectionType.All ) );
			dictionary.Add( DATABASES_EXCLUDED, ToString( false ) );
			dictionary.Add( AMOUNT_OF_DATA, "0" );
            dictionary.Add( ENCRYPTION_LEVEL, "None" );
            dictionary.Add( ENCRYPTION, false.ToString() );
            dictionary.Add( STRIPING, false.ToString() );
			dictionary.Add( COMBINE_STRIPES, false.ToString() );
			dictionary.Add( DATABASE_SIZE, "0" );
			dictionary.Add( BACKUP_PATH, String.Empty );
			dictionary.Add( COMPRESSION_LEVEL, String.Empty );
			return dictionary;
		}

        private StringCollection GetDatabases()
		{
			// Loads once, reading database0, database1 and so on until the first missing index, so
			// stored keys database0 and database2 yield only the first name.
			if (m_databases == null) {
				int i = 0;
				m_databases = new StringCollection();
				while (Dictionary.ContainsKey(DATABASE+i)) {
					m_databases.Add( Dictionary[DATABASE+i] );
					++i;
				}
			}

			return m_databases;
		}

		private void SetDatabases( StringCollection collection )
		{
			// A null list leaves the stored database keys untouched.
			if ( collection == null ) {
				return;
			}
			for ( int i = 0; i < collection.Count; ++i ) {
				SetValue( DATABASE + i, collection[i] );
			}
			// Removes leftover keys past the new count. Example: with three names stored, a new
			// list of one writes database0 and removes database1 and database2.
			int count = collection.Count;
			while ( Dictionary.ContainsKey( DATABASE + count ) ) {
				Dictionary.Remove( DATABASE + count );
				count++;
			}
		}

		#endregion Methods 

		#region Properties

		// Public Properties

		public bool AmountOfDataIsPercent {
			get {
				bool retVal = false;
				// Expects "True"/"False" text; a missing key reads as empty, TryParse fails and
				// the result stays false.
				bool.TryParse( GetValue( AMOUNT_OF_DATA_IS_PERCENT ), out retVal );
				return retVal;
			}
			set { SetValue( AMOUNT_OF_DATA_IS_PERCENT, value.ToString() ); }
		}

		public int AmountOfData {
			get {
				int retVal = 0;
				// Missing or unparsable text gives 0, because TryParse sets the result to 0 when
				// it fails.
				int.TryParse( GetValue( AMOUNT_OF_DATA ), out retVal );
				return retVal;
			}
			set { SetValue( AMOUNT_OF_DATA, value.ToString() ); }
		}

		public StringCollection BackupPaths {
			get {
				StringCollection paths = new StringCollection();
				// Reading stops at the first missing index, the same rule as for the database
				// list.
				for ( int i = 0; Dictionary.ContainsKey( BACKUP_PATH + i ); i++ ) {
					paths.Add( Dictionary[BACKUP_PATH + i] );
				}

				return paths;
			}

			// Same pattern as SetDatabases but applied at once: writes backup_path0..N-1, then
			// removes stale higher indices; null is ignored.
			set {
				if ( value == null )
					return;
				for ( int i = 0; i < value.Count; i++ ) {
					SetValue( BACKUP_PATH + i, value[i] );
				}

				for ( int i = value.Count; Dictionary.ContainsKey( BACKUP_PATH + i ); i++ ) {
					Dictionary.Remove( BACKUP_PATH + i );
				}
			}
		}

		public StringCollection CompressionLevels {
			get {
				StringCollection compressionLevels = new StringCollection();
				for ( int i = 0; Dictionary.ContainsKey( COMPRESSION_LEVEL + i ); i++ ) {
					compressionLevels.Add( Dictionary[COMPRESSION_LEVEL + i] );
				}

				return compressionLevels;
			}

			set {
				if ( value == null )
					return;
				for ( int i = 0; i < value.Count; i++ ) {
					SetValue( COMPRESSION_LEVEL + i, value[i] );
				}

				for ( int i = value.Count; Dictionary.ContainsKey( COMPRESSION_LEVEL + i ); i++ ) {
					Dictionary.Remove( COMPRESSION_LEVEL + i );
				}
			}
		}

		public bool CombineStripes {
			get {
				bool value = false;
				bool.TryParse( GetValue( COMBINE_STRIPES ), out value );
				return value;
			}
			set { SetValue( COMBINE_STRIPES, value.ToString() ); }
		}

		public long DatabaseSize {
			get {
				long result = 0;
				Int64.TryParse( GetValue( DATABASE_SIZE ), out result );
				return result;
			}
			set { SetValue( DATABASE_SIZE, value.ToString() ); }
		}

		public bool IsStripingEnabled {
			get {
				bool value;
				bool.TryParse( GetValue( STRIPING ), out value );
				return value;
			}
			set { SetValue( STRIPING, value.ToString() ); }
		}

		public bool Encryption {
			get {
				bool value;
				bool.TryParse( GetValue( ENCRYPTION ), out value );
				return value;
			}
			set { SetValue( ENCRYPTION, value.ToString() ); }
		}

		public string EncryptionLevel {
			get {
				return GetValue ( ENCRYPTION_LEVEL );	
			}
			set { SetValue( ENCRYPTION_LEVEL, value ); }
		}

		public StringCollection Databases {
			// Returns the cached collection itself, so editing it in place changes what
			// GenerateScript writes.
			get { return GetDatabases(); }
			// Only replaces the cache; the dictionary keys change when GenerateScript runs.
			set { m_databases = value; }
		}

		public bool DatabasesExcluded {
			get {
				// The exclusion flags use GetValueIfExist, so a missing or empty key reads as
				// false with no default and no log entry.
				string value = GetValueIfExist( DATABASES_EXCLUDED );
				if ( string.IsNullOrEmpty( value ) ) {
					return false;
				}
				return ToBoolean( value );
			}

			set { SetValue( DATABASES_EXCLUDED, ToString( value ) ); }
		}

		public bool DatabasesOfflineExcluded {
			get {
				string value = GetValueIfExist(OFFLINE_EXCLUDED);
				if (string.IsNullOrEmpty(value)){
					return false;
				}
				return ToBoolean( value );
			}

			set { SetValue( OFFLINE_EXCLUDED, ToString( value ) ); }
		}

		public bool DatabasesLogShippingExcluded {
			get {
				string value = GetValueIfExist( LOGSHIPPING_EXCLUDED );
				if ( string.IsNullOrEmpty(value) ) {
					return false;
				}
				return ToBoolean( value );
			}

			set { SetValue( LOGSHIPPING_EXCLUDED, ToString( value ) ); }
		}

		public bool IsNative {
			get {
				// The default "1" applies when the key is missing, so a new item reads as native.
				return ToBoolean( GetValue( IS_NATIVE ) );
			}
			set {
				SetValue( IS_NATIVE, ToString( value ) );
			}
		}

		public string Server {
			get {
				return GetValue( SERVER );
			}
			set {
				SetValue( SERVER, value );
			}
		}

		public BackupInfoDatabaseSelectionType BackupInfoDatabaseSelectionType {
			get {
				// Stored as the enum's integer text; a missing key falls back to the default All.
				return ToDatabaseSelectionType( GetValue( DATABASE_SELECTION_TYPE ) );
			}
			set {
				SetValue( DATABASE_SELECTION_TYPE, ToString( value ) );
			}
		}

		public IWinLogHelper WinLogHelper {
			set { m_winLogHelper = value; }
		}

		// Protected Properties

		protected Dictionary<string, string> Dictionary {
			get {
				// Created on first access, so an item built without arguments can be filled
				// through the setters.
				if ( m_dictionary == null ) {
					m_dictionary = new Dictionary<string, string>();
				}
				return m_dictionary;
			}
			set { m_dictionary = value; }
		}

		protected Dictionary<string, string> DefaultValues {
			get {
				// Each instance builds its own default table on first use.
				if (m_defaultValues == null) {
					m_defaultValues = InitializeDefaultValues();
				}
				return m_defaultValues;
			}
		}

		#endregion Properties 
	}

	#endregion

}
