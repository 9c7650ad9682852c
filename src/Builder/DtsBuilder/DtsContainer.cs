/*
 * Adds the execution, error, transaction and logging settings shared by container-like DTS
 * objects. Each property carries a DtsAttribute with an order number and an XML name, and DtsCore
 * reads and writes these properties by reflection. The constructor sets the defaults and creates
 * the two owned children, Variables and LoggingOptions. Loading, saving and freeing each handle
 * this object's own properties first, through the base class, and then the children.
 */
using System.Data;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
	internal abstract class DtsContainer : DtsNativeObject
	{
		#region Public Properties

		[DtsAttribute(1100, "ForceExecValue")]
		public bool ForceExecutionValue { get; set; }

		/// <summary>
		/// The data type is given explicitly here, so the saved Property element carries the DT_I4
		/// code.
		/// </summary>
		[DtsAttribute(1110, "ExecValue", DataType.DT_I4)]
		public int ForcedExecutionValue { get; set; }

		[DtsAttribute(1120, "ForceExecutionResult")]
		public DtsForcedExecResult ForceExecutionResult { get; set; }
		
		[DtsAttribute(1130, "Disabled")]
		public bool Disable { get; set; }
		
		[DtsAttribute(1140, "FailPackageOnFailure")]
		public bool FailPackageOnFailure { get; set; }

		[DtsAttribute(1150, "FailParentOnFailure")]
		public bool FailParentOnFailure { get; set; }
		
		[DtsAttribute(1160, "MaxErrorCount")]
		public int MaximumErrorCount { get; set; }
		
		[DtsAttribute( 1170, "ISOLevel")]
		public IsolationLevel IsolationLevel { get; set; }
		
		[DtsAttribute(1180, "LocaleID")]
		public int LocaleID { get; set; }
		
		[DtsAttribute(1190, "TransactionOption")]
		public DtsTransactionOption TransactionOption { get; set; }

		[DtsAttribute(1200, "DelayValidation")]
		public bool DelayValidation { get; set; }

		[DtsAttribute(1210, "Variable")]
		public DtsVariables Variables { get; private set; }

		/// <summary>
		/// LoggingOptions is created by Make, so its Parent is this container and it inherits the
		/// namespace manager and the format version.
		/// </summary>
		[DtsAttribute(1220, "LoggingOptions")]
		public DtsLoggingOptions LoggingOptions { get; private set; }

        #endregion
        #region Constructor

        /// <summary>
        /// These defaults (MaximumErrorCount 1, LocaleID -1, Serializable isolation) stay in effect
        /// for any property that the loaded XML does not supply.
        /// </summary>
        public DtsContainer()
		{
			ForceExecutionResult = DtsForcedExecResult.None;
			ForcedExecutionValue = 0;
			MaximumErrorCount = 1;
			IsolationLevel = IsolationLevel.Serializable;
			LocaleID = -1;
			TransactionOption = DtsTransactionOption.Supported;

			Variables = new DtsVariables(this);
			LoggingOptions = Make<DtsLoggingOptions>();
		}
		#endregion

		#region Save - Load
		/// <summary>
		/// The base reads this object's own properties first. Variables then loads from the bound
		/// node, and LoggingOptions from its DTS:LoggingOptions child. If that child is missing the
		/// node is null, and LoggingOptions loads nothing.
		/// </summary>
		protected override void OnLoadFromXML()
		{
			base.OnLoadFromXML();
			Variables.LoadFromXML();
			LoggingOptions.LoadFromXML(SelectSingleNode("LoggingOptions"));
		}
		#endregion

		#region Free
		/// <summary>
		/// Base cleanup runs first, then the owned children are disposed.
		/// </summary>
		protected override void Free()
		{
			base.Free();

			Variables.Dispose();
			LoggingOptions.Dispose();
		}
		#endregion
	}
}
