using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder {
    /// <summary>
    /// The SSIS PackageVariables container handler.
    /// </summary>
    internal abstract class DtsPackageVariableHandler : DtsNativeObject {
        /// <summary>
        /// The namespace of the package variable.
        /// </summary>
        [DtsAttribute(120, "Namespace")]
        public string Namespace {
            // Shared by package variables and ordinary variables, so both write a Namespace
            // attribute.
            get;
            set;
        }
    }

	/// <summary>
	/// The SSIS PackageVariable object. Represents package variable.
	/// </summary>
	[DtsElementName("PackageVariable")]
    internal class DtsPackageVariable : DtsPackageVariableHandler {
		/// <summary>
		/// The constructor of the package variable.
		/// </summary>
		public DtsPackageVariable()
			: base() {
		    return;
		}

	    /// <summary>
		/// The package variable's value.
		/// </summary>
		[DtsAttribute(10, "PackageVariableValue", DataType.FieldDataVariant)]
		public object PackageVariableValue {
			// Written as a variant field type, so the type stored in the XML follows the runtime
			// type of the value.
			get;
			set;
		}
	}
}
