/*
 * Property attribute that adds a package version and a field data type to the ordered XML
 * attribute metadata. Every constructor funnels into the five-argument one, which passes a null
 * type. When omitted, the version defaults to FirstVersion (2) and the data type to
 * EmptyFieldDataType.
 */
using System;
using Quest.MaintenancePlan.PL.Attributes;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    internal class DtsAttributeAttribute : OrderXmlAttributeAttribute
    {
        private const int FirstVersion = 2;

        #region MyRegion
        public DtsAttributeAttribute(int order, string attributeName) :
            this(order, attributeName, null, FirstVersion, DtsBuilder.DataType.EmptyFieldDataType)
        {
        }

        public DtsAttributeAttribute(int order, string attributeName, int version) :
            this(order, attributeName, null, version, DtsBuilder.DataType.EmptyFieldDataType)
        {
        }

        public DtsAttributeAttribute(int order, string attributeName, DataType type)
            : this(order, attributeName, null, FirstVersion, type)
        {
        }

        public DtsAttributeAttribute(int order, string attributeName, int version, DataType type)
            : this(order, attributeName, null, version, type)
        {
        }

        /// <summary>
        /// The only constructor that can pass a non-null Type through to the base attribute.
        /// </summary>
        public DtsAttributeAttribute(int order, string attributeName, Type type, int version, DataType fieldDataType)
            : base(order, attributeName, type)
        {
            PackageVersion = version;
            FieldDataType = fieldDataType;
        }
        #endregion

        #region Properties

        public int PackageVersion { get; private set; }

        public DataType FieldDataType { get; private set; }
        #endregion Properties
    }
}
