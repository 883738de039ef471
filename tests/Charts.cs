using System;
using System.Collections.Generic;
using NinjaTrader.Data;
using NinjaTrader.Hosting;
using NinjaTrader.Indicator;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Charts of made-up data, run through the host stand-in as the start runs them.</summary>
static class Charts
{
	static Charts()
	{
		NinjaTrader.Cbi.Core.UserDataDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tests-userdata-" + Guid.NewGuid().ToString("N"));
	}

	/// <summary>Minute records from start: each (open, high, low, close, volume) one minute after the last.</summary>
	public static List<Bar> Minutes(DateTime start, params double[][] bars)
	{
		var list = new List<Bar>();
		for (int i = 0; i < bars.Length; i++)
			list.Add(new Bar(bars[i][0], bars[i][1], bars[i][2], bars[i][3], (long)bars[i][4], start.AddMinutes(i + 1)));
		return list;
	}

	/// <summary>n minute bars a day for the given days, closes stepping by step around a base price.</summary>
	public static List<Bar> Days(DateTime firstDay, int days, TimeSpan open, int n, double basePrice, double step)
	{
		var list = new List<Bar>();
		for (int d = 0; d < days; d++)
			for (int i = 0; i < n; i++)
			{
				double c = basePrice + d + step * (i % 7);
				list.Add(new Bar(c, c + 0.5, c - 0.5, c, 100, firstDay.AddDays(d) + open + TimeSpan.FromMinutes(i + 1)));
			}
		return list;
	}

	/// <summary>Records written as in a data file: "yyyyMMdd HHmmss;open;high;low;close;volume".</summary>
	public static List<Bar> Records(params string[] lines)
	{
		string path = System.IO.Path.GetTempFileName();
		System.IO.File.WriteAllLines(path, lines);
		try { return DataStore.Load(path); }
		finally { System.IO.File.Delete(path); }
	}

	/// <summary>A private field of the project's code, read as the test needs it.</summary>
	public static T Field<T>(object owner, string name)
	{
		return (T)FindField(owner, name).GetValue(owner);
	}

	/// <summary>The field of that name on the owner's type or the nearest base type declaring it.</summary>
	static System.Reflection.FieldInfo FindField(object owner, string name)
	{
		for (Type type = owner.GetType(); ; type = type.BaseType)
		{
			var field = type.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
			if (field != null) return field;
		}
	}

	public static void SetField(object owner, string name, object value)
	{
		FindField(owner, name).SetValue(owner, value);
	}

	public static ChartRun Chart<T>(List<Bar> records, ChartSettings settings = null, Action<T> configure = null) where T : NinjaScriptBase, new()
	{
		return new ChartRun(settings ?? new ChartSettings(), records, () =>
		{
			T script = new T();
			if (configure != null) configure(script);
			return script;
		});
	}

	public static T Run<T>(List<Bar> records, ChartSettings settings = null, Action<T> configure = null) where T : NinjaScriptBase, new()
	{
		return (T)Chart(records, settings, configure).Run();
	}
}
