/*
 * Holds one SQL Agent job row from msdb's sysjobs_view, with its id, name and description. Checked
 * has no DataField and carries selection state only.
 */
using System;
using System.Linq;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    [Serializable]
    [DataReadQuery(
@"
select job_id as [job_id], name as [name], isnull(description, N'') as [description] 
from msdb.dbo.sysjobs_view
")]
    public class JobDescription : CoreNamedReadDescription
    {
        #region Columns

		private const string csNoDescriptionAvailable = "no description available.";
        
        [DataField(20, "job_id")]
        public Guid Id { get; internal set; }

        public bool Checked { get; set; }

        [DataField(30, "description")]
        public string Description
        {
            get
            {
                return description;
            }
            internal set
            {
                // Null becomes empty and the text is trimmed. A description equal to "no
                // description available." in any letter case, such as "  No description available.
                // ", is stored as an empty string.
                string desc = (value ?? string.Empty).Trim();
                description = desc.ToLower().Equals(csNoDescriptionAvailable) ? string.Empty : desc;
            }
        }


        private string description;


        #endregion

    }
}
