namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;
    using System.ComponentModel;

    /// <summary>Атрибут управлвения порядком отображения полей при генерации SQL-запросов </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class FieldOrderAttribute : OrderAttribute, IFieldOrder
    {
        /// <summary>Конструктор по умолчанию</summary>
        public FieldOrderAttribute()
            : this(int.MaxValue, string.Empty)
        {
        }

        /// <summary>Конструктор по порядку</summary>
        /// <param name="order">Порядок параметра</param>
        public FieldOrderAttribute(int order)
            : this(order, string.Empty)
        {
        }

        /// <summary>Конструктор по имени</summary>
        /// <param name="field">Имя параметра</param>
        public FieldOrderAttribute(string field)
            : this(int.MaxValue, field)
        {
        }

        /// <summary>Конструктор по всем полям</summary>
        /// <param name="order">Порядок параметра</param>
        /// <param name="field">Имя параметра</param>
        public FieldOrderAttribute(int order, string field)
            : base(order)
        {
            // A null field becomes empty so Compare, GetHashCode and ToString never see null.
            Field = field ?? string.Empty;
        }

        /// <summary>Название поля</summary>
        [DefaultValue("")]
        public string Field { get; internal set; }

        #region Impelement of operators

        /// <summary>Метод сравнения текущего объекта с другим</summary>
        /// <param name="obj">Ссылка на другой объект</param>
        /// <returns>Возращает: -1 если меньше, 0 если равен, 1 если больше</returns>
        public override int CompareTo(object obj)
        {
            // Order decides first; Field only breaks ties, using culture-sensitive string
            // comparison.
            var result = base.CompareTo(obj);
            if (result == 0)
            {
                // The cast assumes obj is an IFieldOrder whenever the base gives 0; a plain IOrder
                // with the same Order throws InvalidCastException here.
                result = string.Compare(Field, ((IFieldOrder)obj).Field);
            }
            return result;
        }

        /// <summary>Метод сравнения текущего объекта с другим</summary>
        /// <param name="obj">Ссылка на другой объект</param>
        /// <returns>Возращает: TRUE - если объекты равны, FALSE - в противном случае</returns>
        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        /// <summary>Получение TAG хэш</summary>
        /// <returns>Возращает TAG хэш</returns>
        public override int GetHashCode()
        {
            // Field and Order together feed the hash so values equal by CompareTo share it.
            return Field.GetHashCode() ^ Order.GetHashCode();
        }

        /// <summary>Преобразования в строку</summary>
        /// <returns>Текстовое описпание</returns>
        public override string ToString()
        {
            // Only the field name is shown, so two instances with different Order print the same
            // text.
            return Field;
        }

        #endregion
    }
}
