/*
 * Keeps a notification setting where Enabled and Action stay in step. Turning Enabled off resets
 * Action to Never, and assigning Action sets Enabled to whether it differs from Never. ToString
 * finds the action's display name in the enum description list. SendNotifyOperation adds an
 * operator name whose assignment also switches Enabled, and it reads the available operator names
 * from a parent subplan when there is one.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.PL.Attributes;

namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
	[Serializable]
	[TypeConverter(typeof(PropertySorter))]
	public class NotifyOperation : ElementMapping
	{
		private bool enabled;
		private CompletionAction action;

		[Bindable(true)]
		[OrderXml]
		[Browsable(false)]
		[DefaultValue(false)]
		[XmlAttribute]
		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				if (enabled != value)
				{
					enabled = value;
					// Disabling forces Action back to Never. Enabling leaves Action as it is, so
					// Enabled can be true while Action is still Never.
					if (enabled == false) action = CompletionAction.Never;
					OnPropertyChanged();
				}
			}
		}

		[Bindable(true)]
		[TypeConverter(typeof(EnumTypeConverter))]
		[OrderXml]
		[DefaultValue(CompletionAction.Never)]
		[DisplayNameRes("Action")]
		public CompletionAction Action
		{
			get
			{
				return action;
			}
			set
			{
				if (action != value)
				{
					action = value;
					// Writes the field directly instead of going through the Enabled setter, so
					// only one change notification is raised.
					enabled = (action != CompletionAction.Never);
					OnPropertyChanged();
				}
			}
		}
		[XmlIgnore]
		[Browsable(false)]
		public IList ActionList
		{
			get { return ReflectionUtils.EnumDescriptionList(typeof (CompletionAction), typeof (DescriptionResAttribute)); }
		}

		public override string ToString()
		{
			string result = string.Empty;

			// A linear scan over the description list; if no entry matches Action, the result
			// stays an empty string.
			foreach (NamedDescription nd in ActionList)
			{
				if (Action == (CompletionAction)nd.Value)
				{
					result = nd.Name;
					break;
				}
			}

			return result;
		}
	}

	[Serializable]
	[TypeConverter(typeof(PropertySorter))]
	public class SendNotifyOperation : NotifyOperation
	{
		[NonSerialized]
		private const string csUnknown = "(unknown)";
		private string sendOperator = string.Empty;

		[TypeConverter(typeof (OperatorTypeConverter))]
		[DefaultValue("")]
		[DisplayNameRes("Operator")]
		[Browsable(true)]
		[Bindable(true)]
		[OrderXml]
		public string Operator
		{
			get
			{
				return sendOperator;
			}
			set
			{
				// Null, empty and the placeholder text in any letter case all become empty, so the
				// placeholder is never stored; for example "(Unknown)" becomes "".
				if (string.IsNullOrEmpty(value) || string.Compare(csUnknown, value, true) == 0)
				{
					value = string.Empty;
				}
				// The trimmed value is compared without regard to case, so " Admin " does not
				// replace a stored "admin" and raises no notification.
				if (string.Compare(sendOperator, value.Trim(), true) != 0)
				{
					sendOperator = value.Trim();
					// Goes through the Enabled setter, so clearing the operator also resets Action
					// to Never, and that setter may raise its own notification first.
					Enabled = !string.IsNullOrEmpty(sendOperator);
					OnPropertyChanged();
				}
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string[] OperatorList
		{
			get
			{
				// A missing parent or one of any other type gives an empty array.
				if (Parent != null && Parent is MaintenanceSubplan.CoreMaintenanceSubplan)
				{
					IList list = ((MaintenanceSubplan.CoreMaintenanceSubplan)Parent).OperatorList;
					string[] names = new string[list.Count];
					for (int i = 0; i < names.Length; i++)
						names[i] = ((NamedDescription)list[i]).Name;
					return names;
				}
				return (new string[0]);
			}
		}

		public override string ToString()
		{
			string result = base.ToString();
			if (Action != CompletionAction.Never)
			{
				result += string.Format(" send to {0}", Operator);
			}
			return result;
		}
	}
}
