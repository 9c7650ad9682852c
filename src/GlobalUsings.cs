// [OrderXml(..)] is the attribute that ElementMapping reads (a class named OrderXmlAttribute would
// make every [OrderXmlAttribute(..)] ambiguous).
global using OrderXml = Quest.MaintenancePlan.PL.Attributes.OrderXmlAttributeAttribute;
