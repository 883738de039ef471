/*
 * Saves a study's public properties to a named template with IniFile and reads them back into
 * another study object. The template file is kept under the user data folder as
 * templates/Study_<name>.ini, in a section named after the study type's full name. The tests also
 * check that a missing template changes nothing, that an unparsable value costs only its own
 * property, that keys are read without regard to case, and that the property grid's template list
 * offers the saved name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using Final;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Design;
using Xunit;

public class IniFileTests
{
	/// <summary>A study with a public property of each kind IniFile keeps.</summary>
	public class Study
	{
		public int Period { get; set; }
		public double Factor { get; set; }
		public bool Enabled { get; set; }
		public string Label { get; set; }
		public DateTime Start { get; set; }
		public Color Tint { get; set; }
		public SerializablePen Line { get; set; }
		public DayOfWeek Day { get; set; }
		/// <summary>
		/// Saved as 7, yet the test expects it to read back as 0, so this property is neither
		/// written nor read.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public int Ignored { get; set; }
	}

	/// <summary>
	/// Sets every kept property to a value other than its default, so a read that changes nothing
	/// is caught.
	/// </summary>
	static Study Saved()
	{
		return new Study
		{
			Period = 14, Factor = 2.5, Enabled = true, Label = "probe", Start = new DateTime(2026, 12, 14), Tint = Color.FromArgb(10, 20, 30, 40),
			Line = new SerializablePen { Color = "Red", DashStyle = DashStyle.Dot, Width = 3 }, Day = DayOfWeek.Friday, Ignored = 7,
		};
	}

	[Fact]
	public void SavedPropertiesReadBackIntoAStudyAndTheTemplateIsListed()
	{
		IniFile.SaveProperties("Default", Saved());

		// The study gets its own pen before the read, and the asserts then find the saved pen's
		// color, dash style and width in it.
		var read = new Study { Line = new SerializablePen() };
		IniFile.ReadProperties("Default", read);
		Assert.Equal(14, read.Period);
		Assert.Equal(2.5, read.Factor);
		Assert.True(read.Enabled);
		Assert.Equal("probe", read.Label);
		Assert.Equal(new DateTime(2026, 12, 14), read.Start);
		// Compared as ARGB integers, since Color equality also takes a color's name into account.
		Assert.Equal(Color.FromArgb(10, 20, 30, 40).ToArgb(), read.Tint.ToArgb());
		// Width comes back as a float, so the expected array holds 3f for the element-wise object
		// comparison to match.
		Assert.Equal(new object[] { "Red", DashStyle.Dot, 3f }, new object[] { read.Line.Color, read.Line.DashStyle, read.Line.Width });
		Assert.Equal(DayOfWeek.Friday, read.Day);
		Assert.Equal(0, read.Ignored);
		Assert.Contains("[" + typeof(Study).FullName + "]", File.ReadAllLines(Core.UserDataDir.Replace('\\', '/') + "templates/Study_Default.ini"));

		var context = new Context(read);
		// With a context whose Instance is the study, the converter lists the template names saved
		// for that study type.
		Assert.Contains("Default", new IniFile.LoadFileList().GetStandardValues(context).Cast<string>());
	}

	[Fact]
	public void AMissingTemplateLeavesTheStudyAndABadValueOnlyItsProperty()
	{
		var study = new Study { Period = 3, Label = "kept" };
		// No template named "Nothing" was saved, so the study keeps its values.
		IniFile.ReadProperties("Nothing", study);
		Assert.Equal(3, study.Period);

		IniFile.SaveProperties("Broken", Saved());
		var ini = new IniFile(Core.UserDataDir + "templates\\Study_Broken.ini");
		// Overwrites only Period in the saved template, with text that cannot be read as an int.
		ini.IniWriteValue(typeof(Study).FullName, "Period", "not a number");
		var read = new Study { Period = 3, Line = new SerializablePen() };
		IniFile.ReadProperties("Broken", read);
		// Period keeps its value from before the read while Label still loads, so the bad entry is
		// skipped alone.
		Assert.Equal(3, read.Period);
		Assert.Equal("probe", read.Label);
		// The key "period" finds the entry written as "Period", and an absent key reads as an
		// empty string.
		Assert.Equal("not a number", ini.IniReadValue(typeof(Study).FullName, "period"));
		Assert.Equal("", ini.IniReadValue(typeof(Study).FullName, "NoSuchKey"));
	}

	/// <summary>The property grid's context for a study.</summary>
	class Context : ITypeDescriptorContext
	{
		public Context(object instance) { Instance = instance; }
		/// <summary>
		/// Instance is the only member the list needs. The other members return null or do nothing.
		/// </summary>
		public object Instance { get; private set; }
		public IContainer Container { get { return null; } }
		public PropertyDescriptor PropertyDescriptor { get { return null; } }
		public object GetService(Type serviceType) { return null; }
		public void OnComponentChanged() { }
		public bool OnComponentChanging() { return true; }
	}
}
