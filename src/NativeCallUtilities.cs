using System;

namespace SiteWatcher {
	/// <summary>
	///	Puts links into the stripped form in which protected and do-not-warn
	///	links are stored and compared.
	/// </summary>
	public class NativeCallUtilities {
		/// <summary>
		///	The URL without its scheme (up to and including "://"), a leading
		///	"www." and a trailing "/".
		/// </summary>
		public static string RemoveProtocol(string url) {
			int index = url.IndexOf("://");
			if(index>=0) {
				url = url.Substring(index+3);
			}
			url = RemoveWWW(url);
			if(url.EndsWith("/")) {
				url = url.Substring(0, url.Length-1);
			}
			return url;
		}

		/// <summary>
		///	The URL without a leading "https://" and "www.".
		/// </summary>
		public static string RemoveHTTPS(string url) {
			if(url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
				url = url.Substring("https://".Length);
			}
			return RemoveWWW(url);
		}

		private static string RemoveWWW(string url) {
			if(url.StartsWith("www.", StringComparison.OrdinalIgnoreCase)) {
				url = url.Substring("www.".Length);
			}
			return url;
		}
	}
}
