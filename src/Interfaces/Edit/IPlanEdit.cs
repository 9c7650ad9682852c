using System;
using System.Collections.Generic;

namespace Quest.MaintenancePlan.Interfaces.Edit
{
    /// <summary>
    /// Whether an opened plan is new or already saved.
    /// </summary>
    public enum EditMode
    {
        Create,
        Edit
    }

    /// <summary>
    /// A plan opened for editing.
    /// </summary>
    public interface IPlanEdit
    {
        Guid ID { get; }
        string Name { get; set; }
        EditMode Mode { get; }
        IMPConnection Connection { get; }
        /// <summary>The plan as listed on the server; null for a saved plan no longer listed.</summary>
        IPlan Plan { get; }
        bool IsChanged();
        /// <summary>Saves the plan and returns it as listed on the server.</summary>
        IPlan Save();
        /// <summary>The plan as a transfer object for the clipboard.</summary>
        object Copy();
    }

    /// <summary>
    /// A package (SQL Server 2005 style) plan opened for editing, with its connections.
    /// </summary>
    public interface IPlanEdit2005
    {
        IMPConnection ServerConnection { get; }
        IList<IMPConnection> ExternalConnections { get; }
    }
}
