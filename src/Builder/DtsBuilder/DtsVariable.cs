using System;
using System.Xml;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder {
	/// <summary>
	/// The SSIS <see cref="DtsVariable"/> object. Represents a user-defined variable.
	/// </summary>
    [DtsElementName("Variable")]
    internal class DtsVariable : DtsPackageVariableHandler {
        private const string VARIABLE_VALUE = "VariableValue";

		/// <summary>
		/// The constructor of the variable.
		/// </summary>
		public DtsVariable()
			: base() {
			this.Expression = string.Empty;
			// Preset value for IncludeInDebugDump, which is written from format version 3.
			this.IncludeInDebugDump = 2345;
		}

        /// <summary>
        /// Gets the true indicator.
        /// </summary>
        /// <returns>true.</returns>
        protected override int True() {
			// Variables encode true as -1, unlike tasks and sequences.
			return (-1);
		}

		/// <summary>
		/// Fired when the instance of this object makes changes.
		/// </summary>
		protected override void OnSaveToXML() {
			base.OnSaveToXML();
			XmlDocument document = this.ElementNode.OwnerDocument;
			XmlNode value = this.CreateElement(VARIABLE_VALUE);
			object obj = this.Value;
			// Value must not be null here, or GetType throws.
			Type type = obj.GetType();
			if ( type == typeof(bool) ) {
				obj = ((bool)obj) ? this.True() : 0;
			}
			// Strings, fractional numbers and dates are written as they are. Everything else goes
			// through Int64, so a bool becomes -1 or 0.
			object result = (type == typeof(string) || type == typeof(float) || type == typeof(double)
			                 || type == typeof(decimal) || type == typeof(DateTime))
			                	? obj
			                	: Convert.ToInt64(obj);
			value.AppendChild(document.CreateTextNode(result.ToString()));
			this.ElementNode.AppendChild(value);

			XmlAttribute at = this.CreateAttribute(PERSIST_DATATYPE);
			value.Attributes.Append(at);
			// The data type is taken from the original value's type, not from the converted one.
			at.Value = ((int)Utils.DataRecordTypeToBufferType(this.Value.GetType())).ToString();
			return;
		}

        /// <summary>
        /// Fired when the instance of this object has been loaded from XML.
        /// </summary>
        protected override void OnLoadFromXML() {
			base.OnLoadFromXML();
            XmlNode variableValue = this.SelectSingleNode(VARIABLE_VALUE);
            if (!ReferenceEquals(variableValue, null)) {
                string value = variableValue.InnerText;
                DataType type = (DataType)Int32.Parse(variableValue.Attributes.GetNamedItem(PERSIST_DATATYPE, PERSIST_NAMESPACE).Value);

				if ( type == DataType.DT_BOOL ) {
					// Any text other than "0" reads back as true, which covers the saved -1.
					this.Value = (value != "0");
				}
				else {
					this.Value = Convert.ChangeType(value, Utils.BufferTypeToDataRecordType(type));
				}
			}
		}

        /// <summary>
        /// The expression that is assigned to the variable.
        /// </summary>
        [
        DtsAttribute(100, "Expression"),
        ]
        public string Expression {
			get;
			set;
		}


        /// <summary>
        /// Whether evaluate the variable as an expression.
        /// </summary>
        [
        DtsAttribute(110, "EvaluateAsExpression"),
        ]
        public bool EvaluateAsExpression {
			get;
			set;
		}

        /// <summary>
        /// If the variable is read-only.
        /// </summary>
        [
        DtsAttribute(140, "ReadOnly"),
        ]
        public bool ReadOnly {
			get;
			set;
		}

        /// <summary>
        /// Indicates whether an event is raised when the value of the variable changes.
        /// </summary>
        [
        DtsAttribute(150, "RaiseChangedEvent"),
        ]
        public bool RaiseChangedEvent {
			get;
			set;
		}

        /// <summary>
        /// Indicates whether two values are included in the debug dump.
        /// </summary>
        [
        DtsAttribute(160, "IncludeInDebugDump", 3),
        ]
        public int IncludeInDebugDump {
			get;
			set;
		}

        /// <summary>
        /// The value of the variable.
        /// </summary>
        public object Value {
			get;
			set;
		}
    }
}
