// Stand-in for the trading-chart host's property-grid helpers (NinjaTrader.Gui.Design and
// NinjaTrader.Gui.Globals). Written from how the project calls them; not the host's code.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace NinjaTrader.Gui
{
	public static class Globals
	{
		public static Pen Clone(Pen pen) { return pen == null ? null : (Pen)pen.Clone(); }
	}
}

namespace NinjaTrader.Gui.Design
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Event)]
	public class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
	{
		public DisplayNameAttribute(string displayName) : base(displayName) { }

		/// <summary>Gives the named property of the collection another display name, in its place.</summary>
		public static void SetDisplayName(PropertyDescriptorCollection collection, string name, string displayName)
		{
			PropertyDescriptor pd = collection.Find(name, true);
			if (pd == null) return;
			int index = collection.IndexOf(pd);
			collection.RemoveAt(index);
			collection.Insert(index, new RenamedProperty(pd, displayName));
		}

		sealed class RenamedProperty : PropertyDescriptor
		{
			readonly PropertyDescriptor inner;
			readonly string displayName;
			public RenamedProperty(PropertyDescriptor inner, string displayName) : base(inner) { this.inner = inner; this.displayName = displayName; }
			public override string DisplayName { get { return displayName; } }
			public override Type ComponentType { get { return inner.ComponentType; } }
			public override bool IsReadOnly { get { return inner.IsReadOnly; } }
			public override Type PropertyType { get { return inner.PropertyType; } }
			public override bool CanResetValue(object component) { return inner.CanResetValue(component); }
			public override object GetValue(object component) { return inner.GetValue(component); }
			public override void ResetValue(object component) { inner.ResetValue(component); }
			public override void SetValue(object component, object value) { inner.SetValue(component, value); }
			public override bool ShouldSerializeValue(object component) { return inner.ShouldSerializeValue(component); }
		}
	}

	/// <summary>Marks a setting that changes only how a script looks.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class VisualizationOnlyAttribute : Attribute { }

	/// <summary>A pen in a form the XML serializer can keep: colour name, dash style, width.</summary>
	public class SerializablePen
	{
		public string Color { get; set; }
		public DashStyle DashStyle { get; set; }
		public float Width { get; set; }

		public SerializablePen() { Color = "Black"; Width = 1; }

		public static SerializablePen FromPen(Pen pen)
		{
			return new SerializablePen { Color = SerializableColor.ToString(pen.Color), DashStyle = pen.DashStyle, Width = pen.Width };
		}

		public static Pen ToPen(SerializablePen pen)
		{
			return new Pen(SerializableColor.FromString(pen.Color), pen.Width) { DashStyle = pen.DashStyle };
		}
	}

	/// <summary>A font in a form the XML serializer can keep.</summary>
	public class SerializableFont
	{
		public string Name { get; set; }
		public float Size { get; set; }
		public FontStyle Style { get; set; }

		public SerializableFont() { Name = "Arial"; Size = 8; }

		public static SerializableFont FromFont(Font font) { return new SerializableFont { Name = font.Name, Size = font.Size, Style = font.Style }; }
		public static Font ToFont(SerializableFont font) { return new Font(font.Name, font.Size, font.Style); }
	}

	/// <summary>Colours as text: a known name, else ARGB as a number.</summary>
	public static class SerializableColor
	{
		public static string ToString(Color color)
		{
			return color.IsNamedColor ? color.Name : color.ToArgb().ToString(CultureInfo.InvariantCulture);
		}

		public static Color FromString(string value)
		{
			int argb;
			value = value.Trim();
			return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out argb) ? Color.FromArgb(argb) : Color.FromName(value);
		}
	}

	/// <summary>Property-grid editor of a pen: no drop-down of its own here.</summary>
	public class PenEditor : UITypeEditor { }

	/// <summary>Shows a pen's parts in the property grid.</summary>
	public class PenConverter : ExpandableObjectConverter { }
}
