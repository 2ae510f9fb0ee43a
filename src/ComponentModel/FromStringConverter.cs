/*
 * Converts a string to the type it was made for: an enum by name, the primitive and other
 * IConvertible types with the invariant culture. It converts from nothing but a string.
 */
namespace CameraEnhanced.ComponentModel
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    internal class FromStringConverter : TypeConverter
    {
        private readonly Type type;

        public FromStringConverter(Type type)
        {
            this.type = type;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;

            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, text, false);
            }

            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
