namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>Задача представленная скриптом</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ScriptTaskAttribute : FieldOrderAttribute
    {
        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="command">Теккст команды</param>
        public ScriptTaskAttribute(string command)
            : this(int.MaxValue, command)
        {
        }

        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="order">Указание порядка </param>
        public ScriptTaskAttribute(int order)
            : this(order, string.Empty)
        {
        }

        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="order">Указание порядка</param>
        /// <param name="command">Теккст команды</param>
        public ScriptTaskAttribute(int order, string command)
            : base(order, command)
        {
        }

        /// <summary>Текст команды</summary>
        public string Command
        {
            get
            {
                // The command is kept in Field, so scripts with equal order are compared and
                // hashed by their command text.
                return Field;
            }
        }
    }
}
