// The start: does the host's part for one chart. Loads a data file into bars of the chosen period,
// runs a plug-in class (indicator or strategy) over every bar, prints its last values, then shows
// the chart.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Hosting;
using NinjaTrader.Indicator;

static class Program
{
	const string Usage = "Example <plug-in class> <data file> [--period Minute:1] [--style LineOnClose] [--tick 0.25] [--point-value 50]\n" +
		"        [--instrument \"ES 12-26\"] [--type Future] [--session 09:30-16:00] [--set Property=Value]... [--userdata dir] [--realtime bars] [--close-after seconds] [--no-window]";

	[STAThread]
	static int Main(string[] args)
	{
		if (args.Length < 2) { Console.Error.WriteLine(Usage); return 2; }
		Type type = AppDomain.CurrentDomain.GetAssemblies().Concat(new[] { typeof(Indicator).Assembly })
			.SelectMany(a => a.GetTypes()).FirstOrDefault(t => (t.Name == args[0] || t.FullName == args[0]) && typeof(NinjaScriptBase).IsAssignableFrom(t) && !t.IsAbstract);
		if (type == null) { Console.Error.WriteLine("No plug-in class named " + args[0]); return 2; }

		ChartSettings settings = new ChartSettings();
		int closeAfter = 0;
		bool window = true;
		var properties = new System.Collections.Generic.List<string[]>();
		for (int i = 2; i < args.Length; i++)
		{
			string value = i + 1 < args.Length ? args[i + 1] : "";
			switch (args[i])
			{
				case "--period": settings.SetPeriod(value); i++; break;
				case "--style": settings.Style = (ChartStyleType)Enum.Parse(typeof(ChartStyleType), value, true); i++; break;
				case "--tick": settings.TickSize = double.Parse(value, CultureInfo.InvariantCulture); i++; break;
				case "--point-value": settings.PointValue = double.Parse(value, CultureInfo.InvariantCulture); i++; break;
				case "--instrument": settings.Instrument = value; i++; break;
				case "--type": settings.InstrumentType = (InstrumentType)Enum.Parse(typeof(InstrumentType), value, true); i++; break;
				case "--session":
					string[] hours = value.Split('-');
					settings.SessionBegin = TimeSpan.Parse(hours[0], CultureInfo.InvariantCulture);
					settings.SessionEnd = TimeSpan.Parse(hours[1], CultureInfo.InvariantCulture);
					i++; break;
				case "--set": properties.Add(value.Split(new[] { '=' }, 2)); i++; break;
				case "--userdata": Core.UserDataDir = value; i++; break;
				case "--realtime": settings.RealtimeBars = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
				case "--close-after": closeAfter = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
				case "--no-window": window = false; break;
				default: Console.Error.WriteLine(Usage); return 2;
			}
		}

		ChartRun run = new ChartRun(settings, DataStore.Load(args[1]), () =>
		{
			NinjaScriptBase script = (NinjaScriptBase)Activator.CreateInstance(type);
			foreach (string[] p in properties)
			{
				PropertyDescriptor pd = TypeDescriptor.GetProperties(script).Find(p[0], true);
				if (pd == null) throw new ArgumentException("No property " + p[0] + " on " + type.Name);
				pd.SetValue(script, pd.Converter.ConvertFromInvariantString(p[1]));
			}
			return script;
		});
		Console.WriteLine("{0}: {1} bars of {2} {3}", run.Instrument.FullName, run.Bars.Count, settings.PeriodValue, settings.PeriodType);
		NinjaScriptBase ran = run.Run();
		PrintLastValues(ran);
		run.Report(Console.Out);
		if (window)
			run.Show(type.Name + " - " + run.Instrument.FullName, closeAfter);
		else
			run.Terminate();
		return 0;
	}

	static void PrintLastValues(NinjaScriptBase script)
	{
		for (int p = 0; p < script.Values.Length && p < script.Plots.Count; p++)
		{
			DataSeries values = script.Values[p];
			int last = Enumerable.Range(0, script.Bars.Count).LastOrDefault(i => values.IsValidPlot(i));
			if (values.IsValidPlot(last))
				Console.WriteLine("{0} {1}: {2} at {3:yyyy-MM-dd HH:mm}", script.Name, script.Plots[p].Name, values.Get(last).ToString(CultureInfo.InvariantCulture), script.Bars.GetTime(last));
		}
	}
}
