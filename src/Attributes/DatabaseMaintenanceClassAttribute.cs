namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>Наименование класса по обслуживанию БД</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DatabaseMaintenanceClassAttribute : FieldOrderAttribute
    {
        /// <summary>Не представлен в SSIS</summary>
        public const string EmptyClass = "";

        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="maintenanceClass">Идентификатор класса</param>
        public DatabaseMaintenanceClassAttribute(string maintenanceClass)
            : this(SpecificCreate.Native, maintenanceClass)
        {
        }

        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="order">Порядок в SSDS</param>
        /// <param name="maintenanceClass">Идентификатор класса</param>
        public DatabaseMaintenanceClassAttribute(SpecificCreate order, string maintenanceClass)
            : base((int)order, maintenanceClass)
        {
        }
    }
}
