namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;

    /// <summary>Атрибут задачи поддерживаемые версиями SQL-сервера</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class VersionTaskAttribute : Attribute
    {
        /// <summary>Собственно задача</summary>
        public const int NativeAllVersion = -1;

        /// <summary>Встроенное расширение</summary>
        public const int EmbeddedVersion = -2;

        /// <summary>Информация о максимальной версии</summary>
        public const string MaxEngineVersionString = "100.0.0.0";

        /// <summary>Информация о минимальной версии</summary>
        public const string MinEngineVersionString = "4.0.0.0";

        /// <summary>Конструктор для задачи будет задаче</summary>
        public VersionTaskAttribute()
            : this(new[] { NativeAllVersion }, MaxEngineVersionString)
        {
        }

        /// <summary>Конструктор для задачи будет задаче</summary>
        /// <param name="versions">Рабочие версии сервера</param>
        public VersionTaskAttribute(int[] versions)
            : this(versions, MaxEngineVersionString)
        {
        }

        /// <summary>Конструктор для задачи будет задаче</summary>
        /// <param name="extendEngine">Признак того что получается AND или OR</param>
        public VersionTaskAttribute(bool extendEngine)
            : this(null, extendEngine ? MinEngineVersionString : null)
        {
        }

        /// <summary>Конструктор для задачи будет задаче</summary>
        /// <param name="reqVersion">Минимальная версия движка</param>
        public VersionTaskAttribute(string reqVersion)
            : this(null, reqVersion)
        {
        }

        /// <summary>Конструктор для задачи будет задаче</summary>
        /// <param name="versions">Рабочие версии сервера</param>
        /// <param name="extendEngine">Признак того что получается AND или OR</param>
        public VersionTaskAttribute(int[] versions, bool extendEngine)
            : this(versions, extendEngine ? MinEngineVersionString : null)
        {
        }


        /// <summary>Конструктор для задачи будет задаче</summary>
        /// <param name="versions">Рабочие версии сервера</param>
        /// <param name="reqVersion">Минимальная версия движка</param>
        public VersionTaskAttribute(int[] versions, string reqVersion)
        {
            // A null version list becomes a single EmbeddedVersion entry, so Versions is never
            // null.
            Versions = versions ?? new[] { EmbeddedVersion };
            ReqVersion = string.IsNullOrEmpty(reqVersion) ? EmptyEngineVersion : new Version(reqVersion);
        }

        /// <summary>Рабочие версии сервера для файла</summary>
        public int[] Versions { get; private set; }

        /// <summary>True - задача только расширение движка</summary>
        public bool ExtendEngine
        {
            get
            {
                return ReqVersion.CompareTo(MinEngineVersion) >= 0;
            }
        }

        /// <summary>Минимальная версия движка</summary>
        public Version ReqVersion { get; private set; }

        /// <summary>Пустая версия</summary>
        public static readonly Version EmptyEngineVersion = new Version("0.0.0.0");

        /// <summary>Минимальная Версия</summary>
        public static readonly Version MinEngineVersion = new System.Version(MinEngineVersionString);
    }
}
