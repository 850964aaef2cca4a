/*
 * Tests the start's rule-based services one at a time against the test server. It covers
 * conditional downloads with an ETag and a failed download that leaves the existing file. It
 * covers remote config variants chosen by weight and kept in preferences, localization fallbacks,
 * text experiments and the Google Play licence check. Admin calls change the server documents
 * before a service starts, and each test waits for the service's callback through
 * Player.Program.RunUntil.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evrerel.Network;
using Evrerel.Service;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Start
{
    public class StartRulesTests : StartFixture
    {
        /// <summary>
        /// The test-server path of the config document that the download and remote config tests
        /// rewrite.
        /// </summary>
        const string ConfigDoc = "/_test/doc/couchdb.config.example/app-config/defaultAppID-free-google";

        [Fact]
        public void DownloadWithEtagIsNotModifiedUntilTheDocumentChanges()
        {
            string path = Path.Combine(Folder, "config.json");
            var uri = new Uri("http://couchdb.config.example/app-config/defaultAppID-free-google");
            var statuses = new List<DownloadFile.DownloadStatus>();
            // Three downloads of the same URI. The first loads the file and the second gets
            // NotModified. The document is changed before the third, so that one loads again.
            for (int i = 1; i <= 3; i++)
            {
                if (i == 3)
                    Admin("PUT", ConfigDoc, "{\"changed\": 1}");
                DownloadFile.LoadWithEtag(uri, path, s => statuses.Add(s), false);
                // Each pass waits for its own status, so the statuses stay in request order.
                Assert.True(Player.Program.RunUntil(() => statuses.Count == i, 300));
            }

            Assert.Equal(new[] { DownloadFile.DownloadStatus.Complete, DownloadFile.DownloadStatus.NotModified, DownloadFile.DownloadStatus.Complete }, statuses);
            Assert.Contains("changed", File.ReadAllText(path));
            // The server log shows an if_none_match value that starts with a quote, so the stored
            // ETag was sent.
            Assert.Contains("\"if_none_match\":\"\\\"", Admin("GET", "/_test/log"));
        }

        [Fact]
        public void FailedDownloadKeepsTheFile()
        {
            string path = Path.Combine(Folder, "kept.json");
            File.WriteAllText(path, "old");
            DownloadFile.DownloadStatus? status = null;
            // Downloads a missing document to a path that already holds a file.
            DownloadFile.Load(new Uri("http://couchdb.example/app-config/no-such-doc"), path, s => status = s);
            Player.Program.RunUntil(() => status != null, 300);

            Assert.Equal(DownloadFile.DownloadStatus.LoadingError, status);
            // The loading error leaves the old contents in place.
            Assert.Equal("old", File.ReadAllText(path));
        }

        [Fact]
        public void RemoteConfigPicksByWeightAndAnswersDefaultForMissingKeys()
        {
            // weighted has weights 0 and 3, so always wins every time; unweighted has only zero
            // weights and answers with its first variant.
            Admin("PUT", ConfigDoc, @"{
                ""weighted"": {""version"": ""2"", ""variants"": [{""variant_value"": ""never"", ""variant_weight"": 0}, {""variant_value"": ""always"", ""variant_weight"": 3}]},
                ""unweighted"": {""version"": ""1"", ""variants"": [{""variant_value"": ""first"", ""variant_weight"": 0}, {""variant_value"": ""second"", ""variant_weight"": 0}]}}");
            bool fetched = false;
            RemoteConfig config = RemoteConfig.Instance;
            config.OnFetchComplete += () => fetched = true;
            config.Init();
            Assert.True(Player.Program.RunUntil(() => fetched, 300));

            for (int i = 0; i < 5; i++)
            {
                // The kept choice is deleted on every pass, so each of the five picks is made
                // afresh and must still be always.
                PlayerPrefs.DeleteKey("config-weighted-2");
                Assert.Equal("always", config.GetValue<string>("weighted"));
            }
            // The kept index for weighted version 2 is 1, the always variant, stored under config,
            // the name and the version joined by dashes.
            Assert.Equal(1, PlayerPrefs.GetInt("config-weighted-2", -1));
            Assert.Equal("first", config.GetValue<string>("unweighted"));
            // A missing key answers the type's default, 0 for int.
            Assert.Equal(0, config.GetValue<int>("no_such_key"));
        }

        [Fact]
        public void LocalizationGivesTheKeyWhenNoTableHasIt()
        {
            // Without a table entry, the key itself comes back, for an unknown key and for an
            // unknown table alike.
            Assert.Equal("Cancel", Localization.Localize("Cancel"));
            Assert.Equal("Welcome", Localization.Localize("INTRO_TITLE", "intro"));
            Assert.Equal("NO_SUCH_KEY", Localization.Localize("NO_SUCH_KEY"));
            Assert.Equal("INTRO_TITLE", Localization.Localize("INTRO_TITLE", "no_such_table"));
        }

        [Fact]
        public void ExperimentWithUnevenVariantsIsDroppedAndItsTagsComeFromTheTable()
        {
            // good has one variant per tag, while uneven gives OK two variants and Skip one, so
            // uneven is dropped and both of its keys fall back to themselves.
            Admin("PUT", "/_test/file/text-experiments.example/TextExperiments/test-app.json", @"[
                {""experiment"": ""good"", ""tags"": {""Cancel"": [{""identifier"": ""dismiss"", ""en"": ""Dismiss""}]}},
                {""experiment"": ""uneven"", ""tags"": {""OK"": [{""en"": ""Fine""}, {""en"": ""Sure""}], ""Skip"": [{""en"": ""Pass""}]}}]");
            bool updated = false;
            var mapper = new LocalizationExperimentMapper("https://text-experiments.example/TextExperiments/test-app.json");
            mapper.OnMappingUpdated += () => updated = true;
            // Setting the mapper starts its download, and OnMappingUpdated marks the end.
            Localization.LocalizationMapper = mapper;
            Assert.True(Player.Program.RunUntil(() => updated, 300));

            Assert.Equal("Dismiss", Localization.Localize("Cancel"));
            // good's chosen variant index, 0, is kept under TextExperiment plus the experiment
            // name.
            Assert.Equal(0, PlayerPrefs.GetInt("TextExperimentgood", -1));
            Assert.Equal("OK", Localization.Localize("OK"));
            Assert.Equal("Skip", Localization.Localize("Skip"));
        }

        [Fact]
        public void LicenceIsRefusedAndAnAnswerThatDoesNotVerifyDoesNotCount()
        {
            GooglePlay refused = Licence();
            // ResponseCode stays -1 until an answer arrives; the wait has a limit of 30.
            Assert.True(Player.Program.RunUntil(() => refused.ResponseCode != -1, 30));
            Assert.Equal(GooglePlay.NotLicensed, refused.ResponseCode);
            Assert.False(refused.IsLicensed);

            const string service = "com.android.vending.licensing.ILicensingService";
            JavaClassRegistry.Register(service, typeof(UnsignedLicensedAnswer));
            try
            {
                GooglePlay forged = Licence();
                Assert.True(Player.Program.RunUntil(() => forged.ResponseCode != -1, 30));
                Assert.Equal(GooglePlay.Licensed, forged.ResponseCode);
                // The code says Licensed, yet IsLicensed stays false because the signature does
                // not check out against the public key.
                Assert.False(forged.IsLicensed);
            }
            finally
            {
                JavaClassRegistry.Register(service, typeof(LicensingServiceStandIn));
            }
        }

        static GooglePlay Licence()
        {
            // A new GameObject with GooglePlay, given the public key's modulus and exponent for
            // checking answers.
            GooglePlay licence = new GameObject("GooglePlay").AddComponent<GooglePlay>();
            licence.PublicKey_Modulus_Base64 = GooglePublicKeys.ModulusBase64;
            licence.PublicKey_Exponent_Base64 = GooglePublicKeys.ExponentBase64;
            return licence;
        }

        // A service that says LICENSED for this very request, without a valid signature.
        public class UnsignedLicensedAnswer
        {
            public void checkLicense(long nonce, string packageName, AndroidJavaProxy listener)
            {
                // Echoes the request's nonce and package name in the response data, so the
                // signature check is the only thing left to turn it down.
                listener.Invoke("verifyLicense", new object[] { GooglePlay.Licensed, "0|" + nonce + "|" + packageName + "|1|user|0", "c2lnbmF0dXJl" });
            }
        }
    }
}
