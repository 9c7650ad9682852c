using System.Xml;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder.Interface
{
	/// <summary>
	/// An element of a package that loads itself from, and saves itself to, its XML node.
	/// </summary>
	internal interface IDtsPersist
	{
		void LoadFromXML(XmlNode node);

		void SaveToXML(XmlNode node);
	}
}
