/*
 * Declares the typed collections that stand for the package's container elements (variables,
 * precedence constraints, connection managers, event handlers and package variables), each bound
 * to its parent DtsCore and tagged with its element name. Only the connections collection changes
 * how its items are built.
 */
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;
using Quest.MaintenancePlan.PL.MaintenancePlan;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
	[DtsElementName("Variables")]
	internal class DtsVariables : DtsCollection<DtsVariable>
	{
		public DtsVariables(DtsCore parent) : base(parent) 
		{ }
	}

	[DtsElementName("PrecedenceConstraints")]
	internal class DtsPrecedenceConstraints : DtsCollection<DtsPrecedenceConstraint>
	{
		public DtsPrecedenceConstraints(DtsCore parent) : base(parent) 
		{}
	}

	[DtsElementName("ConnectionManagers")]
	internal class DtsConnections : DtsCollection<DtsConnection>
	{
		public DtsConnections(DtsCore parent) : base(parent) { }

		protected override DtsConnection GetDtsElement(System.Xml.XmlNode elementNode)
		{
			DtsConnection e = base.GetDtsElement(elementNode);
			// Each loaded connection gets a fresh connection object from the parent plan.
			// Parent.InnerObject must be a CoreMaintenancePlan: any other type makes the cast
			// throw, and null throws on the call.
			e.InnerObject = ((CoreMaintenancePlan)Parent.InnerObject).MakeNewConnection();
			return e;
		}
	}

	[DtsElementName("EventHandlers")]
	internal class DtsEventHandlers : DtsCollection<DtsEvent>
	{
		public DtsEventHandlers(DtsCore parent) : base(parent) 
		{}
	}

	[DtsElementName("PackageVariables")]
	internal class DtsPackageVariables : DtsCollection<DtsPackageVariable>
	{
		public DtsPackageVariables(DtsCore parent) : base(parent)
		{ }
	}
}
