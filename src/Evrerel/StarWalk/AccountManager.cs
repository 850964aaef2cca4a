/*
 * Runs an OAuth-style implicit sign-in for the app, keeps the resulting access token and user
 * profile in PlayerPrefs, and fetches the user's active in-app purchases from the server. Init
 * builds one persistent singleton, restores the stored user and token, and asks for the user when
 * a token exists. AuthorizeURL produces the page to load next, and IsURLAccepted inspects each URL
 * handed to it, capturing tokens from the scheme's authorize callback and clearing the account on
 * logout. A new token leads to RequestUser and then RequestInApps, with RequestNewToken run first
 * when the token is expired. Unlock-state changes are announced through UnlockStateChanged, raised
 * via Dispatcher.Add, and UnlockConstellations listens to it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Evrerel.Network;
using Evrerel.Metrics;

namespace Evrerel.StarWalk
{
	public class AccountManager : MonoBehaviour
	{
		/// <summary>
		/// Singleton set by the first Init call; Instance returns null until then.
		/// </summary>
		private static AccountManager instance;

		/// <summary>
		/// Only the first call builds the object; later calls return the existing instance and
		/// ignore their arguments. The identifiers are assigned before loading and requesting
		/// because RequestUser builds its URL from ServerURL.
		/// </summary>
		public static AccountManager Init(string app, string serverURL, string scheme)
		{          
			if (null == instance)
			{
				NativeLog.Log("AccountManager.Init");
				
				GameObject go = new GameObject("[AccountManager]");
				// Keeps the host object, and the coroutines it runs, alive across scene loads.
				DontDestroyOnLoad(go);
				instance = go.AddComponent<AccountManager>();
				instance.ApplicationIdentifier = app;
				instance.ServerURL = serverURL;
				instance.Scheme = scheme;
				// Both loaders assign through the persisting setters, so an empty or unreadable
				// stored value ends up deleted from PlayerPrefs.
				instance.LoadLocalUser();
				instance.LoadLocalToken();
				if (instance.CurrentToken != null)
					instance.RequestUser();
                instance.UnlockStateChanged += instance.UnlockConstellations;
                
                NativeLog.Log("AccountManager.Init Done");
			}           

			return instance;
		}

		private void OnDestroy()
		{
			instance.UnlockStateChanged -= instance.UnlockConstellations;
		}

		public static AccountManager Instance { get { return instance; } }

		public string ApplicationIdentifier { get; private set; }
		public string ServerURL { get; private set; }
		public string Scheme { get; private set; }
		public event Action UnlockStateChanged;

		/// <summary>
		/// Used both as a redirect target and as a prefix match; for a ServerURL of "S" it is
		/// "S/logout".
		/// </summary>
		private string LogoutUri { get { return string.Format("{0}/logout", ServerURL); } }
		/// <summary>
		/// Yields a new GUID on every read; it supplies both the request state and the first device
		/// UUID.
		/// </summary>
		private string RandomState { get { return Guid.NewGuid().ToString(); } }

		private const string authorizationEndpointURLTemplate = "{0}/dialog/authorize?response_type=token&client_id={1}&state={2}&device_id={3}&device_os={4}&device_model={5}";
		private const string profileURLTemplate = "{0}/me?access_token={1}";
		private const string redirectURLTemplate = "Redirect.html?{0}";
		
		/// <summary>
		/// Set by ParseAuthorizeError and consumed, once, by the next AuthorizeURL read.
		/// </summary>
		private string redirectErrorURL;
		/// <summary>
		/// Escaped state of the latest authorization request; a returned token or error is honoured
		/// only if its state equals this.
		/// </summary>
		private string currentState;
		/// <summary>
		/// After a logout URL is accepted, the next URL passed to IsURLAccepted is rejected once
		/// and this flag is cleared.
		/// </summary>
		private bool loginOut;
		
		/// <summary>
		/// Reading this has side effects: a pending error redirect is consumed, and without a token
		/// each read makes a new currentState, so a callback carrying an older state then fails
		/// verification. The cases are checked in order: pending error, then authorization dialog,
		/// then profile page.
		/// </summary>
		public string AuthorizeURL
		{
			get
			{
				if (!string.IsNullOrEmpty(redirectErrorURL))
				{
					// A pending logout URI means the error's state did not match or had no
					// error_uri, so the stored account is dropped before redirecting.
					if (redirectErrorURL == LogoutUri)
					{
						ResetUserAndToken();
					}
					string url = redirectErrorURL;
					redirectErrorURL = null;
					return string.Format(redirectURLTemplate, url);
				}				

				if (CurrentToken == null)
				{
					currentState =  WWW.EscapeURL(RandomState);
					string device_model = WWW.EscapeURL(Device.Model);
					// Placeholders in order: server, client id, state, persistent device UUID,
					// platform name, escaped device model; the whole URL is escaped again to fit
					// into the Redirect.html query.
					string url = string.Format(authorizationEndpointURLTemplate, ServerURL, ApplicationIdentifier, currentState, UUID, Device.PlatformName, device_model);
					return string.Format(redirectURLTemplate, WWW.EscapeURL(url));
				}

				string profileUrl = string.Format(profileURLTemplate, ServerURL, CurrentToken.token);
				return string.Format(redirectURLTemplate, WWW.EscapeURL(profileUrl));
			}
		}

		/// <summary>
		/// Returns false for empty or mailto URLs, for the single URL after a logout, for authorize
		/// errors and for any authorize callback. It returns true for a logout, and for every other
		/// URL after starting an in-app refresh.
		/// </summary>
		public bool IsURLAccepted(string url)
		{
			if (!CheckURL(url))
				return false;

			if (loginOut)
			{
				loginOut = false;
				return false;
			}

			if (ParseLogoutURL(url))
			{
				ResetUserAndToken();
				loginOut = true;
				return true;
			}

			if (ParseAuthorizeError(url))
				return false;

			// ParseAuthorizeToken reports true for any URL under the authorize scheme, even one
			// without a usable token, so all such callbacks are rejected here.
			if (ParseAuthorizeToken(url))
				return false;

			RequestInApps();
			return true;
		}

		/// <summary>
		/// False when no user is loaded; otherwise an exact, case-sensitive match against the
		/// stored purchase ids.
		/// </summary>
		public bool IsInappActive(string storeID)
		{
			if (CurrentUser == null || CurrentUser.activeInapps == null)
				return false;
			return CurrentUser.activeInapps.Contains(storeID);
		}

		/// <summary>
		/// A prefix match, so logout URLs carrying a query or path suffix also count.
		/// </summary>
		private bool ParseLogoutURL(string url)
		{
			return url.StartsWith(LogoutUri);
		}

		private NameValueCollection ParseAuthorizeURL(string url)
		{
			
			try
			{
				string urlScheme = string.Format("{0}://authorize#", Scheme);
				if (!url.StartsWith(urlScheme))
					return null;

				url = url.Substring(urlScheme.Length);
				return UriHelper.ParseQueryString(url);
			}
			catch (Exception e)
			{
				Debug.LogError("AccountManager.ParseAuthorizeURL: can't parse authorize url: " + e.Message);
			}
			return null;
		}

		private bool ParseAuthorizeError(string url)
		{
			try
			{
				NameValueCollection collection = ParseAuthorizeURL(url);
				if (collection == null)
					return false;
				
				string error = collection["error"];
				if (string.IsNullOrEmpty(error))
					return false;

				string state = collection["state"];
				string error_uri = collection["error_uri"];

				// Any doubt about the error (missing or foreign state, or no error_uri) sends the
				// user to the logout page instead of the server-supplied error page.
				bool fail = string.IsNullOrEmpty(state) || (state != currentState) || string.IsNullOrEmpty(error_uri);
				redirectErrorURL = fail ? LogoutUri : error_uri;
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("AccountManager.ParseAuthorizeError: can't parse error url: " + e.Message);
			}
			return false;
		}

		/// <summary>
		/// Only a non-null token replaces the current one; the true result just means the URL was
		/// an authorize callback.
		/// </summary>
		private bool ParseAuthorizeToken(string url)
		{
			Token newToken;
			if (!ParseAuthorizeToken(url, out newToken))
				return false;
			
			if (newToken != null)
			{
				CurrentToken  = newToken;
				RequestUser();
				Dispatcher.Add(() =>
				{
					UnlockStateChanged.Raise();
				});
			}
			return true;
		}

		/// <summary>
		/// True means the URL was an authorize callback, even when it has no token or its state
		/// fails. False means it was not one, or parsing threw.
		/// </summary>
		private bool ParseAuthorizeToken(string url, out Token newToken)
		{
			newToken = null;

			try
			{
				NameValueCollection collection = ParseAuthorizeURL(url);
				if (collection == null)
					return false;
				
				string access_token = collection["access_token"];
				if (string.IsNullOrEmpty(access_token))
					return true;

				string state = collection["state"];
				if (string.IsNullOrEmpty(state) || string.IsNullOrEmpty(currentState) || (state != currentState))
				{
					NativeLog.Log("AccountManager.ParseAuthorizeToken: can't verify state: ");
					return true;
				}

				newToken = new Token(access_token);

				// Expiry and refresh data are kept only when both are present; a token built
				// without them never reports IsExpired.
				string expires_in = collection["expires_in"];
				string refresh_token = collection["refresh_token"];
				if (!string.IsNullOrEmpty(expires_in) && !string.IsNullOrEmpty(refresh_token))
				{
					// A non-numeric expires_in throws into the catch, which returns false, so the
					// wrapper ignores the token already built above.
					long seconds = Convert.ToInt64(expires_in);
					newToken = new Token(access_token, refresh_token, seconds);
				}
				Analytics.LogEvent("Account", "Authorization", true);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("AccountManager.ParseAuthorizeToken: can't parse url: " + e.Message);
			}
			return false;
		}

		private bool CheckURL(string url)
		{
			if (string.IsNullOrEmpty(url))
				return false;

			if (url.StartsWith("mailto"))
				return false;

			return true;
		}

		/// <summary>
		/// expireJD is an absolute Julian date; 0 means no known expiry.
		/// </summary>
		class Token
		{
			public string token;
			public string refreshToken;
			public double expireJD = 0;
			
			public Token(string token)
			{
				this.token = token;
				this.refreshToken = string.Empty;
				expireJD = 0;
			}

			public Token(string token, string refreshToken, long expiresIn)
			{
				this.token = token;
				this.refreshToken = refreshToken;
				// Seconds become days, so expiresIn 3600 adds 3600 / 86400 ≈ 0.0417 to the current
				// JD.
				expireJD = TimeUtils.GetNowJD() + (expiresIn / 86400.0);
			}

			public bool IsExpired
			{
				get 
				{
					// Tokens with no expiry or no refresh token are treated as valid forever,
					// since they could not be refreshed anyway.
					if (expireJD == 0 || string.IsNullOrEmpty(refreshToken))
						return false;
					return TimeUtils.GetNowJD() > expireJD; 
				}
			}

			/// <summary>
			/// Returns null if serialization throws; SaveLocalToken then leaves the previously
			/// stored value in place.
			/// </summary>
			static public string Pack(Token token)
			{
				Dictionary<string, object> dict = new Dictionary<string, object>
				{
					{"token", token.token},
					{"refresh_token", token.refreshToken},
					{"expire_jd", token.expireJD},
				};

				try 
				{
					return Json.Serialize(dict);
				} 
				catch
				{
				}
				return null;
			}  

			static public Token Unpack(string json)
			{
				try
				{
					Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
					string token = dict["token"] as string;
					string refreshToken = dict["refresh_token"] as string;
					double expireJD = Convert.ToDouble(dict["expire_jd"]);
					Token result = new Token(token);
					result.refreshToken = refreshToken;
					result.expireJD = expireJD;
					return result;
				}
				catch 
				{					
				}
				return null;
			}
		}
			
		class User
		{
			public string name;
			public string username;
			public string[] activeInapps;

			public User(string username, string name)
			{
				this.username = username;
				this.name = name;
				activeInapps = new string[]{};
			}

			static public string Pack(User user)
			{
				Dictionary<string, object> dict = new Dictionary<string, object>
				{
					{"name", user.name},
					{"username", user.username},
				};
				dict.Add("activeInapps", user.activeInapps);

				try 
				{
					return Json.Serialize(dict);
				} 
				catch
				{
				}
				return null;
			}  

			/// <summary>
			/// Yields null when name or username is empty or activeInapps is not a list; non-string
			/// list items become null entries.
			/// </summary>
			static public User Unpack(string json)
			{
				try
				{
					Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
					string name = dict["name"] as string;
					string username = dict["username"] as string;
					List<object> array = dict["activeInapps"] as List<object>;
					if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(username) || (array == null))
						return null;
					
					User user = new User(username, name);
					List<string> idList = new List<string>();
					foreach (object item in array)
						idList.Add(item as string);
					user.activeInapps = idList.ToArray();
					return user;
				}
				catch 
				{					
				}
				return null;
			}
		}

		private Token currentToken;
		private const string tokenKey = "Account.Token";
		/// <summary>
		/// Every assignment also writes to PlayerPrefs, with null deleting the key.
		/// </summary>
		private Token CurrentToken
		{
			get
			{
				return currentToken;
			}
			set
			{
				currentToken = value;
				SaveLocalToken();
			}
		}

		private void LoadLocalToken()
		{
			string json = PlayerPrefs.GetString(tokenKey);
			if (string.IsNullOrEmpty(json))
			{
				CurrentToken = null;
				return;
			}
			
			try
			{
				// Unpack already swallows parse errors and returns null, so a corrupt stored token
				// becomes null and is then deleted by the setter.
				CurrentToken = Token.Unpack(json);
			}
			catch
			{
			    Debug.LogError("AccountManager.LoadLocalUser: can't load local token");
			}
		}

		private void SaveLocalToken()
		{
			if (CurrentToken == null)
			{
				PlayerPrefs.DeleteKey(tokenKey);
				return;
			}

			string json = Token.Pack(CurrentToken);
			if (!string.IsNullOrEmpty(json))
				PlayerPrefs.SetString(tokenKey, json);
		}

		private User currentUser;
		private const string userKey = "Account.User";
		private User CurrentUser
		{
			get
			{
				return currentUser;
			}
			set
			{
				currentUser = value;
				SaveLocalUser();
			}
		}

		private void LoadLocalUser()
		{
			string json = PlayerPrefs.GetString(userKey);
			if (string.IsNullOrEmpty(json))
			{
				CurrentUser = null;
				return;
			}

			try
			{
				// If Unpack returns null, the user is cleared first, and the logging line below
				// throws into the catch.
				CurrentUser = User.Unpack(json);
                CurrentUser.activeInapps.ToList().ForEach((x) => { Debug.Log("AccountManager.LocalUserLoaded.inaap: " + x); });
			}
			catch 
			{
			    Debug.LogError("AccountManager.LoadLocalUser: can't load local user");
			}
		}

		private void SaveLocalUser()
		{			
			if (CurrentUser == null)
			{
				PlayerPrefs.DeleteKey(userKey);
				return;
			}

			string json = User.Pack(CurrentUser);
			if (json != null)
				PlayerPrefs.SetString(userKey, json);
		}

		private string uuid;
		private const string uuidKey = "Account.UUID";
		/// <summary>
		/// Device id, created once from a GUID, persisted under uuidKey and cached for later reads.
		/// </summary>
		private string UUID
		{
			get 
			{ 
				if (!string.IsNullOrEmpty(uuid))
					return uuid;

				string s = PlayerPrefs.GetString(uuidKey);
				if (string.IsNullOrEmpty(s))
				{
					s = RandomState;
					PlayerPrefs.SetString(uuidKey, s);
				}

				uuid = s;
				return uuid; 
			}
		}

		/// <summary>
		/// Resets the account only when the failure payload is a string dictionary whose "error"
		/// starts with "401", for example "401 Unauthorized"; other failures are just ignored.
		/// </summary>
		private void CheckUnauthorizeRespond(IDictionary dict)
		{
			if (dict == null)
				return;

			Dictionary<string, string> responseHash = dict as Dictionary<string, string>;
			string value;
			if (responseHash != null && responseHash.TryGetValue("error", out value) && (value != null))
			{
				if (value.StartsWith("401"))
				{
					Debug.Log("AccountManager.RequestUser: ResetUser: " + value);
					ResetUserAndToken();
				}
			}
		}

		/// <summary>
		/// Both setters delete their PlayerPrefs keys, and listeners are told that unlock state may
		/// have changed.
		/// </summary>
		private void ResetUserAndToken()
		{
			Debug.Log("AccountManager.ResetUserAndToken");
			CurrentToken = null;
			CurrentUser = null;
			Dispatcher.Add(() =>
			{
				UnlockStateChanged.Raise();
			});
		}

		private const string userRequestTemplate = "{0}/api/user";
		private void RequestUser()
		{
			Debug.Log("AccountManager.RequestUser");

			if (CurrentToken == null)
			{
				CurrentUser = null;
				return;
			}

			// An expired token is exchanged first; the new token asks for the user again.
			if (CurrentToken.IsExpired)
			{
				RequestNewToken();
				return;
			}

			WWWForm form = new WWWForm();
			// The Authorization header is added to the form's own header dictionary, which is then
			// sent with an empty body.
			Dictionary<string, string> headers = form.headers;
			headers.Add("Authorization", string.Format("Bearer {0}", CurrentToken.token));

			string url = string.Format(userRequestTemplate, ServerURL);
            StartCoroutine(BaseConnectionPool.SendRequest(url, headers, string.Empty, delegate(BaseConnectionPool.RequestStatus status, IDictionary dict)
				{
					Debug.Log("AccountManager.RequestUser.status: " + status);
					
					// Only failures are acted on here; successful bodies go to the second
					// delegate.
					if (status == BaseConnectionPool.RequestStatus.Failed)
						CheckUnauthorizeRespond(dict);					
				},
				delegate(string text, BaseConnectionPool.CompleteDelegate callback)
				{
					Debug.Log("AccountManager.RequestUser.text: " + text);

					try
					{
						Dictionary<string, object> dict = Json.Deserialize(text) as Dictionary<string, object>;
						string username = dict["username"] as string;
						string name = dict["name"] as string;
						if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(name))
						{
							// A fresh User starts with no purchases and is saved at once, so the
							// previous purchase list is replaced until RequestInApps answers.
							CurrentUser = new User(username, name);
							RequestInApps();
						}
					}
					catch (Exception e)
					{
						Debug.LogError("AccountManager.RequestUser: can't parse json: " + e.Message);
					}
				}));		
		}

		private const string inappsRequestTemplate = "{0}/api/user/inapps";
		private void RequestInApps()
		{
			Debug.Log("AccountManager.RequestInApps");

			// Without a token there is nothing to fetch, but listeners are still notified so they
			// can re-lock content.
			if (CurrentToken == null)
			{
				Dispatcher.Add(() =>
				{
					UnlockStateChanged.Raise();
				});				
				return;
			}

			WWWForm form = new WWWForm();
			Dictionary<string, string> headers = form.headers;
			headers.Add("Authorization", string.Format("Bearer {0}", CurrentToken.token));

			string url = string.Format(inappsRequestTemplate, ServerURL);
			StartCoroutine(BaseConnectionPool.SendRequest(url, headers, string.Empty, delegate (BaseConnectionPool.RequestStatus status, IDictionary dict)
				{
					Debug.Log("AccountManager.RequestInApps.status: " + status);
					
					if (status == BaseConnectionPool.RequestStatus.Failed)
						CheckUnauthorizeRespond(dict);
				},
				delegate(string text, BaseConnectionPool.CompleteDelegate callback)
				{
					Debug.Log("AccountManager.RequestInapps.text: " + text);

					try
					{
						Dictionary<string, object> dict = Json.Deserialize(text) as Dictionary<string, object>;
						object value;
						if ((dict != null) && dict.TryGetValue("active", out value) && (value is List<object>))
						{
							List<object> array = value as List<object>;

							if (CurrentUser != null)
							{
								List<string> idList = new List<string>();
								foreach (object item in array)
									idList.Add(item as string);
								// Writing the field bypasses the CurrentUser setter, hence the
								// explicit save below. A missing user leaves the response unused.
								CurrentUser.activeInapps = idList.ToArray();

								SaveLocalUser();
							}
						}
					}
					catch (Exception e)
					{
						Debug.LogError("AccountManager.RequestInApps: can't parse json: " + e.Message);
					}

					// Raised after every received body, whether or not it parsed.
					Dispatcher.Add(delegate
					{
						UnlockStateChanged.Raise();
					});
				}));		
		}

		private const string refreshTokenRequestTemplate = "{0}/oauth/token";
		/// <summary>
		/// Trades the refresh token for a new token through a form POST, then restarts RequestUser
		/// with it. Without a refresh token it only notifies listeners.
		/// </summary>
		private void RequestNewToken()
		{
			Debug.Log("AccountManager.RequestNewToken");

			if ((CurrentToken == null) || string.IsNullOrEmpty(CurrentToken.refreshToken))
			{
				Dispatcher.Add(() =>
				{
					UnlockStateChanged.Raise();
				});				
				return;
			}

			WWWForm form = new WWWForm();
			Dictionary<string, string> headers = form.headers;
			form.AddField("grant_type", "refresh_token");
			form.AddField("refresh_token", CurrentToken.refreshToken);

			string url = string.Format(refreshTokenRequestTemplate, ServerURL);
			StartCoroutine(BaseConnectionPool.SendRequest(url, headers, form.data, delegate (BaseConnectionPool.RequestStatus status, IDictionary dict)
				{
					Debug.Log("AccountManager.RequestNewToken.status: " + status);
				},
				delegate(string text, BaseConnectionPool.CompleteDelegate callback)
				{
					Debug.Log("AccountManager.RequestNewToken: response received");

					try
					{
						Dictionary<string, object> dict = Json.Deserialize(text) as Dictionary<string, object>;
						// A missing key throws KeyNotFoundException, and the catch then clears the
						// whole account.
						CurrentToken = new Token(dict["access_token"] as string, dict["refresh_token"] as string, Convert.ToInt64(dict["expires_in"]));
						RequestUser();
					}
					catch (Exception e)
					{
						Debug.LogError("AccountManager.RequestNewToken: can't parse json: " + e.Message);
						ResetUserAndToken();
					}
				}));		
		}

        /// <summary>
        /// Runs on each UnlockStateChanged raise. When the user owns the constellations purchase
        /// and its store entry is still paid, it marks the entry free, performs its action and
        /// unsubscribes itself. If the entry is missing or already free, it stays subscribed.
        /// </summary>
        private void UnlockConstellations()
        {
            if (CurrentUser != null && CurrentUser.activeInapps.Contains("SWStore.Constellations"))
            {
                var entry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.Constellations");
                if (entry == null || entry.IsFree)
                {
                    return;
                }

				entry.IsFree = true;
                entry.PerformBasicAction();
                Debug.Log("AccountManager.LoadLocalUser: Constellations unlocked.");
                UnlockStateChanged -= UnlockConstellations;
            }
        }
    }
}
