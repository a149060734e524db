using System;
using System.Collections;
using System.Data;
using System.IO;
using Microsoft.Win32;

namespace SiteWatcher {
	/// <summary>
	///	The class LocalDB ask BandObject to be its only instance.  It is the actual
	///	protected link list in the local machine that determines whether the current
	///	site visited by the user is a "phishing" site or not.  One instance would
	///	be enough for the added-in.  It uses two artifacts as its main storage,
	///	one is a data structure composed of keys and values, another one is a DataSet.
	///	Public Methods are supposed to be thread safe, except LocalDB()
	/// </summary>
	public class LocalDB {
		private DataBase objDataBase;
		private DataBase customizedDatabase;
		private DataBase autoProtectedDatabase;

		// information files
		private string detectedPhishingPath;
		private DataSet detectedPhishingDataSet;
		private string selfDefWhiteListPath;
		private DataSet selfDefWhiteListDataSet;

		private string licenseOwner;
		private string licenseCode;

		/// <summary>
		///	expiredDay indicate that the version of this system available. if it expired,
		/// it should be expiredFlag is true.
		///	onlineLicenseCheckDate is the date when system last check the license the online.
		///	licenseExpDate is the date when license expire.
		/// </summary>
		public long		expiredDay;
		public bool		expiredFlag;
		public long		onlineLicenseCheckDate;
		public string	licenseExpDate;

		// configure files
		private string					autoDBVersion;
		private string					custmonDBVersion;
		private string					whiteListVersion;
		private string					detectedPhishListVersion;
		public string					systemVersion;

		private string					systemSettingPath;
		private DataSet					systemSettingDataSet;
		public int						thresholdMinValue;

		/// <summary>
		/// urlMon indicate the url number the system protected, add it to status in the Configure UI
		/// </summary>
		public long						urlMon;
		
		/// <summary>
		/// Constructs a new protected DataBase object and loads the system setting,
		/// the detected phishing list and the self defined white list.
		/// </summary> 
		public LocalDB() {
			this.objDataBase =						new DataBase("");
			this.customizedDatabase =				new DataBase(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\Reasonable AntiPhishing\\CustomProtectedDataBase.xml");
			this.autoProtectedDatabase =			new DataBase(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\Reasonable AntiPhishing\\AutoProtectedDataBase.xml");
			// Settings must be read before loadVersion, which reads its values from this DataSet.
			this.initializeSystemSetting();
			this.urlMon = 0;
			this.loadVersion();

			this.initializeDetectedPhishList();
			this.initializeSelfWhiteList();

			this.thresholdMinValue	= 20;
			this.expiredFlag = false;
			this.systemVersion = "2.1.1";
		}

		public DataBase getDataBase() {
			lock(this) {
				return this.objDataBase;
			}
		}

		public DataBase getAutoProtectedDataBase() {
			lock(this) {
				return this.autoProtectedDatabase;
			}
		}

		public DataBase getCustomProtectedDataBase() {
			lock(this) {
				return this.customizedDatabase;
			}
		}

		public DataBase getLatestCustomProtectedDataBase() {
			// Reload happens only when the stored cVersion changed and the custom file exists;
			// otherwise the instance already in memory is returned.
			if(!this.isCustomDBUpdated()) {
				FileInfo file = new FileInfo(this.getCustomProtectedDataBase().xmlFilePath);
				if(file.Exists) {
					this.startCustomProtectedDataBase();
					this.refreshobjDataBase();
				}
			}

			lock(this) {
				return this.customizedDatabase;
			}
		}

		public DataSet getDetectedPhishingDataSet() {
			lock(this) {
				return this.detectedPhishingDataSet;
			}
		}

		public DataSet getSelfWhiteListDataSet() {
			lock(this) {
				return this.selfDefWhiteListDataSet;
			}
		}

		public DataSet getLatestSelfWhiteListData() {
			// The white list is rebuilt from disk only when another instance changed its version.
			if(!this.isWhiteListUpdate()) {
				this.initializeSelfWhiteList();
			}

			lock(this) {
				return this.selfDefWhiteListDataSet;
			}
		}

		/// <summary>
		/// get and set license from the new license dialog.
		/// </summary>
		public string LicenseOwner {
			get{
				return this.licenseOwner;
			}
			set{
				this.licenseOwner = value;
			}
		}

		public string LicenseCode {
			get{
				return this.licenseCode;
			}
			set{
				this.licenseCode = value;
			}
		}

		/// <summary>
		/// Save system setting to SystemSetting.xml
		/// @return bool
		/// </summary>
		public bool saveSetting() {
			// Any write failure is reported as false instead of thrown.
			try {
				this.systemSettingDataSet.WriteXml(this.systemSettingPath);
				return true;
			} catch(Exception) {
				return false;
			}
		}

		/// <summary>
		/// get system setting from SystemSetting.xml
		/// @return bool
		/// </summary>
		public bool loadSetting() {
			try {
				lock(this.systemSettingDataSet) {
					// Clear first so ReadXml does not merge the file into rows already in memory.
					this.systemSettingDataSet.Clear();
					this.systemSettingDataSet.ReadXml(this.systemSettingPath);
				}
				return true;
			} catch(Exception) {
				return false;
			}
		}

		/// <summary>
		/// enable system protected.
		/// </summary>
		public void enableSystem() {
			try {
				this.systemSettingDataSet.Tables[0].Rows[0]["enableSetting"] = "1";
				this.saveSetting();
			} catch {
			}
		}

		/// <summary>
		/// disable system protected.
		/// </summary>
		public void disableSystem() {
			try {
				this.systemSettingDataSet.Tables[0].Rows[0]["enableSetting"] = "0";
				this.saveSetting();
			} catch {
			}
		}

		/// <summary>
		/// test to system whether enable system protected.
		/// @return bool
		/// </summary>
		public bool isEnabled() {
			try {
				// Any value other than "1", or a missing row or column, counts as disabled.
				string flag = this.systemSettingDataSet.Tables[0].Rows[0]["enableSetting"] as string;
				if(flag=="1") {
					return true;
				}
			} catch {
			}
			return false;
		}


		/// <summary>
		/// Conditional needCheckLatestVer method to check system whether need check the 
		/// latest version for system update message.
		/// @return bool
		/// </summary>
		public bool needCheckLatestVer() {
			// The stored value is a DateTime.Ticks stamp; zeroTime.AddDays(7).Ticks is
			// 6,048,000,000,000, so this returns true once a week has passed since the last check.
			// A stamp of "0" is always due, and a missing row or column or an unparsable value
			// falls to the catch and reports false.
			try {
				// The row read here always exists once initializeSystemSetting has run.
				long latest = Convert.ToInt64(this.systemSettingDataSet.Tables[0].Rows[0]["latestVerCheck"].ToString());
				DateTime zeroTime = new DateTime(0);
				if(latest + zeroTime.AddDays(7).Ticks < DateTime.Now.Ticks) {
					return true;
				}
			} catch {
			}
			return false;
		}

		/// <summary>
		/// Conditional updateCheckLatestDate method to update the date time that checking 
		/// the latest version of system.
		/// </summary>
		public void updateCheckLatestDate() {
			try {
				this.systemSettingDataSet.Tables[0].Rows[0]["latestVerCheck"] = DateTime.Now.Ticks;
				this.saveSetting();
			} catch {
			}
		}

		/// <summary>
		/// Save version to SystemSetting.xml
		/// @return bool
		/// </summary>
		public bool saveVersion() {
			try {
				this.systemSettingDataSet.Tables[0].Rows[0]["aVersion"] = this.autoDBVersion ;
				this.systemSettingDataSet.Tables[0].Rows[0]["cVersion"] = this.custmonDBVersion;
				this.systemSettingDataSet.Tables[0].Rows[0]["dVersion"] = this.detectedPhishListVersion;
				this.systemSettingDataSet.Tables[0].Rows[0]["wVersion"] = this.whiteListVersion;
				this.systemSettingDataSet.Tables[0].Rows[0]["urlMon"]	= this.urlMon.ToString();
				return this.saveSetting();
			} catch {
				return false;
			}
		}

		/// <summary>
		/// get Version from SystemSetting.xml
		/// @return bool
		/// </summary>
		public bool loadVersion() {
			try {
				this.loadSetting();
				// A missing version cell comes back null and is kept as null; urlMon null converts
				// to 0.
				this.autoDBVersion		 = this.systemSettingDataSet.Tables[0].Rows[0]["aVersion"] as string;
				this.custmonDBVersion	 = this.systemSettingDataSet.Tables[0].Rows[0]["cVersion"] as string;
				this.detectedPhishListVersion = this.systemSettingDataSet.Tables[0].Rows[0]["dVersion"] as string;
				this.whiteListVersion	 = this.systemSettingDataSet.Tables[0].Rows[0]["wVersion"] as string;
				string urlMon			 = this.systemSettingDataSet.Tables[0].Rows[0]["urlMon"] as string;
				this.urlMon				 = Convert.ToInt64(urlMon);
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// get only Customized ProtectedURL Version from SystemSetting.xml
		/// @return bool
		/// </summary>
		public bool loadCustomDBVersion() {
			try {
				this.loadSetting();
				this.custmonDBVersion	 = this.systemSettingDataSet.Tables[0].Rows[0]["cVersion"] as string;
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// get only WhiteList Version from SystemSetting.xml
		/// @return bool
		/// </summary>
		public bool loadWhiteListVersion() {
			try {
				this.loadSetting();
				this.whiteListVersion	 = this.systemSettingDataSet.Tables[0].Rows[0]["wVersion"] as string;
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// get only DetectedPhishing ProtectedURL Version from SystemSetting.xml
		/// @return bool
		/// </summary>
		public bool loadDetectedPhishVersion() {
			try {
				this.loadSetting();
				this.detectedPhishListVersion = this.systemSettingDataSet.Tables[0].Rows[0]["dVersion"] as string;
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Compare whether current time is over last Auto version set more than 2 days.
		/// If normal, just load file. Otherwise reasonable update it.
		/// @return bool
		/// </summary>
		public bool doesAutoDBNeedUpdate() {
			// Seven... no, two days expressed in ticks: new DateTime(0).AddDays(2).Ticks is
			// 1,728,000,000,000, so the stored tick stamp must be older than now minus that span.
			// A version of "0" or a null string converts to 0 and always counts as due; a
			// non-numeric version throws out of this method.
			DateTime zeroTime = new DateTime(0);
			if(Convert.ToInt64(this.autoDBVersion)+zeroTime.AddDays(2).Ticks < DateTime.Now.Ticks) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Set the autoDBVersion time to now.
		/// </summary>
		public void setAutoDBUpdateTime() {
			this.autoDBVersion = DateTime.Now.Ticks.ToString();
			this.saveVersion();
		}

		/// <summary>
		/// Conditional to check whether the user has changed the Customized Database.
		/// True means no updated, false means it has been modified at another place,
		/// reassembly it.
		/// @return bool
		/// </summary>
		public bool isCustomDBUpdated() {
			// The cached version is overwritten by the one read from SystemSetting.xml, so a
			// change is reported only once: a second call with no new write returns true. True
			// means unchanged, false means another instance wrote a newer stamp.
			string tempVersion = this.custmonDBVersion;
			this.loadCustomDBVersion();

			if(tempVersion != this.custmonDBVersion) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Conditional to check whether the user has changed the whiteList.
		/// True means no updated, false means it has been modified at another place,
		/// reassembly it.
		/// @return bool
		/// </summary>
		public bool isWhiteListUpdate() {
			// Same one-shot comparison as isCustomDBUpdated, for the white list stamp.
			string tempVersion = this.whiteListVersion;
			this.loadWhiteListVersion();

			if(tempVersion != this.whiteListVersion) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Whether to check the detectePhishURLs has been updated.
		/// @return bool
		/// </summary>
		public bool isDetectedPhishListUpdated() {
			// Same one-shot comparison, for the detected phishing list stamp.
			string tempVersion = this.detectedPhishListVersion;
			this.loadDetectedPhishVersion();

			if(tempVersion != this.detectedPhishListVersion) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// add url number after we matched a url in database.
		/// </summary>
		public void addMonUrlNumber() {
			// Only the counter is reloaded and written, so increments made by other instances are
			// not overwritten, and the cached version stamps still tell which lists they changed.
			try {
				this.loadSetting();
				this.urlMon = Convert.ToInt64(this.systemSettingDataSet.Tables[0].Rows[0]["urlMon"] as string) + 1;
				this.systemSettingDataSet.Tables[0].Rows[0]["urlMon"] = this.urlMon.ToString();
				this.saveSetting();
			} catch {
			}
		}

		/// <summary>
		/// Save License to registry.
		/// @return bool
		/// </summary>
		public bool SaveLicense() {
			try {
				RegistryKey hkcu = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);

				// Missing keys are created, so the first save builds the whole Reasonable\License
				// path under HKCU\SOFTWARE.
				RegistryKey reasonableKey = hkcu.OpenSubKey("Reasonable", true);
				if(null==reasonableKey) {
					reasonableKey = hkcu.CreateSubKey("Reasonable");
				}

				RegistryKey regkey = reasonableKey.OpenSubKey("License", true);
				if(null==regkey) {
					regkey = reasonableKey.CreateSubKey("License");
				}

				// All values are stored as strings and read back with as string, so numeric ones
				// must go through ToString here.
				regkey.SetValue("2.0licenseOwner", this.LicenseOwner);
				regkey.SetValue("2.0licenseCode", this.LicenseCode);
				regkey.SetValue("exp", this.expiredDay.ToString());
				regkey.SetValue("checkLicense", this.onlineLicenseCheckDate.ToString());
				regkey.SetValue("licenseExpD", this.licenseExpDate);

				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Get License from registry.
		/// @retrun bool
		/// </summary>
		public bool LoadLicense() {
			try {
				RegistryKey hkcu = Registry.CurrentUser.OpenSubKey("SOFTWARE");
				RegistryKey reasonableKey = hkcu.OpenSubKey("Reasonable");
				// Returns false without touching the fields when no licence was ever saved.
				if(reasonableKey==null) {
					return false;
				}
				RegistryKey regkey = reasonableKey.OpenSubKey("License");
				if(regkey==null) {
					return false;
				}

				// A missing value reads as null; the numeric ones then convert to 0.
				this.licenseOwner				= regkey.GetValue("2.0licenseOwner") as string;
				this.licenseCode				= regkey.GetValue("2.0licenseCode") as string;
				string exp						= regkey.GetValue("exp") as string;
				this.expiredDay					= Convert.ToInt64(exp);
				this.onlineLicenseCheckDate		= Convert.ToInt64(regkey.GetValue("checkLicense") as string);
				this.licenseExpDate				= regkey.GetValue("licenseExpD") as string;

				return true;
			} catch {
				return false;
			}
		}


		/// <summary>
		/// Destroy License from registry.
		/// </summary>
		public void DestroyLicense() {
			this.licenseCode = "";
			this.LicenseOwner = "";

			try {
				RegistryKey hkcu = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
				RegistryKey reasonableKey = hkcu.OpenSubKey("Reasonable", true);
				if(null==reasonableKey) {
					return;
				}

				// The whole Reasonable subtree is removed, not only the License key.
				hkcu.DeleteSubKeyTree("Reasonable");
			} catch {
			}
		}

		/// <summary>
		/// Check if system over a month for expired.
		/// If over a month return true. Other return false.
		/// @retrun bool
		/// </summary>
		public bool checkExpired() {
			// Only a trial licence can expire here. An expiry more than 31 days in the future is
			// treated as expired as well as one already in the past, so a trial can never run
			// longer than a month from any check. For a full licence the flag is left as it was.
			if(this.isTrialVersion()) {
				if(this.expiredDay > DateTime.Now.AddDays(31).Ticks) {
					this.expiredFlag = true;	
					return true;
				}
				if(this.expiredDay < DateTime.Now.Ticks) {
					this.expiredFlag = true;	
					return true;
				}
				this.expiredFlag = false;
			}

			return false;
		}


		/// <summary>
		/// Check if this version is a trial version.
		/// @retrun bool
		/// </summary>
		public bool isTrialVersion() {
			if(this.licenseCode=="TrialLicense") {
				return true;
			}
			return false;
		}

		/// <summary>
		/// get expiredFlag.
		/// @retrun bool
		/// </summary>
		public bool isExpired() {
			return this.expiredFlag;
		}

		/// <summary>
		/// Auto and Customized protected URLs will be stored in 2 seperate databases.
		/// However, it will initialized in the same data structure. And stored in
		/// objDataBase
		/// </summary> 
		public void initializeLocalDataBase(DataSet dataSet, bool autoDBupdateFlag) {
			// A fresh objDataBase is created, so any merged entries from earlier loads are dropped
			// before the auto and custom lists are merged again.
			this.objDataBase = new DataBase("");
			this.startAutoProtectedDataBase(dataSet, autoDBupdateFlag);
			this.LoadAutoProtectedURLsToDataBase();

			// The custom database is optional; without its file only the auto list is merged.
			FileInfo file = new FileInfo(this.getCustomProtectedDataBase().xmlFilePath);
			if(file.Exists) {
				this.startCustomProtectedDataBase();
				this.LoadCustomizedProtectedURLsToDataBase();
			}
		}

		/// <summary>
		/// Auto protected URLs will be stored seperately
		/// </summary> 
		private bool startAutoProtectedDataBase(DataSet dataSet, bool updateFlag) {
			bool status = false;
			lock(this) {
				// With updateFlag the auto database takes the given DataSet; otherwise it reloads
				// its own XML file and dataSet is ignored.
				if(updateFlag) {
					status = this.autoProtectedDatabase.loadDataFromDataSet(dataSet);
				} else {
					status = this.autoProtectedDatabase.loadDataFromXMLFile();
				}
				return status;
			}
		}

		/// <summary>
		/// Customized protected URLs will be stored seperately
		/// </summary> 
		private bool startCustomProtectedDataBase() {
			bool status = false;
			lock(this) {
				status = this.getCustomProtectedDataBase().loadDataFromXMLFile();
				return status;
			}
		}

		private bool startCustomProtectedDataBase(DataSet initialDs) {
			bool status = false;
			lock(this) {
				status = this.getCustomProtectedDataBase().loadDataFromDataSet(initialDs);
				return status;
			}
		}

		/// <summary>
		/// clear objDataBase and load the auto and customized protected URLs again
		/// </summary>
		private void refreshobjDataBase() {
			// Auto URLs are loaded before customized ones, so the customized entries are applied
			// last.
			this.getDataBase().clearData();
			this.LoadAutoProtectedURLsToDataBase();
			this.LoadCustomizedProtectedURLsToDataBase();
		}

		private void initializeDetectedPhishList() {
			this.detectedPhishingDataSet = new DataSet();
			this.detectedPhishingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
															+"\\Reasonable AntiPhishing\\PhishingDetected.xml";
			FileInfo file = new FileInfo(this.detectedPhishingPath);
			if(file.Exists) {
				this.detectedPhishingDataSet.ReadXml(this.detectedPhishingPath);

				// A file with no tables gets an empty table with the three expected columns.
				if(this.detectedPhishingDataSet.Tables.Count==0) {
					DataTable table = new DataTable();
					table.Columns.Add("Protected Link");
					table.Columns.Add("Phishing Link");
					table.Columns.Add("Date");
					this.detectedPhishingDataSet.Tables.Add(table);
				}else {
					bool changeflag = false;
					// Missing columns are added so later rows can be filled; existing rows keep
					// their data.
					if(this.detectedPhishingDataSet.Tables[0].Columns["Protected Link"]==null) {
						this.detectedPhishingDataSet.Tables[0].Columns.Add("Protected Link");
						changeflag = true;
					}
					if(this.detectedPhishingDataSet.Tables[0].Columns["Phishing Link"]==null) {
						this.detectedPhishingDataSet.Tables[0].Columns.Add("Phishing Link");
						changeflag = true;
					}
					if(this.detectedPhishingDataSet.Tables[0].Columns["Date"]==null) {
						this.detectedPhishingDataSet.Tables[0].Columns.Add("Date");
						changeflag = true;
					}
				}
			} else {
				DataTable table1 = new DataTable();
				table1.Columns.Add("Protected Link");
				table1.Columns.Add("Phishing Link");
				table1.Columns.Add("Date");
				this.detectedPhishingDataSet.Tables.Add(table1);
				this.detectedPhishingDataSet.WriteXml(this.detectedPhishingPath);
			}
		}

		private void initializeSelfWhiteList() {
			this.selfDefWhiteListDataSet = new DataSet();
			this.selfDefWhiteListPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
															+"\\Reasonable AntiPhishing\\SelfDefWhiteList.xml";
			FileInfo file = new FileInfo(this.selfDefWhiteListPath);
			if(file.Exists) {
				this.selfDefWhiteListDataSet.ReadXml(this.selfDefWhiteListPath);

				if(this.selfDefWhiteListDataSet.Tables.Count==0) {
					DataTable table = new DataTable();
					table.Columns.Add("LDFlag");  //L,D
					table.Columns.Add("selfWLink");
					table.Columns.Add("selfWDomain");

					this.selfDefWhiteListDataSet.Tables.Add(table);
				}else {
					bool changeflag = false;
					if(this.selfDefWhiteListDataSet.Tables[0].Columns["LDFlag"]==null) {
						this.selfDefWhiteListDataSet.Tables[0].Columns.Add("LDFlag");  //L,D
						changeflag = true; 
					}
					if(this.selfDefWhiteListDataSet.Tables[0].Columns["selfWLink"]==null) {
						this.selfDefWhiteListDataSet.Tables[0].Columns.Add("selfWLink");
						changeflag = true; 
					}
					if(this.selfDefWhiteListDataSet.Tables[0].Columns["selfWDomain"]==null) {
						this.selfDefWhiteListDataSet.Tables[0].Columns.Add("selfWDomain");
						changeflag = true; 
					}
				}
			} else {
				DataTable table1 = new DataTable();
				table1.Columns.Add("LDFlag");  //L,D
				table1.Columns.Add("selfWLink");
				table1.Columns.Add("selfWDomain");
				this.selfDefWhiteListDataSet.Tables.Add(table1);
				this.selfDefWhiteListDataSet.WriteXml(this.selfDefWhiteListPath);
			}
		}

		private void initializeSystemSetting() {
			this.systemSettingDataSet = new DataSet();
			this.systemSettingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
															+"\\Reasonable AntiPhishing\\SystemSetting.xml";
			FileInfo file = new FileInfo(this.systemSettingPath);
			if(file.Exists) {
				this.systemSettingDataSet.ReadXml(this.systemSettingPath);

				// A settings file with no tables gets one default row: enabled, every version "0",
				// urlMon "0".
				if(this.systemSettingDataSet.Tables.Count == 0) {
					DataTable table0 = new DataTable();
					table0.Columns.Add("enableSetting");
					table0.Columns.Add("aVersion");
					table0.Columns.Add("cVersion");
					table0.Columns.Add("dVersion");
					table0.Columns.Add("wVersion");
					table0.Columns.Add("urlMon");
					table0.Columns.Add("latestVerCheck");
					this.systemSettingDataSet.Tables.Add(table0);

					DataRow recordRow = this.systemSettingDataSet.Tables[0].NewRow();
					recordRow["enableSetting"]	= "1";
					recordRow["aVersion"]		= "0";
					recordRow["cVersion"]		= "0";
					recordRow["dVersion"]		= "0";
					recordRow["wVersion"]		= "0";
					recordRow["urlMon"]			= "0";
					recordRow["latestVerCheck"]	= "0";
					this.systemSettingDataSet.Tables[0].Rows.Add(recordRow);
					this.systemSettingDataSet.WriteXml(this.systemSettingPath);
				}else {
					bool changeFlag = false;
					if(this.systemSettingDataSet.Tables[0].Columns["enableSetting"]==null) {
						this.systemSettingDataSet.Tables[0].Columns.Add("enableSetting");
						changeFlag = true;
					}
					if(this.systemSettingDataSet.Tables[0].Columns["aVersion"]==null) {
						this.systemSettingDataSet.Tables[0].Columns.Add("aVersion");
						changeFlag = true;
					}
					if(this.systemSettingDataSet.Tables[0].Columns["cVersion"]==null) {
						this.systemSettingDataSet.Tables[0].Columns.Add("cVersion");
						changeFlag = true;
					}
					if(this.systemSettingDataSet.Tables[0].Columns["dVersion"]==null) {
						this.systemSettingDataSet.Tables[0].Columns.Add("dVersion");
						changeFlag = true;
					}
					if(this.systemSettingDataSet.Tables[0].Columns["wVersion"]==null) {
						this.systemSettingDataSet.Tables[0].Columns.Add("wVersion");
						changeFlag = true;
					}
					if(this.systemSettingDataSet.Tables[0].Columns["urlMon"]==null) {
						this.systemSettingDataSet.Tables[0].Columns.Add("urlMon");
						changeFlag = true;
					}
					if(this.systemSettingDataSet.Tables[0].Columns["latestVerCheck"]==null) {
						this.systemSettingDataSet.Tables[0].Columns.Add("latestVerCheck");
						changeFlag = true;
					}
					// If any column was missing, the existing row is discarded and replaced by the
					// defaults, then the file is rewritten.
					if(changeFlag) {
						this.systemSettingDataSet.Tables[0].Rows.Clear();
						DataRow record1Row = this.systemSettingDataSet.Tables[0].NewRow();
						record1Row["enableSetting"]		= "1";
						record1Row["aVersion"]			= "0";
						record1Row["cVersion"]			= "0";
						record1Row["dVersion"]			= "0";
						record1Row["wVersion"]			= "0";
						record1Row["urlMon"]			= "0";
						record1Row["latestVerCheck"]	= "0";
						this.systemSettingDataSet.Tables[0].Rows.Add(record1Row);
						this.systemSettingDataSet.WriteXml(this.systemSettingPath);
					}
				}
			} else {
				DataTable table = new DataTable();
				table.Columns.Add("enableSetting");
				table.Columns.Add("aVersion");
				table.Columns.Add("cVersion");
				table.Columns.Add("dVersion");
				table.Columns.Add("wVersion");
				table.Columns.Add("urlMon");
				table.Columns.Add("latestVerCheck");
				this.systemSettingDataSet.Tables.Add(table);
				
				DataRow record0Row = this.systemSettingDataSet.Tables[0].NewRow();
				record0Row["enableSetting"]	= "1";
				record0Row["aVersion"]		= "0";
				record0Row["cVersion"]		= "0";
				record0Row["dVersion"]		= "0";
				record0Row["wVersion"]		= "0";
				record0Row["urlMon"]		= "0";
				record0Row["latestVerCheck"]	= "0";
				this.systemSettingDataSet.Tables[0].Rows.Add(record0Row);
				this.systemSettingDataSet.WriteXml(this.systemSettingPath);;
			}
		}

		private void LoadAutoProtectedURLsToDataBase() {
			for(int i=0;i<this.autoProtectedDatabase.sen_word_url_list.Count;i++) {
				ProtectedURLSet purlSet =(ProtectedURLSet)this.autoProtectedDatabase.sen_word_url_list.GetByIndex(i);
				string sen_word = this.autoProtectedDatabase.sen_word_url_list.GetKey(i).ToString();
				for(int j=0;j<purlSet.Count;j++) {

					ProtectedURL purl = ((ProtectedURL)purlSet.GetByIndex(j));

					string URL = purlSet.GetKey(j).ToString();  
						   // Entries keyed "unassigned" are placeholders and are not merged.
						   if(URL.ToLower().Equals("unassigned")){//site
							continue;
						   }
					// Entries merged into objDataBase are always marked not stable, whatever the
					// source held.
					int distance = purl.distance; 
					bool isStable = false;
					if(URL!=null) {
						if(sen_word!=null) {
						this.objDataBase.AddPURL(sen_word, URL, distance, isStable);
						}
						this.objDataBase.UpdateProtected(URL,distance,isStable);
					}
				}
			}
		}
		private void LoadCustomizedProtectedURLsToDataBase() {
			for(int i=0;i<this.getCustomProtectedDataBase().sen_word_url_list.Count;i++) {
				ProtectedURLSet purlSet =(ProtectedURLSet)this.getCustomProtectedDataBase().sen_word_url_list.GetByIndex(i);
				string sen_word = this.getCustomProtectedDataBase().sen_word_url_list.GetKey(i).ToString();
				for(int j=0;j<purlSet.Count;j++) {

					ProtectedURL purl = ((ProtectedURL)purlSet.GetByIndex(j));

					string URL = purlSet.GetKey(j).ToString();  
						   if(URL.ToLower().Equals("unassigned")){//site
							continue;
						   }
					int distance = purl.distance; 
					bool isStable = false;
					if(URL!=null) {
						if(sen_word!=null) {
						this.getDataBase().AddPURL(sen_word, URL, distance, isStable);
						}
						this.getDataBase().UpdateProtected(URL,distance,isStable);
					}
				}
			}
		}
		public ArrayList GetRelevantWebLinksOfSensitiveWord(string sensitiveWord) {
			lock(this) {
				ArrayList rList = new ArrayList();
				// The key lookup is exact; an unknown senword gives an empty list. Duplicate URLs
				// are listed once.
				ProtectedURLSet purlSet = (ProtectedURLSet)objDataBase.sen_word_url_list[sensitiveWord];

				if(purlSet!=null)
					for(int j=0;j<purlSet.Count;j++) {

						ProtectedURL purl = (ProtectedURL)purlSet.GetByIndex(j);

						if(!rList.Contains(purl.URL))
							rList.Add(purl.URL);
					}
				return rList;
			}
		}
		/// <summary>
		/// The first set that holds the URL decides; false when none does.
		/// </summary>
		public bool ThresholdStable(string url) {
			lock(this) {
				for(int i=0;i<objDataBase.sen_word_url_list.Count;i++) {
					ProtectedURLSet purlSet =(ProtectedURLSet)objDataBase.sen_word_url_list.GetByIndex(i);
					ProtectedURL purl =(ProtectedURL)purlSet[url];
					if(purl!=null)
						return purl.isStable; 
				}
				return false;
			}
		}

		public ArrayList GetSensitiveWordList() {
			lock(this) {
				return this.objDataBase.sen_word_list;
			}
		}

		/*
		*Check URL whether protected.
		*/
		public bool IsInProtectedList(string url) {
			// The protocol is stripped before lookup, so keys in the merged database are expected
			// without it.
			url = NativeCallUtilities.RemoveProtocol(url);
			lock(this) {
				for(int i=0;i<objDataBase.sen_word_url_list.Count;i++) {
					ProtectedURLSet purlSet =(ProtectedURLSet)this.objDataBase.sen_word_url_list.GetByIndex(i);
					ProtectedURL purl =(ProtectedURL)purlSet[url];
				
					if(purl!=null && purl.URL.ToString()==url)
						return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Returns -1 when no set holds the URL. Every set is searched and the last matching set
		/// wins when the URL is listed under several senwords.
		/// </summary>
		public int GetDistanceFromProtectedURL(string protectedUrl) {
			lock(this) {
				int distance = -1;

				for(int i=0;i<objDataBase.sen_word_url_list.Count;i++) {
					ProtectedURLSet purlSet =(ProtectedURLSet)objDataBase.sen_word_url_list.GetByIndex(i);
					ProtectedURL purl =(ProtectedURL)purlSet[protectedUrl];
					if(purl != null) {
						distance = purl.distance;
					}
				}

				return distance;
			}
		}

		/// <summary>
		/// Reloads the merged list if another instance changed the custom database, then stamps a
		/// new cCustom version so other instances see this instance's coming change. The stamp is a
		/// DateTime text, not ticks; it is only ever compared for equality.
		/// </summary>
		private void checkOutCustomDBAndUpdateList() {
			if(!this.isCustomDBUpdated()) {
				this.getDataBase().clearData();
				this.LoadAutoProtectedURLsToDataBase();

				FileInfo file = new FileInfo(this.getCustomProtectedDataBase().xmlFilePath);
				if(file.Exists) {
					this.startCustomProtectedDataBase();
					this.LoadCustomizedProtectedURLsToDataBase();
				}
			}
			this.custmonDBVersion = DateTime.Now.ToString();
			this.saveVersion();
		}
		/// <summary>
		/// add a customized senword. return false if it exists already or failed.
		/// </summary> 
		public bool addCustomizedSenword(string senWord) {
			try{
				this.checkOutCustomDBAndUpdateList();

				if(this.getCustomProtectedDataBase().sen_word_url_list.Contains(senWord))
					return false;
				ProtectedURLSet purlSet = new ProtectedURLSet();
				this.getCustomProtectedDataBase().sen_word_url_list.Add(senWord,purlSet);
				this.getCustomProtectedDataBase().writeToXMLFile();

				return true;
			}catch{
				return false;
			}
		}
		/// <summary>
		/// will delete the specified senword. if the senword dose not exists
		/// return false.
		/// </summary> 
		public bool deleteCustomizedSenword(string senWord) {
			try{
				this.checkOutCustomDBAndUpdateList();

				if(!this.getCustomProtectedDataBase().sen_word_url_list.Contains(senWord))
					return false;
				this.getCustomProtectedDataBase().sen_word_url_list.Remove(senWord);

				this.getCustomProtectedDataBase().writeToXMLFile();
				this.refreshobjDataBase();
				return true;
			}catch{
				return false;
			}
		}

		/// <summary>
		///	change the senword to something new. return false if failed.
		/// </summary>
		public bool updateCustomizedSendword(string oriSenWord, string newSenWord) {
			try{
				this.checkOutCustomDBAndUpdateList();

				if(!this.getCustomProtectedDataBase().sen_word_url_list.Contains(oriSenWord))
					return false;
				ProtectedURLSet purlSet = this.getCustomProtectedDataBase().sen_word_url_list[oriSenWord] as ProtectedURLSet;
				// Adding before removing means a new senword that already exists throws before
				// anything is removed, so the original senword and its links are kept and false is
				// returned.
				this.getCustomProtectedDataBase().sen_word_url_list.Add(newSenWord, purlSet);
				this.getCustomProtectedDataBase().sen_word_url_list.Remove(oriSenWord);
				this.getCustomProtectedDataBase().writeToXMLFile();
				this.refreshobjDataBase();
				return true;
			}catch{
				return false;
			}
		}


		/// <summary>
		///	add a protectedLink by a senword. If the senword does not exsits before this protected link,
		/// the senword will be created first.
		/// </summary> 
		public bool addCustomizedProtectedLink(string senWord, string protectLink, int threshold) {
			try{
				this.checkOutCustomDBAndUpdateList();

				// AddPURL creates the senword when it is not present yet, and the link is stored
				// as stable, with the complement of the threshold as its distance, as
				// updateCustomizedProtectedLink stores it.
				this.getCustomProtectedDataBase().AddPURL(senWord, protectLink, 100-threshold, true);
				this.getCustomProtectedDataBase().writeToXMLFile();
				this.refreshobjDataBase();
				return true;
			}catch{
				return false;
			}
		}

		/// <summary>
		///	delete a protected link. return false if failed
		/// </summary>
		public bool deleteCustomizedProtectedLink(string senWord, string protectLink) {
			try{
				this.checkOutCustomDBAndUpdateList();

				if(!this.getCustomProtectedDataBase().sen_word_url_list.Contains(senWord))
					return false;
				ProtectedURLSet purlSet = this.getCustomProtectedDataBase().sen_word_url_list[senWord] as ProtectedURLSet;
				purlSet.Remove(protectLink);
				this.getCustomProtectedDataBase().writeToXMLFile();

				this.refreshobjDataBase();
				return true;
			}catch{
				return false;
			}
		}
		
		/// <summary>
		///	if the senword does not exist, return false;
		///	otherwise move the protected URL to the new link with the new threshold
		///	(threshold should be in 0-100, string should had been removed "http://",
		///	"http://www" or "HTTP(in upper case)" )
		/// </summary>
		public bool updateCustomizedProtectedLink(string senWord, string oriProtectLink, string newProtectLink, int threshold) {
			try{
				this.checkOutCustomDBAndUpdateList();

				if(!this.getCustomProtectedDataBase().sen_word_url_list.Contains(senWord))
					return false;
				if(oriProtectLink!=newProtectLink) {
					ProtectedURLSet purlSet = this.getCustomProtectedDataBase().sen_word_url_list[senWord] as ProtectedURLSet;
					ProtectedURL purl=purlSet[oriProtectLink] as ProtectedURL;
					if(purl==null)
						return false;
					// The entry is added under the new key before the old key is removed and before
					// its distance is changed, so if the new link already exists Add throws, the
					// catch returns false and the original entry stays in place unchanged.
					purlSet.Add(newProtectLink,purl);
					// The stored distance is the complement of the threshold given by the caller,
					// so a threshold of 80 is kept as a distance of 20; a threshold in 0-100 gives
					// a distance in 100-0.
					purl.distance=100-threshold;
					purlSet.Remove(oriProtectLink);
					purl.URL=newProtectLink;
				} else {
					this.getCustomProtectedDataBase().UpdateProtected(oriProtectLink,(100-threshold),true);
				}

				this.getCustomProtectedDataBase().writeToXMLFile();
				this.refreshobjDataBase();
				return true; 
			}catch{
				return false;
			}
		}

		public bool isLinkProtectedAlready(string senWord, string url) {
			// The senword must already exist in the custom database; otherwise purlSet is null.
			ProtectedURLSet purlSet = this.getCustomProtectedDataBase().sen_word_url_list[senWord] as ProtectedURLSet;
			if(purlSet.Contains(url)) {
				return true;
			}
			return false;
		}

		/// <summary>
		///	To add the information about a detected phishing site, first to chek wheter the list
		/// updated, because it may update from another instance of this class.
		/// And then write to file path.
		/// </summary>
		public void addDetectedPhishLink(string protectedLink, string phishLink) {
			// Another instance may have appended to the file, so it is reread before adding;
			// otherwise this write would drop those rows.
			if(!this.isDetectedPhishListUpdated()) {
				this.initializeDetectedPhishList();
			}

			// The version is stamped before the row is written so other instances reread the file
			// on their next change.
			this.detectedPhishListVersion = DateTime.Now.ToString();
			this.saveVersion();

			DataRow infoRow = this.detectedPhishingDataSet.Tables[0].NewRow();
			infoRow["Protected Link"] = protectedLink;
			infoRow["Phishing Link"] = phishLink;
			infoRow["Date"]	= DateTime.Now.ToString();
			
			this.detectedPhishingDataSet.Tables[0].Rows.Add(infoRow);
			this.detectedPhishingDataSet.WriteXml(this.detectedPhishingPath);
		}

		/// <summary>
		///	clear all detect phisghing result
		/// </summary>
		public void clearDetectPhishLink() {
			// Only the rows in memory are cleared; the file is not rewritten here.
			this.detectedPhishingDataSet.Tables[0].Clear();
		}

		/// <summary>
		/// Rereads the white list file when another instance changed it, then stamps a new version
		/// before this instance edits and writes the file.
		/// </summary>
		private void checkOutAndUpdateList() {
			if(!this.isWhiteListUpdate()) {
				this.initializeSelfWhiteList();
			}
			this.whiteListVersion = DateTime.Now.ToString();
			this.saveVersion();
		}

		/// <summary>
		///	add a white link include protocol to the white link list,
		///	unless it is in the self defined white list already.
		/// </summary>
		public void addSelfWhiteLink(string newSelfWLink) {
			this.checkOutAndUpdateList();
			
			// A link already present is left as it is, so adding twice writes nothing.
			if(this.isInSelfDefWhiteList(newSelfWLink)) {
			}else{
				DataRow wlRow = this.selfDefWhiteListDataSet.Tables[0].NewRow();
				wlRow["LDFlag"] = "1";
				wlRow["selfWLink"] = newSelfWLink;
				this.selfDefWhiteListDataSet.Tables[0].Rows.Add(wlRow);
				this.selfDefWhiteListDataSet.WriteXml(this.selfDefWhiteListPath);
			}
		}

		/// <summary>
		///	remove a white link include protocol.
		///	change the flag from 2 to 3,
		///	or remove the row if the flag is 1
		/// </summary>
		public void removeSelfWhiteLink(string rmSelfWLink) {
			this.checkOutAndUpdateList();

			// LDFlag marks what a row holds: 1 a link only, 2 a link and a domain, 3 a domain
			// only. Removing the link from a flag 2 row leaves it as a domain-only row. Only the
			// first matching row is handled, and the loop stops right after changing the
			// collection, so the enumeration is never continued after a Remove.
			foreach(DataRow wlRow in this.selfDefWhiteListDataSet.Tables[0].Rows) {
				if(wlRow["selfWLink"].ToString()==rmSelfWLink) {
					if(wlRow["LDFlag"].ToString()=="1") {
						this.selfDefWhiteListDataSet.Tables[0].Rows.Remove(wlRow);
					} else if(wlRow["LDFlag"].ToString()=="2"){
						wlRow["LDFlag"] = "3";
						wlRow["selfWLink"] = null;
					}
					this.selfDefWhiteListDataSet.WriteXml(this.selfDefWhiteListPath);
					break;
				}
			}
		}

		/// <summary>
		///	add a white link include protocol and white domain name
		/// </summary>
		public void addSelfWhiteLinkAndDomainname(string newSelfWLink, string newSelfWDomainName) {
			this.checkOutAndUpdateList();

			if(this.isInSelfDefWhiteList(newSelfWLink)) {
			}else{
				DataRow wlRow = this.selfDefWhiteListDataSet.Tables[0].NewRow();
				wlRow["LDFlag"] = "2";
				wlRow["selfWLink"] = newSelfWLink;
				wlRow["selfWDomain"] = newSelfWDomainName;
				this.selfDefWhiteListDataSet.Tables[0].Rows.Add(wlRow);
				this.selfDefWhiteListDataSet.WriteXml(this.selfDefWhiteListPath);
			}
		}


		/// <summary>
		///	add a white domain name
		/// </summary>
		public void addSelfWhiteDomainName(string newSelfWDomainName) {
			this.checkOutAndUpdateList();

			if(this.isInSelfDefWhiteDomainNameList(newSelfWDomainName)) {
			}else{
				DataRow wlRow = this.selfDefWhiteListDataSet.Tables[0].NewRow();
				wlRow["LDFlag"] = "3";
				wlRow["selfWDomain"] = newSelfWDomainName;
				this.selfDefWhiteListDataSet.Tables[0].Rows.Add(wlRow);
				this.selfDefWhiteListDataSet.WriteXml(this.selfDefWhiteListPath);
			}
		}

		/// <summary>
		///	remove a white domain name
		///	change the flag from 2 to 1,
		///	or remove the row if the flag is 3
		/// </summary>
		public void removeSelfWhiteDomainName(string rmSelfWDomainName) {
			this.checkOutAndUpdateList();

			// Mirror of removeSelfWhiteLink: a flag 2 row keeps its link and becomes flag 1, a
			// flag 3 row is dropped. Only the first match is handled before the loop stops.
			foreach(DataRow wlRow in this.selfDefWhiteListDataSet.Tables[0].Rows) {
				if(wlRow["selfWDomain"].ToString()==rmSelfWDomainName) {
					if(wlRow["LDFlag"].ToString()=="3") {
						this.selfDefWhiteListDataSet.Tables[0].Rows.Remove(wlRow);
					} else if(wlRow["LDFlag"].ToString()=="2"){
						wlRow["LDFlag"] = "1";
						wlRow["selfWDomain"] = null;
					}
					this.selfDefWhiteListDataSet.WriteXml(this.selfDefWhiteListPath);
					break;
				}
			}
		}

		/// <summary>
		///	return if in self defined white list
		/// </summary>
		public bool isInSelfDefWhiteList(string url) {
			// The protocol is stripped from the link and from each stored link before comparing,
			// so a link stored with or without it is matched.
			url = NativeCallUtilities.RemoveProtocol(url);
			url = NativeCallUtilities.RemoveHTTPS(url);
			foreach(DataRow wlRow in this.selfDefWhiteListDataSet.Tables[0].Rows) {
				if(NativeCallUtilities.RemoveHTTPS(NativeCallUtilities.RemoveProtocol(wlRow["selfWLink"].ToString()))==url) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		///	return if in self defined domain name list
		/// </summary>
		public bool isInSelfDefWhiteDomainNameList(string domainName) {
			// Exact, case-sensitive text comparison; rows without a domain read as an empty
			// string.
			foreach(DataRow wlRow in this.selfDefWhiteListDataSet.Tables[0].Rows) {
				if(wlRow["selfWDomain"].ToString()==domainName) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		///	return if the link or the domain name is in the self defined white list
		/// </summary>
		public bool isInSelfDefWhiteLinkAndDomainList(string Link, string domainName) {
			try{
				foreach(DataRow wlRow in this.selfDefWhiteListDataSet.Tables[0].Rows) {
					// An empty cell reads as an empty string through ToString, so an empty
					// argument matches any row that lacks a value in that column. Any exception
					// reports false.
					if(wlRow["selfWDomain"].ToString()==domainName || NativeCallUtilities.RemoveHTTPS(NativeCallUtilities.RemoveProtocol(wlRow["selfWLink"].ToString()))==Link) {
						return true;
					}
				}
			}catch{}
			return false;
		}
	}
}
