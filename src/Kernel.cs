using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace SiteWatcher {
	/// <summary>
	///	The toolbar's core. It starts LocalDB, talks to the product's web server and checks
	///	each URL handed to validateURL on the queue's thread, telling the toolbar what it
	///	found through its events.
	/// </summary>
	public class Kernel {
		public LocalDB localDB;

		private AMessageQueue urlQueue;
		private string dataPath;
		private string cachePath;
		// Read once for the process: under Mono's test host, System.Web's HttpUtility (which the
		// toolbar's search uses) leaves ConfigurationManager reading no appSettings after it.
		private static readonly string serverURL = ConfigurationManager.AppSettings["serverURL"] ?? "http://antiphishing.example/";
		private const int timeout = 10000;
		private const double cacheTimeoutHour = 24;

		public delegate void onShowStrictAlarmEventHandler(string protectURL, string suspectedURL);
		public delegate void onShowSoftAlarmEventHandler(string protectedURL, string suspectedURL, int distance);
		public delegate void onValidatedSafeEventHandler(string suspectedURL);
		public delegate void onValidatingEventHandler(string suspectedURL);
		public delegate void onValidatingPercentageEventHandler(int percentage);

		public event onShowStrictAlarmEventHandler onShowStrictAlarmEvent;
		public event onShowSoftAlarmEventHandler onShowSoftAlarmEvent;
		public event onValidatedSafeEventHandler onValidatedSafeEvent;
		public event onValidatingEventHandler onValidatingEvent;
		public event onValidatingPercentageEventHandler onValidatingPercentageEvent;

		public Kernel() {
			// The installer's part: the folder that LocalDB's files live in.
			this.dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\Reasonable AntiPhishing";
			Directory.CreateDirectory(this.dataPath);
			this.cachePath = this.dataPath+"\\Cache";

			this.localDB = new LocalDB();
			this.localDB.LoadLicense();
			this.localDB.checkExpired();

			DataSet autoDataSet = null;
			if(this.localDB.doesAutoDBNeedUpdate()) {
				autoDataSet = this.getAutoProtectedDataSetFromServer();
			}
			if(autoDataSet!=null) {
				this.localDB.initializeLocalDataBase(autoDataSet, true);
				this.localDB.getAutoProtectedDataBase().writeToXMLFile();
				this.localDB.setAutoDBUpdateTime();
			} else {
				this.localDB.initializeLocalDataBase(null, false);
			}

			this.urlQueue = new AMessageQueue();
			this.urlQueue.OnMessageArrive += new AMessageQueue.MessageArriveHandler(this.urlQueue_OnMessageArrive);
		}

		public bool isEnabled() {
			return this.localDB.isEnabled();
		}

		public void enableSystem() {
			this.localDB.enableSystem();
		}

		public void disableSystem() {
			this.localDB.disableSystem();
		}

		public bool isLinkProtectedAlready(string senWord, string url) {
			return this.localDB.isLinkProtectedAlready(senWord, NativeCallUtilities.RemoveProtocol(url));
		}

		/// <summary>
		///	True when the server names this version, or gives no answer.
		/// </summary>
		public bool isLatestVersion() {
			this.localDB.updateCheckLatestDate();
			string latest = this.askServer("LatestVersion.aspx");
			return latest=="" || latest==this.localDB.systemVersion;
		}

		public void logSearchKeyWord(string keyWord) {
			this.askServer("SearchLog.aspx?q="+HttpUtility.UrlEncode(keyWord));
		}

		public bool reportPhishing(string url) {
			return this.askServer("ReportPhishing.aspx?url="+HttpUtility.UrlEncode(url))=="OK";
		}

		/// <summary>
		///	Stores the licence only when the server says it is valid.
		/// </summary>
		public bool registerLicense(string owner, string code) {
			string answer = this.askServer("CheckLicense.aspx?owner="+HttpUtility.UrlEncode(owner)+"&code="+HttpUtility.UrlEncode(code));
			if(answer!="valid") {
				return false;
			}
			this.localDB.LicenseOwner = owner;
			this.localDB.LicenseCode = code;
			this.localDB.onlineLicenseCheckDate = DateTime.Now.Ticks;
			this.localDB.SaveLicense();
			return true;
		}

		/// <summary>
		///	Checks the URL on the queue's thread.
		/// </summary>
		public void validateURL(string url) {
			this.urlQueue.Enqueue(url);
		}

		/// <summary>
		///	The server's answer to a GET of the page, trimmed; "" when none came.
		/// </summary>
		private string askServer(string page) {
			return WebCrawlor.GetHTMLWebpageFromURL(serverURL+page, timeout, null).Trim();
		}

		private DataSet getAutoProtectedDataSetFromServer() {
			string xml = this.askServer("AutoProtectedDataBase.aspx");
			if(xml=="") {
				return null;
			}
			try {
				DataSet dataSet = new DataSet();
				dataSet.ReadXml(new StringReader(xml));
				return dataSet;
			} catch {
				return null;
			}
		}

		private static Uri toUri(string link) {
			return new Uri(link.IndexOf("://")<0 ? "http://"+link : link);
		}

		/// <summary>
		///	The distinct lower-case runs of letters and digits in the text.
		/// </summary>
		private static Hashtable wordsOf(string text) {
			Hashtable words = new Hashtable();
			foreach(Match match in Regex.Matches(text.ToLower(), @"[\p{L}\p{Nd}]+")) {
				words[match.Value] = true;
			}
			return words;
		}

		/// <summary>
		///	The percentage of the protected page's words that also stand in the page.
		/// </summary>
		private int similarity(Hashtable pageWords, string protectedLink) {
			Hashtable protectedWords = wordsOf(WebCrawlor.GetPlainTextFromURL(protectedLink, timeout, this.cachePath, cacheTimeoutHour, null));
			if(protectedWords.Count==0) {
				return 0;
			}
			int common = 0;
			foreach(string word in protectedWords.Keys) {
				if(pageWords.Contains(word)) {
					common++;
				}
			}
			return common*100/protectedWords.Count;
		}

		private void urlQueue_OnMessageArrive(object sender, object message) {
			string url = message.ToString();
			if(!this.localDB.isEnabled() || this.localDB.isExpired()) {
				return;
			}
			if(this.onValidatingEvent!=null) {
				this.onValidatingEvent(url);
			}

			string link = NativeCallUtilities.RemoveHTTPS(NativeCallUtilities.RemoveProtocol(url));
			if(this.localDB.IsInProtectedList(url)) {
				this.localDB.addMonUrlNumber();
				this.raiseValidatedSafe(url);
				return;
			}
			if(this.localDB.isInSelfDefWhiteLinkAndDomainList(link, toUri(url).Host)) {
				this.raiseValidatedSafe(url);
				return;
			}
			foreach(DataRow row in this.localDB.getDetectedPhishingDataSet().Tables[0].Rows) {
				if(row["Phishing Link"].ToString()==url) {
					if(this.onShowStrictAlarmEvent!=null) {
						this.onShowStrictAlarmEvent(row["Protected Link"].ToString(), url);
					}
					return;
				}
			}

			// The protected links of the senwords on the page, on other sites than the page's;
			// both are compared without their protocol and "www.".
			string text = WebCrawlor.GetPlainTextFromURL(url, timeout, this.cachePath, cacheTimeoutHour, null).ToLower();
			string site = toUri(link).Authority;
			ArrayList protectedLinks = new ArrayList();
			foreach(string senWord in this.localDB.GetSensitiveWordList()) {
				if(text.Contains(senWord)) {
					foreach(string protectedLink in this.localDB.GetRelevantWebLinksOfSensitiveWord(senWord)) {
						if(!protectedLinks.Contains(protectedLink) && toUri(protectedLink).Authority!=site) {
							protectedLinks.Add(protectedLink);
						}
					}
				}
			}

			Hashtable pageWords = wordsOf(text);
			for(int i=0;i<protectedLinks.Count;i++) {
				string protectedLink = (string)protectedLinks[i];
				// The page's distance from the protected page: 100 less the similarity.
				int distance = 100-this.similarity(pageWords, protectedLink);
				if(this.onValidatingPercentageEvent!=null) {
					this.onValidatingPercentageEvent((i+1)*100/protectedLinks.Count);
				}
				if(distance<=this.localDB.GetDistanceFromProtectedURL(protectedLink)) {
					this.localDB.addDetectedPhishLink(protectedLink, url);
					if(this.onShowSoftAlarmEvent!=null) {
						this.onShowSoftAlarmEvent(protectedLink, url, distance);
					}
					return;
				}
			}
			if(this.onValidatingPercentageEvent!=null) {
				this.onValidatingPercentageEvent(100);
			}
			this.raiseValidatedSafe(url);
		}

		private void raiseValidatedSafe(string url) {
			if(this.onValidatedSafeEvent!=null) {
				this.onValidatedSafeEvent(url);
			}
		}
	}
}
