/*
 * Converts a value to a requested type in three steps. A value already assignable to the type, or
 * a null value, is returned unchanged. Otherwise the converter named by the type's
 * TypeConverterAttribute is used, falling back to FromStringConverter. The result is null when
 * that converter cannot convert from the value's runtime type.
 */
namespace CameraEnhanced.ComponentModel
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    internal static class ImplicitTypeConverter
    {
        public static object ConvertToType(object value, Type type)
        {
            ArgumentValidator.AssertNotNull(type, "type");

            if (value == null || type.IsAssignableFrom(value.GetType()))
            {
                return value;
            }

            TypeConverter converter = GetTypeConverter(type);

            if (converter != null && converter.CanConvertFrom(value.GetType()))
            {
                value = converter.ConvertFrom(value);
                return value;
            }

            // Null here means no conversion applies, which a caller cannot tell apart from a null
            // input.
            return null;
        }

        public static TypeConverter GetTypeConverter(Type type)
        {
            TypeConverterAttribute converterAttribute = (TypeConverterAttribute)Attribute.GetCustomAttribute(type, typeof(TypeConverterAttribute), false);

            if (converterAttribute != null)
            {
                try
                {
                    // A type that cannot be resolved, or whose constructor throws, falls through
                    // to FromStringConverter. A resolved type that is not a TypeConverter makes
                    // the "as" cast return null, and that null is returned as is.
                    Type converterType = Type.GetType(converterAttribute.ConverterTypeName, false);

                    if (converterType != null)
                    {
                        return Activator.CreateInstance(converterType) as TypeConverter;
                    }
                }

                catch (Exception)
                {
                }
            }

            return new FromStringConverter(type);
        }
    }
}
