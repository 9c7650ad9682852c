using System.Xml;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.DtsObject;
using Quest.MaintenancePlan.PL.MaintenanceLink;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Loggining;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder {
	/// <summary>
	/// The SSIS PrecedenceConstraint object. Represents a precedence constraint that specifies the order that tasks are executed.
	/// </summary>
	[DtsElementName("PrecedenceConstraint")]
    [DtsElementContainerName("PrecedenceConstraints")]
    internal class DtsPrecedenceConstraint : DtsNativeObject {
		private const string ID_REF = "IDREF";
		private const string IS_FROM = "IsFrom";

		/// <summary>
		/// The constructor of the precedence constraint.
		/// </summary>
		public DtsPrecedenceConstraint()
			: base() {
			// Each new constraint gets a fresh GUID name; by default it fires on success,
			// evaluating the constraint value only.
			this.Name = DtsCore.NewGuid();
			this.Value = DtsExecResult.Success;
			this.EvalOp = DtsPrecedenceEvalOp.Constraint;
			this.LogicalAnd = true;
			this.Expression = string.Empty;
			this.PrecedenceExecutable = string.Empty;
			this.ConstrainedExecutable = string.Empty;
			return;
		}

		/// <summary>
		/// Appends a connections.
		/// </summary>
		/// <param name="isFrom">True when precedence executable; false when is constrained executable.</param>
		/// <param name="reference">The reference guid id.</param>
		private void AddExecutable(bool isFrom, string reference) {
			XmlNode constraint = this.CreateElement("Executable");
			XmlAttribute attribute = this.ElementNode.OwnerDocument.CreateAttribute(ID_REF);
			constraint.Attributes.Append(attribute);
			attribute.Value = reference;
			attribute = this.CreateAttribute(IS_FROM);
			constraint.Attributes.Append(attribute);
			// The IsFrom flag is written as -1 for the precedence side and 0 for the constrained
			// side, in that order.
			attribute.Value = isFrom ? "-1" : "0";
			this.ElementNode.AppendChild(constraint);
			return;
		}

        /// <summary>
        /// Fired when the instance of this object makes changes.
        /// </summary>
        protected override void OnSaveToXML() {
			base.OnSaveToXML();
			this.AddExecutable(true, this.PrecedenceExecutable);
			this.AddExecutable(false, this.ConstrainedExecutable);
			return;
		}

        /// <summary>
        /// Fired when the instance of this object has been loaded from XML.
        /// </summary>
        protected override void OnLoadFromXML() {
			base.OnLoadFromXML();
            // Before format version 6 the two ends are stored as child Executable elements; from
            // version 6 they come through the From and To attributes.
            if (PackageFormatVersion < 6) {
                XmlNodeList references = this.SelectNodes("Executable");
                if (!ReferenceEquals(references, null) && references.Count == 2) {
                    string fromTask = references[0].Attributes.GetNamedItem(DtsPrecedenceConstraint.ID_REF).Value;
                    string toTask = references[1].Attributes.GetNamedItem(DtsPrecedenceConstraint.ID_REF).Value;
                    // If the first element is marked IsFrom="0", it is the constrained side, so
                    // the two references are swapped.
                    bool isFrom = references[0].Attributes.GetNamedItem(DtsPrecedenceConstraint.IS_FROM, PERSIST_NAMESPACE).Value == "0";

                    if (isFrom) {
                        string tmp = fromTask;
                        fromTask = toTask;
                        toTask = tmp;
                    }

                    this.PrecedenceExecutable = fromTask;
                    this.ConstrainedExecutable = toTask;
                }
            }
			return;
		}

        /// <summary>
        /// Fired when the instance of this object makes changes.
        /// </summary>
        protected override void InitFromInnerObject() {
			base.InitFromInnerObject();
			CorePlanLink coreObject = this.InnerObject as CorePlanLink;
			if (coreObject != null && !this.Lock) {
				this.Expression = coreObject.Expression;
				this.LogicalAnd = coreObject.LogicalAnd;
				this.EvalOp = (DtsPrecedenceEvalOp)coreObject.EvalOp;
				this.Value = (DtsExecResult)coreObject.Value;
				this.PrecedenceExecutable = coreObject.FromTask.ID;
				this.ConstrainedExecutable = coreObject.ToTask.ID;

			}
		    return;
		}

        /// <summary>
        /// Initialize the inner objects' status.
        /// </summary>
        protected override void InitializeInnerObject() {
			// A link can only be rebuilt inside a sequence, since both ends are resolved through
			// the sequence's executable table by ID.
			if (this.Parent is DtsSequence) {
				CorePlanLink coreObject = this.InnerObject as CorePlanLink;
				if (coreObject == null) {
					object task;
					if (!((DtsSequence)this.Parent).HashExecutable.TryGetValue(this.PrecedenceExecutable, out task)) {
						LogManager.Log.Error("InitializeInnerObject: Find PrecedenceExecutable Task.");
						return;
					}
					CoreSQLTask constainer = task as CoreSQLTask;
					if (constainer == null) {
						LogManager.Log.Error("InitializeInnerObject: Task is not CoreSQLTask.");
						return;
					}

					// The link is created from the precedence task. If the constrained task cannot
					// be found, the link just created is deleted again so that no half-built link
					// is left behind.
					coreObject = (CorePlanLink)constainer.MakeNew();
                    if (!((DtsSequence)this.Parent).HashExecutable.TryGetValue(this.ConstrainedExecutable, out task)) {
						coreObject.Delete();
						LogManager.Log.Error("InitializeInnerObject: Find ConstrainedExecutable Task.");
						return;
					}
						
					coreObject.ToTask = (CorePlanTask)task;
					// Kept as the inner object; locked so the new link's values are not copied over
					// the loaded ones.
					this.Lock = true;
					this.InnerObject = coreObject;
					this.Lock = false;
				}
				// The base initialisation runs only after the link exists, then the constraint
				// values are copied onto it.
				base.InitializeInnerObject();
				coreObject.Expression = this.Expression;
				coreObject.LogicalAnd = this.LogicalAnd;
				coreObject.EvalOp = (LinkConstraintType)this.EvalOp;
				coreObject.Value = (CompletionType)this.Value;
			}
			else {
				base.InitializeInnerObject();
			}
		}

        /// <summary>
        /// The ref Id.
        /// </summary>
        [
        DtsAttribute(90, "refId", 6),
        ]
        public override string RefId {
			get {
				return base.RefId;
			}
		}

		/// <summary>
		/// The value that the precedence constraint evaluates.
		/// </summary>
		[
		DtsAttribute(100, "Value"),
		]
		public DtsExecResult Value {
			get;
			set;
		}

		/// <summary>
		/// The operation that the precedence constraint uses to determine whether to run the executable.
		/// </summary>
		[
		DtsAttribute(110, "EvalOp"),
		]
		public DtsPrecedenceEvalOp EvalOp {
			get;
			set;
		}

		/// <summary>
		/// The use of logical AND with the constraint is also enabled,
		/// the run-time engine evaluates both the constraint's expression and the constraint's value.
		/// false will only evaluate the value.
		/// </summary>
		[
		DtsAttribute(120, "LogicalAnd"),
		]
		public bool LogicalAnd {
			get;
			set;
		}

		/// <summary>
		/// The expression for the precedence constraint.
		/// </summary>
		[
		DtsAttribute(130, "Expression"),
		]
		public string Expression {
			get;
			set;
		}

		/// <summary>
		/// The name of the precedence executable, such as a task, in the precedence constraint.
		/// </summary>
		[
		DtsAttribute(140, "From", 6),
		]
		public string PrecedenceExecutable {
			get;
			set;
		}

		/// <summary>
		/// The name of the constrained executable, such as a task, in the precedence constraint.
		/// </summary>
		[
		DtsAttribute(150, "To", 6),
		]
		public string ConstrainedExecutable {
			get;
			set;
		}
	}
}
