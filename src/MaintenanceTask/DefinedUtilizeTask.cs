/*
 * Reads a task type's scripts, large and small bitmaps, versions and required engine version once,
 * through ReflectionUtils, when the object is built. The setters are private, so these values do
 * not change after construction.
 */
using System;

using System.Drawing;

using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Wizard;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	public class DefinedUtilizeTask
	{
		/// <summary>
		/// Each lookup runs once here; callers read the cached results rather than reflecting
		/// again.
		/// </summary>
		public DefinedUtilizeTask( Type coreClass )
		{
			CoreClass = coreClass;
			Scripts = ReflectionUtils.DefinitionScripts( coreClass );
			LargeBitmap = ReflectionUtils.DefinitionBitmap( coreClass, true );
			SmallBitmap = ReflectionUtils.DefinitionBitmap( coreClass, false );
			Versions = ReflectionUtils.DefinitionVersion( coreClass );
			ReqEngVersion = ReflectionUtils.DefinitionEngineVersion( coreClass );
		}

		public Type CoreClass  { get; private set; }
		public string[] Scripts  { get; private set; }
		public int[] Versions { get; private set; }
		public Bitmap LargeBitmap { get; private set; }
		public Bitmap SmallBitmap { get; private set; }
		public Version ReqEngVersion { get; private set; }
	}
}
