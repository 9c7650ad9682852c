namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;

    /// <summary>Атрибут классов управляющих настройками задачи и заданием</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ClassWokerGUIAttribute : ClassEditGUIAttribute
    {
        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="assembly">Сборка</param>
        /// <param name="gui">Класс</param>
        public ClassWokerGUIAttribute(string assembly, string gui)
            : base(assembly, gui)
        {
        }
    }
}
