/*
 * Holds a task's database selection: a selection type, four include and exclude name lists,
 * exclusion flags packed into one ExcludeMode value, and the candidate databases kept in a
 * StateDescriptorList. The Advanced flags decide which options a bound editor may show, and
 * several getters also require the Specific selection type. Only the DatabaseSelectionType setter
 * recomputes the selected names from the allowed databases and all four filter lists; the list
 * setters do not. CheckOptions removes flags and lists that no longer apply, and GetValidate
 * reports whether the remaining combination is complete.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.ResManager;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    #region DatabasesSelectedList

    [Serializable]
    public class DatabasesSelectedList : Element
    {
        /// <summary>
        /// The four filter lists are created once and never replaced. Their setters copy into them,
        /// so a reference taken from a getter keeps tracking later assignments.
        /// </summary>
        readonly ArrayList excludeRegex = new ArrayList();
        readonly ArrayList excludeMask = new ArrayList();
        readonly ArrayList includeRegex = new ArrayList();
        readonly ArrayList includeMask = new ArrayList();

        private ExcludeMode excludedMode;
        private bool ordered;
        /// <summary>
        /// Starts as AllDatabases, so a fresh instance is not rejected by the selection checks in
        /// GetValidate before any database is chosen.
        /// </summary>
        private DatabaseSelectionType databaseSelectionType = DatabaseSelectionType.AllDatabases;

        /// <summary>
        /// Pairs each DatabaseDescription with a state flag. SelectedDatabases, AllowedDatabases,
        /// PermissibleDatabases and EditWildcard all work on this one list.
        /// </summary>
        readonly StateDescriptorList stateDescriptor = new StateDescriptorList(typeof(DatabaseDescription));

        /// <summary>
        /// The three availability-group bits, which AgBackupExclude reads and replaces as a group
        /// without touching the other exclusion flags.
        /// </summary>
        private const ExcludeMode AgBackupExcludeMode
            = ExcludeMode.AgUsePrimary | ExcludeMode.AgUseSecondary | ExcludeMode.IgnoreSecondaryReplica;

        #region Constructors

        /// <summary>
        /// With Advanced at None, every property ending in Mode is false, and the Ordered setter
        /// ignores writes until the Ordered advanced flag is set.
        /// </summary>
        public DatabasesSelectedList()
        {
            Advanced = AdvancedMode.None;
            // All is neither SmartDiff nor Native, so AgBackupExcludeList offers all four entries.
            this.AvailabilityGroupMode = AvailabilityGroupMode.All;
        }

        #endregion

        #region Override properties

        /// <summary>
        /// Starts from the base result and ANDs in each rule. A selection type must be chosen, and
        /// the Specific type needs at least one selected name. An active Regex or Masked exclusion
        /// needs a non-empty list, and a matching include type needs its include list. For example,
        /// Specific with nothing selected fails, while AllDatabases with an empty selection passes
        /// because IsListReadOnly is true.
        /// </summary>
        protected override bool GetValidate()
        {
            bool result = base.GetValidate() && DatabaseSelectionType != DatabaseSelectionType.NotSelected;
            result &= IsListReadOnly || this.SelectedDatabases.Count != 0;
            result &= ((ExcludedMode & ExcludeMode.Regex) == 0 || excludeRegex.Count != 0);
            result &= ((ExcludedMode & ExcludeMode.Masked) == 0 || excludeMask.Count != 0);
            result &= DatabaseSelectionType != DatabaseSelectionType.MatchingWildcard || includeMask.Count != 0;
            result &= DatabaseSelectionType != DatabaseSelectionType.MatchingRegex || includeRegex.Count != 0;
            return result;
        }

        #endregion

        #region Public properties

        internal string Server { get; set; }

        internal AdvancedMode Advanced { get; set; }

        internal AvailabilityGroupMode AvailabilityGroupMode { get; set; }

        internal ExcludeMode ExcludedMode
        {
            get
            {
                return excludedMode;
            }
            set
            {
                if (excludedMode != value)
                {
                    excludedMode = value;
                    // Raised only when the combined flag value actually changes.
                    OnPropertyChanged();
                }
            }
        }

        internal ArrayList ExcludeMask
        {
            get
            {
                return excludeMask;
            }
            set
            {
                // Assigning the list's own instance is skipped, because Clear would otherwise
                // empty it before AddRange copied from it. Any other list, even one with the same
                // contents, is copied in and raises a notification. Null just empties the list.
                if (!ReferenceEquals(excludeMask, value))
                {
                    excludeMask.Clear();
                    if (value != null)
                    {
                        excludeMask.AddRange(value);
                    }
                    OnPropertyChanged();
                }
            }
        }

        internal ArrayList ExcludeRegex
        {
            get
            {
                return excludeRegex;
            }
            set
            {
                // Same copy-in rule as ExcludeMask: the same instance is skipped, and null empties
                // the list.
                if (!ReferenceEquals(excludeRegex, value))
                {
                    excludeRegex.Clear();
                    if (value != null)
                    {
                        excludeRegex.AddRange(value);
                    }
                    OnPropertyChanged();
                }
            }
        }

        internal ArrayList IncludeMask
        {
            get
            {
                return includeMask;
            }
            set
            {
                // Same copy-in rule as ExcludeMask. The selection is not recomputed here.
                if (!ReferenceEquals(includeMask, value))
                {
                    includeMask.Clear();
                    if (value != null)
                    {
                        includeMask.AddRange(value);
                    }
                    OnPropertyChanged();
                }
            }
        }

        internal ArrayList IncludeRegex
        {
            get
            {
                return includeRegex;
            }
            set
            {
                // Same copy-in rule as ExcludeMask. The selection is not recomputed here.
                if (!ReferenceEquals(includeRegex, value))
                {
                    includeRegex.Clear();
                    if (value != null)
                    {
                        includeRegex.AddRange(value);
                    }
                    OnPropertyChanged();
                }
            }
        }
        #endregion



        /// <summary>
        /// Quotes each element with ScriptConsts.DoubleQuotedStr and joins the results with
        /// semicolons for the caption properties. Two names give quoted-first;quoted-second, and an
        /// empty collection gives an empty string. The foreach casts each element to string, so a
        /// non-string element throws InvalidCastException.
        /// </summary>
        private static string ArrayToString(ICollection array)
        {
            var output = new StringBuilder();
            foreach (string str in array)
            {
                output.AppendFormat("{0};", ScriptConsts.DoubleQuotedStr(str));
            }
            // Drops the separator after the last element. The check keeps an empty builder from
            // getting a negative length.
            if (output.Length > 0)
            {
                output.Length -= 1;
            }
            return output.ToString();
        }

        #region Helper methods and properties

        private bool GetAdvancedFlag(AdvancedMode flag)
        {
            return ((Advanced & flag) != 0);
        }

        /// <summary>
        /// True if any bit of the flag is set, so a multi-bit flag counts as set when only part of
        /// it is present.
        /// </summary>
        private bool GetExcludeFlag(ExcludeMode flag)
        {
            return ((ExcludedMode & flag) != 0);
        }

        /// <summary>
        /// Writes through the ExcludedMode setter, so a notification fires only on a real change. A
        /// multi-bit flag is set or cleared as a whole.
        /// </summary>
        private void SetExcludeFlag(ExcludeMode flag, bool set)
        {
            if (set)
                ExcludedMode |= flag;
            else
                ExcludedMode &= ~flag;
        }

        #endregion Helper methods and properties


        #region Exclude flags

        [Bindable(true)]
        public bool AllowesOnline { get { return GetExcludeFlag(ExcludeMode.AllowOnline); } set { SetExcludeFlag(ExcludeMode.AllowOnline, value); } }

        /// <summary>
        /// The getter also requires the Specific type, but the setter stores the bit under any
        /// type. A stored bit can therefore read as false until Specific is chosen, and
        /// CheckOptions clears it otherwise.
        /// </summary>
        [Bindable(true)]
        public bool Deleted { get { return GetExcludeFlag(ExcludeMode.Deleted) && IsSpecific(); } set { SetExcludeFlag(ExcludeMode.Deleted, value); } }

        [Bindable(true)]
        public bool Excluded { get { return GetExcludeFlag(ExcludeMode.Excluded) && IsSpecific(); } set { SetExcludeFlag(ExcludeMode.Excluded, value); } }

        [Bindable(true)]
        public bool LogShipping { get { return GetExcludeFlag(ExcludeMode.LogShippingSource); } set { SetExcludeFlag(ExcludeMode.LogShippingSource, value); } }

        [Bindable(true)]
        public bool ReadOnly { get { return GetExcludeFlag(ExcludeMode.ReadOnly); } set { SetExcludeFlag(ExcludeMode.ReadOnly, value); } }

        [Bindable(true)]
        public bool IgnoreReplica { get { return GetExcludeFlag(ExcludeMode.IgnoreSecondaryReplica); } set { SetExcludeFlag(ExcludeMode.IgnoreSecondaryReplica, value); } }

        [Bindable(true)]
        public bool PrimaryAg { get { return GetExcludeFlag(ExcludeMode.AgUsePrimary); } set { SetExcludeFlag(ExcludeMode.AgUsePrimary, value); } }

        [Bindable(true)]
        public bool SecondaryAg { get { return GetExcludeFlag(ExcludeMode.AgUseSecondary); } set { SetExcludeFlag(ExcludeMode.AgUseSecondary, value); } }

        [Bindable(true)]
        public bool Regex { get { return GetExcludeFlag(ExcludeMode.Regex); } set { SetExcludeFlag(ExcludeMode.Regex, value); } }

        /// <summary>
        /// Caption for bound display, built fresh from the exclude patterns on each read.
        /// </summary>
        [Bindable(true)]
        public string RegexCaption { get { return ArrayToString(ExcludeRegex); } }

        [Bindable(true)]
        public bool Mask { get { return GetExcludeFlag(ExcludeMode.Masked); } set { SetExcludeFlag(ExcludeMode.Masked, value); } }

        [Bindable(true)]
        public string MaskCaption { get { return ArrayToString(ExcludeMask); } }

        [Bindable(true)]
        public bool Ordered
        {
            get
            {
                return ordered;
            }
            set
            {
                // Writes are ignored unless the Ordered advanced flag is set. The stored value
                // takes effect on the next assignment to SelectedDatabases.
                if (GetAdvancedFlag(AdvancedMode.Ordered) && ordered != value)
                {
                    ordered = value;
                    OnPropertyChanged();
                }
            }
        }

        [Bindable(true)]
        public string IncludeMaskCaption { get { return ArrayToString(includeMask); } }

        [Bindable(true)]
        public string IncludeRegexCaption { get { return ArrayToString(IncludeRegex); } }

        [Bindable(true)]
        public bool WarnSimpleRecovery { get; set; }

        #endregion Exclude flags


        #region Database Collections

        public ArrayList SelectedDatabases
        {
            get { return stateDescriptor.Names; }
            // Hands the names to the descriptor list together with the current Ordered value, so
            // Ordered must already be set when names are assigned.
            set { stateDescriptor.SetNamesList(value, ordered); }
        }

        public ArrayList AllowedDatabases
        {
            get { return stateDescriptor.Objects; }
            // Rebuilds the descriptor list from scratch: offline databases are marked
            // AutoSelectable and all others get no flag. A null value makes the foreach throw, and
            // a non-DatabaseDescription element throws InvalidCastException.
            set
            {
                stateDescriptor.Clear();
                foreach (DatabaseDescription database in value)
                {
                    stateDescriptor.Add(database, database.IsStateOffLine ? DescriptorFlag.AutoSelectable : DescriptorFlag.None);
                }
            }
        }

        public StateDescriptorList PermissibleDatabases { get { return stateDescriptor; } }

        [NonSerialized]
        [NotPersistent]
        private static readonly NamedDescription[] agBackupExcludeList =
        {
            new NamedDescription(ResMng.GetString("AgBackUpPreferred"),ExcludeMode.None),
            new NamedDescription(ResMng.GetString("AgOnlyBackupThePrimary"),ExcludeMode.AgUseSecondary | ExcludeMode.IgnoreSecondaryReplica),
            new NamedDescription(ResMng.GetString("AgBackupAll"),ExcludeMode.IgnoreSecondaryReplica),
            new NamedDescription(ResMng.GetString("AgBackupNone"),ExcludeMode.AgUsePrimary | ExcludeMode.AgUseSecondary | ExcludeMode.IgnoreSecondaryReplica)
        };

        [Bindable(true)]
        public NamedDescription[] AgBackupExcludeList
        {
            get
            {
                // SmartDiff offers entries 1 and 3, Native offers entries 0 and 2, and any other
                // mode gets the whole shared array. The two subsets are built as new arrays on
                // each read.
                switch (AvailabilityGroupMode)
                {
                    case AvailabilityGroupMode.SmartDiff:
                        return new[] { agBackupExcludeList[1], agBackupExcludeList[3] };
                    case AvailabilityGroupMode.Native:
                        return new[] { agBackupExcludeList[0], agBackupExcludeList[2] };
                    default:
                        return agBackupExcludeList;
                }
            }
        }

        [Bindable(true)]
        public ExcludeMode AgBackupExclude
        {
            get
            {
                // Masks out every bit except the three AG bits, so the value matches one of the
                // agBackupExcludeList entries when a listed combination is set.
                return ExcludedMode & AgBackupExcludeMode;
            }

            // Clears the three AG bits, then ORs in the whole value, so any non-AG bits in value
            // are also turned on. Example: starting from ReadOnly|AgUsePrimary and assigning
            // AgUseSecondary|IgnoreSecondaryReplica leaves
            // ReadOnly|AgUseSecondary|IgnoreSecondaryReplica. The two writes can raise two
            // notifications.
            set
            {
                SetExcludeFlag(AgBackupExcludeMode, false);
                ExcludedMode |= value;
            }
        }


        [NonSerialized]
        [NotPersistent]
        private static readonly NamedDescription[] valueSelectionType =
		{
			new NamedDescription(ResMng.GetString("AlldatabasesShot"),	DatabaseSelectionType.AllDatabases),
			new NamedDescription(ResMng.GetString("SystemdatabasesLong"),	DatabaseSelectionType.SystemDatabases),
			new NamedDescription(ResMng.GetString("AlluserdatabasesLong"), 	DatabaseSelectionType.AllUserDatabases),
			new NamedDescription(ResMng.GetString("MatchingWildcardLong"), 	DatabaseSelectionType.MatchingWildcard),
			new NamedDescription(ResMng.GetString("MatchingRegexLong"),  	DatabaseSelectionType.MatchingRegex),
			new NamedDescription(ResMng.GetString("SpecificdatabasesLong"),	DatabaseSelectionType.Specific)
		};

        private bool applyForAllPlan;

        [Bindable(true)]
        public NamedDescription[] ValueSelectionType
        {
            get
            {
                // The array is static, so these Enabled values are shared by every instance and
                // reflect the Advanced flags of whichever instance read this property last.
                valueSelectionType[3].Enabled = GetAdvancedFlag(AdvancedMode.IncludeWildcard);
                valueSelectionType[4].Enabled = GetAdvancedFlag(AdvancedMode.IncludeRegex);
                return valueSelectionType;
            }
        }

        [Bindable(true)]
        public DatabaseSelectionType DatabaseSelectionType
        {
            get
            {
                return databaseSelectionType;
            }
            set
            {
                // Recomputes the selection for the new type. The current names are copied and
                // passed with the allowed databases and the four filter lists to
                // CorePlanTask.GetDatabaseList, then the copy is assigned back, which reapplies
                // Ordered. The notification fires even when the type is unchanged.
                databaseSelectionType = value;
                // Works on a copy rather than on the descriptor's Names list itself.
                var selected = new ArrayList(SelectedDatabases);
                CorePlanTask.GetDatabaseList(AllowedDatabases, databaseSelectionType,
                    IncludeMask, IncludeRegex, ExcludeMask, ExcludeRegex, selected, true);
                SelectedDatabases = selected;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Removes settings that no longer apply. Flags with empty lists are cleared first, then
        /// lists whose flag is off are emptied, so afterwards each exclusion flag and its list are
        /// both present or both absent. Example: Masked on with no masks turns Masked off, and
        /// Regex off with two patterns empties ExcludeRegex. These list clears bypass the setters,
        /// so they raise no notification.
        /// </summary>
        public void CheckOptions()
        {
            // Deleted and Excluded apply only to a specific list, and both bits are cleared in one
            // write.
            if (DatabaseSelectionType != DatabaseSelectionType.Specific)
                SetExcludeFlag(ExcludeMode.Deleted | ExcludeMode.Excluded, false);
            if (ExcludeMask.Count == 0)
                SetExcludeFlag(ExcludeMode.Masked, false);
            if (ExcludeRegex.Count == 0)
                SetExcludeFlag(ExcludeMode.Regex, false);
            if ((ExcludedMode & ExcludeMode.Masked) == 0)
                ExcludeMask.Clear();
            if ((ExcludedMode & ExcludeMode.Regex) == 0)
                ExcludeRegex.Clear();
            // Include lists survive only under their matching selection type.
            if (DatabaseSelectionType != DatabaseSelectionType.MatchingWildcard)
                IncludeMask.Clear();
            if (DatabaseSelectionType != DatabaseSelectionType.MatchingRegex)
                IncludeRegex.Clear();
        }

        public bool ApplyForAllPlan { get { return applyForAllPlan; } set { applyForAllPlan = value; } }

        public bool IgnoreWarning { get; set; }

        #endregion Database Collections

        #region Sugar properties

        [Bindable(true), Browsable(false)]
        public bool IsRegexMode { get { return GetAdvancedFlag(AdvancedMode.Regex); } }

        /// <summary>
        /// The button is available only when the advanced regex option is allowed and the regex
        /// exclusion is actually on.
        /// </summary>
        [Bindable(true), Browsable(false)]
        public bool IsRegexButtonMode { get { return GetAdvancedFlag(AdvancedMode.Regex) && GetExcludeFlag(ExcludeMode.Regex); } }

        [Bindable(true), Browsable(false)]
        public bool IsMaskMode { get { return GetAdvancedFlag(AdvancedMode.Mask); } }

        [Bindable(true), Browsable(false)]
        public bool IsMaskButtonMode { get { return GetAdvancedFlag(AdvancedMode.Mask) && GetExcludeFlag(ExcludeMode.Masked); } }

        [Bindable(true), Browsable(false)]
        public bool IsLogShippingMode { get { return GetAdvancedFlag(AdvancedMode.LogShippng); } }

        [Bindable(true), Browsable(false)]
        public bool IsSelectedAgExcludeMode { get { return IsIgnoreReplica | IsPrimary | IsSecondary; } }

        /// <summary>
        /// Offered only when the advanced flag allows it and PrimaryAg and SecondaryAg are not both
        /// on.
        /// </summary>
        [Bindable(true), Browsable(false)]
        public bool IsIgnoreReplica { get { return GetAdvancedFlag(AdvancedMode.IgnoreSecondaryReplica) && (!PrimaryAg || !SecondaryAg); } }

        [Bindable(true), Browsable(false)]
        public bool IsPrimary { get { return GetAdvancedFlag(AdvancedMode.Primary); } }

        [Bindable(true), Browsable(false)]
        public bool IsSecondary { get { return GetAdvancedFlag(AdvancedMode.Secondary); } }

        [Bindable(true), Browsable(false)]
        public bool IsReadOnly { get { return GetAdvancedFlag(AdvancedMode.ReadOnly); } }

        [Bindable(true), Browsable(false)]
        public bool IsAllowesOnlineMode { get { return GetAdvancedFlag(AdvancedMode.AllowesOnline); } }

        [Bindable(true), Browsable(false)]
        public bool IsDeletedMode { get { return GetAdvancedFlag(AdvancedMode.Deleted) && IsSpecific(); } }

        [Bindable(true), Browsable(false)]
        public bool IsExcludedMode { get { return GetAdvancedFlag(AdvancedMode.Excluded) && IsSpecific(); } }

        [Bindable(true), Browsable(false)]
        public bool IsOrderedMode { get { return GetAdvancedFlag(AdvancedMode.Ordered) && IsSpecific(); } }

        [Bindable(true), Browsable(false)]
        public bool IsIncludeWildcard { get { return GetAdvancedFlag(AdvancedMode.IncludeWildcard) && DatabaseSelectionType == DatabaseSelectionType.MatchingWildcard; } }

        [Bindable(true), Browsable(false)]
        public bool IsIncludeRegex { get { return GetAdvancedFlag(AdvancedMode.IncludeRegex) && DatabaseSelectionType == DatabaseSelectionType.MatchingRegex; } }

        /// <summary>
        /// Only Specific lets the user edit the list directly. GetValidate relies on this to skip
        /// the non-empty check for every other type.
        /// </summary>
        [Bindable(true), Browsable(false)]
        public bool IsListReadOnly { get { return !IsSpecific(); } }

        private bool IsSpecific() { return DatabaseSelectionType == DatabaseSelectionType.Specific; }

        #endregion Sugar properties

        #region Process

        /// <summary>
        /// Opens the wildcard editor for one of the four filter lists, seeded with the server, the
        /// candidate database names and the live list. If EditGUI returns true, the edited array is
        /// written back through the matching setter and true is returned; otherwise false is
        /// returned. The using block disposes the editor.
        /// </summary>
        public bool EditWildcard(WildcardSelectedType selectedType)
        {
            using (var wildcard = new Wildcard())
            {
                wildcard.Instance = Server;
                wildcard.SelectedType = selectedType;
                wildcard.List = stateDescriptor.DescriptorNames;

                // A selectedType outside these four cases leaves Array unset and skips the
                // write-back below.
                switch (selectedType)
                {
                    case WildcardSelectedType.ExcludeMask:
                        wildcard.Array = ExcludeMask;
                        break;

                    case WildcardSelectedType.ExcludeRegex:
                        wildcard.Array = ExcludeRegex;
                        break;

                    case WildcardSelectedType.IncludeMask:
                        wildcard.Array = IncludeMask;
                        break;

                    case WildcardSelectedType.IncludeRegex:
                        wildcard.Array = IncludeRegex;
                        break;
                }

                if (wildcard.EditGUI())
                {
                    // Writing back through the setters copies the result into the existing list
                    // and raises a notification, unless the editor returned the very same list
                    // instance.
                    switch (selectedType)
                    {
                        case WildcardSelectedType.ExcludeMask:
                            ExcludeMask = wildcard.Array;
                            break;
                        case WildcardSelectedType.ExcludeRegex:
                            ExcludeRegex = wildcard.Array;
                            break;
                        case WildcardSelectedType.IncludeMask:
                            IncludeMask = wildcard.Array;
                            break;
                        case WildcardSelectedType.IncludeRegex:
                            IncludeRegex = wildcard.Array;
                            break;
                    }
                    return true;
                }
            }
            return false;
        }

        #endregion Process
    }

    #endregion DatabasesSelectedList
}
