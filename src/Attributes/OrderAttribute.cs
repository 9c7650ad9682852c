namespace Quest.MaintenancePlan.PL.Attributes
{
    using System;
    using System.ComponentModel;

    /// <summary>Атрибут управлвения порядком параметров</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class OrderAttribute : Attribute, IOrder
    {
        /// <summary>Конструктор по умолчанию</summary>
        public OrderAttribute()
            : this(int.MaxValue)
        {
        }

        /// <summary>Конструктор по порядку</summary>
        /// <param name="order">Порядок параметра</param>
        public OrderAttribute(int order)
        {
            Order = order;
        }

        /// <summary>Порядок задания параметра</summary>
        [DefaultValue(int.MaxValue)]
        public int Order { get; protected set; }

        #region Impelement of operators

        /// <summary>Метод сравнения текущего объекта с другим</summary>
        /// <param name="obj">Ссылка на другой объект</param>
        /// <returns>Возращает: -1 если меньше, 0 если равен, 1 если больше</returns>
        public virtual int CompareTo(object obj)
        {
            // With a null or non-IOrder argument the result stays 1, so this attribute always
            // sorts after such values and never equals them.
            var result = 1;
            var other = obj as IOrder;
            if (other != null)
            {
                // Only Order is compared, so two attributes of different derived types with the
                // same Order compare as equal here.
                result = Order.CompareTo(other.Order);
            }
            return result;
        }

        /// <summary>Метод сравнения текущего объекта с другим</summary>
        /// <param name="obj">Ссылка на другой объект</param>
        /// <returns>Возращает: TRUE - если объекты равны, FALSE - в противном случае</returns>
        public override bool Equals(object obj)
        {
            // Equality follows CompareTo, so any two IOrder values with the same Order are equal
            // even if other members differ.
            return CompareTo(obj) == 0;
        }

        /// <summary>Получение TAG хэш</summary>
        /// <returns>Возращает TAG хэш</returns>
        public override int GetHashCode()
        {
            // Hashing only Order keeps equal values on equal hashes, matching the Order-only
            // comparison above.
            return Order.GetHashCode();
        }

        /// <summary>Преобразования в строку</summary>
        /// <returns>Текстовое описпание</returns>
        public override string ToString()
        {
            return Order.ToString();
        }

        /// <summary>Проверяет данный атрибут на равенство с другим</summary>
        /// <param name="src">Исходный атрибут</param>
        /// <param name="dst">Второй атрибут</param>
        /// <returns>true - если равен</returns>
        public static bool operator ==(OrderAttribute src, OrderAttribute dst)
        {
            if (ReferenceEquals(src, null))
            {
                // Two nulls are equal; a null left side never equals a non-null right side.
                if (!ReferenceEquals(dst, null))
                {
                    return false;
                }

                return true;
            }

            // A non-null left side against a null right side gives CompareTo 1, so the result is
            // false.
            return src.CompareTo(dst) == 0;
        }

        /// <summary>Проверяет данный атрибут на неравенство с другим</summary>
        /// <param name="src">Исходный атрибут</param>
        /// <param name="dst">Второй атрибут</param>
        /// <returns>true - если неравен</returns>
        public static bool operator !=(OrderAttribute src, OrderAttribute dst)
        {
            return !(src == dst);
        }

        /// <summary>Проверяет данный атрибут на "меньше" другого</summary>
        /// <param name="src">Исходный атрибут</param>
        /// <param name="dst">Второй атрибут</param>
        /// <returns>true - если меньше</returns>
        public static bool operator <(OrderAttribute src, OrderAttribute dst)
        {
            if (ReferenceEquals(src, null))
            {
                // A null left side is never less than anything, not even a non-null value with a
                // larger Order.
                return false;
            }

            return src.CompareTo(dst) < 0;
        }

        /// <summary>Проверяет данный атрибут на "больше" другого</summary>
        /// <param name="src">Исходный атрибут</param>
        /// <param name="dst">Второй атрибут</param>
        /// <returns>true - если больше</returns>
        public static bool operator >(OrderAttribute src, OrderAttribute dst)
        {
            if (ReferenceEquals(src, null))
            {
                // A null left side is never greater either, so null is neither less than nor
                // greater than any value.
                return false;
            }

            return src.CompareTo(dst) > 0;
        }

        #endregion
    }
}
