// Stand-in for the trading-chart host's core (NinjaTrader.Cbi): user folder, machine id, globals,
// instruments and the order/position enums. Written from how the project calls it; not the host's code.
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace NinjaTrader.Cbi
{
	public enum InstrumentType { Future, Stock, Index, Currency, Option }
	public enum LogLevel { Information, Warning, Error, Alert }
	public enum MarketPosition { Flat, Long, Short }
	public enum OrderAction { Buy, BuyToCover, Sell, SellShort }
	public enum OrderType { Market, Limit, Stop, StopLimit, Unknown, StopMarket = Stop }
	public enum OrderState { Accepted, Cancelled, Filled, Initialized, PartFilled, PendingCancel, PendingChange, PendingSubmit, Rejected, Unknown, Working }
	public enum TimeInForce { Day, Gtc }
	public enum ErrorCode { NoError, OrderRejected, UnableToCancelOrder, UnableToChangeOrder, UnableToSubmitOrder }
	public enum PerformanceUnit { Currency, Percent, Points, Ticks }

	/// <summary>The host's folders. UserDataDir ends in a backslash; its place is a setting (NT_USERDATADIR).</summary>
	public static class Core
	{
		static string userDataDir;

		public static string UserDataDir
		{
			get
			{
				if (userDataDir == null)
				{
					string dir = Environment.GetEnvironmentVariable("NT_USERDATADIR");
					if (string.IsNullOrEmpty(dir))
						dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "NinjaTraderUserData");
					UserDataDir = dir;
				}
				return userDataDir;
			}
			set
			{
				string dir = value.TrimEnd('\\', '/');
				foreach (string sub in new[] { "", "templates", "log", "trace" })
					Directory.CreateDirectory(Path.Combine(dir, sub));
				userDataDir = dir + "\\";
			}
		}
	}

	public static class License
	{
		/// <summary>An id of this machine: a hash of its name, in upper-case hex.</summary>
		public static string MachineId
		{
			get
			{
				using (var md5 = System.Security.Cryptography.MD5.Create())
					return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "");
			}
		}
	}

	/// <summary>Runs delegates on the chart's UI thread; with no chart shown, at once on the caller's.</summary>
	public class SynchronizeInvoker
	{
		public Control Target { get; set; }

		public void AsyncInvoke(Delegate method, object[] args)
		{
			Control target = Target;
			if (target != null && target.IsHandleCreated && !target.IsDisposed)
				target.BeginInvoke(method, args);
			else
				method.DynamicInvoke(args);
		}
	}

	public static class Globals
	{
		public static readonly DateTime MinDate = new DateTime(1800, 1, 1);
		public static readonly DateTime MaxDate = new DateTime(2099, 12, 1);
		public static CultureInfo CurrentCulture { get { return CultureInfo.InvariantCulture; } }
		public static readonly SynchronizeInvoker SynchronizeInvoke = new SynchronizeInvoker();
	}

	public class MasterInstrument
	{
		public string Name { get; set; }
		public double TickSize { get; set; }
		public double PointValue { get; set; }
		public InstrumentType InstrumentType { get; set; }

		public MasterInstrument(string name, double tickSize, double pointValue, InstrumentType type)
		{ Name = name; TickSize = tickSize; PointValue = pointValue; InstrumentType = type; }

		public double Round2TickSize(double price) { return Math.Round(Math.Round(price / TickSize) * TickSize, 10); }

		/// <summary>-1, 0 or 1: equal when the prices are within half a tick.</summary>
		public int Compare(double price1, double price2)
		{
			double diff = price1 - price2;
			if (Math.Abs(diff) < TickSize / 2) return 0;
			return diff > 0 ? 1 : -1;
		}

		public string FormatPrice(double price)
		{
			int decimals = 0;
			for (double t = TickSize; decimals < 10 && Math.Abs(t - Math.Round(t)) > 1e-9; t *= 10) decimals++;
			return Round2TickSize(price).ToString("F" + decimals, CultureInfo.InvariantCulture);
		}
	}

	public class Instrument
	{
		public MasterInstrument MasterInstrument { get; private set; }
		public string FullName { get; private set; }
		public Instrument(string fullName, MasterInstrument master) { FullName = fullName; MasterInstrument = master; }
		public override string ToString() { return FullName; }
	}
}
