using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppFrameWork
{
    /// <summary>
    /// One item of the PropertyBag: which property it is, the .NET type of its value, the value and
    /// its default. Saved to and loaded from the property file with Json.NET; after loading, the
    /// value is turned back into ValueDataType.
    /// </summary>
    public class Property
    {
        public PropertyItem PropertyType { get; set; }
        public Type ValueDataType { get; set; }
        public dynamic PropertyValue { get; set; }
        public dynamic DefaultValue { get; set; }

        [JsonConstructor]
        private Property()
        {
        }

        public Property(PropertyItem propertyType, Type dataType, dynamic value, dynamic defaultValue)
        {
            PropertyType = propertyType;
            ValueDataType = dataType;
            PropertyValue = value;
            DefaultValue = defaultValue;
        }

        public Property(Property property)
        {
            PropertyType = property.PropertyType;
            ValueDataType = property.ValueDataType;
            PropertyValue = ToDataType(property.PropertyValue, property.ValueDataType);
            DefaultValue = ToDataType(property.DefaultValue, property.ValueDataType);
        }

        /// <summary>
        /// The value as ValueDataType (a value read back from JSON comes as a long, double, string or token).
        /// </summary>
        public dynamic GetPropertyValue()
        {
            return ToDataType(PropertyValue, ValueDataType);
        }

        private static object ToDataType(object value, Type dataType)
        {
            if (value == null || dataType == null || dataType.IsInstanceOfType(value))
                return value;
            if (value is JToken token)
                return token.ToObject(dataType);
            if (dataType.IsEnum)
                return value is string text ? Enum.Parse(dataType, text) : Enum.ToObject(dataType, value);
            return Convert.ChangeType(value, dataType, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
