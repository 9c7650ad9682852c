using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder.DtsObject {
	/// <summary>
	/// The SSIS <see cref="DtsSequence"/> object. Represents a sequence container.
	/// </summary>
    internal class DtsSequence : DtsExecutable {
		/// <summary>
		/// The constructor of the sequence.
		/// </summary>
		public DtsSequence()
			: base() {
				// New sequence containers start disabled.
				this.Disable = true;
				return;
		}

        /// <summary>
        /// Gets the true indicator.
        /// </summary>
        /// <returns>true.</returns>
        protected override int True() {
			// Sequences and tasks write true as 1, while variables write it as -1.
			return (1);
		}

		/// <summary>
		/// The lock name.
		/// </summary>
		[
		DtsAttribute(100, "LockName", 3),
		]
		public string LockName {
			get;
			set;
		}

        /// <summary>
		/// Overrides the creation name.
		/// </summary>
		[
        DtsAttribute(10130, "CreationName"),
		]
		public override string CreationName {
			get {
				return ("STOCK:SEQUENCE");
            }
            set {
                // Do not save
                return;
            }
        }
    }
}
