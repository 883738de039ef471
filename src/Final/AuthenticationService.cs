using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Final
{
	/// <summary>
	/// SOAP client of the licence web service (LicenseAPI.asmx) that LicenseClient calls.
	/// </summary>
	[WebServiceBinding(Name = "LicenseAPISoap", Namespace = "http://tempuri.org/")]
	public class AuthenticationService : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("http://tempuri.org/CheckLicenseV2", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
		public byte[] CheckLicenseV2(string key, byte[] args)
		{
			return (byte[])this.Invoke("CheckLicenseV2", new object[] { key, args })[0];
		}

		[SoapDocumentMethod("http://tempuri.org/ActivateMachine", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
		public string ActivateMachine(string vendorCode, string moduleName, string machineId, string productKey)
		{
			return (string)this.Invoke("ActivateMachine", new object[] { vendorCode, moduleName, machineId, productKey })[0];
		}
	}

	public class ActivateMachineCompletedEventArgs : AsyncCompletedEventArgs
	{
		internal ActivateMachineCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
	}

	public class CheckLicenseCompletedEventArgs : AsyncCompletedEventArgs
	{
		internal CheckLicenseCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
	}

	public class CheckLicenseV2CompletedEventArgs : AsyncCompletedEventArgs
	{
		internal CheckLicenseV2CompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
	}

	public class RegisterSaleCompletedEventArgs : AsyncCompletedEventArgs
	{
		internal RegisterSaleCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
	}
}
