using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using System.Xml;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;

namespace Quest.MaintenancePlan.PL.MaintenanceLink
{
	/// <summary>
	/// Ограничения
	/// </summary>
	[Serializable]
	[Attributes.ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.PropertiesLinkEditUI")]
	[ClassDescriptionRes("ConstraintDesc")]
	public class CorePlanLink : ElementNamed
	{
		public CorePlanLink()
		{
		}

		#region Variables

		[NotPersistent()]
		private Rectangle position = Rectangle.Empty;

		[NotPersistent()]
		private LinkOrientation orientation = LinkOrientation.Vertical;
		/// <summary>
		/// Расположение левой трети ссылки
		/// </summary>
		[NonSerialized()]
		[NotPersistent()] private Rectangle leftSide = Rectangle.Empty;
		/// <summary>
		/// Расположение правой трети ссылки
		/// </summary>
		[NonSerialized()]
		[NotPersistent()] private Rectangle rigthSide = Rectangle.Empty;
		/// <summary>
		/// Расположение средней трети ссылки
		/// </summary>
		[NonSerialized()]
		[NotPersistent()] private Rectangle centerSide = Rectangle.Empty;
		/// <summary>
		/// Расположение фунции на ссылке
		/// </summary>
		[NonSerialized()]
		[NotPersistent()] private Rectangle functionSide = Rectangle.Empty;

		private const int widthSize = 7;
		private const int centerWidthSize = 3;

		private string description = string.Empty;
		
		/// <summary>
		/// Выражение для вычисления
		/// </summary>
		private string expression = string.Empty;

		private string id = string.Empty;
		private string name = string.Empty;

		/// <summary>
		/// Индефикатор куда указывает ссылка
		/// </summary>
		[NonSerialized()]
		[NotPersistent()]
		private CorePlanTask toTask;

		private LinkConstraintType evalOp = LinkConstraintType.Constraint;
		private bool logicalAnd = false;
		private CompletionType value;

		/// <summary>
		/// Показывает, что ссылка уходит на левый блок
		/// </summary>
		public bool ToLeft;

		/// <summary>
		/// Показывает, что ссылка развернута
		/// </summary>
		public bool Swap;
		/// <summary>
		/// Признак выполнения метода изменения позиции
		/// </summary>
		private bool inSide = false;

		#endregion

		#region Methods

		/// <summary>
		/// Copies this link's AND/OR rule onto every link from another task of the same subplan
		/// that targets the same task, so all links into one task share one rule.
		/// </summary>
		private void SetLogicalAnd()
		{
			//LogicalAnd & LogicalOr для зеркальных ссылок должны быть одинаковыми
			CorePlanTask task = FromTask;
			// Links outside a subplan have no siblings to sync; only a CoreMaintenanceSubplan
			// parent is searched.
			CoreMaintenanceSubplan cms = task.Parent as CoreMaintenanceSubplan;
			if (cms != null)
			{
				foreach (CorePlanTask tl in cms.AllowedItems)
				{
					if (!object.ReferenceEquals(tl, task))
					{
						foreach (CorePlanLink l in tl.AllowedItems)
						{
							if (object.ReferenceEquals(l.toTask, toTask))
							{
								l.logicalAnd = logicalAnd;
								l.OnEmptyPropertyChanged();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Reads the rule from the first other link into the same target; returns false (OR) when
		/// there is none.
		/// </summary>
		private bool GetLogicalAnd()
		{
			//LogicalAnd & LogicalOr для зеркальных ссылок должны быть одинаковыми
			CorePlanTask task = FromTask;
			CoreMaintenanceSubplan cms = task.Parent as CoreMaintenanceSubplan;
			if (cms != null)
			{
				foreach (CorePlanTask tl in cms.AllowedItems)
				{
					if (!object.ReferenceEquals(tl, task))
					{
						foreach (CorePlanLink l in tl.AllowedItems)
						{
							if (object.ReferenceEquals(l.toTask, toTask))
							{
								return l.logicalAnd;
							}
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Пользовательская часть проверки
		/// </summary>
		protected override bool GetValidate()
		{
			bool result = base.GetValidate();
			// Any evaluation type other than Constraint requires a non-empty expression for the
			// link to be valid.
			if (result && CanModifyExpression)
				result = !string.IsNullOrEmpty(expression);
			return result;
		}
		/// <summary>
		/// Сохранение параметров в XML
		/// </summary>
		/// <param name="doc">Документ XML для сохранения параметров</param>
		protected override void OnSaveToXML(XmlDocument doc)
		{
			base.OnSaveToXML(doc);
			// Saves the target by task name, so ToTask must be set before saving.
			XmlHelper.AddAttribute(doc, "ToTask", ToTask.TaskName, XMLPrefix, XMLNameSpace);
		}

		protected override void OnChangeParent(Element owner)
		{
			base.OnChangeParent(owner);
			if (owner != null)
			{
				// The owning task's delete and position events also drive this link: deleting
				// either end deletes it, and moving a task re-lays it out.
				owner.OnDelete += new System.EventHandler(DoDelete);
				owner.PropertyChanged += new PropertyChangedEventHandler(DoPropertyChenged);
			}
		}

		private void DoDelete(object sender, EventArgs e)
		{
			// Handlers may be attached to several tasks, so only events from this link's own ends
			// are acted on.
			if (object.ReferenceEquals(sender, FromTask) || object.ReferenceEquals(sender, ToTask))
			{
				Delete();
			}
		}

		private void DoPropertyChenged(object sender, PropertyChangedEventArgs e)
		{
			// Property name matching is case-insensitive and ignored once the link is deleted.
			if (string.Compare(e.PropertyName, "Position", true) == 0 && !IsDeleted)
			{
				OnChengedRef();
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Возвращает или задает описание параметра
		/// </summary>
		[OrderXml(30)]
		public override string Description
		{
			get { return base.Description; }
			set { base.Description = value; }
		}
		/// <summary>
		/// Возвращает или задает выражение, по которому выбирается правило перехода
		/// </summary>
		[OrderXml(40)]
		public string Expression
		{
			get { return expression; }
			set
			{
				// The comparison ignores case, so changing only letter case does not update the
				// expression or raise a change.
				if (string.Compare(expression, value, true) != 0)
				{
					expression = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Возвращает или задает индефикатор
		/// </summary>
		[ReadOnly(true)]
		[OrderXml(20)]
		public override string ID
		{
			get { return base.ID; }
			set { base.ID = value; }
		}
		/// <summary>
		/// Возвращает или задает логическое выражение
		/// <para>true - И</para>
		/// <para>false - ИЛИ</para>
		/// </summary>
		[DefaultValue(false)]
		[OrderXml(40)]
		public bool LogicalAnd
		{
			get { return logicalAnd; }
			set
			{
				if (logicalAnd != value)
				{
					logicalAnd = value;
					// During initialization the loaded value is kept as is and not pushed to
					// sibling links.
					if (!IsInitialize)
						SetLogicalAnd();
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Возвращает или задает имя
		/// </summary>
		[OrderXml(10)]
		public override string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}
		/// <summary>
		/// Возвращает или задает состояние процесса
		/// </summary>
		[OrderXml(50)]
		[DefaultValue(CompletionType.Success)]
		public CompletionType Value
		{
			get { return value; }
			set
			{
				if (this.value != value)
				{
					this.value = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Тип вычисляяемого условия
		/// </summary>
		[OrderXml(60)]
		[DefaultValue(LinkConstraintType.Constraint)]
		public LinkConstraintType EvalOp
		{
			get { return evalOp; }
			set
			{
				if (evalOp != value)
				{
					evalOp = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Задача, на которую указывает ссылка
		/// </summary>
		public CorePlanTask ToTask
		{
			get { return toTask; }
			set
			{
				if (!object.ReferenceEquals(toTask, value))
				{
					// A link may not point back to its own source task.
					bool cancel = object.ReferenceEquals(value, FromTask);
					if (!cancel)
					{
						//проверяем, что такая связь еще отсутствует
						foreach (CorePlanLink pl in FromTask.AllowedItems)
						{
							cancel = object.ReferenceEquals(pl.ToTask, value);
							if (cancel)
								break;
						}
					}
					if (!cancel && value != null)
					{
						//проверяем, что в другую строону связь отсутствует
						foreach (CorePlanLink pl in value.AllowedItems)
						{
							cancel = object.ReferenceEquals(pl.ToTask, FromTask);
							if (cancel)
								break;
						}
					}
					if (cancel)
						throw new Exception(ResManager.ResMng.GetString("ErrorLink"));
					toTask = value;
					if (toTask != null)
					{
						// A new target adopts the rule already used by other links into it, except
						// while loading.
						if (!IsInitialize)
							logicalAnd = GetLogicalAnd();

						// Handlers are attached to each new target and never detached from the
						// previous one here.
						toTask.OnDelete += new System.EventHandler(DoDelete);
						toTask.PropertyChanged += new PropertyChangedEventHandler(DoPropertyChenged);
						OnChengedRef();
					}
				}
			}
		}

		/// <summary>
		/// Задача, из которой исходит ссылка
		/// </summary>
		public CorePlanTask FromTask
		{
			// The source task is the parent; Parent is cast directly, so a non-task parent throws.
			get { return (CorePlanTask)Parent; }
		}

		/// <summary>
		/// Возвращает или задает координаты ссылки на рабочем столе
		/// </summary>
		public Rectangle Position
		{
			get { return position; }
			set
			{
				if (position != value)
				{
					position = value;
					OnPropertyChanged();
				}
			}
		}

		public override bool ClassAction(object action, params object[] values)
		{
			// Unknown actions are ignored, yet the method still reports true.
			switch ((PlanLinkAction)action)
			{
				case PlanLinkAction.Edit:
					EditGUI();
					break;
				case PlanLinkAction.Success:
					Value = CompletionType.Success;
					break;
				case PlanLinkAction.Failure:
					Value = CompletionType.Failure;
					break;
				case PlanLinkAction.Completion:
					Value = CompletionType.Completion;
					break;
				case PlanLinkAction.Delete:
					Delete();
					break;
			}
			return true;
		}

		public override object GetActionList()
		{
			List<MenuDescription> result = new List<MenuDescription>();
			MenuDescription md = new MenuDescription(ResManager.ResMng.GetString("menuEdit"), PlanLinkAction.Edit);
			result.Add(md);
			result.Add(new MenuDescription());
			// Each value item is checked when it matches the current Value; all three are disabled
			// while EvalOp is Expression, since the value has no effect then.
			md = new MenuDescription(ResManager.ResMng.GetString("valueSuccess"), PlanLinkAction.Success,
				(Value == CompletionType.Success ? MenuState.Checked : MenuState.Enabled) |
				(EvalOp == LinkConstraintType.Expression ? MenuState.Disabled : MenuState.Enabled));
			result.Add(md);
			md = new MenuDescription(ResManager.ResMng.GetString("valueFailure"), PlanLinkAction.Failure,
				(Value == CompletionType.Failure ? MenuState.Checked : MenuState.Enabled) |
				(EvalOp == LinkConstraintType.Expression ? MenuState.Disabled : MenuState.Enabled));
			result.Add(md);
			md = new MenuDescription(ResManager.ResMng.GetString("valueCompletion"), PlanLinkAction.Completion,
				(Value == CompletionType.Completion ? MenuState.Checked : MenuState.Enabled) |
				(EvalOp == LinkConstraintType.Expression ? MenuState.Disabled : MenuState.Enabled));
			result.Add(md);

			result.Add(new MenuDescription());
			md = new MenuDescription(ResManager.ResMng.GetString("menuDelete"), PlanLinkAction.Delete);
			result.Add(md);
			return result.ToArray();
		}
		#endregion

		#region Действия над ссылкой
		/// <summary>
		/// Перечисление действий
		/// </summary>
		private enum PlanLinkAction
		{
			/// <summary>
			/// Редактирование ссылки
			/// </summary>
			Edit,
			/// <summary>
			/// Статус задачи - Успешно
			/// </summary>
			Success,
			/// <summary>
			/// Статус задачи - ошибка
			/// </summary>
			Failure,
			/// <summary>
			/// Статус задачи - завершена
			/// </summary>
			Completion,
			/// <summary>
			/// Удаление ссылки
			/// </summary>
			Delete
		}
		#endregion


		#region Свойства для визуализации опциональных параметров

		/// <summary>
		/// Возвращает или задает местоположение квадрата над ссылкой
		/// </summary>
		[Browsable(false)]
		[System.Xml.Serialization.XmlIgnore()]
		public Point Location
		{
			get { return new Point(position.X, position.Y); }
			// Keeps the current size and goes through Position so the change is reported.
			set { Position = new Rectangle(value.X, value.Y, position.Width, position.Height); }
		}
		/// <summary>
		/// Размер квадрата над линией
		/// </summary>
		[Browsable(false)]
		[System.Xml.Serialization.XmlIgnore()]
		public Size Size
		{
			get { return new Size(position.Width, position.Height); }
			set { Position = new Rectangle(position.X, position.Y, value.Width, value.Height); }
		}
		/// <summary>
		/// Возвращает или задает логическое выражение
		/// <para>true - ИЛИ</para>
		/// <para>false - И</para>
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		[Browsable(false)]
		public bool LogicalOr
		{
			// Alias of LogicalAnd inverted; setting it goes through the same sync with sibling
			// links.
			get { return !LogicalAnd; }
			set { LogicalAnd = !value; }
		}
		/// <summary>
		/// Список значений типа вычисляемого выражения
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		[Browsable(false)]
		public System.Collections.IList LinkConstraintTypeList
		{
			get { return linkConstraintTypeList.ToBindingList(); }
		}
		/// <summary>
		/// Список состояний выполнения задачи
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		[Browsable(false)]
		public System.Collections.IList CompletionTypeList
		{
			get { return completionTypeList.ToBindingList(); }
		}
		/// <summary>
		/// Возвращает признак, разрешает выбор признака выполнения
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		[Browsable(false)]
		public bool CanModifyValue
		{
			get { return (evalOp != LinkConstraintType.Expression); }
		}
		/// <summary>
		/// Возвращает признак, разрешает выбор логической операции
		/// </summary>
		[System.Xml.Serialization.XmlIgnore()]
		[Browsable(false)]
		public bool CanModifyExpression
		{
			get { return (evalOp != LinkConstraintType.Constraint); }
		}
		/// <summary>
		/// Возвращает левую треть ссылки
		/// </summary>
		public Rectangle LeftSide
		{
			get { return leftSide; }
		}
		/// <summary>
		/// Возвращает правую треть ссылки
		/// </summary>
		public Rectangle RigthSide
		{
			get { return rigthSide; }
		}
		/// <summary>
		/// Возвращает среднюю треть ссылки
		/// </summary>
		public Rectangle CenterSide
		{
			get { return centerSide; }
		}
		/// <summary>
		/// Возвращает расположение логической функции
		/// </summary>
		public Rectangle FunctionSide
		{
			get { return functionSide; }
		}

		/// <summary>
		/// Список типов вычисляемых ссылок
		/// </summary>
		[NonSerialized()]
		[NotPersistent()]
		private static readonly Utils.Objects.NamedKeyValueList linkConstraintTypeList = new Utils.Objects.NamedKeyValueList() { 
			{ResManager.ResMng.GetString("valueConstraint"), LinkConstraintType.Constraint},
			{ResManager.ResMng.GetString("valueExpression"), LinkConstraintType.Expression},
			{ResManager.ResMng.GetString("valueExpressionAndConstraing"), LinkConstraintType.ExpressionAndConstraint},
			{ResManager.ResMng.GetString("valueExpressionOrConstraing"), LinkConstraintType.ExpressionOrConstraint},
		};

		/// <summary>
		/// Список состояний выполнения задачи
		/// </summary>
		[NonSerialized()]
		[NotPersistent()]
		private static readonly Utils.Objects.NamedKeyValueList completionTypeList = new Utils.Objects.NamedKeyValueList() { 
			{ResManager.ResMng.GetString("valueSuccess"), CompletionType.Success},
			{ResManager.ResMng.GetString("valueFailure"), CompletionType.Failure},
			{ResManager.ResMng.GetString("valueCompletion"), CompletionType.Completion},
		};
		#endregion

		#region Методы для работы с визуализацией ссылки

		/// <summary>
		/// Метод вызывается для репозиционирования элементов, при изменении дочерних объектов
		/// </summary>
		public void OnChengedRef()
		{
			// Does nothing until both ends exist, and returns at once on re-entry while a layout
			// is already running.
			if (inSide || FromTask == null || ToTask == null)
				return;
			inSide = true;
			try
			{
				Point pos = Point.Empty;
				Size sz = Size.Empty;
				Rectangle t;
				Rectangle from = new Rectangle(FromTask.Location, FromTask.Size);
				Rectangle to = new Rectangle(ToTask.Location, ToTask.Size);
				// Center points use integer halving, so for a task at X=10 with Width=75 the
				// center is 10+37=47; odd sizes round down.
				int cntX1 = from.X + from.Width / 2;
				int cntX2 = to.X + to.Width / 2;
				int cntY1 = from.Y + from.Height / 2;
				int cntY2 = to.Y + to.Height / 2;
				orientation = LinkOrientation.Vertical;
				// Orientation is horizontal only when the two tasks do not overlap vertically at
				// all; any vertical overlap keeps it vertical.
				if (from.Y > to.Y + to.Height || from.Y + from.Height < to.Y)
					orientation = LinkOrientation.Horizontal;

				int tempInt;
				ToLeft = false;
				Swap = false;
				switch (orientation)
				{
					case LinkOrientation.Vertical:
						// When the source's right edge lies past the target's right edge less
						// centerWidthSize, the rectangles are exchanged so the link is always laid
						// out left to right; Swap records that the visual direction is reversed.
						if (from.X + from.Width > to.X + to.Width - centerWidthSize)
						{
							t = from;
							from = to;
							to = t;
							Swap = true;
						}
						pos.X = from.X + from.Width;
						pos.Y = Math.Min(cntY1, cntY2);
						// Width and height never drop below widthSize * 2 (14), so the three parts
						// and the function box still fit when tasks touch or line up exactly.
						sz.Width = Math.Max(to.X - pos.X, widthSize * 2);
						sz.Height = Math.Max(Math.Abs(cntY1 - cntY2), widthSize * 2);
						// Example: sz.Width=40 gives halfWidth=20-3=17, so the center strip spans
						// 17..20 and the right part starts at 20.
						int halfWidth = sz.Width / 2 - centerWidthSize;
						centerSide = new Rectangle(halfWidth, 0, centerWidthSize, sz.Height);
						leftSide = new Rectangle(0, 0, halfWidth, widthSize);
						rigthSide = new Rectangle(sz.Width / 2, sz.Height - widthSize, sz.Width / 2, widthSize);

						// Alternate Y for the function box, near the bottom of the link: for
						// sz.Height=50 it is 50-14-2=34.
						tempInt = sz.Height - widthSize * 2 - 2;
						functionSide = new Rectangle(halfWidth - widthSize - 3, widthSize - 2, widthSize + 1, widthSize + 2);

						// After a swap the end parts trade rows and the function box moves to the
						// alternate position, keeping the old Y in tempInt for the next
						// correction.
						if (Swap)
						{
							int swapTemp = leftSide.Y;
							leftSide.Y = rigthSide.Y;
							rigthSide.Y = swapTemp;
							swapTemp = functionSide.Y;
							functionSide.Y = tempInt;
							tempInt = swapTemp;
						}
						// делаем коррекцию, если кординаты стоковых квадратиков x1 до y1, то закрашевываем не как по умолчанию в вышестоящем, а в нижестоящем квадратике.
						if (cntY1 > cntY2)
						{
							// меняем местами квадратики
							int temp = leftSide.Y;
							leftSide.Y = rigthSide.Y;
							rigthSide.Y = temp;
							// перемещаем квадратик логический
							functionSide.Y = tempInt;
						}
						break;
					case LinkOrientation.Horizontal:
						{
							// Reached only when the tasks do not overlap vertically; if the target
							// lies above the source they are exchanged so pos.Y is always the
							// upper task's bottom edge.
							if (to.Y + to.Height < from.Y)
							{
								t = from;
								from = to;
								to = t;
								Swap = true;
							}
							pos.X = Math.Min(cntX1, cntX2);
							pos.Y = from.Y + from.Height;
							sz.Width = Math.Max(Math.Abs(cntX2 - cntX1), widthSize * 2);
							sz.Height = Math.Max(Math.Abs(to.Y - pos.Y), widthSize * 2);

							// The center line is kept at least widthSize from the top so the
							// function box placed above it keeps a non-negative-ish offset in
							// short links.
							int halfHeight = Math.Max(sz.Height / 2 - centerWidthSize, widthSize);
							functionSide = new Rectangle(widthSize, halfHeight - widthSize - 5, widthSize + 1, widthSize + 2);

							// Alternate X for the function box near the right end: for sz.Width=60
							// it is 60-14-1=45.
							tempInt = sz.Width - widthSize * 2 - 1;
							centerSide = new Rectangle(0, halfHeight, sz.Width, centerWidthSize);
							leftSide = new Rectangle(0, 0, widthSize, halfHeight);
							rigthSide = new Rectangle(sz.Width - widthSize, sz.Height / 2, widthSize, halfHeight + 3);
							if (Swap)
							{
								int swapTemp = leftSide.X;
								leftSide.X = rigthSide.X;
								rigthSide.X = swapTemp;
								swapTemp = functionSide.X;
								functionSide.X = tempInt;
								tempInt = swapTemp;
							}
							// делаем коррекцию, если кординаты стоковых квадратиков x1 до y1, то закрашевываем не как по умолчанию в вышестоящем, а в нижестоящем квадратике.
							if (cntX1 > cntX2)
							{
								// меняем местами квадратики
								int temp = leftSide.X;
								leftSide.X = rigthSide.X;
								rigthSide.X = temp;
								// перемещаем квадратик логический
								functionSide.X = tempInt;
							}
						}
						break;
				}
				// Assigning Position raises a property change; the inSide flag set above stops
				// that notification from re-entering this method through DoPropertyChenged.
				Position = new Rectangle(pos, sz);
				if (Swap)
					ToLeft = true;
			}
			finally
			{
				inSide = false;
			}
		}
		/// <summary>
		/// Положение ссылки на плоскости
		/// </summary>
		public LinkOrientation Orientation
		{
			get { return orientation; }
		}

		#endregion
	}
}
