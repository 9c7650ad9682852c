using System;
using Quest.MaintenancePlan.PL.Enumerations;
namespace Quest.MaintenancePlan.PL.Attributes
{
    /// <summary>Атрибут для генерации SQL-файла пакета SSIS</summary>
    public class DtsObjectDataAttribute : OrderXmlAttributeAttribute
    {
        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        public DtsObjectDataAttribute(int order, string attributeName)
            : this(order, attributeName, SpecificCreate.Native, SQLVersion.AllVersion)
        {
        }

        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        /// <param name="specific">Признак того что атрибут будет заменён если класс по задачам</param>
        public DtsObjectDataAttribute(int order, string attributeName, SpecificCreate specific)
            : this(order, attributeName, specific, SQLVersion.AllVersion)
        {
        }

        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        /// <param name="version">Версия SQL Server генерации атрибута</param>
        public DtsObjectDataAttribute(int order, string attributeName, SQLVersion version)
            : this(order, attributeName, SpecificCreate.Native, version)
        {
        }

        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        /// <param name="specific">Признак того что атрибут будет заменён если класс по задачам</param>
        /// <param name="version">Версия SQL Server генерации атрибута</param>
        public DtsObjectDataAttribute(int order, string attributeName, SpecificCreate specific, SQLVersion version)
            : base(order, attributeName)
        {
            // Specific and Version are not part of CompareTo, Equals or GetHashCode, so two
            // attributes that differ only in these compare as equal.
            Specific = specific;
            // When no version is passed, the shorter constructors supply SQLVersion.AllVersion,
            // and when no specific value is passed they supply SpecificCreate.Native.
            Version = version;
        }

        /// <summary>Признак того что атрибут будет заменён если класс по задачам</summary>
        public SpecificCreate Specific { get; private set; }

        /// <summary>Версия SQL Server генерации атрибута</summary>
        public SQLVersion Version { get; private set; }
    }

    /// <summary>Атрибут для генерации SQL-файла SSIS с массивом именованных параметров</summary>
    public class DtsObjectArrayAttribute : DtsObjectDataAttribute
    {
        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        /// <param name="attributeList">Имена атрибутов массива</param>
        public DtsObjectArrayAttribute(int order, string attributeName, string attributeList)
            : this(order, attributeName, attributeList, SpecificCreate.Native, SQLVersion.AllVersion)
        {
        }

        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        /// <param name="attributeList">Имена атрибутов массива</param>
        /// <param name="specific">Признак того что атрибут будет заменён если класс по задачам</param>
        public DtsObjectArrayAttribute(int order, string attributeName, string attributeList, SpecificCreate specific)
            : this(order, attributeName, attributeList, specific, SQLVersion.AllVersion)
        {
        }

        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        /// <param name="attributeList">Имена атрибутов массива</param>
        /// <param name="version">Версия SQL Server генерации атрибута</param>
        public DtsObjectArrayAttribute(int order, string attributeName, string attributeList, SQLVersion version)
            : this(order, attributeName, attributeList, SpecificCreate.Native, version)
        {
        }

        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        /// <param name="attributeList">Имена атрибутов массива</param>
        /// <param name="specific">Признак того что атрибут будет заменён если класс по задачам</param>
        /// <param name="version">Версия SQL Server генерации атрибута</param>
        public DtsObjectArrayAttribute(int order, string attributeName, string attributeList, SpecificCreate specific, SQLVersion version)
            : base(order, attributeName, specific, version)
        {
            // The list is stored as given, with no null check or trimming, unlike the names in
            // other attributes.
            AttributeList = attributeList;
        }

        /// <summary>Имена атрибутов массива</summary>
        public string AttributeList { get; private set; }
    }

    /// <summary>Атрибут для генерации SQL-файла пакета SSIS</summary>
    public class DtsObjectDataOldFormatAttribute : DtsObjectDataAttribute
    {
        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        public DtsObjectDataOldFormatAttribute(int order, string attributeName)
            : this(order, attributeName, SpecificCreate.Native, SQLVersion.AllVersion)
        {
        }

        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        /// <param name="specific">Признак того что атрибут будет заменён если класс по задачам</param>
        public DtsObjectDataOldFormatAttribute(int order, string attributeName, SpecificCreate specific)
            : this(order, attributeName, specific, SQLVersion.AllVersion)
        {
        }

        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        /// <param name="version">Версия SQL Server генерации атрибута</param>
        public DtsObjectDataOldFormatAttribute(int order, string attributeName, SQLVersion version)
            : this(order, attributeName, SpecificCreate.Native, version)
        {
        }

        /// <summary>Конструктор по параметрам</summary>
        /// <param name="order">Порядок вывода атрибута вывода в шаблоне</param>
        /// <param name="attributeName">Наименование атрибута</param>
        /// <param name="specific">Признак того что атрибут будет заменён если класс по задачам</param>
        /// <param name="version">Версия SQL Server генерации атрибута</param>
        public DtsObjectDataOldFormatAttribute(int order, string attributeName, SpecificCreate specific, SQLVersion version)
            : base(order, attributeName, specific, version)
        {
        }
    }
}
