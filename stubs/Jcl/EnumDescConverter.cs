// Replacement for the outside Jcl.Util.EnumDescConverter: shows enum values in the property grid by
// their [Description], and reads them back from it. Written here from how the project uses it.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Jcl.Util
{
	public class EnumDescConverter : EnumConverter
	{
		readonly Type enumType;

		public EnumDescConverter(Type type) : base(type) { enumType = type; }

		/// <summary>The [Description] of an enum value, or its name when it has none.</summary>
		public static string GetEnumDescription(Enum value)
		{
			FieldInfo field = value.GetType().GetField(value.ToString());
			DescriptionAttribute[] attributes = field == null ? new DescriptionAttribute[0] : (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
			return attributes.Length > 0 ? attributes[0].Description : value.ToString();
		}

		/// <summary>The enum value whose [Description] (or name) is the text.</summary>
		public static object GetEnumValue(Type type, string text)
		{
			foreach (object value in Enum.GetValues(type))
				if (GetEnumDescription((Enum)value) == text)
					return value;
			return Enum.Parse(type, text);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (value is Enum && destinationType == typeof(string))
				return GetEnumDescription((Enum)value);
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
				return GetEnumValue(enumType, (string)value);
			return base.ConvertFrom(context, culture, value);
		}
	}
}
