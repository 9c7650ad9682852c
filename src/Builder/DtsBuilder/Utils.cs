/*
 * Translates between the DtsBuilder DataType flags and .NET types in both directions, and maps
 * runtime values to DtsTypeCode. The forward table is built once from type names. Before any
 * lookup, FixDateTimeOffset puts SafeDateTimeOffset in the DateTimeOffset slot if that name did
 * not resolve. The reverse table starts empty and is filled from the forward table on the first
 * miss, so both directions share the same entries.
 */
using System;
using System.Collections.Generic;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
	internal static class Utils
	{
		private static readonly object syncRoot = new object();
		/// <summary>
		/// Composite flag value used as the dictionary key of the DateTimeOffset entry; it must
		/// equal the key written in bufferTypes.
		/// </summary>
		private const DataType dateTimeOffset = DataType.DT_BYTES | DataType.DT_I1 | DataType.DT_I2;
		/// <summary>
		/// Set once the DateTimeOffset entry has been checked, so later calls skip the lock.
		/// </summary>
		private static bool fixDateTimeOffset;

		/// <summary>
		/// Type.GetType with throwOnError false returns null for a name it cannot resolve, so an
		/// entry may hold null.
		/// </summary>
		private static readonly Dictionary<DataType, Type> bufferTypes =
			new Dictionary<DataType, Type>
			{
				{ DataType.DT_String, Type.GetType("System.String", false, true) },
				{ DataType.DT_BYTES, Type.GetType("System.Byte[]", false, true) },
				{ DataType.DT_DBTIMESTAMP, Type.GetType("System.DateTime", false, true) },
				{ DataType.DT_BYTES | DataType.DT_I1 | DataType.DT_I2, Type.GetType("System.DateTimeOffset", false, true) },
				{ DataType.DT_BYTES | DataType.DT_I1 | DataType.DT_NULL, Type.GetType("System.TimeSpan", false, true) },
				{ DataType.DT_NUMERIC, Type.GetType("System.Decimal", false, true) },
				{ DataType.DT_GUID, Type.GetType("System.Guid", false, true) },
				{ DataType.DT_I1, Type.GetType("System.SByte", false, true) },
				{ DataType.DT_I2, Type.GetType("System.Int16", false, true) },
				{ DataType.DT_I4, Type.GetType("System.Int32", false, true) },
				{ DataType.DT_I8, Type.GetType("System.Int64", false, true) },
				{ DataType.DT_BOOL, Type.GetType("System.Boolean", false, true) },
				{ DataType.DT_R4, Type.GetType("System.Single", false, true) },
				{ DataType.DT_R8, Type.GetType("System.Double", false, true) },
				{ DataType.DT_UI1, Type.GetType("System.Byte", false, true) },
				{ DataType.DT_UI2, Type.GetType("System.UInt16", false, true) },
				{ DataType.DT_UI4, Type.GetType("System.UInt32", false, true) },
				{ DataType.DT_UI8, Type.GetType("System.UInt64", false, true) }
			};

		private static readonly Dictionary<Type, DataType> DataRecordTypes = new Dictionary<Type, DataType>();

		private static void FixDateTimeOffset()
		{
			if (!fixDateTimeOffset)
			{
				lock (syncRoot)
				{
					// Rechecked under the lock so only one thread patches the entry, and the slot
					// is replaced only when it holds null.
					if (!fixDateTimeOffset && bufferTypes[dateTimeOffset] == null)
					{
						bufferTypes[dateTimeOffset] = typeof (SafeDateTimeOffset);
					}

					fixDateTimeOffset = true;
				}
			}
		}

		public static Type BufferTypeToDataRecordType(DataType type)
		{
			FixDateTimeOffset();
			return bufferTypes[type];
		}

		public static DataType DataRecordTypeToBufferType(Type type)
		{
			DataType value;

			// The lock covers both the lookup and the lazy rebuild of the reverse map.
			lock (DataRecordTypes)
			{
				if (!DataRecordTypes.TryGetValue(type, out value))
				{
					FixDateTimeOffset();
					// Every forward entry is copied in reverse on a miss; a Type still absent
					// afterwards makes the indexer below throw KeyNotFoundException.
					foreach (var pair in bufferTypes)
					{
						DataRecordTypes[pair.Value] = pair.Key;
					}
				}

				return DataRecordTypes[type];
			}
		}

		private static readonly Dictionary<Type, DtsTypeCode> dictionary =
			new Dictionary<Type, DtsTypeCode>
				{
					{typeof (string), DtsTypeCode.String},
					{typeof (object), DtsTypeCode.Object},
					{typeof (bool), DtsTypeCode.Boolean},
					{typeof (char), DtsTypeCode.Char},
					{typeof (sbyte), DtsTypeCode.SByte},
					{typeof (byte), DtsTypeCode.Byte},
					{typeof (short), DtsTypeCode.Int16},
					{typeof (ushort), DtsTypeCode.UInt16},
					{typeof (int), DtsTypeCode.Int32},
					{typeof (uint), DtsTypeCode.UInt32},
					{typeof (long), DtsTypeCode.Int64},
					{typeof (ulong), DtsTypeCode.UInt64},
					{typeof (float), DtsTypeCode.Single},
					{typeof (double), DtsTypeCode.Double},
					{typeof (decimal), DtsTypeCode.Decimal},
					{typeof (DateTime), DtsTypeCode.DateTime}
				};

		public static DtsTypeCode ToCode(object value)
		{
			var code = DtsTypeCode.DBNull;

			// Null gives DBNull, and a value whose exact runtime type is not in the table, such as
			// a Guid, gives (DtsTypeCode)0. GetType is matched exactly, so a derived type does not
			// match its base.
			if (value != null)
				code = dictionary.TryGetValue(value.GetType(), out code) ? code : (DtsTypeCode)0;

			return code;
		}
	}
}
