/*
 * Keeps backup defaults as strings in a dictionary keyed by trimmed, lower-cased setting names,
 * seeds them in the constructor with fallback values, and parses them on read into typed
 * properties. The Default enum names each setting, and DefaultsNames maps it to a key name that a
 * derived class may override. Derived classes also supply Query. Free empties and drops the
 * dictionary, after which the indexer and the properties can no longer be used.
 */
using System;
using System.Collections.Generic;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Core;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    [Serializable]
    public abstract class LiteSpeedDefaults : Disposable
    {
        /// <summary>
        /// Each member is looked up in DefaultsNames to get the stored key name.
        /// </summary>
        protected enum Default
        {
            Threads,
            Priority,
            CompLevel,
            CryptLevel,
            Affinity,
            MaxTransferSize,
            BufferCount,
            Throttle,
            Filename,
            Comment,
            Init
        }

        public const int DEFAULT_DiskRetryCount = 4;
        public const int DEFAULT_DiskRetryWait = 15;

        private const string DEFAULT_EMPTY_VALUE = "";
        private const string DEFAULT_THREADS_VALUE = "0";
        private const string DEFAULT_PRIORITY_VALUE = "0";
        private const string DEFAULT_COMP_LEVEL_VALUE = "2";
        private const string DEFAULT_CRYPT_LEVEL_VALUE = "6";
        private const string DEFAULT_AFFINITY_VALUE = "0";
        private const string DEFAULT_MAX_TRANSFER_SIZE_VALUE = "1048576";
        private const string DEFAULT_BUFFER_COUNT_VALUE = "20";
        private const string DEFAULT_THROTTLE_VALUE = "100";
        private const string DEFAULT_FILE_NAME_VALUE = "";
        private const string DEFAULT_COMMENT_VALUE = "";
        private const string DEFAULT_INIT_VALUE = "0";

        /// <summary>
        /// The constructor and the indexer both trim and lower-case keys, so lookups ignore case
        /// and surrounding spaces.
        /// </summary>
        protected Dictionary<string, string> defaults;

        internal abstract string Query();

        protected override void Free()
        {
            base.Free();

            // base.Free runs first. Afterwards the dictionary is null, so a later indexer read
            // throws NullReferenceException.
            if (!ReferenceEquals(defaults, null))
            {
                defaults.Clear();
                defaults = null;
            }
        }

        private static readonly Dictionary<Default, string> defaultNames = new Dictionary<Default, string>
		{
			{Default.Threads, "defaultThreads"},
			{Default.Priority, "defaultPriority"},
			{Default.CompLevel, "defaultCompLevel"},
			{Default.CryptLevel, "defaultCryptLevel"},
			{Default.Affinity, "defaultAffinity"},
			{Default.MaxTransferSize, "defaultMaxTransferSize"},
			{Default.BufferCount, "defaultBufferCount"},
			{Default.Throttle, "defaultThrottle"},
			{Default.Filename, "defaultFilename"},
			{Default.Comment, "defaultComment"},
			{Default.Init, "defaultInit"}
		};


        /// <summary>
        /// DefaultsNames is virtual and is called here, so a derived override runs before the
        /// derived constructor body and can rely only on static data or field initializers. Two
        /// Default members that map to the same normalized name would make this initializer throw
        /// ArgumentException.
        /// </summary>
        protected LiteSpeedDefaults()
        {
            defaults = new Dictionary<string, string>
			{ 
				{DefaultsNames[Default.Threads].Trim().ToLowerInvariant(), DEFAULT_THREADS_VALUE},
				{DefaultsNames[Default.Priority].Trim().ToLowerInvariant(), DEFAULT_PRIORITY_VALUE},
				{DefaultsNames[Default.CompLevel].Trim().ToLowerInvariant(), DEFAULT_COMP_LEVEL_VALUE},
				{DefaultsNames[Default.CryptLevel].Trim().ToLowerInvariant(), DEFAULT_CRYPT_LEVEL_VALUE},
				{DefaultsNames[Default.Affinity].Trim().ToLowerInvariant(), DEFAULT_AFFINITY_VALUE},
				{DefaultsNames[Default.MaxTransferSize].Trim().ToLowerInvariant(), DEFAULT_MAX_TRANSFER_SIZE_VALUE},
				{DefaultsNames[Default.BufferCount].Trim().ToLowerInvariant(), DEFAULT_BUFFER_COUNT_VALUE},
				{DefaultsNames[Default.Throttle].Trim().ToLowerInvariant(), DEFAULT_THROTTLE_VALUE},
				{DefaultsNames[Default.Filename].Trim().ToLowerInvariant(), DEFAULT_FILE_NAME_VALUE},
				{DefaultsNames[Default.Comment].Trim().ToLowerInvariant(), DEFAULT_COMMENT_VALUE},
				{DefaultsNames[Default.Init].Trim().ToLowerInvariant(), DEFAULT_INIT_VALUE}
			};
        }

        protected virtual Dictionary<Default, string> DefaultsNames { get { return defaultNames; } }

        /// <summary>
        /// A null key is treated as empty, a missing key reads as an empty string, and a null value
        /// is stored as empty, so values written here are never null.
        /// </summary>
        internal string this[string key]
        {
            get
            {
                string name = (key ?? string.Empty).Trim().ToLowerInvariant();
                return defaults.ContainsKey(name) ? defaults[name] : string.Empty;
            }

            set
            {
                string name = (key ?? string.Empty).Trim().ToLowerInvariant();
                defaults[name] = value ?? string.Empty;
            }
        }

        public void Assign(object to)
        {
            ReflectionUtils.AssignTo(this, to);
        }

        public int Affinity
        {
            get
            {
                // The numeric getters pass the stored string to Convert. An empty or non-numeric
                // value throws FormatException, and one outside the int range throws
                // OverflowException.
                return Convert.ToInt32(this[DefaultsNames[Default.Affinity]]);
            }
        }

        public int BufferCount
        {
            get
            {
                return Convert.ToInt32(this[DefaultsNames[Default.BufferCount]]);
            }
        }

        public int CompressionLevel
        {
            get
            {
                return Convert.ToInt32(this[DefaultsNames[Default.CompLevel]]);
            }
        }

        public EncryptionLevelType EncryptionLevel
        {
            get
            {
                // The number is cast to the enum without a range check, so an unlisted number
                // yields an undefined EncryptionLevelType value.
                return (EncryptionLevelType)Convert.ToInt32(this[DefaultsNames[Default.CryptLevel]]);
            }
        }

        public long MaxTransferSize
        {
            get
            {
                // Read as long, so the stored size may exceed the int range.
                return Convert.ToInt64(this[DefaultsNames[Default.MaxTransferSize]]);
            }
        }

        public PriorityType Priority
        {
            get
            {
                return (PriorityType)Convert.ToInt32(this[DefaultsNames[Default.Priority]]);
            }
        }

        public int BackupThreads
        {
            get
            {
                return Convert.ToInt32(this[DefaultsNames[Default.Threads]]);
            }
        }

        public int Throttle
        {
            get
            {
                return Convert.ToInt32(this[DefaultsNames[Default.Throttle]]);
            }
        }

        public string FileName
        {
            get
            {
                return this[DefaultsNames[Default.Filename]];
            }
        }

        public string Comment
        {
            get
            {
                return this[DefaultsNames[Default.Comment]];
            }
        }

        public FileWriteMode ExistingBackupsAction
        {
            get
            {
                // Accepts either a number or a word. A number is used as is; otherwise the text
                // "false" gives 0, and any other text, including "true" or an empty string, gives
                // 1. Because of the lower-casing, " FALSE " also gives 0, and the seeded "0" gives
                // 0.
                var init = this[DefaultsNames[Default.Init]].Trim().ToLowerInvariant();

                int value;
                if (!int.TryParse(init, out value))
                {
                    value = "false".Equals(init) ? 0 : 1;
                }

                return (FileWriteMode)Convert.ToInt32(value);
            }
        }
    }
}
