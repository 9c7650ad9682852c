namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;

    using Quest.MaintenancePlan.PL.Enumerations;

    /// <summary>Атрибут для генерации запросов для считывания данных от сервера</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DataReadQueryAttribute : OrderAttribute
    {
        /// <summary>Инициализирует класс</summary>
        /// <param name="version">Версия SQL сервера</param>
        /// <param name="query">Исходный текст запроса</param>
        private DataReadQueryAttribute(int version, string query)
            : base(version)
        {
            // The server version is stored in Order, so query attributes sort by version; the
            // query text is never null.
            Query = query ?? string.Empty;
        }

        /// <summary>Инициализирует класс</summary>
        /// <param name="version">Версия SQL сервера</param>
        /// <param name="query">Исходный текст запроса</param>
        public DataReadQueryAttribute(SQLVersion version, string query)
            : this((int)version, query)
        {
        }

        /// <summary>Инициализирует класс</summary>
        /// <param name="query">Исходный текст запроса</param>
        public DataReadQueryAttribute(string query)
            : this(-1, query)
        {
        }

        /// <summary>Исходный текст запроса</summary>
        [DefaultValue("")]
        public string Query { get; set; }

        /// <summary>Информация о версии SQL сервера</summary>
        [DefaultValue(SQLVersion.AllVersion)]
        public SQLVersion Vesion
        {
            get
            {
                // Casting back from Order returns whatever number was stored, including -1 from
                // the query-only constructor.
                return (SQLVersion)Order;
            }

            set
            {
                Order = (int)value;
            }
        }
    }
}
