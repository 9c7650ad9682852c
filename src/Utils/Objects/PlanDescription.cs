/*
 * Holds the settings of a maintenance plan (identity, owner, description, and local and remote
 * history limits) as change-notifying properties. Row limits are clamped at zero, and Name, Owner
 * and HistoryServer are kept non-null. OnInitializeComplete derives the three history switches
 * from the stored limits and server name. After that, the switches and limits are set
 * independently, and RemoteHistoryEnabled reads true only while RemoteHistoryServerEnabled is also
 * true.
 */
using System;
using System.ComponentModel;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Core;


namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    /// <summary>
    /// Plan description
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PlanDescription : Element
    {
        #region OnInitializeComplete

        /// <summary>
        /// Overwrites the three switches from the stored values. With the defaults, maxRows 1000
        /// turns history on, while the empty historyServer turns remote history off, and so turns
        /// the remote server switch off too, whatever remoteMaxRows holds.
        /// </summary>
        protected override void OnInitializeComplete()
        {
            historyEnabled = maxRows > 0;
            remoteHistoryEnabled = !string.IsNullOrEmpty(historyServer);
            remoteHistoryServerEnabled = remoteHistoryEnabled && remoteMaxRows > 0;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Compared case-insensitively, so changing only the casing of the ID neither stores nor
        /// notifies. Unlike Name and Owner, null is stored as given.
        /// </summary>
        public string ID
        {
            get
            {
                return id;
            }
            set
            {
                if (string.Compare(id, value, true) != 0)
                {
                    id = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Name and Owner compare case-sensitively, so a casing change does notify, and null
        /// becomes empty first.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                value = value ?? string.Empty;
                if (!name.Equals(value))
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Owner
        {
            get
            {
                return owner;
            }
            set
            {
                value = value ?? string.Empty;
                if (!owner.Equals(value))
                {
                    owner = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Negative values are stored as 0, so -5 becomes 0 and notifies only if maxRows was not
        /// already 0. Changing the limit does not touch HistoryEnabled, which is derived only in
        /// OnInitializeComplete or set directly.
        /// </summary>
        public int MaxRows
        {
            get
            {
                return maxRows;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (maxRows != value)
                {
                    maxRows = value;

                    OnPropertyChanged();
                }
            }
        }

        public string HistoryServer
        {
            get
            {
                return historyServer;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                if (string.Compare(historyServer, value, true) != 0)
                {
                    historyServer = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Clamped the same way as MaxRows, and likewise leaves the remote switches alone.
        /// </summary>
        public int RemoteMaxRows
        {
            get
            {
                return remoteMaxRows;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (remoteMaxRows != value)
                {
                    remoteMaxRows = value;

                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Compared case-insensitively and not null-normalized, so setting null over an empty
        /// description stores null.
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (string.Compare(description, value, true) != 0)
                {
                    description = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts true and can be changed only from inside this assembly.
        /// </summary>
        public bool CreateOldStyle
        {
            get
            {
                return createOldStyle;
            }
            internal set
            {
                if (createOldStyle != value)
                {
                    createOldStyle = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool HistoryEnabled
        {
            get
            {
                return historyEnabled;
            }
            set
            {
                if (historyEnabled != value)
                {
                    historyEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool RemoteHistoryServerEnabled
        {
            get
            {
                return remoteHistoryServerEnabled;
            }
            set
            {
                if (remoteHistoryServerEnabled != value)
                {
                    remoteHistoryServerEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The getter also requires RemoteHistoryServerEnabled, so setting this to true still reads
        /// back false while the server switch is off. The setter changes only its own field.
        /// </summary>
        public bool RemoteHistoryEnabled
        {
            get
            {
                return RemoteHistoryServerEnabled && remoteHistoryEnabled;
            }
            set
            {
                if (remoteHistoryEnabled != value)
                {
                    remoteHistoryEnabled = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion 

        #region Private Members

        /// <summary>
        /// Each new plan gets a fresh GUID in upper case as its ID.
        /// </summary>
        private string id = Guid.NewGuid().ToString().ToUpper();
        private string name = string.Empty;
        private string owner = string.Empty;
        private int maxRows = 1000;
        private string historyServer = string.Empty;
        private int remoteMaxRows = 1000;
        private string description = string.Empty;
        private bool createOldStyle = true;
        private bool historyEnabled;
        private bool remoteHistoryEnabled;
        private bool remoteHistoryServerEnabled;

        #endregion
    }
}
