/*
 * Describes one database file: its logical name, physical file name, size, growth, maximum size,
 * ID, owning filegroup and status. Setters assign only when the value differs, and FileName turns
 * null into empty. Equality combines base equality with a case-insensitive file name comparison.
 */
using System;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	/// <summary>
	/// 数据库文件描述类
	/// </summary>
	[Serializable()]
	public class DatabaseFile : CoreNamedDescription
	{
		#region field

		private string fileName;
		private double growth;
		private int id;
		private DatabaseFilegroup parent;
		private double size;
		private bool isPrimaryFile;
		private double maxSize;

		#endregion

		#region method

		private bool getBool(double state)
		{
			return false;
		}

		internal double Status { get; set; }

		#endregion

		#region construction

		public DatabaseFile(string name)
			: base(name)
		{
		}

		/// <summary>
		/// A null name becomes empty, and other names are trimmed; a null fileName becomes empty.
		/// Neither constructor sets isPrimaryFile, so it starts false.
		/// </summary>
		public DatabaseFile( string name, DatabaseFilegroup parent,
			int id, double maxSize, double size, double growth, 
			double status, string fileName)
			: base(name == null ? string.Empty : name.Trim())
		{
			this.fileName = fileName ?? string.Empty;
			this.growth = growth;
			this.id = id;
			this.parent = parent;
			this.size = size;
			Status = status;
			this.maxSize = maxSize;
		}

		#endregion

		#region property
		public double AvailableSpace
		{
			get { return 0; }
		}

		public string FileName
		{
			get { return fileName; }
			set
			{
				value = value ?? string.Empty;
				// The comparison ignores case, so a file name that differs only in letter case is
				// not stored.
				if (string.Compare(value, fileName, true) != 0)
				{
					fileName = value;
				}
			}
		}

		public double Growth
		{
			get { return growth; }
			set
			{
				if (growth != value)
				{
					growth = value;
				}
			}
		}

		public int ID
		{
			get { return id; }
			internal set { id = value; }
		}

		public bool IsOffline
		{
			get { return getBool(1d); }
		}

		public bool IsPrimaryFile
		{
			get { return isPrimaryFile; }
			set
			{
				if (isPrimaryFile != value)
				{
					isPrimaryFile = value;
				}
			}
		}

		public bool IsReadOnly
		{
			get { return getBool(1d); }
		}

		public bool IsReadOnlyMedia
		{
			get { return getBool(1d); }
		}

		public bool IsSparse
		{
			get { return getBool(1d); }
		}

		public double MaxSize
		{
			get { return maxSize; }
			set
			{
				if (maxSize != value)
				{
					maxSize = value;
				}
			}
		}

		public DatabaseFilegroup Parent
		{
			get { return parent; }
			set
			{
				// Compares references, so assigning an equal but distinct filegroup object still
				// replaces the parent.
				if (!object.ReferenceEquals(value, parent))
				{
					parent = value;
				}
			}
		}

		public double Size
		{
			get { return size; }
			set
			{
				if (value != size)
				{
					size = value;
				}
			}
		}

		internal static string UrnSuffix
		{
			get { return @"File"; }
		}

		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode() ^ fileName.GetHashCode();
		}

		/// <summary>
		/// Two files are equal when base equality holds and their physical file names match
		/// ignoring case.
		/// </summary>
		public override bool Equals(object obj)
		{
			DatabaseFile file = obj as DatabaseFile;
			return file != null &&
				base.Equals(file) &&
				string.Compare(fileName, file.fileName, StringComparison.OrdinalIgnoreCase) == 0;
		}
	}
}
