namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;

    /// <summary>Tabs of the task editor that a control can be placed on</summary>
    public enum PlanTabs
    {
        Main,
        General,
        Advanced
    }

    /// <summary>Names an edit control (in the UI assembly) for the marked class, one per tab</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ClassEditControlAttribute : Attribute
    {
        public ClassEditControlAttribute(string assembly, string type)
            : this(0, assembly, type)
        {
        }

        public ClassEditControlAttribute(PlanTabs tab, string assembly, string type)
            : this((int)tab, assembly, type)
        {
        }

        /// <param name="order">Tab index of the control</param>
        /// <param name="assembly">File name of the UI assembly</param>
        /// <param name="type">Full name of the control class</param>
        public ClassEditControlAttribute(int order, string assembly, string type)
        {
            Order = order;
            AssemblyFile = assembly;
            TypeName = type;
        }

        public int Order { get; private set; }

        public string AssemblyFile { get; private set; }

        public string TypeName { get; private set; }
    }
}
