namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;

    /// <summary>Names the dialog class (in the UI assembly) that edits the marked class</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ClassEditGUIAttribute : Attribute
    {
        /// <param name="assembly">File name of the UI assembly</param>
        /// <param name="type">Full name of the editor class</param>
        public ClassEditGUIAttribute(string assembly, string type)
        {
            AssemblyFile = assembly;
            TypeName = type;
        }

        public string AssemblyFile { get; private set; }

        public string TypeName { get; private set; }
    }
}
