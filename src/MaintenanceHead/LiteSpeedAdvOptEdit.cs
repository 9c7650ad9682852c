/*
 * Edits the advanced backup options of one LiteSpeedBackupTask. Before the dialog opens, EditGUI
 * reads each option from the task, where -1 or an empty comment means unset. It substitutes the
 * server's defaults for unset options and records, per option, whether the task had its own value.
 * After a confirmed dialog it writes back the edited value for each option whose change flag reads
 * true, and the unset marker otherwise. Below the version threshold every general option counts as
 * changed. The disk-retry options count as changed only for disk backups on newer versions.
 * Setters clamp values into range and raise change notifications.
 */
using System;
using System.ComponentModel;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.MaintenanceHead {
  [ClassEditGUI ("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.LiteSpeedBackupOptions")]
  public class LiteSpeedAdvOptEdit : Element {
    /// <summary>
    /// The initial 4 and 15 match the values EditGUI uses for the retry options when the task
    /// leaves them unset.
    /// </summary>
    private int diskRetryCount = 4, diskRetryWait = 15;
    private int affinity;
    private int backupThreads;
    private int bufferCount;
    private string comment;
    private int compressionLevel;
    private EncryptionLevelType encryptionLevel;
    private LoggingType logging;
    private long maxTransferSize;
    private int throttle;
    private PriorityType priority;

    /// <summary>
    /// Set through Task before editing and kept out of serialization and persistence.
    /// </summary>
    [NonSerialized]
    [NotPersistent]
    private LiteSpeedBackupTask task;

    /// <summary>
    /// True when the task version is at least ScriptConsts.Version610. It is set only by EditGUI,
    /// so before that call every general *Change getter reads true.
    /// </summary>
    [NonSerialized]
    [NotPersistent]
    private bool useChangeParametrs;

    /// <summary>
    /// Per-option flags telling whether the task held its own value. GetValue sets them, and the
    /// write-back reads them through the *Change properties.
    /// </summary>
    private bool commentChange;
    private bool affinityChange;
    private bool bufferCountChange;
    private bool maxTransferSizeChange;
    private bool throttleChange;
    private bool priorityChange;
    private bool diskRetryCountChange;
    private bool diskRetryWaitChange;
    private bool backupThreadsChange;

    public LiteSpeedBackupTask Task {
      get { return task; }
      set { task = value; }
    }

    /// <summary>
    /// Sets checkField to whether curValue differs from the unset marker, and returns curValue if
    /// so, otherwise defValue. For example, a task Throttle of -1 clears throttleChange and yields
    /// the server default, while a task value of 3 sets the flag and yields 3.
    /// </summary>
    private static T GetValue<T> (ref bool checkField, T check, T curValue, T defValue) {
      checkField = !curValue.Equals (check);
      return checkField ? curValue : defValue;
    }

    public override bool EditGUI (EditModeUI editMode) {
      if (task != null) {
        useChangeParametrs = task.GreaterThanEquals (ScriptConsts.Version610);
        LiteSpeedDefaults lsd = task.TaskConnection.ServerInfo.LiteSpeedDefaults;
        // Loaded values pass through the clamping setters, so an out-of-range task or default
        // value is adjusted before the dialog shows it; a buffer count of 0, for instance, becomes
        // 1.
        Affinity = GetValue (ref affinityChange, -1, task.Affinity, lsd.Affinity);
        BufferCount = GetValue (ref bufferCountChange, -1, task.BufferCount, lsd.BufferCount);
        MaxTransferSize = GetValue (ref maxTransferSizeChange, -1L, task.MaxTransferSize, lsd.MaxTransferSize);
        Throttle = GetValue (ref throttleChange, -1, task.Throttle, lsd.Throttle);
        Priority = GetValue (ref priorityChange, (PriorityType)(-1), task.Priority, lsd.Priority);
        BackupThreads = GetValue (ref backupThreadsChange, -1, task.BackupThreads, lsd.BackupThreads);
        DiskRetryCount = GetValue (ref diskRetryCountChange, -1, task.DiskRetryCount, 4);
        DiskRetryWait = GetValue (ref diskRetryWaitChange, -1, task.DiskRetryWait, 15);
        Comment = GetValue (ref commentChange, string.Empty, task.Comment, lsd.Comment);
      }

      // The base class runs the dialog, and a false result leaves the task untouched.
      bool result = base.EditGUI (editMode);
      // Options whose flag reads false get -1, or an empty comment, restoring the task's unset
      // marker.
      if (result && task != null) {
        task.Affinity = AffinityChange ? Affinity : -1;
        task.BufferCount = BufferCountChange ? BufferCount : -1;
        task.MaxTransferSize = MaxTransferSizeChange ? MaxTransferSize : -1;
        task.Throttle = ThrottleChange ? Throttle : -1;
        task.Priority = PriorityChange ? Priority : (PriorityType)(-1);
        task.BackupThreads = BackupThreadsChange ? BackupThreads : -1;
        task.DiskRetryCount = DiskRetryCountChange ? DiskRetryCount : -1;
        task.DiskRetryWait = DiskRetryWaitChange ? DiskRetryWait : -1;
        task.Comment = CommentChange ? Comment : string.Empty;
      }

      return result;
    }

    /// <summary>
    /// Hands this object to the connection's server defaults through Assign. On newer versions it
    /// then clears the seven general change flags and raises a "Reset" notification, leaving the
    /// disk-retry flags as they were. Nothing happens without a task and connection.
    /// </summary>
    public void ResetToDefaults () {
      if (task != null) {
        CoreConnection conn = task.TaskConnection;
        if (conn != null) {
          conn.ServerInfo.LiteSpeedDefaults.Assign (this);

          if (UseChangeParametrs) {
            AffinityChange = false;
            BufferCountChange = false;
            CommentChange = false;
            MaxTransferSizeChange = false;
            ThrottleChange = false;
            PriorityChange = false;
            BackupThreadsChange = false;

            OnPropertyChanged ("Reset");
          }
        }
      }
    }

    [Bindable (true)]
    [Browsable (false)]
    public int MaxAffinity {
      // Zero without a task, which limits Affinity to at most 1.
      get { return task == null ? 0 : task.MaxAffinity; }
    }

    [Bindable (true)]
    public int Affinity {
      get { return affinity; }
      set {
        if (affinity != value) {
          if (value < 0) value = 0;
          // Values above 1 shifted left by MaxAffinity reset to 0, as do negatives; with
          // MaxAffinity 4 the limit is 16, so 20 becomes 0. The outer test uses the raw value and
          // the inner one the adjusted value, so setting 20 while affinity is already 0 raises no
          // notification.
          if (value > (1 << MaxAffinity)) value = 0;
          if (value != affinity) {
            affinity = value;
            OnPropertyChanged ();
          }
        }
      }
    }

    [Bindable (true)]
    public int BackupThreads {
      get { return backupThreads; }
      set {
        if (value < 0) value = 0;
        if (backupThreads != value) {
          backupThreads = value;
          OnPropertyChanged ();
        }
      }
    }

    [Bindable (true)]
    public int BufferCount {
      get { return bufferCount; }
      set {
        // Clamped into 1 to 255 before the comparison.
        if (value > 255) value = 255;
        if (value < 1) value = 1;
        if (bufferCount != value) {
          bufferCount = value;
          OnPropertyChanged ();
        }
      }
    }

    [Bindable (true)]
    public string Comment {
      get { return comment; }
      set {
        value = value ?? string.Empty;
        // Null is stored as empty, and a case-only change is ignored.
        if (String.Compare (comment, value, true) != 0) {
          comment = value;
          OnPropertyChanged ();
        }
      }
    }

    /// <summary>
    /// Clamped into 0 to 11. EditGUI neither loads nor writes back this option, EncryptionLevel or
    /// Logging.
    /// </summary>
    [Bindable (true)]
    public int CompressionLevel {
      get { return compressionLevel; }
      set {
        if (value > 11) value = 11;
        if (value < 0) value = 0;
        if (compressionLevel != value) {
          compressionLevel = value;
          OnPropertyChanged ();
        }
      }
    }

    [Bindable (true)]
    public EncryptionLevelType EncryptionLevel {
      get { return encryptionLevel; }
      set {
        if (encryptionLevel != value) {
          encryptionLevel = value;
          OnPropertyChanged ();
        }
      }
    }

    [Bindable (true)]
    public LoggingType Logging {
      get { return logging; }
      set {
        if (logging != value) {
          logging = value;
          OnPropertyChanged ();
        }
      }
    }

    [Bindable (true)]
    public long MaxTransferSize {
      get { return maxTransferSize; }
      set {
        // Clamped into 64 KiB to 4 MiB, that is 65,536 to 4,194,304 bytes.
        if (value > 4 * 1024 * 1024) value = 4 * 1024 * 1024;
        if (value < 64 * 1024) value = 64 * 1024;
        if (maxTransferSize != value) {
          maxTransferSize = value;
          OnPropertyChanged ();
        }
      }
    }

    [Bindable (true)]
    public int Throttle {
      get { return throttle; }
      set {
        // Values below 1 become 1.
        if (value < 1) value = 1;
        if (throttle != value) {
          throttle = value;
          OnPropertyChanged ();
        }
      }
    }

    [Bindable (true)]
    public PriorityType Priority {
      get { return priority; }
      set {
        if (priority != value) {
          priority = value;
          OnPropertyChanged ();
        }
      }
    }

    [Bindable (true)]
    public int DiskRetryCount {
      // No range check is applied here, unlike the clamped options.
      get { return diskRetryCount; }
      set {
        if (diskRetryCount != value) {
          diskRetryCount = value;
          OnPropertyChanged ();
        }
      }
    }

    [Bindable (true)]
    public int DiskRetryWait {
      get { return diskRetryWait; }
      set {
        if (diskRetryWait != value) {
          diskRetryWait = value;
          OnPropertyChanged ();
        }
      }
    }

    /// <summary>
    /// Reads true whenever the version is below the threshold, whatever the stored flag, so the
    /// write-back then always sends the edited value. The same holds for the other general *Change
    /// properties.
    /// </summary>
    public bool AffinityChange {
      get { return affinityChange || !useChangeParametrs; }
      set { affinityChange = value; }
    }

    public bool BufferCountChange {
      get { return bufferCountChange || !useChangeParametrs; }
      set { bufferCountChange = value; }
    }

    public bool CommentChange {
      get { return commentChange || !useChangeParametrs; }
      set { commentChange = value; }
    }

    public bool MaxTransferSizeChange {
      get { return maxTransferSizeChange || !useChangeParametrs; }
      set { maxTransferSizeChange = value; }
    }

    public bool ThrottleChange {
      get { return throttleChange || !useChangeParametrs; }
      set { throttleChange = value; }
    }

    public bool PriorityChange {
      get { return priorityChange || !useChangeParametrs; }
      set { priorityChange = value; }
    }

    public bool BackupThreadsChange {
      get { return backupThreadsChange || !useChangeParametrs; }
      set { backupThreadsChange = value; }
    }

    public bool UseChangeParametrs {
      get { return useChangeParametrs; }
    }

    /// <summary>
    /// Reads task, so Task must be set. It is true only for disk backups at or above the version
    /// threshold.
    /// </summary>
    public bool DiskIOFlagCanChange {
      get { return task.IsBackupToDisk && useChangeParametrs; }
    }

    /// <summary>
    /// Unlike the general flags, this reads false on older versions or non-disk backups, so the
    /// write-back then stores -1.
    /// </summary>
    public bool DiskRetryCountChange {
      get { return diskRetryCountChange && DiskIOFlagCanChange; }
      set { diskRetryCountChange = value; }
    }

    public bool DiskRetryWaitChange {
      get { return diskRetryWaitChange && DiskIOFlagCanChange; }
      set { diskRetryWaitChange = value; }
    }
  }
}
