/*
 * Models the wizard's navigation tree. Step is an Element whose children are mirrored into its own
 * subStep list through the append and delete hooks, and Count, the indexer and enumeration read
 * that list. MaintStep adds title-based equality and a lazily built table of task bitmaps, and
 * MaintPlanWizard.Instance builds a three-level tree from a plan, its subplans and their tasks.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections;

namespace Quest.MaintenancePlan.PL.Wizard
{
    using PL;
    using PL.ClientSide;
    using PL.Core;
    using PL.MaintenancePlan;
    using PL.MaintenanceSubplan;
    using PL.MaintenanceTask;

    /// <summary>
    /// common step class
    /// </summary>
    public class Step : Element, IEnumerable<Step>
    {
        /// <summary>
        /// NonSerialized keeps the inner object and tab page out of serialized step data.
        /// </summary>
        [NonSerialized, NotPersistent]
        private object innerObject = null;
        [NonSerialized, NotPersistent]
        private object tabPage = null;

        /// <summary>
        /// Created in the constructor and set to null by Free, so Count, the indexer and
        /// enumeration must not be used after Free.
        /// </summary>
        private List<Step> subStep = null;

        protected override void Free()
        {
            base.Free();
            subStep = null;
        }

        protected override bool OnAppendChild(Element child)
        {
            bool result = base.OnAppendChild(child);
            if (result)
            {
                // Only children the base accepts are recorded, and every child must be a Step or
                // the cast throws.
                subStep.Add((Step)child);
            }
            return result;
        }

        protected override void OnDeleteChild(Element child)
        {
            subStep.Remove((Step)child);
        }

        protected override void OnFreeChild(Element child)
        {
            // Freeing a step disposes its children.
            child.Dispose();
        }

        public Step(string title, bool useCheckBox)
        {
            Title = title ?? string.Empty;
            SubTitle = string.Empty;
            UseCheckBox = useCheckBox;
            Enabled = true;
            // The list exists before the four-argument constructor sets InnerObject, so an
            // OnSetInnerObject override can already use it.
            subStep = new List<Step>();
        }

        public Step(string title, object inner, object tabPage, bool useCheckBox)
            : this(title, useCheckBox)
        {
            TabPage = tabPage;
            InnerObject = inner;
        }

        public bool UseCheckBox { get; private set; }

        public bool Enabled
        {
            get;
            set;
        }

        public object TabPage
        {
            get
            {
                return tabPage;
            }
            set
            {
                tabPage = value;
            }
        }

        public object InnerObject
        {
            get
            {
                return innerObject;
            }
            private set
            {
                // The hook runs only when the value changes to a different non-null object;
                // assigning null clears it without calling the hook.
                if (!ReferenceEquals(innerObject, value))
                {
                    innerObject = value;
                    if (!ReferenceEquals(innerObject, null))
                    {
                        OnSetInnerObject(innerObject);
                    }
                }
            }
        }
        protected virtual void OnSetInnerObject(object o)
        {
        }

        public string Title { get; protected set; }

        public string SubTitle { get; protected set; }

        public virtual Step Add(string title, object inner, object page, bool useCheckBox)
        {
            Step tmp = new Step(title, inner, page, useCheckBox);
            // Attaching happens through the Parent setter; the new step reaches subStep only via
            // the OnAppendChild override.
            tmp.Parent = this;
            return tmp;
        }

        #region IEnumerable
        public int Count
        {
            get
            {
                return subStep.Count;
            }
        }

        public Step this[int index]
        {
            get
            {
                return subStep[index];
            }
        }

        #region IEnumerable
        public IEnumerator<Step> GetEnumerator()
        {
            return subStep.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return subStep.GetEnumerator();
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// represents the Maintenance Plan Item (Plan, Subplan, Task)
    /// in wizard items
    /// </summary>
    public class MaintStep : Step
    {
        public MaintStep(string text, ElementNamed inner, object tabPage, bool extendParam)
            : base(text, inner, tabPage, extendParam)
        {
        }

        /// <summary>
        /// Built on the first read of TaskImages and then kept, keyed by the lowercase core class
        /// name of each defined task; two tasks with the same lowercase name would make
        /// Dictionary.Add throw.
        /// </summary>
        private static Dictionary<string, Bitmap> taskDef = null;
        public static IDictionary<string, Bitmap> TaskImages
        {
            get
            {
                if (ReferenceEquals(taskDef, null))
                {
                    taskDef = new Dictionary<string, Bitmap>();
                    foreach (var v in ProxyLibrary.DefinedTasks)
                    {
                        taskDef.Add(v.CoreClass.Name.ToLowerInvariant(), v.SmallBitmap);
                    }
                }

                return taskDef;
            }
        }
        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// Equality uses the title alone, so two steps with the same text are equal whatever object
        /// they wrap; any non-MaintStep gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            MaintStep step = obj as MaintStep;
            return step != null && Title.Equals(step.Title);
        }

        public override int GetHashCode()
        {
            return Title.GetHashCode() ^ (InnerObject == null ? -1 : InnerObject.GetHashCode());
        }
    }

    /// <summary>
    /// tree views layer class
    /// </summary>
    public static class MaintPlanWizard
    {
        /// <summary>
        /// Every level is created with no tab page and with a checkbox, and only AllowedItems are
        /// walked: a plan with two allowed subplans holding three and one allowed tasks yields a
        /// root with Count 2 whose children have Count 3 and 1.
        /// </summary>
        public static MaintStep Instance(CoreMaintenancePlan plan)
        {
            MaintStep planItem = new MaintStep(plan.Name, plan, null, true);
            foreach (CoreMaintenanceSubplan subplan in plan.AllowedItems)
            {
                var subplanItem = planItem.Add(subplan.Name, subplan, null, true);
                foreach (CorePlanTask task in subplan.AllowedItems)
                {
                    subplanItem.Add(task.Name, task, null, true);
                }
            }

            return planItem;
        }
    }
}
