/*
 * Checks licenses for vendor/module pairs against a license server and keeps an encrypted local
 * cache of good results so later checks can pass without a network round trip. CheckLicense is the
 * entry point: it keeps one LicenseRequest per module in a shared table, tries the KeyStore cache
 * through TryLoadCachedLicense, and otherwise asks the server through RequestServerLicense. Server
 * traffic and cache entries use the same envelope: a fresh TripleDES key and IV, RSA-encrypted and
 * length-prefixed by EncryptSessionKey, plus an encrypted XML <Values> block. After a server
 * answer, CheckAPILicenseStatus rewrites the cache and schedules CheckForExpiry, which may show a
 * dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
namespace Final
{
	/// <summary>
	/// One cache entry as written to the XML file; public fields and a parameterless constructor
	/// let XmlSerializer round-trip it.
	/// </summary>
	public class KeyStorePair
	{
		public string key;
		public string sessionKey;
		public string sessionArgs;
		public KeyStorePair()
		{
		}
		public KeyStorePair(string key, string sessionKey, string sessionArgs)
		{
			this.key = key;
			this.sessionKey = sessionKey;
			this.sessionArgs = sessionArgs;
		}
	}
}
/// <summary>
/// XML-file-backed map from module key to encrypted session key and arguments. Every Store rewrites
/// the whole file.
/// </summary>
internal class KeyStore
{
	private string xmlFile;
	private Dictionary<string, Final.KeyStorePair> dictionary = new Dictionary<string, Final.KeyStorePair>();
	internal KeyStore(string xmlFile)
	{
		this.xmlFile = xmlFile;
		this.Load();
	}
	/// <summary>
	/// Replaces the in-memory map with the file's contents. Any failure empties the store rather
	/// than keeping part of it: a missing file, bad XML, or two entries with the same key (Add
	/// throws).
	/// </summary>
	private void Load()
	{
		Monitor.Enter(this);
		try
		{
			try
			{
				List<Final.KeyStorePair> list = new List<Final.KeyStorePair>();
				StreamReader textReader = new StreamReader(this.xmlFile);
				XmlSerializer xmlSerializer = new XmlSerializer(list.GetType());
				list = (List<Final.KeyStorePair>)xmlSerializer.Deserialize(textReader);
				textReader.Close();
				this.dictionary.Clear();
				using (List<Final.KeyStorePair>.Enumerator enumerator = list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Final.KeyStorePair current = enumerator.Current;
						this.dictionary.Add(current.key, current);
					}
				}
			}
			catch (Exception)
			{
				this.dictionary.Clear();
			}
		}
		finally
		{
			Monitor.Exit(this);
		}
	}
	/// <summary>
	/// Called only from Store while the lock is held. Write errors are swallowed, so memory can
	/// hold an entry that the file does not.
	/// </summary>
	private void Save()
	{
		try
		{
			List<Final.KeyStorePair> list = new List<Final.KeyStorePair>();
			foreach (Final.KeyStorePair current in this.dictionary.Values)
			{
				list.Add(current);
			}
			using (StreamWriter streamWriter = new StreamWriter(this.xmlFile))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(list.GetType());
				xmlSerializer.Serialize(streamWriter, list);
				streamWriter.Close();
				streamWriter.Dispose();
			}
		}
		catch (Exception)
		{
		}
	}
	/// <summary>
	/// Replaces any existing entry for the key and persists at once.
	/// </summary>
	internal void Store(string key, string sessionKey, string sessionArgs)
	{
		Monitor.Enter(this);
		try
		{
			this.dictionary[key] = new Final.KeyStorePair(key, sessionKey, sessionArgs);
			this.Save();
		}
		finally
		{
			Monitor.Exit(this);
		}
	}
	/// <summary>
	/// Outputs are empty strings when the key is absent.
	/// </summary>
	internal bool TryGetSession(string key, out string sessionKey, out string sessionArgs)
	{
		sessionKey = "";
		sessionArgs = "";
		Final.KeyStorePair keyStorePair;
		bool result;
		if (this.dictionary.TryGetValue(key, out keyStorePair))
		{
			sessionKey = keyStorePair.sessionKey;
			sessionArgs = keyStorePair.sessionArgs;
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}
}
/// <summary>
/// Shared state for one module's license check. It is filled in by CheckLicense, overwritten by
/// ReadLicense, and locked during updates.
/// </summary>
internal class LicenseRequest
{
	internal string VendorCode;
	internal string ModuleName;
	internal string MachineId;
	internal LicenseStatus Status;
	internal DateTime ExpiryDate;
	internal string Message;
	internal double Version;
	internal string Provider;
	internal string ProductName;
	internal string ExtraCode;
	internal string ExtraInfo;
	internal string ProductKey;
	internal string SaleComments;
	internal EventHandler Completed;
	/// <summary>
	/// A non-empty product key is printed as asterisks.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0} {1} {2} Status:{3} Expiry:{4} Msg:{5} Key:{6} Sale:{7} Chahed:{8} Handled:{9}", new object[]
		{
			this.VendorCode,
			this.ModuleName,
			this.MachineId,
			this.Status,
			this.ExpiryDate,
			this.Message,
			string.IsNullOrEmpty(this.ProductKey) ? this.ProductKey : "****",
			this.SaleComments,
			this.IsCached,
			this.IsHandled
		});
	}
	internal string DisplayMessage = "";
	/// <summary>
	/// IsCached means the current answer came from the local cache. IsHandled means the latest
	/// result has already been saved and had its expiry checked.
	/// </summary>
	internal bool IsCached = false;
	internal bool IsHandled = false;
	public LicenseRequest()
	{
	}
}
internal class LicenseClient
{
	private delegate void LicenseCheckCallback(LicenseRequest license);
	private const bool IsDebug = false;
	private const string EXPONENT_PUBKEYS = "<RSAKeyValue><Modulus>moPEZ05nMO1NMsg5i8ompYgJTMLAVfNHK+vr7HIVb+PPpURDlMm9arbI+b+D78w06aA06H+Kj6S6/F332JEWyl5Pf1srlnRFS9R2rI0a8XbIeG9ox+X5dGrugz9DqctJ+IJSj2ouL0cBuV3MV5Gg56DA5qfgZEsCY0bu4Qgi0Xc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
	private const string EXPONENT_PRIVKEYS = "YOUR_RSA_PRIVATE_KEY_XML";
	private const string EXPONENT_PRIVKEYS_PUBLIC = "<RSAKeyValue><Modulus>uF/0BNXoPHhpEd2r7hazI/1NlimcB9aM9S1CtwUoUx6q0MStQLD8N7L0XgK/D0Ps2F8iAg+r+C3eNyy3f2Zi0g/q1o+maWo5tAr8xMKQb8Dp5f3WMxf8D8ECI0Nyw69lnwzC1520JBJFRj4xUKiynnjM/YuHFx84ccVagxPaQOc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
	internal static LicenseClient Instance;
	private KeyStore keystore;
	private Final.AuthenticationService authenticationService;
	[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "OutputDebugString")]
	private static extern void OutputDebugString(string message);
	private void Log(string format, params object[] args)
	{
		this.logger.LogMessage("INFO", string.Format(format, args));
	}
	internal string MachineId = "xxx";
	private string licenseserverUrl = "http://license.example/Services/LicenseAPI.asmx";
	private string licenseserverDevUrl = "http://localhost:48084/Services/LicenseAPI.asmx";
	/// <summary>
	/// Requests keyed by upper-cased, trimmed vendor code plus module name, e.g. "ab " and "Mod"
	/// give "ABMOD". A module is therefore checked only once per client lifetime.
	/// </summary>
	private Dictionary<string, LicenseRequest> tasks = new Dictionary<string, LicenseRequest>();
	private Final.Logger logger = new Final.Logger("License", "License", "License");
	/// <summary>
	/// Created on first server request and reused.
	/// </summary>
	private RSACryptoServiceProvider pubkey = null;
	public string ClientLabel = "";
	internal LicenseClient(string keyStoreFile, string machineId)
	{
		this.keystore = new KeyStore(keyStoreFile);
		this.MachineId = machineId;
		this.authenticationService = new Final.AuthenticationService();
		this.authenticationService.Url = this.licenseserverUrl;
		this.authenticationService.AllowAutoRedirect = true;
		this.Log("Create FinalLicenseClient: KeyStore: {0} URL:{1}", new object[]
		{
			keyStoreFile,
			this.licenseserverUrl
		});
	}
	/// <summary>
	/// The first call for a key does the whole check synchronously and returns "DisplayMessage:
	/// Message". Later calls return the stored result. When a background refresh has finished
	/// (IsCached true, IsHandled false), a later call first runs CheckAPILicenseStatus to save the
	/// fresh result and schedule the expiry check.
	/// </summary>
	internal bool CheckLicense(string vendorCode, string moduleName, string provider, string productName, string extraCode, string extraInfo, double version, out string msg, out string saleComments, EventHandler evh)
	{
		string key = vendorCode.ToUpper().Trim() + moduleName.ToUpper().Trim();
		bool flag = false;
		Dictionary<string, LicenseRequest> obj;
		Monitor.Enter(obj = this.tasks);
		LicenseRequest licenseRequest;
		try
		{
			// Only the table lookup is under the table lock, so two first calls for different
			// modules do not block each other.
			if (!this.tasks.TryGetValue(key, out licenseRequest))
			{
				this.Log("New CheckLicense request {0} {1} {2}", new object[]
				{
					vendorCode,
					moduleName,
					provider
				});
				flag = true;
				licenseRequest = new LicenseRequest();
				licenseRequest.VendorCode = vendorCode;
				licenseRequest.ModuleName = moduleName;
				licenseRequest.MachineId = this.MachineId;
				licenseRequest.Provider = provider;
				licenseRequest.ProductName = productName;
				licenseRequest.ExtraCode = extraCode;
				licenseRequest.ExtraInfo = extraInfo;
				licenseRequest.Version = version;
				// The handler is attached only on the call that creates the request.
				licenseRequest.Completed += evh;
				this.tasks.Add(key, licenseRequest);
			}
		}
		finally
		{
			Monitor.Exit(obj);
		}
		bool result;
		if (!flag)
		{
			LicenseRequest licenseRequest2;
			Monitor.Enter(licenseRequest2 = licenseRequest);
			try
			{
				if (licenseRequest.IsCached && !licenseRequest.IsHandled)
				{
					this.CheckAPILicenseStatus(licenseRequest);
				}
				msg = licenseRequest.Message;
				saleComments = licenseRequest.SaleComments;
				result = LicenseClient.IsValid(licenseRequest);
			}
			finally
			{
				Monitor.Exit(licenseRequest2);
			}
		}
		else
		{
			this.Log("Call CheckLicense", new object[0]);
			this.CheckLicenseWithCache(licenseRequest);
			// A cache hit already queued a background refresh, so the follow-up runs on a later
			// call instead.
			if (!licenseRequest.IsCached)
			{
				this.CheckAPILicenseStatus(licenseRequest);
			}
			msg = string.Format("{0}: {1}", licenseRequest.DisplayMessage, licenseRequest.Message);
			saleComments = licenseRequest.SaleComments;
			result = LicenseClient.IsValid(licenseRequest);
		}
		return result;
	}
	/// <summary>
	/// Because IsCached is cleared just above, SaveLicense always runs, so every server result,
	/// whether good or bad, overwrites the cache entry.
	/// </summary>
	private void CheckAPILicenseStatus(LicenseRequest license)
	{
		license.IsCached = false;
		license.IsHandled = true;
		if (!license.IsCached)
		{
			this.SaveLicense(license);
		}
		// CheckForExpiry is handed to the host's invoker with the request as its only argument,
		// rather than being called here.
		NinjaTrader.Cbi.Globals.SynchronizeInvoke.AsyncInvoke(new LicenseClient.LicenseCheckCallback(this.CheckForExpiry), new object[]
		{
			license
		});
	}
	/// <summary>
	/// OK needs no notice. Eval_OK needs none while expiry is at least four days away. Error and
	/// InvalidLicense show the failure message, and every other case shows the evaluation dialog.
	/// Example: Eval_OK expiring in two days gives 2 &lt; 4, so the evaluation dialog opens.
	/// </summary>
	private void CheckForExpiry(LicenseRequest license)
	{
		if (license.Status == LicenseStatus.OK)
		{
			return;
		}
		if (license.Status != LicenseStatus.Eval_OK || license.ExpiryDate < DateTime.Now.AddDays(4.0))
		{
			if (license.Status == LicenseStatus.Error || license.Status == LicenseStatus.InvalidLicense)
			{
				this.ShowFailureMessage(license);
			}
			else
			{
				this.ShowEvaluationDialog(license);
			}
		}
	}
	/// <summary>
	/// A cached answer counts as valid whatever Status holds.
	/// </summary>
	private static bool IsValid(LicenseRequest license)
	{
		return license.IsCached || license.Status == LicenseStatus.OK || license.Status == LicenseStatus.Eval_OK;
	}
	/// <summary>
	/// Accepts a server certificate only when its public key string equals the fixed hex value.
	/// </summary>
	private static bool ValidatePubKey(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
	{
		string publicKeyString = certificate.GetPublicKeyString();
		return publicKeyString == "30818902818100D0EB2D360C3970B84FC95B40BE50891E8EF0A623A2576A81BEE82EA57C131F1A5EF69785F613ED88F8B8947E2A3197A320F671B159D519ABB04DEA6A3F25F1650B947D7FB71217AFAC15DBC8FA03AB115B37851396F3BA9B9AF6A18C72140E1D1D0A0FE9359E33CE4E34906DD1571D3F95021C4837DC0F143A1794B47E6CDF110203010001";
	}
	/// <summary>
	/// Tries the default key container first; if that constructor throws, falls back to the machine
	/// key store. Either way the fixed server public key is loaded.
	/// </summary>
	public static RSACryptoServiceProvider CreateRsaProvider()
	{
		RSACryptoServiceProvider rSACryptoServiceProvider = null;
		try
		{
			rSACryptoServiceProvider = new RSACryptoServiceProvider(1024);
		}
		catch
		{
		}
		if (rSACryptoServiceProvider == null)
		{
			CspParameters cspParameters = new CspParameters
			{
				Flags = CspProviderFlags.UseMachineKeyStore
			};
			rSACryptoServiceProvider = new RSACryptoServiceProvider(1024, cspParameters);
		}
		rSACryptoServiceProvider.FromXmlString(EXPONENT_PUBKEYS);
		return rSACryptoServiceProvider;
	}
	/// <summary>
	/// Writes &lt;Values&gt;&lt;name&gt;value&lt;/name&gt;...&lt;/Values&gt; as UTF-8 through the
	/// encryptor; null values are left out. Closing the writer and crypto stream flushes the final
	/// padded block, which must happen before ToArray. Hashtable order is unspecified, so readers
	/// match elements by name.
	/// </summary>
	public static byte[] EncryptValues(SymmetricAlgorithm symmAlg, Hashtable hashtable)
	{
		MemoryStream memoryStream = new MemoryStream();
		CryptoStream xmlWriter = new CryptoStream(memoryStream, symmAlg.CreateEncryptor(), CryptoStreamMode.Write);
		XmlTextWriter xmlTextWriter = new XmlTextWriter(xmlWriter, Encoding.UTF8);
		xmlTextWriter.WriteStartElement("Values");
		foreach (DictionaryEntry dictionaryEntry in hashtable)
		{
			if (dictionaryEntry.Value != null)
			{
				xmlTextWriter.WriteElementString(dictionaryEntry.Key.ToString(), dictionaryEntry.Value.ToString());
			}
		}
		xmlTextWriter.WriteEndElement();
		xmlTextWriter.Close();
		xmlWriter.Close();
		memoryStream.Flush();
		byte[] result = memoryStream.ToArray();
		return result;
	}
	/// <summary>
	/// Layout is [4-byte length][RSA(Key)][4-byte length][RSA(IV)], then Base64. With a 1024-bit
	/// key each ciphertext is 128 bytes, so 264 bytes become 352 Base64 characters.
	/// DecryptSessionKeys reads the same layout.
	/// </summary>
	public static string EncryptSessionKey(RSACryptoServiceProvider rsaCrypt, SymmetricAlgorithm symmAlg)
	{
		MemoryStream memoryStream = new MemoryStream();
		byte[] buffer = rsaCrypt.Encrypt(symmAlg.Key, false);
		byte[] buffer2 = rsaCrypt.Encrypt(symmAlg.IV, false);
		int value = buffer.Length;
		memoryStream.Write(BitConverter.GetBytes(value), 0, 4);
		memoryStream.Write(buffer, 0, buffer.Length);
		int value2 = buffer2.Length;
		memoryStream.Write(BitConverter.GetBytes(value2), 0, 4);
		memoryStream.Write(buffer2, 0, buffer2.Length);
		memoryStream.Flush();
		string result = Convert.ToBase64String(memoryStream.ToArray());
		return result;
	}
	/// <summary>
	/// Decrypts the whole buffer in one pass, including padding removal, and decodes UTF-8.
	/// </summary>
	public static string DecryptString(SymmetricAlgorithm symAlg, byte[] encrypted)
	{
		byte[] bytes = symAlg.CreateDecryptor().TransformFinalBlock(encrypted, 0, encrypted.Length);
		string @string = Encoding.UTF8.GetString(bytes);
		return @string;
	}
	/// <summary>
	/// Decides between the SOAP proxy and a plain HTTP GET; both configured URLs contain this
	/// marker.
	/// </summary>
	private bool IsWebService(string url)
	{
		return url.Contains("LicenseAPI.asmx");
	}
	/// <summary>
	/// Sends the session key and Base64 arguments as query parameters, then rebuilds the Base64
	/// reply line by line. Spaces are turned back into '+' so that a body where '+' became a space
	/// still decodes.
	/// </summary>
	private byte[] CallLicenseApi(string url, string key, byte[] args)
	{
		string requestUriString = string.Format("{0}?key={1}&args={2}", url, key, Convert.ToBase64String(args));
		StringBuilder stringBuilder = new StringBuilder();
		HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);
		WebResponse response = httpWebRequest.GetResponse();
		Stream responseStream = response.GetResponseStream();
		StreamReader streamReader = new StreamReader(responseStream);
		int num = 0;
		while (streamReader.Peek() >= 0)
		{
			num++;
			string value = streamReader.ReadLine();
			stringBuilder.AppendLine(value.Replace(" ", "+"));
		}
		return Convert.FromBase64String(stringBuilder.ToString());
	}
	/// <summary>
	/// When the indicator status message equals a particular value, the cache is bypassed. A cache
	/// hit returns valid at once and queues a server refresh on the thread pool. A miss asks the
	/// server synchronously.
	/// </summary>
	internal void CheckLicenseWithCache(LicenseRequest license)
	{
		bool flag = false;
		if (NinjaTrader.Indicator.Indicator.LicenseStatusMessage != "TradeStation")
		{
			flag = this.TryLoadCachedLicense(license);
		}
		if (flag)
		{
			license.IsCached = true;
			license.IsHandled = true;
			license.Message += ":CACHED:";
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.CheckLicenseDataAsync), license);
			return;
		}
		license.IsCached = false;
		license.IsHandled = false;
		this.RequestServerLicense(license);
	}
	private void CheckLicenseDataAsync(object state)
	{
		LicenseRequest license = (LicenseRequest)state;
		this.RequestServerLicense(license);
	}
	/// <summary>
	/// Each call uses a new TripleDES key and IV, sent RSA-encrypted, and the server's reply is
	/// decrypted with that same key. Up to eight attempts are made back to back. Attempts one to
	/// seven only log their exception; the eighth sets Status to Error with a user-facing
	/// DisplayMessage.
	/// </summary>
	internal void RequestServerLicense(LicenseRequest license)
	{
		if (this.pubkey == null)
		{
			this.pubkey = LicenseClient.CreateRsaProvider();
		}
		TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
		tripleDESCryptoServiceProvider.GenerateKey();
		tripleDESCryptoServiceProvider.GenerateIV();
		Hashtable hashtable = new Hashtable();
		hashtable["vendorCode"] = license.VendorCode;
		hashtable["moduleName"] = license.ModuleName;
		hashtable["machineID"] = license.MachineId;
		byte[] args = LicenseClient.EncryptValues(tripleDESCryptoServiceProvider, hashtable);
		string key = LicenseClient.EncryptSessionKey(this.pubkey, tripleDESCryptoServiceProvider);
		int num = 8;
		while (true)
		{
			try
			{
				string text = this.licenseserverUrl;
				num--;
				byte[] bytes = null;
				if (this.IsWebService(text))
				{
					this.authenticationService.Url = text;
					bytes = this.authenticationService.CheckLicenseV2(key, args);
				}
				else
				{
					bytes = this.CallLicenseApi(text, key, args);
				}
				string text2 = LicenseClient.DecryptString(tripleDESCryptoServiceProvider, bytes);
				StringReader input = new StringReader(text2);
				XmlTextReader xmlTextReader = new XmlTextReader(input);
				// Turns off external resolution so the reply cannot pull in outside entities.
				xmlTextReader.XmlResolver = null;
				lock (license)
				{
					this.ReadLicense(license, xmlTextReader);
					this.Log("ServerCheckLicense return: {0} URL: {1}", new object[]
					{
						license,
						text
					});
					this.FirstSaveLicense(license);
					// Marks the fresh result as not yet saved, so CheckLicense later runs
					// CheckAPILicenseStatus on it.
					license.IsHandled = false;
				}
				return;
			}
			catch (Exception ex)
			{
				this.Log("ServerCheckLicense1 exception {0}", new object[]
				{
					ex.Message
				});
				this.Log("ServerCheckLicense2 exception {0}", new object[]
				{
					ex.StackTrace.ToString()
				});
				if (ex.InnerException != null)
				{
					this.Log("ServerCheckLicense1 inner exception {0}", new object[]
					{
						ex.GetType().FullName
					});
					this.Log("ServerCheckLicense2 inner exception {0}", new object[]
					{
						ex.InnerException.Message
					});
					this.Log("ServerCheckLicense3 exception {0}", new object[]
					{
						ex.InnerException.StackTrace.ToString()
					});
				}
				// Network failures get a connectivity message; anything else, including decryption
				// and parse errors, gets the exception text.
				string text3 = "";
				if (ex is WebException)
				{
					WebException ex2 = ex as WebException;
					this.Log("ServerCheckLicense1 WebException {0}", new object[]
					{
						ex2.Message
					});
					this.Log("ServerCheckLicense2 WebException {0}", new object[]
					{
						ex2.Status
					});
					this.Log("ServerCheckLicense3 WebException {0}", new object[]
					{
						ex2.HelpLink
					});
					this.Log("ServerCheckLicense4 WebException {0}", new object[]
					{
						ex2.Response == null
					});
					this.Log("ServerCheckLicense5 WebException {0}", new object[]
					{
						ex2.Source == null
					});
					this.Log("ServerCheckLicense6 WebException {0}", new object[]
					{
						ex2.Data == null
					});
					text3 = string.Format("Unable to connect to the License Server via the internet to authenticate your license on this computer. Please fix your internet or firewall settings and then try again", new object[0]);
				}
				else
				{
					text3 = string.Format("An unexpected error occurred while authenticating your license.\n\nError: {0}", ex.Message);
				}
				if (num <= 0)
				{
					license.DisplayMessage = text3;
					license.Status = LicenseStatus.Error;
					license.Message = ex.Message;
					return;
				}
			}
		}
	}
	/// <summary>
	/// Sends the product key to the server and parses the reply as plain, unencrypted License XML
	/// into the same request. Exceptions from the call or the parse reach the caller.
	/// </summary>
	internal LicenseRequest ActivateMachine(LicenseRequest license)
	{
		this.authenticationService.Url = this.licenseserverUrl;
		this.Log("ServerActivateMachine {0}", new object[]
		{
			this.licenseserverUrl
		});
		this.Log("ServerActivateMachine {0}", new object[]
		{
			license
		});
		string body = this.authenticationService.ActivateMachine(license.VendorCode, license.ModuleName, license.MachineId, license.ProductKey);
		this.Log("ServerActivateMachine result: {0}", new object[]
		{
			body
		});
		StringReader input = new StringReader(body);
		XmlTextReader xmlTextReader = new XmlTextReader(input);
		xmlTextReader.XmlResolver = null;
		lock (license)
		{
			this.ReadLicense(license, xmlTextReader);
			this.Log("ServerActivateMachine result: {0}", new object[]
			{
				license
			});
			this.FirstSaveLicense(license);
		}
		return license;
	}
	internal void ShowEvaluationDialog(LicenseRequest license)
	{
		EvaluationDialog evaluationDialog = new EvaluationDialog(this, license);
		evaluationDialog.Show();
	}
	internal void ShowFailureMessage(LicenseRequest license)
	{
		LicenseMessageDialog licenseMessageDialog = new LicenseMessageDialog(string.Format("{0} License", license.ProductName), string.Format("Failed to get license for {0} {1}.\n{2}", license.Provider.ToLower(), license.ProductName, license.Message));
		licenseMessageDialog.Show();
	}
	/// <summary>
	/// Downgrades a good status to Error when expiry is earlier than one day ago, or when the
	/// server's machine ID differs from this client's.
	/// </summary>
	private void FirstSaveLicense(LicenseRequest license)
	{
		if (license.Status == LicenseStatus.OK || license.Status == LicenseStatus.Eval_OK)
		{
			if (license.ExpiryDate < DateTime.Now.AddDays(-1.0) || license.MachineId != this.MachineId)
			{
				license.Status = LicenseStatus.Error;
				license.DisplayMessage = "Machine ID Does not match";
			}
		}
	}
	/// <summary>
	/// Expects a &lt;License&gt; root whose children may come in any order. Unknown elements are
	/// skipped. An empty machineID keeps the current value, and an unparsable version becomes 0.
	/// Errors are logged and rethrown so the caller's retry loop sees them.
	/// </summary>
	private LicenseRequest ReadLicense(LicenseRequest license, XmlTextReader reader)
	{
		LicenseRequest result;
		try
		{
			reader.ReadStartElement("License");
			while (reader.IsStartElement())
			{
				string a;
				if ((a = reader.Name) != null)
				{
					if (a == "vendorCode")
					{
						license.VendorCode = reader.ReadElementString();
						continue;
					}
					if (a == "moduleName")
					{
						license.ModuleName = reader.ReadElementString();
						continue;
					}
					if (a == "machineID")
					{
						string text = reader.ReadElementString();
						if (string.IsNullOrEmpty(text))
						{
							continue;
						}
						license.MachineId = text;
						continue;
					}
					else if (a == "licenseStatus")
					{
						license.Status = (LicenseStatus)reader.ReadElementContentAsInt();
						continue;
					}
					else if (a == "expiryDate")
					{
						// The server sends the expiry as DateTime.ToBinary output, not as ticks.
						license.ExpiryDate = DateTime.FromBinary(reader.ReadElementContentAsLong());
						continue;
					}
					else if (a == "message")
					{
						license.Message = reader.ReadElementString();
						continue;
					}
					else if (a == "version")
					{
						string s = reader.ReadElementString();
						license.Version = 0.0;
						double.TryParse(s, out license.Version);
						continue;
					}
					else if (a == "saleComments")
					{
						license.SaleComments = reader.ReadElementString();
						continue;
					}
				}
				reader.Skip();
			}
			reader.ReadEndElement();
		}
		catch (Exception ex)
		{
			this.logger.LogException("ReadLicense", ex);
			throw;
		}
		result = license;
		return result;
	}
	/// <summary>
	/// Encrypts the result under a new TripleDES key whose key and IV are sealed with the cache
	/// public key. It is stored under VendorCode + "_" + ModuleName, e.g. "V1_Chart"; unlike the
	/// task key, this one is neither upper-cased nor trimmed. Expiry is stored as ticks and
	/// saveDate as a local yyyyMMdd string.
	/// </summary>
	private void SaveLicense(LicenseRequest license)
	{
		CspParameters cspParameters = new CspParameters();
		cspParameters.Flags = CspProviderFlags.UseMachineKeyStore;
		RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider(1024, cspParameters);
		rSACryptoServiceProvider.FromXmlString(EXPONENT_PRIVKEYS_PUBLIC);
		TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
		tripleDESCryptoServiceProvider.GenerateKey();
		tripleDESCryptoServiceProvider.GenerateIV();
		Hashtable hashtable = new Hashtable();
		hashtable["vendorCode"] = license.VendorCode;
		hashtable["moduleName"] = license.ModuleName;
		hashtable["machineID"] = license.MachineId;
		hashtable["expiryDate"] = license.ExpiryDate.Ticks;
		hashtable["saleComments"] = license.SaleComments;
		hashtable["saveDate"] = DateTime.Now.ToString("yyyyMMdd");
		byte[] encryptedBytes = LicenseClient.EncryptValues(tripleDESCryptoServiceProvider, hashtable);
		string encryptedKey = LicenseClient.EncryptSessionKey(rSACryptoServiceProvider, tripleDESCryptoServiceProvider);
		string encryptedArgs = Convert.ToBase64String(encryptedBytes);
		this.keystore.Store(license.VendorCode + "_" + license.ModuleName, encryptedKey, encryptedArgs);
	}
	/// <summary>
	/// Reads the layout written by EncryptSessionKey and sets the algorithm's Key and IV from the
	/// RSA-decrypted parts.
	/// </summary>
	public static void DecryptSessionKeys(RSACryptoServiceProvider rsaPrivateCrypt, SymmetricAlgorithm symmAlg, string encryptedKey)
	{
		byte[] buffer = Convert.FromBase64String(encryptedKey);
		MemoryStream memoryStream = new MemoryStream(buffer);
		byte[] array = new byte[4];
		memoryStream.Read(array, 0, 4);
		int num = BitConverter.ToInt32(array, 0);
		byte[] array2 = new byte[num];
		memoryStream.Read(array2, 0, num);
		memoryStream.Read(array, 0, 4);
		int num2 = BitConverter.ToInt32(array, 0);
		byte[] array3 = new byte[num2];
		memoryStream.Read(array3, 0, array3.Length);
		symmAlg.Key = rsaPrivateCrypt.Decrypt(array2, false);
		symmAlg.IV = rsaPrivateCrypt.Decrypt(array3, false);
	}
	/// <summary>
	/// Any failure in either step becomes an ArgumentException with one fixed message.
	/// </summary>
	private Hashtable GetEncryptedHashtable(RSACryptoServiceProvider rsaPrivateCrypt, TripleDESCryptoServiceProvider encrypt, string encryptedKey, byte[] encryptedArgs)
	{
		Hashtable result = null;
		try
		{
			LicenseClient.DecryptSessionKeys(rsaPrivateCrypt, encrypt, encryptedKey);
			result = LicenseClient.DecryptValues(encrypt, encryptedArgs);
		}
		catch
		{
			throw new ArgumentException("Decryption Error - check your license parameters are up-to-date");
		}
		return result;
	}
	/// <summary>
	/// Reads the &lt;Values&gt; fragment back into a table of strings; a repeated element name
	/// keeps its last value.
	/// </summary>
	public static Hashtable DecryptValues(SymmetricAlgorithm symAlg, byte[] encrypted)
	{
		Hashtable hashtable = new Hashtable();
		using (MemoryStream memoryStream = new MemoryStream(encrypted))
		{
			using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symAlg.CreateDecryptor(), CryptoStreamMode.Read))
			{
				using (XmlTextReader xmlTextReader = new XmlTextReader(cryptoStream, XmlNodeType.Element, null))
				{
					xmlTextReader.XmlResolver = null;
					xmlTextReader.ReadStartElement("Values");
					while (xmlTextReader.IsStartElement())
					{
						hashtable[xmlTextReader.Name] = xmlTextReader.ReadElementString();
					}
					xmlTextReader.ReadEndElement();
				}
			}
		}
		Hashtable result = hashtable;
		return result;
	}
	/// <summary>
	/// A cache entry passes only if three things hold: its expiry is not yet past, its save date is
	/// strictly later than 23 days ago, and its machine ID matches. Example: saved 20 days ago,
	/// parsed as midnight of that day, is later than now minus 23 days and passes. A missing
	/// saveDate becomes MinValue and fails. Any exception, such as a bad key or corrupt data, also
	/// returns false.
	/// </summary>
	internal bool TryLoadCachedLicense(LicenseRequest license)
	{
		bool result;
		try
		{
			string key = license.VendorCode + "_" + license.ModuleName;
			string encryptedString;
			string encryptedArgs;
			if (this.keystore.TryGetSession(key, out encryptedString, out encryptedArgs))
			{
				TripleDESCryptoServiceProvider encrypt = new TripleDESCryptoServiceProvider();
				CspParameters cspParameters = new CspParameters();
				cspParameters.Flags = CspProviderFlags.UseMachineKeyStore;
				RSACryptoServiceProvider privKey = new RSACryptoServiceProvider(1024, cspParameters);
				privKey.FromXmlString(EXPONENT_PRIVKEYS);
				Hashtable encryptedHashtable = this.GetEncryptedHashtable(privKey, encrypt, encryptedString, Convert.FromBase64String(encryptedArgs));
				long num = Convert.ToInt64(encryptedHashtable["expiryDate"]);
				if (encryptedHashtable.ContainsKey("saleComments"))
				{
					license.SaleComments = (string)encryptedHashtable["saleComments"];
				}
				DateTime dateTime = DateTime.MinValue;
				if (encryptedHashtable.ContainsKey("saveDate"))
				{
					dateTime = DateTime.ParseExact((string)encryptedHashtable["saveDate"], "yyyyMMdd", CultureInfo.InvariantCulture);
				}
				DateTime dateTime2 = new DateTime(num);
				result = (dateTime2 >= DateTime.Now && dateTime > DateTime.Now.AddDays(-23.0)) && license.MachineId == (string)encryptedHashtable["machineID"];
				return result;
			}
		}
		catch (Exception)
		{
		}
		result = false;
		return result;
	}
	static LicenseClient()
	{
		LicenseClient.Instance = null;
	}
}
