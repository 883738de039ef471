/*
 * Tests the licensing classes with no license server in reach. A KeyStore keeps session pairs in
 * an XML file across instances and reports nothing for an unreadable file. A license check is
 * refused and shows a message dialog. An activation throws a web error and leaves the request's
 * status unknown. The evaluation dialog hands over to the key form, which shows the request's
 * status. Every test uses its own key-store path, so the tests share no stored sessions.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class LicenseTests
{
	/// <summary>
	/// A GUID in "N" format (32 hex digits) before the name makes each path unique.
	/// </summary>
	static string Temp(string name)
	{
		return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
	}

	[Fact]
	public void KeyStoreKeepsItsPairsAcrossInstancesAndForgetsAnUnreadableFile()
	{
		string file = Temp("keystore.xml");
		// One instance stores the pair; a second instance opened on the same file must find it.
		new KeyStore(file).Store("VENDOR_MODULE", "session key", "session args");

		string key, args;
		var store = new KeyStore(file);
		Assert.True(store.TryGetSession("VENDOR_MODULE", out key, out args));
		Assert.Equal(new[] { "session key", "session args" }, new[] { key, args });
		Assert.False(store.TryGetSession("OTHER", out key, out args));

		// Truncated XML. The store reading it must report no session rather than fail.
		File.WriteAllText(file, "<ArrayOfKeyStorePair><KeyStorePair><key>");
		Assert.False(new KeyStore(file).TryGetSession("VENDOR_MODULE", out key, out args));
	}

	[Fact]
	public void WithTheServerOutOfReachACheckIsRefusedAndAnActivationFails()
	{
		var client = new LicenseClient(Temp("keystore.xml"), "machine");
		string message, comments;
		bool valid = client.CheckLicense("VENDOR", "Module", "Provider", "Product", "mail@example.invalid", "www.example.invalid", 1.0, out message, out comments, null);

		Assert.False(valid);
		Assert.StartsWith("Unable to connect to the License Server", message);
		// the failure message is shown
		var dialog = Application.OpenForms.OfType<LicenseMessageDialog>().Single();
		Assert.Equal("Product License", dialog.Text);
		// Closing it keeps the dialog out of later lookups among the open forms.
		dialog.Close();

		var request = new LicenseRequest { VendorCode = "VENDOR", ModuleName = "Module", MachineId = "machine", ProductKey = "KEY" };
		// The web error reaches the caller, and the request's Status stays Unknown.
		Assert.ThrowsAny<System.Net.WebException>(() => client.ActivateMachine(request));
		Assert.Equal(LicenseStatus.Unknown, request.Status);
	}

	[Fact]
	public void TheEvaluationDialogOpensTheKeyFormWhichShowsTheRequestsStatus()
	{
		var client = new LicenseClient(Temp("keystore.xml"), "machine");
		// The message MaxAuthenticationsExceeded must appear on the key form as the status text
		// "Max Activation Exceed".
		var request = new LicenseRequest { ProductName = "Product", VendorCode = "VENDOR", ModuleName = "Module", ExtraCode = "mail@example.invalid", Status = LicenseStatus.Invalid, Message = "MaxAuthenticationsExceeded", ExpiryDate = new DateTime(2026, 12, 31) };
		var evaluation = new EvaluationDialog(client, request);
		evaluation.Show();
		Assert.Contains("Invalid", evaluation.Controls["msgLabel"].Text);

		((Button)evaluation.Controls["btnKey"]).PerformClick();
		LicenseKeyForm form = Application.OpenForms.OfType<LicenseKeyForm>().Single();
		// Opening the key form disposes the evaluation dialog.
		Assert.True(evaluation.IsDisposed);
		Assert.Equal("Product Activate", form.Text);
		Assert.Equal("Max Activation Exceed", form.Controls["licenseStatus"].Text);
		Assert.Contains("Vendor Code: VENDOR", form.Controls["msgLabel"].Text);

		((Button)form.Controls["btnCancel"]).PerformClick();
		// Cancel closes and disposes the key form.
		Assert.True(form.IsDisposed);
	}
}
