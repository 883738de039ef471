/*
 * COM interface with a fixed Guid through which managed code drives an external indicator engine.
 * The setup calls (log, SetDiagnostic, Init, SetDirectories, DeInit, CreateIndicator) take no
 * indicator id, while every member from DestroyIndicator on takes an int id first. Bars can be
 * pushed with the time as a string, a double or a DateTime, and properties are set by name and
 * type. Series values, drawing objects, alerts and position data come back through return values
 * and ref parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace IndCOM
{
	/// <summary>
	/// The Guid fixes the interface identity COM clients bind to, so changing it breaks callers
	/// built against the old identifier.
	/// </summary>
	[Guid("D80A5302-3EAB-492c-B9BF-E48ECF7DB13D")]
	public interface IIndCom
	{
		int log(string msg);

		int SetDiagnostic(int flag);

		int MapAdd(int id, long key, long value);

		long MapGet(int id, long key);

		int Init(string platform);

		int SetDirectories(string installDir, string userDir);

		int DeInit();

		int CreateIndicator(string indName);

		int DestroyIndicator(int id, double debug);

		int Setup(int id, string symbolName, double tickSize, double pointValue, string period, double periodValue);

		int BarTS(int id, int barNo, string time, double open, double high, double low, double close, int volume, int historical);

		int Bar_eSignal(int id, int barNo, double time, double open, double high, double low, double close, int volume, int historical);

		int Bar(int id, int barNo, DateTime time, double open, double high, double low, double close, int volume, int historical);

		int SetPropertyString(int id, string properyName, string value);

		int SetPropertyInt(int id, string properyName, int value);

		int SetPropertyDouble(int id, string properyName, double value);

		int SetPropertyBool(int id, string properyName, bool value);

		string GetPropertyString(int id, string properyName);

		string GetString(int id, int strId);

		double GetSeriesValue(int id, string seriesName, int barsAgo);

		long GetDrawObject_Removed(int id);

		long GetDrawObjects(int id);

		int GetDrawObjectType(int id, long tag);

		/// <summary>
		/// Each draw getter fills its ref arguments with the fields of the object named by tag;
		/// several text-like values, such as text and fontName, arrive as ints rather than strings.
		/// </summary>
		int GetDraw_Line(int id, long tag, ref int barNo, ref double price1, ref int barNo2, ref double price2, ref int width, ref int color, ref int style);

		int GetDraw_Text(int id, long tag, ref int text, ref int barNo, ref double price, ref int color, ref int fontName, ref double fontSize, ref int hAlign, ref int vAlign);

		int GetDraw_Marker(int id, long tag, ref int text, ref int barNo, ref double price, ref int textColor, ref int fontName, ref double fontSize, ref int frame, ref int markerColor, ref int direction, ref int width, ref int markerPlotMode);

		int GetDraw_Rectangle(int id, long tag, ref int barNo1, ref double price1, ref int barNo2, ref double price2, ref int width, ref int color);

		int GetObject_Alert(int id, long tag, ref int msg, ref int foreColor, ref int backColor, ref int emailSubject);

		int GetObject_PlaySound(int id, long tag, ref int fileName);

		int GetBarColor(int id, ref int color);

		int SetMouseClick(int id, int barNo, double price);

		int ClearMouseClicks(int id);

		int ButtonOp(int id, string op);

		int Entry(int id, string name, int direction, int qnt);

		int Exit(int id);

		int EntryLimit(int id, string name, int direction, double price, int qnt);

		int SetStopLoss(int id, double price);

		int SetProfitTarget(int id, int index, int qnt, double price);

		int ExecuteOrder(int id);

		int CancelOrder(int id);

		int GetPosition(int id);

		int GetProfit(int id, ref double pnl);
	}
}
