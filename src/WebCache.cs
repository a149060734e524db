using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SiteWatcher.Cache {
	/// <summary>
	///	Keeps fetched pages in files of cachePath, one file for each URL and type.
	/// </summary>
	public class WebCache {
		public enum WebCacheType { PlainText, HTML }

		/// <summary>
		///	The file is named by the SHA-256 of the URL, so each URL has a file of its own.
		/// </summary>
		public static string GetFilePathAndName(string url, string cachePath, WebCacheType type) {
			StringBuilder name = new StringBuilder();
			using(SHA256 sha = SHA256.Create()) {
				foreach(byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(url))) {
					name.Append(b.ToString("x2"));
				}
			}
			name.Append(type==WebCacheType.HTML ? ".htm" : ".txt");
			return Path.Combine(cachePath, name.ToString());
		}

		public static bool IsInCache(string url, string cachePath, double cacheTimeoutHour, WebCacheType type) {
			FileInfo file = new FileInfo(GetFilePathAndName(url, cachePath, type));
			return file.Exists && file.LastWriteTime.AddHours(cacheTimeoutHour) > DateTime.Now;
		}

		public static string GetFromCache(string url, string cachePath, WebCacheType type) {
			return File.ReadAllText(GetFilePathAndName(url, cachePath, type), Encoding.UTF8);
		}

		public static void SaveToCache(string text, string url, string cachePath, WebCacheType type) {
			Directory.CreateDirectory(cachePath);
			File.WriteAllText(GetFilePathAndName(url, cachePath, type), text, Encoding.UTF8);
		}
	}
}
