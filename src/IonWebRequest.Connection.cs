/*
 * Builds authenticated HTTP requests to a device from static settings, so every caller shares one
 * host, port, credential and API-version configuration. GetWebRequestUri and the GetWebRequest
 * overloads turn a path and query into a URI. They install a certificate-validation callback once
 * and attach the API-version header and a NetworkCredential. UploadFile passes a URI and a local
 * file to FileUploadRequest with the same credentials. UnregisterAuthenticationModules clears the
 * framework's modules, so the caller must register one afterwards for challenges to be answered.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Text;
using System.IO;
using System.IO.Compression;

using System.Collections;
using System.Collections.Specialized;

namespace IonConfigTool
{
	/*--------------------------------------------------------------------------
	 * Ion WebRequest */
	public static partial class IonWebRequest
	{
		// Lock object for thread safety
		private static object m_Lock = new object();
		
		// Variables to store authentication modules
		private static IAuthenticationModule m_DigestModule = null;
		/// <summary>
		/// Together with m_DigestModule, this is filled by UnregisterAuthenticationModules with the
		/// first registered module of its type; once set, later calls keep that first module.
		/// </summary>
		private static IAuthenticationModule m_BasicModule = null;
		
		// Default connection settings, to be set in initialization
		private static string ms_Username = "admin";
		private static string ms_Password = "admin";
		private static string ms_Domain = "Altetix";
		/// <summary>
		/// Host starts as null, unlike the other settings, so it must be set before a URI is built;
		/// settings are read as each request is built, so a change affects only later requests.
		/// </summary>
		private static string ms_Host = null;
		/// <summary>
		/// Port is kept as text and parsed with Convert.ToInt32 when a URI is built: "8080" gives
		/// 8080, null gives 0, and a non-numeric value throws FormatException.
		/// </summary>
		private static string ms_Port = "80";
		private static int ms_Version = 100;
		/// <summary>
		/// This is passed to NetworkCredential.GetCredential, which returns the same credential for
		/// any type, so it does not limit which scheme answers a challenge.
		/// </summary>
		private static string ms_AuthenticationType = AUTHENTICATION_TYPE;
		private static bool ms_IsSecure = false;

		public static string Username {
			get { return ms_Username; }
			set { ms_Username = value; }
		}
		
		public static string Password {
			get { return ms_Password; }
			set { ms_Password = value; }
		}
		
		public static string Domain {
			get { return ms_Domain; }
			set { ms_Domain = value; }
		}
		
		public static string Host {
			get { return ms_Host; }
			set { ms_Host = value; }
		}

		public static string Port {
			get { return ms_Port; }
			set { ms_Port = value; }
		}
		
		public static int Version {
			get { return ms_Version; }
			set { ms_Version = value; }
		}

		public static string AuthenticationType {
			get { return ms_AuthenticationType; }
			set { ms_AuthenticationType = value; }
		}

		public static bool IsSecure {
			get { return ms_IsSecure; }
			set { ms_IsSecure = value; }
		}
		
		
		public static string GetWebRequestUri(string path, string queryString)
		{
			return new UriBuilder(ms_IsSecure ? "https" : "http", ms_Host, Convert.ToInt32(ms_Port), path).ToString() + "?" + queryString;
		}
		
		public static bool UploadFile(string uri, string filePath)
		{
			return UploadFile(uri, filePath, null);
		}
		
		
		
		public static bool UploadFile(string uri, string filePath, OnUploadProgressChangedEventHandler progressHandler)
		{
			FileUploadRequest request = new FileUploadRequest(uri, 300000);
			
			// Set authentication
			NetworkCredential cred = new NetworkCredential(ms_Username, ms_Password, ms_Domain);
			request.Credentials = cred.GetCredential(request.RequestUri, ms_AuthenticationType);

            return request.SendFile(progressHandler, filePath);
		}
		
		public static WebRequest GetWebRequest(string uri, int timeout)
		{
			WebRequest wr = null;

			// The lock stops two threads from both seeing no callback and each adding one. The
			// callback accepts a server certificate only when there are no SSL policy errors, and
			// a callback already set elsewhere is left in place.
			lock (m_Lock) {
				
	            if (ServicePointManager.ServerCertificateValidationCallback == null) {
	                //Activate a custom validation of the certificate
	                ServicePointManager.ServerCertificateValidationCallback += ( sender, certificate, chain, sslPolicyErrors) => {
	                    return sslPolicyErrors == SslPolicyErrors.None;
	                };
	            }
	            
				wr = WebRequest.Create(uri);
				// This overload sends the version in an ionapiversion header and casts to
				// HttpWebRequest, so a URI whose scheme is not http or https throws
				// InvalidCastException.
				wr.Headers["ionapiversion"] = ms_Version.ToString();
				((System.Net.HttpWebRequest)wr).ClientCertificates.Clear();
				((System.Net.HttpWebRequest)wr).ProtocolVersion = new Version("1.1");
				wr.Timeout = timeout;
				
				// Set authentication
				NetworkCredential cred = new NetworkCredential(ms_Username, ms_Password, ms_Domain);
				// Once a request to this URI has authenticated, later requests send the
				// Authorization header without waiting for a challenge.
				wr.PreAuthenticate = true;
				wr.Credentials = cred.GetCredential(wr.RequestUri, ms_AuthenticationType);
			}
			
			return wr;
		}

		public static WebRequest GetWebRequest(string host, string port, string username, string password, string domain, string version, string authenticationType, string path, string queryString)
		{
            	return GetWebRequest (host, port, username, password, domain, version, authenticationType, path, queryString, false);
		}

        public static WebRequest GetWebRequest(string host, string port, string username, string password, string domain, string version, string authenticationType, string path, string queryString, bool isSecure)
		{
			string uri = new UriBuilder(isSecure ? "https" : "http", host, Convert.ToInt32(port), path).ToString() + "?" + queryString;
			
			WebRequest wr = null;
			
			lock (m_Lock) {
				
	            if (ServicePointManager.ServerCertificateValidationCallback == null) {
	                //Activate a custom validation of the certificate
	                ServicePointManager.ServerCertificateValidationCallback += ( sender, certificate, chain, sslPolicyErrors) => {
	                    return sslPolicyErrors == SslPolicyErrors.None;
	                };
	            }
	            
				wr = HttpWebRequest.Create(uri);
				// Unlike GetWebRequest(uri, timeout), this sends the version text unchanged under
				// x-ionapiversion and leaves the timeout and protocol version at their defaults.
				wr.Headers["x-ionapiversion"] = version;
				
				// Set authentication
				NetworkCredential cred = new NetworkCredential(username, password, domain);
				wr.PreAuthenticate = true;
				wr.Credentials = cred.GetCredential(wr.RequestUri, authenticationType);
			}
			
			return wr;
		}

		public static WebRequest GetWebRequest(string path, string queryString)
		{
			// Uses the shared settings, with Version turned into decimal text: 100 becomes "100".
			return GetWebRequest(ms_Host, ms_Port, ms_Username, ms_Password, ms_Domain, ms_Version.ToString(), ms_AuthenticationType, path, queryString, ms_IsSecure);
		}

		public static void UnregisterAuthenticationModules()
		{
			//	Ugly patch to resolve problem of HttpWebRequest caching
			//get all the currently registered authentication-modules that will be removed and used later on
			StringCollection authTypes = new StringCollection();
			// Types are gathered in one pass and unregistered in a second, so the module list is
			// not changed while it is being walked.
			IEnumerator enumAuthModules = AuthenticationManager.RegisteredModules;

			while (enumAuthModules.MoveNext())
			{
				IAuthenticationModule currentAuthMod = (IAuthenticationModule)enumAuthModules.Current;
				//remember the auth-type of each registered module
				authTypes.Add(currentAuthMod.AuthenticationType);
				if (m_DigestModule == null && currentAuthMod.AuthenticationType == "Digest")
				{
					m_DigestModule = currentAuthMod;
				}
				else if (m_BasicModule == null && currentAuthMod.AuthenticationType == "Basic")
				{
					m_BasicModule = currentAuthMod;
				}

			}
			//unregister all the auth-types that are registered
			foreach (string authType in authTypes)
			{
				AuthenticationManager.Unregister(authType);
			}
		}
	}
}
