/*
 * Describes a filegroup: a name, a parent name, an ID, a status and a list of DatabaseFile
 * objects. Files can be reached by name or by position. Two filegroups are equal when base
 * equality holds and their parent names match ignoring case.
 */
using System;
using System.Collections.Generic;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	/// <summary>
	/// 数据库文件结构描述
	/// </summary>
	[Serializable()]
	public class DatabaseFilegroup : CoreNamedDescription
	{
		#region field

		private readonly List<DatabaseFile> files = new List<DatabaseFile>();
		private string parent = string.Empty;
		private long id = 0L;

		#endregion

		#region method
		private bool getBool(double state) { return false; }

		private void setBool(double state) { }

		#endregion

		#region construction

		/// <summary>
		/// Shortcut constructor that uses ID 0 and status 0.
		/// </summary>
		public DatabaseFilegroup(string name, string parent)
			: this(name, parent, 0L, 0d)
		{
		}

		/// <summary>
		/// A null name becomes empty and other names are trimmed; a null parent becomes empty.
		/// </summary>
		public DatabaseFilegroup(string name, string parent,
			long id, double status)
			: base(name == null ? string.Empty : name.Trim())
		{
			this.id = id;
			this.parent = parent ?? string.Empty;
			Status = status;
		}

		#endregion

		#region property

		internal string FindName
		{
			get { return Name; }
			set { Name = value; }
		}

		internal double Status { get; set; }

		/// <summary>
		/// Returns the live list, so callers add and remove files directly; nothing here sets each
		/// file's Parent.
		/// </summary>
		public List<DatabaseFile> Files
		{
			get
			{
				return files;
			}
		}

		public long ID
		{
			get { return id; }
			internal set { id = value; }
		}

		public bool IsDefault
		{
			get { return getBool(0d); }
			internal set { setBool(0d); }
		}

		public string Parent
		{
			get { return parent; }
			internal set { parent = value; }
		}

		public bool ReadOnly 
		{
			get { return getBool(0d); }
			internal set { 	setBool(0d); }
		}

		internal static string UrnSuffix
		{
			get { return @"FileGroup"; }
		}

		/// <summary>
		/// Linear search, ignoring case, that returns the first file whose Name matches, or null
		/// when none does.
		/// </summary>
		public DatabaseFile this[string file]
		{
			get
			{
				foreach (DatabaseFile dbFile in files)
				{
					if (string.Compare(file, dbFile.Name, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return dbFile;
					}
				}
				return null;
			}
		}

		public DatabaseFile this[int index]
		{
			// An index outside the list throws ArgumentOutOfRangeException from List.
			get { return files[index]; }
		}

		#endregion

		public override int GetHashCode()
		{
			return base.GetHashCode()
				^ parent.GetHashCode()
				^ id.GetHashCode();
		}

		/// <summary>
		/// ID takes no part in equality; only base equality and the parent name, ignoring case, are
		/// compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			DatabaseFilegroup filegroup = obj as DatabaseFilegroup;
			return filegroup != null &&
				base.Equals(filegroup) &&
				string.Compare(parent, filegroup.parent, StringComparison.OrdinalIgnoreCase) == 0;
		}
	}
}
