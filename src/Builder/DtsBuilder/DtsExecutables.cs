/*
 * Collection of the executables under a DTS container, whose items are created from each node's
 * ExecutableType attribute instead of one fixed type.
 */
using System.Text.RegularExpressions;
using System.Xml;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
    [DtsElementName("Executables")]
    class DtsExecutables : DtsCollection<DtsExecutableHandler>
    {
        /// <summary>
        /// Takes the text before the first comma as the type, or the whole value when there is no
        /// comma: "TypeName, AssemblyName" gives "TypeName".
        /// </summary>
        static readonly Regex executableTypeParser = new Regex(@"(?<type>[^,]+),(?<suffix>.*)$|(?<type>[^,]+$)");

        public DtsExecutables() : this(null)
        {
        }

        public DtsExecutables(DtsCore parent)
            : base(parent)
        {
        }

        /// <summary>
        /// A node without an ExecutableType attribute in the DTS namespace, or whose resolved
        /// object is not a DtsExecutableHandler, gives null, and LoadFromXML skips it.
        /// </summary>
        protected override DtsExecutableHandler GetDtsElement(XmlNode elementNode)
        {
            DtsExecutableHandler dts = null;
            XmlNode exec = elementNode.Attributes.GetNamedItem("ExecutableType", "www.microsoft.com/SqlServer/Dts");
            if (exec != null)
            {
                Match m = executableTypeParser.Match(exec.Value);
                if (m.Success)
                {
                    dts = DtsExecuteElementCreater.Resolve(m.Result("${type}"), Parent) as DtsExecutableHandler;
                }
            }
            return dts;
        }
    }
}
