namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;
    using System.Xml.Serialization;

    /// <summary>Атрибут управлвения порядком отображения полей при генерации XML-документа </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class OrderXmlAttributeAttribute : XmlAttributeAttribute, IOrder
    {
        /// <summary>
        /// Defaults to int.MaxValue so an attribute built without an order sorts last.
        /// </summary>
        private readonly int order = int.MaxValue;

        /// <summary>Конструктор по умолчанию</summary>
        public OrderXmlAttributeAttribute()
        {
        }

        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="attributeName">Название атрибута</param>
        public OrderXmlAttributeAttribute(string attributeName)
            : this(int.MaxValue, attributeName, null)
        {
        }

        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="type">Тип данных содержимого атрибута</param>
        public OrderXmlAttributeAttribute(Type type)
            : this(int.MaxValue, string.Empty, type)
        {
        }

        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="attributeName">Название атрибута</param>
        /// <param name="type">Тип данных содержимого атрибута</param>
        public OrderXmlAttributeAttribute(string attributeName, Type type)
            : this(int.MaxValue, attributeName, type)
        {
        }

        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="order">Порядок позиции атрибута</param>
        public OrderXmlAttributeAttribute(int order)
            : this(order, string.Empty, null)
        {
        }

        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="order">Порядок позиции атрибута</param>
        /// <param name="attributeName">Название атрибута</param>
        public OrderXmlAttributeAttribute(int order, string attributeName)
            : this(order, attributeName, null)
        {
        }

        /// <summary>Конструктор по умолчанию</summary>
        /// <param name="order">Порядок позиции атрибута</param>
        /// <param name="attributeName">Название атрибута</param>
        /// <param name="type">Тип данных содержимого атрибута</param>
        public OrderXmlAttributeAttribute(int order, string attributeName, Type type)
            : base(attributeName, type)
        {
            // The order is fixed at construction and has no setter.
            this.order = order;
        }

        /// <summary>Порядок вывода атрибута</summary>
        public int Order
        {
            get
            {
                return order;
            }
        }

        #region Override impelement

        /// <summary>Метод сравнения текущего объекта с другим</summary>
        /// <param name="obj">Ссылка на другой объект</param>
        /// <returns>Возращает: -1 если меньше, 0 если равен, 1 если больше</returns>
        public int CompareTo(object obj)
        {
            var result = 1;
            // Only another OrderXmlAttributeAttribute can compare as equal; any other object gives
            // 1.
            OrderXmlAttributeAttribute other = obj as OrderXmlAttributeAttribute;
            if (!ReferenceEquals(other, null))
            {
                result = Order.CompareTo(other.Order);
                if (result == 0)
                {
                    // On equal order the attribute name breaks the tie; a null name sorts before
                    // any non-null one in string.Compare.
                    result = string.Compare(AttributeName, other.AttributeName);
                }
            }
            return result;
        }

        /// <summary>Метод сравнения текущего объекта с другим</summary>
        /// <param name="obj">Ссылка на другой объект</param>
        /// <returns>Возращает: TRUE - если объекты равны, FALSE - в противном случае</returns>
        public override bool Equals(object obj)
        {
            // Equality means same order and same attribute name; the type argument plays no part.
            return CompareTo(obj) == 0;
        }

        /// <summary>Получение TAG хэш</summary>
        /// <returns>Возращает TAG хэш</returns>
        public override int GetHashCode()
        {
            // The base hash and the order are combined, yet Equals looks only at order and name,
            // so values equal here may still differ in hash.
            return base.GetHashCode() ^ order.GetHashCode();
        }

        #endregion
    }
}
