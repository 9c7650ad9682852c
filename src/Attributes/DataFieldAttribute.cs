namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;

    /// <summary>Атрибут управлвения порядком отображения полей при генерации SQL-запросов </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class DataFieldAttribute : FieldOrderAttribute
    {
        /// <summary>Конструктор по всем полям</summary>
        /// <param name="field">Имя параметра</param>
        public DataFieldAttribute(string field)
            : this(int.MaxValue, field)
        {
        }

        /// <summary>Конструктор по всем полям</summary>
        /// <param name="order">Порядок параметра</param>
        /// <param name="field">Имя параметра</param>
        public DataFieldAttribute(int order, string field)
            : base(order, field)
        {
        }
    }
}
