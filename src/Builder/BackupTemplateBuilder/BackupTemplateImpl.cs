namespace Quest.MaintenancePlan.PL.Builder.BackupTemplateBuilder
{
    using System.Diagnostics.CodeAnalysis;

    using MaintenancePlan;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class BackupTemplateImpl : IBuilder
    {
        /// <summary>Записать текущего Плана обслуживания в SSIS</summary>
        /// <param name="maintenancePlan">Текущий план обслуживания</param>
        /// <param name="writer">Делегат записи в SSIS</param>
        public void BuildTo(CoreMaintenancePlan maintenancePlan, IWriter writer)
        {
            // The whole plan is written in one call with an empty second argument.
            writer.Write(maintenancePlan, string.Empty);
        }

        /// <summary>Получение текущего Плана обслуживания из SSIS</summary>
        /// <param name="maintenancePlan">Текущий план обслуживания</param>
        /// <param name="reader">Делегат чтения из SSIS</param>
        public void BuildFrom(CoreMaintenancePlan maintenancePlan, IReader reader)
        {
            // Reading fills the given plan in place and returns nothing.
            reader.Read(maintenancePlan);
        }
    }
}
