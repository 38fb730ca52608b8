using System;
using System.ComponentModel;
using System.Reflection;

namespace AppFrameWork
{
    /// <summary>
    /// Reads the attributes carried on enum members: Description, DefaultValue, Category and the coil attributes.
    /// </summary>
    public static class EnumHelper
    {
        // A value may have two names (SupportedPowerProfile.BPP_Only = NONE); ToString() names one, so the attribute is
        // looked up on every member of the same value, the named one first.
        private static T GetMemberAttribute<T>(Enum value) where T : Attribute
        {
            if (value == null)
                return null;
            Type type = value.GetType();
            FieldInfo named = type.GetField(value.ToString());
            T attribute = named == null ? null : (T)Attribute.GetCustomAttribute(named, typeof(T));
            if (attribute != null)
                return attribute;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field != named && value.Equals(field.GetValue(null)))
                {
                    attribute = (T)Attribute.GetCustomAttribute(field, typeof(T));
                    if (attribute != null)
                        return attribute;
                }
            }
            return null;
        }

        /// <summary>
        /// The [Description] text of the member, or else its name (for a value with aliases, the
        /// name declared first, since ToString() may give any of them).
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            DescriptionAttribute attribute = GetMemberAttribute<DescriptionAttribute>(value);
            if (attribute != null)
                return attribute.Description;
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (value.Equals(field.GetValue(null)))
                    return field.Name;
            }
            return value.ToString();
        }

        /// <summary>
        /// The member whose [Description] text (or else whose name) equals the given text; default(T) when none does.
        /// </summary>
        public static T GetEnumFromDescription<T>(this string description)
        {
            Type type = typeof(T);
            if (!type.IsEnum || description == null)
                return default(T);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null && attribute.Description == description)
                    return (T)field.GetValue(null);
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.Name == description)
                    return (T)field.GetValue(null);
            }
            return default(T);
        }

        /// <summary>
        /// The value of the [DefaultValue] attribute on the member, or null when it has none.
        /// </summary>
        public static object GetEnumDefaultValue(Enum value)
        {
            DefaultValueAttribute attribute = GetMemberAttribute<DefaultValueAttribute>(value);
            return attribute?.Value;
        }

        /// <summary>
        /// Message duration in ms carried on the member as [DefaultValue(double)]; 0 when absent.
        /// </summary>
        public static double GetMsgLengthfromEnum(this Enum value)
        {
            DefaultValueAttribute attribute = GetMemberAttribute<DefaultValueAttribute>(value);
            if (attribute == null || attribute.Value == null)
                return 0;
            return Convert.ToDouble(attribute.Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when the member carries [Category("SSCheck")].
        /// </summary>
        public static bool GetSSCheckfromEnum(this Enum value)
        {
            CategoryAttribute attribute = GetMemberAttribute<CategoryAttribute>(value);
            return attribute != null && attribute.Category == "SSCheck";
        }

        public static string GetCoilVoltageFromEnum(this Enum value)
        {
            return GetMemberAttribute<CoilVoltageAttribute>(value)?.Value;
        }

        public static string GetCoilModulationFromEnum(this Enum value)
        {
            return GetMemberAttribute<CoilModulationAttribute>(value)?.Value;
        }

        public static string GetCoilLoadFromEnum(this Enum value)
        {
            return GetMemberAttribute<CoilLoadAttribute>(value)?.Value;
        }

        public static string GetPTPhaseLoadFromEnum(this Enum value)
        {
            return GetMemberAttribute<PTPhaseLoadAttribute>(value)?.Value;
        }

        public static string GetRpOffsetFromEnum(this Enum value)
        {
            return GetMemberAttribute<RPOffsetAttribute>(value)?.Value;
        }
    }
}
