/*
 * Answers HTTP Digest challenges for WebRequest as an IAuthenticationModule. Authenticate decodes
 * the header with DigestAuthenticationHelper, builds an Authorization header and, on success,
 * caches the challenge state. The cache is a static dictionary keyed by authority, user name and
 * realm, shared by every instance behind one lock. PreAuthenticate looks that state up and reuses
 * its nonce with the next nonce count, so later requests can send credentials before any
 * challenge. Both paths go through BuildAuthorization, which checks the realm, picks the algorithm
 * and qop, makes a cnonce, computes the response and formats the header.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;

namespace IonConfigTool.Authentication
{
	public class IonDigestAuthenticationModule : IAuthenticationModule
	{
		/// <summary>
		/// These lowercase names match because DecodeFields lowercases every key it stores.
		/// </summary>
		private const string c_REALM_CHALLENGE_FIELD = "realm",
							 c_NONCE_CHALLENGE_FIELD = "nonce",
							 c_OPAQUE_CHALLENGE_FIELD = "opaque",
							 c_QOP_CHALLENGE_FIELD = "qop",
							 c_ALGORITHM_CHALLENGE_FIELD = "algorithm";
		private static readonly object s_ChallengeCacheLock = new object();
		/// <summary>
		/// The case-insensitive comparer also makes the user name part of the key match ignoring
		/// case.
		/// </summary>
		private static readonly Dictionary<string, DigestChallengeState> s_ChallengeCache = new Dictionary<string, DigestChallengeState>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Also passed to GetCredential, so credentials registered for the "Digest" scheme are the
		/// ones used.
		/// </summary>
		public string AuthenticationType => "Digest";


		/// <summary>
		/// Returning true lets the framework call PreAuthenticate before a request is sent.
		/// </summary>
		public bool CanPreAuthenticate => true;


        /// <summary>
        /// Returns null, letting the request go without credentials, until Authenticate has cached
        /// a challenge under a matching key.
        /// </summary>
        public Authorization PreAuthenticate(WebRequest request, ICredentials credentials)
		{
			if(request == null || credentials == null || request.RequestUri == null)
				return null;

			NetworkCredential myCreds = credentials.GetCredential(request.RequestUri, AuthenticationType);
			if(myCreds == null)
				return null;

			DigestChallengeState challengeState = GetCachedChallenge(request.RequestUri, myCreds);
			if(challengeState == null)
				return null;

			return BuildAuthorization(request, myCreds, challengeState);
		}


		/// <summary>
		/// Returns null on a missing argument, when no credential exists for the URI, or when no
		/// usable Digest challenge is found.
		/// </summary>
		public Authorization Authenticate(
			string challenge,
			WebRequest request,
			ICredentials credentials)
		{
			if(string.IsNullOrEmpty(challenge) || request == null || credentials == null || request.RequestUri == null)
				return null;

			NetworkCredential myCreds = credentials.GetCredential(request.RequestUri, AuthenticationType);
			if(myCreds == null)
				return null;



			// Decode returns only the challenge with the strongest recognized algorithm.
			NameValueCollection challengeValues = DigestAuthenticationHelper.Decode(challenge);
			if(challengeValues == null)
				return null;

			// Fields missing from the challenge are stored as null; BuildAuthorization rejects a
			// null realm or nonce.
			var challengeState = new DigestChallengeState(
				challengeValues[c_REALM_CHALLENGE_FIELD],
				challengeValues[c_NONCE_CHALLENGE_FIELD],
				challengeValues[c_OPAQUE_CHALLENGE_FIELD],
				challengeValues[c_QOP_CHALLENGE_FIELD],
				challengeValues[c_ALGORITHM_CHALLENGE_FIELD]
			);

			Authorization result = BuildAuthorization(request, myCreds, challengeState);
			// State is cached only after a header was built, replacing any earlier entry under the
			// same key.
			if(result != null)
				CacheChallenge(request.RequestUri, myCreds, challengeState);

			return result;
		}


		/// <summary>
		/// True when the header holds a Digest challenge with a realm, and domain is empty or
		/// equals that realm ignoring case.
		/// </summary>
		public static bool CheckChallenge(
			string challenge,
			string domain
			)
		{
			if(string.IsNullOrEmpty(challenge))
				return false;

			NameValueCollection challengeValues = DigestAuthenticationHelper.Decode(challenge);
			if(challengeValues == null)
				return false;

			string realm = challengeValues[c_REALM_CHALLENGE_FIELD];
			if(string.IsNullOrEmpty(realm))
				return false;

			return string.IsNullOrEmpty(domain)
				|| string.Equals(domain, realm, StringComparison.OrdinalIgnoreCase);
		}


		/// <summary>
		/// Returns null on a missing realm or nonce, a credential domain that differs from the
		/// realm, an unknown algorithm, or a qop list without "auth".
		/// </summary>
		private static Authorization BuildAuthorization(
			WebRequest request,
			NetworkCredential myCreds,
			DigestChallengeState challengeState
			)
		{
			if(request == null || myCreds == null || request.RequestUri == null || challengeState == null ||
				string.IsNullOrEmpty(challengeState.Realm) || string.IsNullOrEmpty(challengeState.Nonce))
				return null;

			// An empty credential Domain accepts any realm.
			if(!string.IsNullOrEmpty(myCreds.Domain) &&
				!string.Equals(myCreds.Domain, challengeState.Realm, StringComparison.OrdinalIgnoreCase))
				return null;

			if(!TryParseDigestParameters(challengeState.AlgorithmToken, challengeState.Qop,
				out DigestAlgorithm algorithm, out bool isSessionAlgorithm, out string selectedQop,
				out string cnonce, out string challengeAlgorithm))
				return null;

			// The nonce count is eight hex digits from the shared state's counter, so the first
			// use gives "00000001". It is sent only with qop.
			string nonceCount = string.Empty;
			if(!string.IsNullOrEmpty(selectedQop))
				nonceCount = challengeState.GetNextNonceCount().ToString("x8");

			var context = new DigestAuthorizationContext(request, myCreds,
				challengeState.Realm, challengeState.Nonce, challengeState.Opaque,
				algorithm, isSessionAlgorithm, selectedQop, cnonce, challengeAlgorithm);

			string responseDigest = BuildDigestResponse(context, nonceCount);

			return new Authorization(BuildAuthorizationMessage(context, responseDigest, nonceCount));
		}


		/// <summary>
		/// Fails when the algorithm is unrecognized or when a qop list was offered but held no
		/// "auth". The cnonce is 32 hex digits from a new Guid whenever a session algorithm or qop
		/// needs one.
		/// </summary>
		private static bool TryParseDigestParameters(
			string algorithmToken,
			string qop,
			out DigestAlgorithm algorithm,
			out bool isSessionAlgorithm,
			out string selectedQop,
			out string cnonce,
			out string challengeAlgorithm
			)
		{
			if(!TryParseAlgorithm(algorithmToken, out algorithm, out isSessionAlgorithm, out challengeAlgorithm))
			{
				selectedQop = string.Empty;
				cnonce = string.Empty;
				return false;
			}

			selectedQop = SelectQop(qop);
			if(!string.IsNullOrEmpty(qop) && string.IsNullOrEmpty(selectedQop))
			{
				cnonce = string.Empty;
				return false;
			}

			cnonce = string.Empty;
			if(isSessionAlgorithm || !string.IsNullOrEmpty(selectedQop))
				cnonce = Guid.NewGuid().ToString("N");

			return true;
		}


		/// <summary>
		/// HA1 = H(user:realm:password), rehashed as H(HA1:nonce:cnonce) for -sess algorithms. HA2
		/// = H(method:uri). The result is H(HA1:nonce:nc:cnonce:qop:HA2) with qop or
		/// H(HA1:nonce:HA2) without.
		/// </summary>
		private static string BuildDigestResponse(DigestAuthorizationContext context, string nonceCount)
		{
			string userName = context.Credentials.UserName ?? string.Empty;
			string password = context.Credentials.Password ?? string.Empty;
			string method = context.Request.Method ?? string.Empty;
			// The uri hashed here must equal the uri field BuildAuthorizationMessage writes, and
			// both use PathAndQuery.
			string uri = context.Request.RequestUri.PathAndQuery;

			string ha1 = DigestAuthenticationHelper.ComputeHash(userName + ":" + context.Realm + ":" + password, context.Algorithm);
			if(context.IsSessionAlgorithm)
				ha1 = DigestAuthenticationHelper.ComputeHash(ha1 + ":" + context.Nonce + ":" + context.Cnonce, context.Algorithm);

			string ha2 = DigestAuthenticationHelper.ComputeHash(method + ":" + uri, context.Algorithm);

			if(!string.IsNullOrEmpty(context.SelectedQop))
				return DigestAuthenticationHelper.ComputeHash(ha1 + ":" + context.Nonce + ":" + nonceCount + ":" + context.Cnonce + ":" + context.SelectedQop + ":" + ha2, context.Algorithm);

			return DigestAuthenticationHelper.ComputeHash(ha1 + ":" + context.Nonce + ":" + ha2, context.Algorithm);
		}


		/// <summary>
		/// Quoted fields go through EscapeQuotedValue. The algorithm, qop and nc tokens are written
		/// unquoted, with the algorithm in canonical form (for example "sha-256-sess" becomes
		/// "SHA-256-sess").
		/// </summary>
		private static string BuildAuthorizationMessage(DigestAuthorizationContext context, string response, string nonceCount)
		{
			string userName = context.Credentials.UserName ?? string.Empty;
			string uri = context.Request.RequestUri.PathAndQuery;
			string algorithmToken = context.ChallengeAlgorithm ?? string.Empty;

			var sb = new StringBuilder();
			sb.Append("Digest ")
				.Append("username=\"" + EscapeQuotedValue(userName) + "\", ")
				.Append("realm=\"" + EscapeQuotedValue(context.Realm) + "\", ")
				.Append("nonce=\"" + EscapeQuotedValue(context.Nonce) + "\", ")
				.Append("uri=\"" + EscapeQuotedValue(uri) + "\", ")
				.Append("response=\"" + EscapeQuotedValue(response) + "\", ")
				.Append("algorithm=" + algorithmToken);

			if(!string.IsNullOrEmpty(context.Opaque))
				sb.Append(", opaque=\"" + EscapeQuotedValue(context.Opaque) + "\"");

			if(!string.IsNullOrEmpty(context.SelectedQop))
				sb.Append(", qop=" + context.SelectedQop + ", nc=" + nonceCount + ", cnonce=\"" + EscapeQuotedValue(context.Cnonce) + "\"");
			else if(context.IsSessionAlgorithm)
				sb.AppendFormat(", cnonce=\"{0}\"", EscapeQuotedValue(context.Cnonce));

			return sb.ToString();
		}


		private static string EscapeQuotedValue(string value)
		{
			// Basic HTTP quoted-string escaping for the supported fields.
			return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
		}


		/// <summary>
		/// Keyed by the challenge's realm, so a later challenge from the same authority, user and
		/// realm replaces the stored nonce and counter.
		/// </summary>
		private static void CacheChallenge(Uri requestUri, NetworkCredential credentials, DigestChallengeState challengeState)
		{
			if(requestUri == null || credentials == null || challengeState == null)
				return;

			lock(s_ChallengeCacheLock)
			{
				s_ChallengeCache[GetChallengeCacheKey(requestUri, credentials.UserName, challengeState.Realm)] = challengeState;
			}
		}


		/// <summary>
		/// The lookup puts the credential's Domain where the realm goes, so a hit needs Domain to
		/// equal a cached realm ignoring case.
		/// </summary>
		private static DigestChallengeState GetCachedChallenge(Uri requestUri, NetworkCredential credentials)
		{
			if(requestUri == null || credentials == null)
				return null;

			lock(s_ChallengeCacheLock)
			{
				return s_ChallengeCache.TryGetValue(
					GetChallengeCacheKey(requestUri, credentials.UserName, credentials.Domain),
					out DigestChallengeState challengeState
					)
						? challengeState
						: null;
			}
		}


		/// <summary>
		/// Joins the lowercased scheme, host and non-default port, the user name and the lowercased
		/// realm with NUL separators so adjacent parts cannot run together.
		/// </summary>
		private static string GetChallengeCacheKey(Uri requestUri, string userName, string realm)
		{
			return requestUri.GetLeftPart(UriPartial.Authority).ToLowerInvariant() + "\0" + (userName ?? string.Empty) + "\0" + (realm?.ToLowerInvariant() ?? string.Empty);
		}


		/// <summary>
		/// An empty token means MD5 without a session. The challengeAlgorithm output is the
		/// canonical name, with "-sess" appended when the token ended in it.
		/// </summary>
		private static bool TryParseAlgorithm(string algorithm, out DigestAlgorithm digestAlgorithm, out bool isSession, out string challengeAlgorithm)
		{
			algorithm = algorithm?.Trim() ?? string.Empty;
			isSession = !string.IsNullOrEmpty(algorithm) && algorithm.EndsWith("-sess", StringComparison.OrdinalIgnoreCase);

			digestAlgorithm = string.IsNullOrEmpty(algorithm)
				? DigestAlgorithm.MD5
				: DigestAuthenticationHelper.ParseAlgorithm(algorithm, DigestAlgorithm.Invalid);

			if(digestAlgorithm == DigestAlgorithm.Invalid)
			{
				challengeAlgorithm = string.Empty;
				return false;
			}

			challengeAlgorithm = DigestAuthenticationHelper.AlgorithmToString(digestAlgorithm);
			if(isSession)
				challengeAlgorithm += "-sess";

			return true;
		}



		/// <summary>
		/// Only "auth" is ever chosen. "auth-int, auth" gives "auth", while "auth-int" alone gives
		/// an empty string, which the caller treats as failure.
		/// </summary>
		private static string SelectQop(string qop)
		{
			if(string.IsNullOrEmpty(qop))
				return string.Empty;

			foreach(string option in qop.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if(string.Equals(option.Trim(), "auth", StringComparison.OrdinalIgnoreCase))
					return "auth";
			}

			return string.Empty;
		}


		/// <summary>
		/// Holds one challenge's fields, which do not change, plus a nonce counter shared by every
		/// request that reuses it from the cache.
		/// </summary>
		private sealed class DigestChallengeState
		{
			private int m_NonceCount;

			public DigestChallengeState(string realm, string nonce, string opaque, string qop, string algorithmToken)
			{
				Realm = realm;
				Nonce = nonce;
				Opaque = opaque;
				Qop = qop;
				AlgorithmToken = algorithmToken;
			}


			public string Realm { get; }
			public string Nonce { get; }
			public string Opaque { get; }
			public string Qop { get; }
			public string AlgorithmToken { get; }


			public int GetNextNonceCount()
			{
				// Interlocked keeps the counts distinct when several requests reuse the same
				// cached state at once.
				return Interlocked.Increment(ref m_NonceCount);
			}
		}


		/// <summary>
		/// Bundles one request's inputs so the response hash and the header text are built from the
		/// same values.
		/// </summary>
		private sealed class DigestAuthorizationContext
		{
			public DigestAuthorizationContext(
				WebRequest request,
				NetworkCredential credentials,
				string realm,
				string nonce,
				string opaque,
				DigestAlgorithm algorithm,
				bool isSessionAlgorithm,
				string selectedQop,
				string cnonce,
				string challengeAlgorithm
			)
			{
				Request = request;
				Credentials = credentials;
				Realm = realm;
				Nonce = nonce;
				Opaque = opaque;
				Algorithm = algorithm;
				IsSessionAlgorithm = isSessionAlgorithm;
				SelectedQop = selectedQop;
				Cnonce = cnonce;
				ChallengeAlgorithm = challengeAlgorithm;
			}


			public WebRequest Request { get; }
			public NetworkCredential Credentials { get; }
			public string Realm { get; }
			public string Nonce { get; }
			public string Opaque { get; }
			public DigestAlgorithm Algorithm { get; }
			public bool IsSessionAlgorithm { get; }
			public string SelectedQop { get; }
			public string Cnonce { get; }
			public string ChallengeAlgorithm { get; }
		}
	}
}
