using System;
using System.Collections;
using System.Data;
using System.IO;

namespace SiteWatcher {
	/// <summary>
	///	One protected link: the URL without its protocol, the similarity it is
	///	compared with, and whether it was set by the user.
	/// </summary>
	public class ProtectedURL {
		public string	URL;
		public int		distance;
		public bool		isStable;

		public ProtectedURL(string URL, int distance, bool isStable) {
			this.URL = URL;
			this.distance = distance;
			this.isStable = isStable;
		}
	}

	/// <summary>
	///	The protected links of one senword, keyed by URL.
	/// </summary>
	public class ProtectedURLSet : SortedList {
	}

	/// <summary>
	///	Senwords and their protected links, kept in sen_word_url_list and stored
	///	in xmlFilePath as one table with a row per senword and URL. A senword
	///	without a link is stored as one row whose URL is "unassigned".
	/// </summary>
	public class DataBase {
		public string		xmlFilePath;
		public SortedList	sen_word_url_list;

		private const string unassignedURL = "unassigned";

		public DataBase(string xmlFilePath) {
			this.xmlFilePath = xmlFilePath;
			this.sen_word_url_list = new SortedList();
		}

		/// <summary>
		///	The senwords, in the order of sen_word_url_list.
		/// </summary>
		public ArrayList sen_word_list {
			get {
				return new ArrayList(this.sen_word_url_list.Keys);
			}
		}

		/// <summary>
		///	Adds the URL under the senword, creating the senword when it is new.
		///	A URL already under that senword is left as it is.
		/// </summary>
		public void AddPURL(string senWord, string URL, int distance, bool isStable) {
			ProtectedURLSet purlSet = this.sen_word_url_list[senWord] as ProtectedURLSet;
			if(purlSet==null) {
				purlSet = new ProtectedURLSet();
				this.sen_word_url_list.Add(senWord, purlSet);
			}
			if(!purlSet.Contains(URL)) {
				purlSet.Add(URL, new ProtectedURL(URL, distance, isStable));
			}
		}

		/// <summary>
		///	Sets distance and isStable on every entry of the URL, under any senword.
		/// </summary>
		public void UpdateProtected(string URL, int distance, bool isStable) {
			foreach(ProtectedURLSet purlSet in this.sen_word_url_list.Values) {
				ProtectedURL purl = purlSet[URL] as ProtectedURL;
				if(purl!=null) {
					purl.distance = distance;
					purl.isStable = isStable;
				}
			}
		}

		public void clearData() {
			this.sen_word_url_list.Clear();
		}

		/// <summary>
		///	Replaces the contents with the rows of the DataSet's first table; a
		///	DataSet with no table, as an empty file reads, leaves no senword.
		///	Returns false, and keeps the contents, when the rows can't be read.
		/// </summary>
		public bool loadDataFromDataSet(DataSet dataSet) {
			try {
				DataBase loaded = new DataBase(this.xmlFilePath);
				if(dataSet.Tables.Count>0) {
					foreach(DataRow row in dataSet.Tables[0].Rows) {
						loaded.AddPURL(row["senWord"].ToString(), row["URL"].ToString(),
							Convert.ToInt32(row["distance"]), Convert.ToBoolean(row["isStable"]));
					}
				}
				this.sen_word_url_list = loaded.sen_word_url_list;
				return true;
			} catch {
				return false;
			}
		}

		public bool loadDataFromXMLFile() {
			try {
				DataSet dataSet = new DataSet();
				dataSet.ReadXml(this.xmlFilePath);
				return this.loadDataFromDataSet(dataSet);
			} catch {
				return false;
			}
		}

		public bool writeToXMLFile() {
			DataTable table = new DataTable("ProtectedURL");
			table.Columns.Add("senWord");
			table.Columns.Add("URL");
			table.Columns.Add("distance");
			table.Columns.Add("isStable");
			for(int i=0;i<this.sen_word_url_list.Count;i++) {
				string senWord = this.sen_word_url_list.GetKey(i).ToString();
				ProtectedURLSet purlSet = (ProtectedURLSet)this.sen_word_url_list.GetByIndex(i);
				if(purlSet.Count==0) {
					table.Rows.Add(senWord, unassignedURL, "0", false.ToString());
				}
				foreach(ProtectedURL purl in purlSet.Values) {
					table.Rows.Add(senWord, purl.URL, purl.distance.ToString(), purl.isStable.ToString());
				}
			}
			DataSet dataSet = new DataSet("DataBase");
			dataSet.Tables.Add(table);
			try {
				dataSet.WriteXml(this.xmlFilePath);
				return true;
			} catch {
				return false;
			}
		}
	}
}
