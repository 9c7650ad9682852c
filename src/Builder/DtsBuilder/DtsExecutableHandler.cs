/*
 * Serves as the container that owns child executables and precedence constraints. While loading,
 * it indexes each child's inner object in HashExecutable by an identifier, and constraints are
 * loaded after that index is filled.
 */
using System.Collections.Generic;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
	[DtsElementName("Executable")]
	internal class DtsExecutableHandler : DtsContainer
	{
		public IDictionary<string, object> HashExecutable { get; private set; }

		[DtsAttribute(90, "refId", 6)]
		public override string RefId
		{
			get
			{
				return base.RefId;
			}
		}

		[DtsAttribute(2100, "Executable")]
		public DtsExecutables Executables { get; private set; }

		[DtsAttribute(3100, "PrecedenceConstraint")]
		public DtsPrecedenceConstraints PrecedenceConstraints { get; private set; }

		/// <summary>
		/// The map and both collections are created here and owned by this object. Free clears the
		/// map and disposes the collections.
		/// </summary>
		protected DtsExecutableHandler()
		{
			HashExecutable = new Dictionary<string, object>();
			Executables = new DtsExecutables(this);
			PrecedenceConstraints = new DtsPrecedenceConstraints(this);
		}

		#region Free

		protected override void Free()
		{
			base.Free();

			HashExecutable.Clear();
			Executables.Dispose();
			PrecedenceConstraints.Dispose();
		}

		#endregion

		protected override void OnLoadFromXML()
		{
			base.OnLoadFromXML();

			Executables.LoadFromXML();

			// Format 6 and later key children by their RefId path, and earlier formats key them by
			// DTSID. Dictionary.Add throws on a duplicate key.
			var v6 = PackageFormatVersion >= 6;
			foreach (DtsExecutableHandler task in Executables)
				HashExecutable.Add(v6 ? task.RefId : task.ID, task.InnerObject);

			PrecedenceConstraints.LoadFromXML();
		}
	}
}
