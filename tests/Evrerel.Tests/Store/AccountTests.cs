/*
 * Tests sign-in to the account server inside a StoreWorld. The authorize URL that the account
 * offers is followed by hand to the server's redirect, and the callback is handed back. The token
 * then loads the user and the user's in-apps. A granted in-app unlocks its store item, and logout
 * clears both the in-app and the stored token. A callback with another state is refused, and an
 * expired token kept in preferences is refreshed at the next start. Each test gets its own world,
 * disposed after it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Evrerel.StarWalk;
using MiniJSON;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Store
{
    public class AccountTests : IDisposable
    {
        readonly StoreWorld world = new StoreWorld();
        /// <summary>
        /// Redirects are not followed, so the Location header holding the app's callback can be
        /// read.
        /// </summary>
        static readonly HttpClient s_NoRedirect = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public void Dispose()
        {
            world.Dispose();
        }

        /// <summary>
        /// What the in-app browser does with the authorize page: loads it and hands the page it
        /// is sent to back to the account.
        /// </summary>
        string SignIn(AccountManager account)
        {
            string url = account.AuthorizeURL;
            Assert.StartsWith("Redirect.html?", url);
            // The authorize address follows the Redirect.html? prefix in form encoding, so +
            // becomes a space before unescaping.
            string authorize = Uri.UnescapeDataString(url.Substring("Redirect.html?".Length).Replace('+', ' '));
            Assert.StartsWith(StoreWorld.AccountServer + "/dialog/authorize?response_type=token&client_id=" + Evrerel.AppIdentifier.ApplicationIdentifier, authorize);
            var response = s_NoRedirect.GetAsync(authorize.Replace("http://", world.ServerUrl + "/")).Result;
            string callback = response.Headers.Location.OriginalString;
            Assert.StartsWith("evrerel://authorize#access_token=", callback);
            // The account answers false to the callback; the next step waits until the callback
            // has led it on to /me with the token.
            Assert.False(account.IsURLAccepted(callback));
            return callback;
        }

        bool Bought(string inappID)
        {
            return StoreProvider.Instance.ItemBought(inappID);
        }

        [Fact]
        public void SignInLoadsUserAndInAppsAGrantedInAppUnlocksConstellationsAndLogoutClearsIt()
        {
            var account = world.StartAccount();
            Assert.False(Bought("SWStore.Constellations"));
            SignIn(account);
            // The authorize URL now points at /me with the access token, lower-cased and encoded
            // as %2fme%3faccess_token%3d.
            world.RunUntil(() => account.AuthorizeURL.ToLowerInvariant().Contains("%2fme%3faccess_token%3d"), "the token");
            world.Frames(10);
            Assert.False(account.IsInappActive("SWStore.Constellations"));

            // After the grant, the /me URL is accepted so that the user is loaded again, this time
            // with the in-app.
            world.Post("/_test/grant?inapp=SWStore.Constellations");
            Assert.True(account.IsURLAccepted(StoreWorld.AccountServer + "/me"));
            world.RunUntil(() => account.IsInappActive("SWStore.Constellations"), "the granted in-app");
            world.RunUntil(() => Bought("SWStore.Constellations"), "constellations to unlock");
            Assert.False(Bought("SWStore.DSO"));

            // Logout is accepted, the in-app and the stored token are dropped, and the authorize
            // URL goes back to the dialog.
            Assert.True(account.IsURLAccepted(StoreWorld.AccountServer + "/logout"));
            Assert.False(account.IsInappActive("SWStore.Constellations"));
            Assert.False(PlayerPrefs.HasKey("Account.Token"));
            Assert.Contains("%2fdialog%2fauthorize", account.AuthorizeURL.ToLowerInvariant());
        }

        [Fact]
        public void CallbackWithAnotherStateIsRefused()
        {
            var account = world.StartAccount();
            Assert.Contains("%2fdialog%2fauthorize", account.AuthorizeURL.ToLowerInvariant());
            // A callback whose state differs from the one the account sent is refused, and no
            // token is stored.
            Assert.False(account.IsURLAccepted("evrerel://authorize#access_token=abc&state=forged"));
            world.Frames(5);
            Assert.Contains("%2fdialog%2fauthorize", account.AuthorizeURL.ToLowerInvariant());
            Assert.False(PlayerPrefs.HasKey("Account.Token"));
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAtTheNextStart()
        {
            world.Post("/_test/grant?inapp=SWStore.DSO");
            var account = world.StartAccount();
            SignIn(account);
            world.RunUntil(() => account.IsInappActive("SWStore.DSO"), "the user");
            // The program stays closed past the token's life, and the server no longer takes it.
            var stored = (Dictionary<string, object>)Json.Deserialize(PlayerPrefs.GetString("Account.Token"));
            // expire_jd is set to the current Julian day minus 1, one day in the past.
            stored["expire_jd"] = TimeUtils.GetNowJD() - 1;
            PlayerPrefs.SetString("Account.Token", Json.Serialize(stored));
            // The server drops the token as well, so only a refresh can bring the user back.
            world.Post("/_test/expire");
            string oldToken = PlayerPrefs.GetString("Account.Token");

            account = world.StartAccount();
            // The next start must both store a new token and load the DSO in-app again.
            world.RunUntil(() => PlayerPrefs.GetString("Account.Token") != oldToken && account.IsInappActive("SWStore.DSO"), "the refreshed token");
        }
    }
}
