/*
 * Exercises LocalDB's stored data in a fresh settings folder for each test: settings, custom words
 * and links, do-not-warn rows, detected phishing, the licence and the trial's expiry. Most checks
 * read back through a new LocalDB, so they prove what reached the files, not what one instance
 * holds in memory.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace SiteWatcher.Tests
{
    public class LocalDBTests : TempAppData
    {
        /// <summary>
        /// Builds and initializes a LocalDB as a fresh program start would, so the checks read the
        /// data files again.
        /// </summary>
        private static LocalDB Started()
        {
            var db = new LocalDB();
            db.initializeLocalDataBase(null, false);
            return db;
        }

        [Fact]
        public void DisabledSettingIsKeptByTheNextStart()
        {
            var first = new LocalDB();
            Assert.True(first.needCheckLatestVer());
            first.disableSystem();
            first.updateCheckLatestDate();
            var next = new LocalDB();
            Assert.False(next.isEnabled());
            Assert.False(next.needCheckLatestVer());
        }

        [Fact]
        public void CustomSenwordsAndLinksAreStoredAndReadBack()
        {
            var db = Started();
            Assert.True(db.addCustomizedSenword("lonely"));
            Assert.False(db.addCustomizedSenword("lonely"));
            Assert.True(Started().getCustomProtectedDataBase().sen_word_url_list.Contains("lonely"));
            Assert.True(db.addCustomizedProtectedLink("bank", "mybank.example/login", 40));
            Assert.True(db.addCustomizedProtectedLink("pay", "pay.example", 50));
            Assert.True(db.IsInProtectedList("https://www.mybank.example/login/"));

            // Renaming to a word that already exists is refused; renaming to a new word keeps the
            // word's links, as the later asserts under "money" show.
            Assert.False(db.updateCustomizedSendword("bank", "pay"));
            Assert.True(db.updateCustomizedSendword("bank", "money"));
            Assert.True(db.deleteCustomizedSenword("pay"));
            Assert.False(db.deleteCustomizedSenword("pay"));

            var again = Started();
            var list = again.getCustomProtectedDataBase().sen_word_url_list;
            Assert.Equal(new[] { "lonely", "money" }, list.Keys.Cast<string>());
            // "lonely", which has no links, holds the single key "unassigned" and is left out of
            // GetSensitiveWordList, which lists only "money".
            Assert.Equal(new object[] { "unassigned" }, ((ProtectedURLSet)list["lonely"]).Keys.Cast<object>());
            Assert.Equal(new[] { "money" }, again.GetSensitiveWordList().Cast<string>());
            // The 40 given when the link was added reads back as a distance of 60.
            Assert.Equal(60, again.GetDistanceFromProtectedURL("mybank.example/login"));
            Assert.True(again.isLinkProtectedAlready("money", "mybank.example/login"));
            Assert.False(again.IsInProtectedList("pay.example"));

            Assert.True(again.deleteCustomizedProtectedLink("money", "mybank.example/login"));
            Assert.False(Started().IsInProtectedList("mybank.example/login"));
        }

        [Fact]
        public void DoNotWarnRowsChangeTheirFlags()
        {
            var db = new LocalDB();
            // Each row reads as flag:link:domain; flag 1 holds only a link, flag 2 a link and a
            // domain, flag 3 only a domain.
            Func<string[]> rows = () => new LocalDB().getSelfWhiteListDataSet().Tables[0].Rows.Cast<DataRow>()
                .Select(r => r["LDFlag"] + ":" + r["selfWLink"] + ":" + r["selfWDomain"]).ToArray();

            db.addSelfWhiteLink("one.example/a");
            db.addSelfWhiteLink("one.example/a");
            db.addSelfWhiteLinkAndDomainname("two.example/b", "two.example");
            db.addSelfWhiteDomainName("three.example");
            Assert.Equal(new[] { "1:one.example/a:", "2:two.example/b:two.example", "3::three.example" }, rows());
            Assert.True(db.isInSelfDefWhiteList("http://www.one.example/a/"));
            Assert.True(db.isInSelfDefWhiteLinkAndDomainList("nothing", "three.example"));
            Assert.False(db.isInSelfDefWhiteLinkAndDomainList("nothing", "four.example"));

            db.removeSelfWhiteLink("two.example/b");
            db.removeSelfWhiteDomainName("three.example");
            // Removing the link from a flag 2 row keeps its domain as a flag 3 row, and removing
            // the domain from a flag 3 row deletes the row.
            Assert.Equal(new[] { "1:one.example/a:", "3::two.example" }, rows());
            db.addSelfWhiteLinkAndDomainname("five.example/c", "five.example");
            db.removeSelfWhiteDomainName("five.example");
            db.removeSelfWhiteLink("one.example/a");
            db.removeSelfWhiteDomainName("two.example");
            Assert.Equal(new[] { "1:five.example/c:" }, rows());

            db.addSelfWhiteLink("http://six.example/d");
            db.addSelfWhiteLink("http://six.example/d");
            Assert.Equal(2, rows().Length);
            Assert.True(db.isInSelfDefWhiteLinkAndDomainList("six.example/d", "none.example"));
        }

        [Fact]
        public void DetectedPhishingRowIsStored()
        {
            new LocalDB().addDetectedPhishLink("bank.example", "http://bank.example.evil/");
            DataRow row = new LocalDB().getDetectedPhishingDataSet().Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal("bank.example", row["Protected Link"]);
            Assert.Equal("http://bank.example.evil/", row["Phishing Link"]);
        }

        [Fact]
        public void ChangeByOneLocalDBIsSeenByAnother()
        {
            var first = Started();
            var second = Started();
            first.addCustomizedProtectedLink("bank", "bank.example", 40);
            first.addSelfWhiteLink("safe.example");
            second.addMonUrlNumber();

            // The getLatest methods reload what another instance saved, so the second instance
            // sees the first one's word and do-not-warn row.
            Assert.True(second.getLatestCustomProtectedDataBase().sen_word_url_list.Contains("bank"));
            Assert.Equal("safe.example", second.getLatestSelfWhiteListData().Tables[0].Rows[0]["selfWLink"]);
            first.addMonUrlNumber();
            // One increment from each instance gives 2, so neither overwrote the other's count.
            Assert.Equal(2, new LocalDB().urlMon);
        }

        [Fact]
        public void LicenceIsSavedLoadedAndDestroyed()
        {
            var db = new LocalDB { LicenseOwner = "Ann", LicenseCode = "CODE-1", expiredDay = 42, licenseExpDate = "never" };
            try
            {
                Assert.True(db.SaveLicense());
                var loaded = new LocalDB();
                Assert.True(loaded.LoadLicense());
                Assert.Equal("Ann", loaded.LicenseOwner);
                Assert.Equal("CODE-1", loaded.LicenseCode);
                Assert.Equal(42, loaded.expiredDay);
            }
            finally
            {
                // In finally, so a saved licence never survives a failed assert into later tests.
                db.DestroyLicense();
            }
            Assert.False(new LocalDB().LoadLicense());
        }

        [Fact]
        public void OnlyATrialWithinAMonthIsNotExpired()
        {
            var db = new LocalDB { LicenseCode = "TrialLicense" };
            db.expiredDay = DateTime.Now.AddDays(10).Ticks;
            // A trial ending 10 days from now is within a month and not expired; isExpired is
            // expected to agree with the last checkExpired.
            Assert.False(db.checkExpired());
            Assert.False(db.isExpired());
            // An expiry 40 days ahead lies beyond a month, and a date already past is also
            // expired.
            db.expiredDay = DateTime.Now.AddDays(40).Ticks;
            Assert.True(db.checkExpired());
            db.expiredDay = DateTime.Now.AddDays(-1).Ticks;
            Assert.True(db.checkExpired());
            Assert.True(db.isExpired());

            db.LicenseCode = "FULL";
            // A licence code other than the trial one is not expired, even with a past date.
            Assert.False(db.checkExpired());
        }
    }
}
