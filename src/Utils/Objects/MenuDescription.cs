/*
 * Describes one menu entry: the name and action go to the base class, and a state and an optional
 * bitmap are kept read-only. The shorter constructors chain to the full one, filling in Enabled
 * and no bitmap.
 */
using System;
using System.Drawing;

using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	[Serializable]
	public class MenuDescription : NamedDescription
	{
		internal MenuDescription()
			: this(string.Empty, null, MenuState.Enabled, null)
		{
		}

		internal MenuDescription(string name, object action)
			: this(name, action, MenuState.Enabled, null)
		{
		}

		internal MenuDescription(string name, object action, MenuState state)
			: this(name, action, state, null)
		{
		}

		readonly MenuState state = MenuState.Enabled;
		internal MenuDescription(string name, object action, MenuState state, Bitmap bmp)
			: base(name, action)
		{
			this.state = state;
			this.bmp = bmp;
		}

		readonly Bitmap bmp;
		public MenuState State { get { return state; } }
		public Bitmap Bmp { get { return bmp; } }
	}
}
