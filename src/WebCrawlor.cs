using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;


namespace SiteWatcher
{
	public class WebCrawlor
	{
		public WebCrawlor()
		{
			// nothing here
		}

		/// <summary>
		/// Returns null for a null or empty URL; otherwise downloads the page and strips its tags,
		/// so a failed fetch gives an empty string.
		/// </summary>
		public static string GetPlainTextFromURL(string url,int timeoutMiliSecond,Encoding encoding)
		{
			if(url!=null && url.IndexOf("://")<0)
			{
				url = "http://"+url;
			}
			if(url==null || url=="")
				return null;
			string myHTMLWebpage = GetHTMLWebpageFromURL(url,timeoutMiliSecond,encoding);
			string result = "";
			result = GetInnerText(myHTMLWebpage);
			return result;
		}

		private static string GetInnerText(string html)
		{
			// Lazily removes each <...> span, so "<b>Hi</b> there" becomes "Hi there"; since .
			// stops at line breaks, a tag split across lines stays in the text.
			Regex regEx1 = new Regex("<(.)*?>");
			return regEx1.Replace(html,"");
		}

		public static string GetPlainTextFromURL(string url,int timeoutMiliSecond,string cachePath,double cacheTimeoutHour,Encoding encoding)
		{
			if(url.IndexOf("://")<0)
			{
				url = "http://"+url;
			}
			string text = "";
			// Cached text is returned while the cache reports it fresh within cacheTimeoutHour;
			// otherwise the page is fetched and, if not blank, saved to the cache.
			if(Cache.WebCache.IsInCache(url,cachePath,cacheTimeoutHour,Cache.WebCache.WebCacheType.PlainText))
			{
				text = Cache.WebCache.GetFromCache(url,cachePath,Cache.WebCache.WebCacheType.PlainText);
			}
			else
			{
				text = GetPlainTextFromURL(url,timeoutMiliSecond,encoding);
				if(text.Trim()!="")
				{
					Cache.WebCache.SaveToCache(text,url,cachePath,Cache.WebCache.WebCacheType.PlainText);
				}
			}
			return text;
		}

		public static string GetHTMLWebpageFromURL(string url,int timeoutMiliSecond, string cachePath, double cacheTimeoutHour,Encoding encoding)
		{
			if(url.IndexOf("://")<0)
			{
				url = "http://"+url;
			}
			string currentWebpage = "";
			if(Cache.WebCache.IsInCache(url,cachePath,cacheTimeoutHour,Cache.WebCache.WebCacheType.HTML))
			{
				currentWebpage = Cache.WebCache.GetFromCache(url,cachePath,Cache.WebCache.WebCacheType.HTML);
			}
			else
			{
				string filepathAndName = Cache.WebCache.GetFilePathAndName(url,cachePath,Cache.WebCache.WebCacheType.HTML);
				currentWebpage = GetHTMLWebpageFromURL(url,timeoutMiliSecond,encoding);
				// As for plain text, an empty page from a failed fetch is not cached.
				if(currentWebpage.Trim()!="")
				{
					Cache.WebCache.SaveToCache(currentWebpage,url,cachePath,Cache.WebCache.WebCacheType.HTML);
				}
			}
			return currentWebpage;
		}

		public static string GetHTMLWebpageFromURL(string url,int timeout_for_each_page_try,Encoding encoding)
		{
			return GetHTMLWebpageFromURL(url,timeout_for_each_page_try,encoding,0);
		}

		/// <summary>
		/// Fetches one page and follows meta refresh links. Any exception is traced and leaves the
		/// result empty, and a response that is not 200 OK, or that declares a body over 1 MiB,
		/// also gives an empty string.
		/// </summary>
		private static string GetHTMLWebpageFromURL(string url,int timeout_for_each_page_try,Encoding encoding,int redirectCount)
		{
			#region // load from network
			if(!(url.Contains("https://")||url.Contains("http://")))
			{
				url = "http://"+url;
			}
			string currentWebpage = "";
			try
			{
				Uri uri = new Uri(url);			
				HttpWebRequest webRequest =
					(HttpWebRequest)WebRequest.Create(uri);
				webRequest.ProtocolVersion = HttpVersion.Version11;
				webRequest.Timeout=timeout_for_each_page_try;//www.sina.com.cn delay is long
				webRequest.UserAgent="Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
				webRequest.CookieContainer = new CookieContainer();

				HttpWebResponse webResponse =(HttpWebResponse)webRequest.GetResponse();
				if(webRequest.HaveResponse && webResponse.StatusCode==HttpStatusCode.OK)
				{
					// 1*2^20 = 1048576 bytes; a response with no Content-Length reports -1 and
					// passes, and StreamToMemoryStream caps what is read at the same size.
					if(webResponse.ContentLength<=1*Math.Pow(2,20))
					{
						using(Stream resStream =  webResponse.GetResponseStream())
						{
							using(MemoryStream mem = (MemoryStream) StreamToMemoryStream(resStream))
							{
								if(encoding==null)
								{
									encoding = GetAutoEncoding(mem);
								}
								// Rewinds after detection, which read the buffer to its end;
								// without this the reader would return an empty string.
								mem.Position = 0;
								using(StreamReader reader = new StreamReader(mem,encoding))
								{
									currentWebpage = reader.ReadToEnd();
								}


								//load delay to refresh
								Regex reg1 = new Regex(@"(?i)<META\s*HTTP-EQUIV\s*=\s*""?Refresh""?\s*CONTENT\s*=""((.)*?)URL\s*=(?<RedirectLink>(.)*?)""");
								// redirectCount stops the chain after MaximumAutomaticRedirections
								// hops, so pages that refresh to each other still end. The
								// recursion passes a null encoding so each target's own charset is
								// detected, and the target's content replaces this page's.
								if(redirectCount < webRequest.MaximumAutomaticRedirections && reg1.IsMatch(currentWebpage))
								{
									Match match1 = reg1.Match(currentWebpage);
									// A relative target is taken relative to this page.
									string redirectLink = new Uri(uri, match1.Groups["RedirectLink"].ToString()).AbsoluteUri;
									currentWebpage = GetHTMLWebpageFromURL(redirectLink,timeout_for_each_page_try,null,redirectCount+1);
								}
							}
						}
					}
				}
				if(webResponse!=null) webResponse.Close();
			}
			catch (Exception exp)
			{
				System.Diagnostics.Trace.TraceError(exp.ToString());
			}
			return currentWebpage;
			#endregion
		}


		/// <summary>
		/// Get the URL to which the given URL redirects.
		/// </summary>
		/// <param name="url">Url to check.</param>
		/// <param name="timeout_for_each_page_try">Timeout for HTTP GET request.</param>
		/// <param name="encoding">Encoding for page.</param>
		/// <returns></returns>
		public static string GetFinalLinkOfPageRedirection(string url,int timeout_for_each_page_try,Encoding encoding)
		{
			return GetFinalLinkOfPageRedirection(url,timeout_for_each_page_try,encoding,0);
		}

		private static string GetFinalLinkOfPageRedirection(string url,int timeout_for_each_page_try,Encoding encoding,int redirectCount)
		{
			if(url.IndexOf("://")<0)
			{
				url = "http://"+url;
			}
			string currentWebpage = "";
			// Starts as the input URL with its scheme added, so a failed fetch or a page without a
			// meta refresh returns that URL.
			string result = url;

			HttpWebResponse webResponse = null;
			try
			{
				Uri uri = new Uri(url);			
				HttpWebRequest webRequest =
					(HttpWebRequest)WebRequest.Create(uri);
				webRequest.ProtocolVersion = HttpVersion.Version11;
				webRequest.Timeout=timeout_for_each_page_try;//www.sina.com.cn delay is long
				webRequest.UserAgent="Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
				webRequest.CookieContainer = new CookieContainer();

				webResponse =(HttpWebResponse)webRequest.GetResponse();
				if(webRequest.HaveResponse && webResponse.StatusCode==HttpStatusCode.OK)
				{
					if(webResponse.ContentLength<=1*Math.Pow(2,20))
					{
						using(Stream resStream =  webResponse.GetResponseStream())
						{
							using(MemoryStream mem = (MemoryStream) StreamToMemoryStream(resStream))
							{
								if(encoding==null)
								{
									encoding = GetAutoEncoding(mem);
								}
								mem.Position = 0;
								using(StreamReader reader = new StreamReader(mem,encoding))
								{
									currentWebpage = reader.ReadToEnd();
								}



								//load delay to refresh
								Regex reg1 = new Regex(@"(?i)<META(.*)HTTP-EQUIV.*=.*Refresh.*CONTENT.*=.*"".*URL\s*=(?<RedirectLink>.*?)""");
								// Its pattern is looser than the page fetcher's: greedy .* lets
								// other text sit between META, HTTP-EQUIV, Refresh and CONTENT,
								// provided they are all on one line.
								if(redirectCount < webRequest.MaximumAutomaticRedirections && reg1.IsMatch(currentWebpage))
								{
									Match match1 = reg1.Match(currentWebpage);
									string redirectLink = new Uri(uri, match1.Groups["RedirectLink"].ToString()).AbsoluteUri;
									result = GetFinalLinkOfPageRedirection(redirectLink,timeout_for_each_page_try,null,redirectCount+1);
								}
							}
						}
					}
				}
			}
			catch (Exception exp)
			{
				System.Diagnostics.Trace.TraceError(exp.ToString());

			}
			finally
			{
				if(webResponse!=null) webResponse.Close();
			}

			return result;
		}

		public static MemoryStream StreamToMemoryStream(Stream s)
		{
			// Reads at most bufferSize bytes into one buffer in chunks of up to 1 KB; a 2500-byte
			// body reads 1024, 1024, 452, then 0. Once the buffer is full the requested count
			// becomes 0, Read returns 0, and anything beyond 1 MiB is dropped.
			int bufferSize = 1048576;
			byte[] buffer = new byte[bufferSize]; // one MB
			int total=0;
         
			while(true)
			{
				int read = s.Read(buffer,total,Math.Min(1024,bufferSize-total));
				if(read==0)
					break;
				total += read;
			}
			// Closes the source stream; the returned MemoryStream wraps the buffer's first total
			// bytes, positioned at 0.
			s.Close();
			
			MemoryStream mem = new MemoryStream(buffer,0,total);
			
			return mem;
		}

		//		PRIVATE METHODS

		private static Encoding GetAutoEncoding(MemoryStream stream)
		{
			// Decodes with Encoding.Default only to find a meta charset; an unrecognized name
			// makes GetEncoding throw, and the catch falls back to Encoding.Default.
			StreamReader reader = new StreamReader(stream,Encoding.Default);
			string strosturl = reader.ReadToEnd();

			// Takes everything up to the next quote, less an opening one, so charset=utf-8" and
			// charset="utf-8" give "utf-8".
			Regex regEx2 = new Regex("(?i)<meta\\s.*charset(\\s)*=[\"']?(?<Encoding>(.)*?)[\"']"); 
			string encoding_result = "";
			if(regEx2.IsMatch(strosturl))
			{
				Match match = regEx2.Match(strosturl);
				encoding_result = match.Groups["Encoding"].ToString();
			}
			Encoding result;
			try
			{
				result = Encoding.GetEncoding(encoding_result);
			}
			catch
			{
				result = Encoding.Default;
			}
			return result;
		}
	}
}
