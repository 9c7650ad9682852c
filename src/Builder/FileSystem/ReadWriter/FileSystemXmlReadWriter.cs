/*
 * Stores each maintenance plan as a file in one directory, named after the plan with an .xml
 * extension, reading it back as an XML string and writing a given XML string to it.
 */
using System.IO;
using System.Xml;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;

namespace Quest.MaintenancePlan.PL.Builder.FileSystem.ReadWriter
{
	internal class FileSystemXmlReadWriter : IReadWriter
	{
		public FileSystemXmlReadWriter(DirectoryInfo directory)
		{
			Directory = directory;
		}

		public FileSystemXmlReadWriter(string directory)
			: this(new DirectoryInfo(directory))
		{
			
		}

		public void ReadSubplanDetail(CoreMaintenanceSubplan subplan)
		{
			
		}

		public string Read(CoreMaintenancePlan maintenancePlan)
		{
			var path = Path.Combine(Directory.FullName, maintenancePlan.Name + ".xml");
			var document = new XmlDocument();
			// With no resolver set, loading does not fetch external resources such as DTDs.
			document.XmlResolver = null;
			document.Load(path);
			return document.InnerXml;
		}

		public void Write(CoreMaintenancePlan maintenancePlan, string data)
		{
			var path = Path.Combine(Directory.FullName, maintenancePlan.Name + ".xml");
			using (var reader = new StringReader(data))
			{
				var document = new XmlDocument();
				document.XmlResolver = null;
				// The string is parsed before the file is opened, so malformed XML throws before
				// the existing file is truncated.
				document.Load(reader);

				// Append false overwrites any previous content, and the output is indented with
				// one tab per level.
				using (var streamWriter = new StreamWriter(path, false))
				using (var xmlWriter = new XmlTextWriter(streamWriter))
				{
					xmlWriter.Formatting = Formatting.Indented;
					xmlWriter.IndentChar = '\t';
					xmlWriter.Indentation = 1;
					document.WriteTo(xmlWriter);
					xmlWriter.Flush();
				}
			}
		}

		public DirectoryInfo Directory
		{
			get; private set;
		}
	}
}
