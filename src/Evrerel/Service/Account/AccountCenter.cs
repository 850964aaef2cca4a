/*
 * Runs an OAuth-style sign-in with a server through a web view and tracks which in-app items the
 * signed-in user has active. The token and the user are saved to PlayerPrefs each time their
 * properties are set, and both are loaded again in the constructor. AuthorizeURL chooses the next
 * page to show. Each URL given to IsURLAccepted is checked for logout and authorize callbacks; a
 * verified token is stored and triggers RequestUser, which then calls RequestInApps. Server
 * failures are checked for 401 via Dispatcher, and UnlockStateChanged is raised whenever the
 * token, user or in-app list may have changed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using Evrerel.Network;
using MiniJSON;

namespace Evrerel.Service.Account {
	public class AccountCenter
	{
		private readonly string ApplicationIdentifier;
		private readonly string ServerURL;
		public readonly string Scheme;
		/// <summary>
		/// State and device model are URL-escaped before formatting, and the whole URL is escaped
		/// again when AuthorizeURL wraps it in RedirectURLTemplate.
		/// </summary>
		private const string AuthorizationEndpointURLTemplate = "{0}/dialog/authorize?response_type=token&client_id={1}&state={2}&device_id={3}&device_os={4}&device_model={5}";
		private const string ProfileURLTemplate = "{0}/me?access_token={1}";
		/// <summary>
		/// Each URL built by AuthorizeURL is wrapped in this relative page, with the target as its
		/// query string.
		/// </summary>
		private const string RedirectURLTemplate = "Redirect.html?{0}";
		private const string UserRequestTemplate = "{0}/api/user";
		private const string InappsRequestTemplate = "{0}/api/user/inapps";
		private const string RefreshTokenRequestTemplate = "{0}/oauth/token";

		/// <summary>
		/// ParseAuthorizeError sets this, and the next AuthorizeURL read consumes it exactly once.
		/// </summary>
		private string _redirectErrorURL;
		/// <summary>
		/// Holds the escaped random state sent with the last authorize URL; a callback's state must
		/// equal it for its token to be kept.
		/// </summary>
		private string _currentState;
		/// <summary>
		/// Set after a logout URL is accepted, so the next URL that passes CheckURL is rejected
		/// once and the flag is cleared.
		/// </summary>
		private bool _loginOut;

		public delegate void UnlockStateChangedEventHandler();
		public event UnlockStateChangedEventHandler UnlockStateChanged;

		private string LogoutUri { get { return string.Format("{0}/logout", ServerURL); } }


		private User _currentUser;
		/// <summary>
		/// Every assignment saves at once: null deletes the stored user, and any other value is
		/// serialized to PlayerPrefs.
		/// </summary>
		private User CurrentUser {
			get { return _currentUser; }
			set { _currentUser = value; User.Save(_currentUser); }
		}

		private Token _currentToken;
		private Token CurrentToken {
			get { return _currentToken; }
			set { _currentToken = value; Token.Save(_currentToken); }
		}

		public AccountCenter(string appIdentifier, string serverURL, string scheme)
		{
			Dispatcher.Instance.Ensure();
			ApplicationIdentifier = appIdentifier;
			ServerURL = serverURL;
			Scheme = scheme;
			// Assigning the loaded values back through the setters saves them again; when a stored
			// value fails to load, Load returns null and the setter deletes its key.
			CurrentUser = User.Load();
			CurrentToken = Token.Load();
			// With a saved token the profile is fetched from the server at once; without one the
			// loaded user is kept unchanged.
			if (CurrentToken != null) {
				RequestUser();
			}
		}

		/// <summary>
		/// Reading this has side effects: it consumes a pending error redirect, may reset the
		/// account, and makes a new state on each authorize read, so a callback carrying an older
		/// state is later rejected.
		/// </summary>
		public string AuthorizeURL { get {
			if (!string.IsNullOrEmpty(_redirectErrorURL)) {
				// A failed state check in ParseAuthorizeError stores LogoutUri here, so the
				// account is cleared before the logout page is shown.
				if (_redirectErrorURL == LogoutUri) {
					ResetUserAndToken();
				}
				// The error URL is passed on unescaped, unlike the two branches below.
				string _nextURL = _redirectErrorURL;
				_redirectErrorURL = null;
				return string.Format(RedirectURLTemplate, _nextURL);
			}
			// Without a token the authorize endpoint is used; with one, the profile page gets the
			// access token in its query.
			if (CurrentToken == null) {
				_currentState = WWW.EscapeURL(RandomState);
				var _encodedModel = WWW.EscapeURL(Device.Model);
				var _url = string.Format(AuthorizationEndpointURLTemplate, ServerURL, ApplicationIdentifier, _currentState, UUID, Device.PlatformName, _encodedModel);
				return string.Format(RedirectURLTemplate, WWW.EscapeURL(_url));
			} else {
				var _url = string.Format(ProfileURLTemplate, ServerURL, CurrentToken.CurrentToken);
				return string.Format(RedirectURLTemplate, WWW.EscapeURL(_url));
			}
		}}

		/// <summary>
		/// Returns false for empty and mailto URLs, once right after a logout, and for any
		/// authorize callback, error or token. A logout URL returns true after clearing the
		/// account, and any other URL returns true and refreshes the in-app list.
		/// </summary>
		public bool IsURLAccepted(string url) {
			if (!CheckURL(url)) return false;
			// Checked after CheckURL, so an empty or mailto URL leaves the flag set.
			if (_loginOut) {
				_loginOut = false;
				return false;
			}
			if (ParseLogoutURL(url)) {
				ResetUserAndToken();
				_loginOut = true;
				return true;
			}
			// Error is tested before token, so a callback carrying both is treated as an error.
			if (ParseAuthorizeError(url)) return false;
			if (ParseAuthorizeToken(url)) return false;
			RequestInApps();
			return true;
		}

		/// <summary>
		/// Exact, case-sensitive match against the last known list; false while no user or no list
		/// is loaded.
		/// </summary>
		public bool IsInAppActive(string storeID) {
			if (CurrentUser == null) return false;
			if (CurrentUser.ActiveInapps == null) return false;
			return Array.Exists(CurrentUser.ActiveInapps, x => x == storeID);
		}

		/// <summary>
		/// Null, not an empty array, when no user is loaded.
		/// </summary>
		public string[] ActiveInApps { get { return CurrentUser == null ? null : CurrentUser.ActiveInapps; }}

		private void Log(string message) {
		}

		/// <summary>
		/// Clearing through the setters deletes both PlayerPrefs keys; listeners are notified right
		/// away, not through Dispatcher.
		/// </summary>
		private void ResetUserAndToken() {
			Log("ResetUserAndToken");
			CurrentToken = null;
			CurrentUser = null;
			if (UnlockStateChanged != null) UnlockStateChanged();
		}

		/// <summary>
		/// Sends the token as a bearer header to the user endpoint. A parsed user replaces
		/// CurrentUser and calls RequestInApps; a parse failure keeps the previous user.
		/// </summary>
		private void RequestUser() {
			if (CurrentToken == null) {
				CurrentUser = null;
				return;
			}
			Log("RequestUser");
			var _form = new WWWForm();
			// The form serves only to supply a header dictionary; an empty string is sent as the
			// body.
			var _headers = _form.headers;
			_headers.Add("Authorization", string.Format("Bearer {0}", CurrentToken.CurrentToken));
			var _url = string.Format(UserRequestTemplate, ServerURL);
			// The first callback reports status; only Failed is acted on, and the 401 check is
			// queued on the Dispatcher.
			Dispatcher.Add(BaseConnectionPool.SendRequest(_url, _headers, string.Empty, (status, dict) => {
				Log("RequestUser.status: "+status);
				if (status == BaseConnectionPool.RequestStatus.Failed) {
					Dispatcher.Add(() => CheckUnauthorizeRespond(dict));
				}
			}, (text, _) => {
				Log("RequestUser.received: "+text);
				try {
					// User throws FormatException when activeInapps is present but name, username
					// or the list is missing, which reaches the catch below.
					CurrentUser = new User(text);
					RequestInApps();
				} catch(Exception e) {
					Debug.LogError("Account.RequestUser.error: can't parse json: "+e.Message);
				}
			}));
		}

		/// <summary>
		/// Resets the account only when the failure payload is a string dictionary whose error
		/// value begins with 401, such as "401 Unauthorized"; any other failure keeps the token and
		/// the user.
		/// </summary>
		private void CheckUnauthorizeRespond(IDictionary dict) {
			var _responseDict = dict as Dictionary<string, string>;
			if (_responseDict == null) return;
			string _error;
			if (!_responseDict.TryGetValue("error", out _error)) return;
			if (_error == null) return;
			if (!_error.StartsWith("401")) return;
			Log("RequestUser.unauthorize: "+_error);
			ResetUserAndToken();
		}
			
		/// <summary>
		/// Fetches the active in-app list and merges it into CurrentUser. Listeners are notified
		/// after every successful response whether or not parsing worked, and also, through
		/// Dispatcher, when there is no token.
		/// </summary>
		private void RequestInApps() {
			if (CurrentToken == null) {
				Dispatcher.Add(() => { if (UnlockStateChanged != null) UnlockStateChanged(); });
				return;
			}
			Log("RequestInApps");
			var _form = new WWWForm();
			var _headers = _form.headers;
			_headers.Add("Authorization", string.Format("Bearer {0}", CurrentToken.CurrentToken));
			var _url = string.Format(InappsRequestTemplate, ServerURL);
			Dispatcher.Add(BaseConnectionPool.SendRequest(_url, _headers, string.Empty, (status, dict) => {
				Log("RequestInApps.status: "+status);
				if (status == BaseConnectionPool.RequestStatus.Failed) {
					Dispatcher.Add(() => CheckUnauthorizeRespond(dict));
				}
			}, (text, _) => {
				Log("RequestInapps.received: "+text);
				Dispatcher.Add(() => { 
					try {
						if (CurrentUser != null) {
							// Returns false for empty text, a missing "active" key or a value that
							// is not a list, keeping the old list and skipping the save; a
							// response that is not a JSON object throws into the catch.
							if (CurrentUser.UpdateInApps(text)) {
								User.Save(CurrentUser);
							}
						}
					} catch (Exception e) {
						Debug.LogError("Account.RequestInApps: can't parse json: "+e.Message);
					}
					if (UnlockStateChanged != null) UnlockStateChanged(); 
				});
			}));
		}

		private bool CheckURL(string url) {
			if (string.IsNullOrEmpty(url)) return false;
			if (url.StartsWith("mailto")) return false;
			return true;
		}

		/// <summary>
		/// Prefix match, so a longer URL that starts with the logout address also counts.
		/// </summary>
		private bool ParseLogoutURL(string url) {
			return url.StartsWith(LogoutUri);
		}

		private NameValueCollection ParseAuthorizeURL(string url) {
			try {
				var _authorizeURLStarter = string.Format("{0}://authorize#", Scheme);
				if (!url.StartsWith(_authorizeURLStarter)) return null;
				url = url.Substring(_authorizeURLStarter.Length);
				return UriHelper.ParseQueryString(url);
			} catch (Exception e) {
				Debug.LogError("Account.ParseAuthorizeURL: can't parse authorize url: "+e.Message);
			}
			return null;
		}

		/// <summary>
		/// True only for an authorize callback with a non-empty error. The next page is error_uri
		/// when the state matches _currentState and error_uri is set, otherwise LogoutUri.
		/// </summary>
		private bool ParseAuthorizeError(string url) {
			try {
				var _vars = ParseAuthorizeURL(url);
				if (_vars == null) return false;
				var _error = _vars["error"];
				if (string.IsNullOrEmpty(_error)) return false;
				var _state = _vars["state"];
				var _errorURI = _vars["error_uri"];
				var _isWrong = string.IsNullOrEmpty(_state) || _state != _currentState || string.IsNullOrEmpty(_errorURI);
				_redirectErrorURL = _isWrong ? LogoutUri : _errorURI;
				Log("ParseAuthorizeError: "+_error+" uri: "+_redirectErrorURL);
				return true;
			}
			catch (Exception e) {
				Debug.LogError("Account.ParseAuthorizeError: can't parse error url: "+e.Message);
			}
			return false;
		}

		/// <summary>
		/// True for any authorize callback, even when it yields no token; only a verified token
		/// replaces CurrentToken, refreshes the user and notifies listeners.
		/// </summary>
		private bool ParseAuthorizeToken(string url) {
			Token _newToken;
			if (!ParseAuthorizeToken(url, out _newToken)) return false;
			if (_newToken != null) {
				CurrentToken = _newToken;
				RequestUser();
				// Listeners are notified now, before the asynchronous user request has answered.
				if (UnlockStateChanged != null) UnlockStateChanged();
			}
			return true;
		}

		private bool ParseAuthorizeToken(string url, out Token newToken) {
			newToken = null;
			try {
				Log("ParseAuthorizeURL: "+url);
				var _vars = ParseAuthorizeURL(url);
				if (_vars == null) return false;
				var _accessToken = _vars["access_token"];
				// A callback without access_token still counts as handled, with newToken left
				// null.
				if (string.IsNullOrEmpty(_accessToken)) return true;
				var _state = _vars["state"];
				// A missing or different state drops the token, but the callback still counts as
				// handled.
				if (string.IsNullOrEmpty(_state) || _state != _currentState) {
					Log("ParseAuthorizeToken: can't verify state: ");
					return true;
				}
				// Without both expires_in and refresh_token the token has no refresh token, so
				// IsExpired reports false for it.
				newToken = new Token(_accessToken, null, 0);
				var _expiresIn = _vars["expires_in"];
				var _refreshToken = _vars["refresh_token"];
				if (!string.IsNullOrEmpty(_expiresIn) && !string.IsNullOrEmpty(_refreshToken)) {
					// expires_in is in seconds, so "3600" sets the expiry 1/24 day after now.
					// Non-numeric text throws, this method returns false, and IsURLAccepted goes
					// on to treat the URL as an ordinary page.
					var _expiresInSeconds = Convert.ToInt64(_expiresIn);
					newToken = new Token(_accessToken, _refreshToken, _expiresInSeconds);
				}
				return true;
			} catch (Exception e) {
				Debug.LogError("Account.ParseAuthorizeToken: can't parse url: "+e.Message);
			}
			return false;
		}

		private string RandomState { get { return Guid.NewGuid().ToString(); } }

		private string _uuid;
		private const string UUIDKey = "Account.UUID";
		/// <summary>
		/// Per-install id, taken from the field cache or from PlayerPrefs; a new GUID is made and
		/// stored only when both are empty.
		/// </summary>
		private string UUID { get {
			if (!string.IsNullOrEmpty(_uuid)) return _uuid;
			var __uuid = PlayerPrefs.GetString(UUIDKey);
			if (string.IsNullOrEmpty(__uuid)) {
				__uuid = RandomState;
				PlayerPrefs.SetString(UUIDKey, __uuid);
			}
			_uuid = __uuid;
			return _uuid;
		}}
	}
	
	public class User {
		public string Name { get; private set; }
		public string Username { get; private set; }
		public string[] ActiveInapps { get; private set; }

		private const string UserKey = "Account.User";

		/// <summary>
		/// Without an activeInapps key the constructor returns early: no validation runs and
		/// ActiveInapps stays null. With the key, an empty name or username or a value that is not
		/// a list throws FormatException. Entries that are not strings become null.
		/// </summary>
		public User(string json) {
			var _dict = Json.Deserialize(json) as Dictionary<string, object>;
			Name = _dict["name"] as string;
			Username = _dict["username"] as string;
			if (!_dict.ContainsKey("activeInapps")) return;
			var _jsonInapps = _dict["activeInapps"] as List<object>;
			if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Username) || _jsonInapps == null)
				throw new FormatException("Wrong json format");
			ActiveInapps = _jsonInapps.ConvertAll<string>(x => x as string).ToArray();
		}

		/// <summary>
		/// Returns null when serialization fails, and Save then writes nothing, so any older stored
		/// value stays.
		/// </summary>
		public static explicit operator string(User user) {
			var _dict = new Dictionary<string,object> {
				{ "name", user.Name },
				{ "username", user.Username },
				{ "activeInapps", user.ActiveInapps },
			};
			try {
				return Json.Serialize(_dict);
			} catch {
			}
			return null;
		}

		public static User Load() {
			var _json = PlayerPrefs.GetString(User.UserKey);
			if (string.IsNullOrEmpty(_json)) return null;
			try {
				return new User(_json);
			} catch (Exception) {
				Debug.LogError("Account.LoadLocalUser: can't load local user");
			}
			return null;
		}

		public static void Save(User user) {
			if (user == null) {
				PlayerPrefs.DeleteKey(User.UserKey);
				return;
			}
			var _json = (string)user;
			if (!string.IsNullOrEmpty(_json)) {
				PlayerPrefs.SetString(User.UserKey, _json);
				return;
			}
		}

		public bool UpdateInApps(string json) {
			if (string.IsNullOrEmpty(json)) return false;
			var _dict = Json.Deserialize(json) as Dictionary<string, object>;
			object _active;
			if (!_dict.TryGetValue("active", out _active)) return false;
			var _jsonInapps = _active as List<object>;
			if (_jsonInapps == null) return false;
			ActiveInapps = _jsonInapps.ConvertAll<string>(x => x as string).ToArray();
			return true;
		}
	}
	
	public class Token {
		public string CurrentToken { get; private set; }
		public string RefreshToken { get; private set; }
		/// <summary>
		/// An absolute expiry as a Julian date, counted in days.
		/// </summary>
		public double ExpireJD { get; private set; }

		public bool IsExpired { get {
			// A token with no refresh token or an expiry of zero is never treated as expired.
			if (ExpireJD == 0 || string.IsNullOrEmpty(RefreshToken)) return false;
			return NowJD > ExpireJD;
		}}

		public Token(string token, string refreshToken, long expiresIn) {
			CurrentToken = token;
			RefreshToken = refreshToken;
			// Seconds become days: 86400 adds 1.0 and 3600 adds about 0.0417.
			ExpireJD = NowJD + (double)expiresIn/86400;
		}

		public Token(string json) {
			var _dict = Json.Deserialize(json) as Dictionary<string, object>;
			CurrentToken = _dict["token"] as string;
			RefreshToken = _dict["refresh_token"] as string;
			// A missing key throws, and Load catches it and returns null.
			ExpireJD = Convert.ToDouble(_dict["expire_jd"]);
		}

		public static explicit operator string(Token token) {
			var _dict = new Dictionary<string,object> {
				{ "token", token.CurrentToken },
				{ "refresh_token", token.RefreshToken },
				{ "expire_jd", token.ExpireJD },
			};
			try {
				return Json.Serialize(_dict);
			} catch {}
			return null;
		}

		private const string TokenKey = "Account.Token";

		public static Token Load() {
			var _json = PlayerPrefs.GetString(Token.TokenKey);
			if (string.IsNullOrEmpty(_json)) return null;
			try {
				return new Token(_json);
			} catch (Exception) {
				Debug.LogError("Account.LoadLocalToken: can't load local token");
			}
			return null;
		}

		public static void Save(Token token) {
			if (token == null) {
				PlayerPrefs.DeleteKey(Token.TokenKey);
				return;
			}
			var _json = (string)token;
			if (!string.IsNullOrEmpty(_json)) {
				PlayerPrefs.SetString(Token.TokenKey, _json);
			}
		}

		private static double NowJD { get { return UTCtoJD(DateTime.UtcNow); }}
		
		/// <summary>
		/// Converts UTC to a Julian date whose days begin at noon. For 1970-01-01 00:00, month ≤ 2
		/// gives y1=1969 and m1=14, so jdn = 719177 + 428 + 1 + 1720995 = 2440601. The Gregorian
		/// correction with a=19 adds 2-19+4 = -13, giving 2440588. Midnight makes t1 -0.5, which is
		/// moved to 0.5 with jdn 2440587, so the result is 2440587.5.
		/// </summary>
		private static double UTCtoJD(DateTime utc)
		{
			var y = (double)utc.Year; 
			var m = (double)utc.Month; 
			var d = (double)utc.Day;
			var hour = (double)utc.Hour;
			var min = (double)utc.Minute;
			var sec = (double)utc.Second;
			var millisec = (double)utc.Millisecond;
			
			// A result of 0 marks a date that cannot be converted.
			if (y == 0)
			{ 
				Debug.LogError("There is no year 0 in the Julian system!");
				return 0;
			}
			if (y == 1582 && m == 10 && d > 4 && d < 15)
			{ 
				Debug.LogError("The dates 5 through 14 October, 1582, do not exist in the Gregorian system!");
				return 0;
			}
			
			var y1 = 0.0;
			var m1 = 0.0;
			
			// January and February count as months 13 and 14 of the year before, so the leap day
			// falls at the end of the counted year.
			if (m > 2)
			{
				y1 = y;
				m1 = m + 1;
			}
			else
			{ 
				y1 = y - 1;
				m1 = m + 13;
			}
			
			var jdn = Math.Floor(Math.Floor(365.25 * y1) + Math.Floor(30.6001 * m1) + d + 1720995.0);
			var gregCalDate = 15 + 31 * (10 + 12 * 1582); // Date of transition from Julian to Gregorian calendar.
			
			// Dates on or after 15 October 1582 get the Gregorian century correction.
			if (d + 31 * (m + 12 * y) >= gregCalDate)
			{
				var a = Math.Floor(.01 * y1);
				jdn += 2 - a + Math.Floor(.25 * a );
			}
			
			var t1 = (hour / 24.0) - 0.5;
			if (t1 < 0.0) // Then the fractional part of the Julian date
			{ 
				t1 += 1.0; // is expressed in terms of the time fraction since the 
				jdn--; // preceding noon.
			}

			// Minutes, seconds and milliseconds become a fraction of a day, added to the hour part
			// in t1.
			var t2 = (min + sec/60.0 + millisec/1000.0/60.0) / 60.0 / 24.0;
			return jdn + t1 + t2;
		}
	}
}
