/*
 * Tests the static WebCrawlor fetchers against pages served by TestPages: HTML reduced to plain
 * text, charset taken from meta tags, meta refresh redirects followed, and caching. TempAppData
 * supplies the folder used as the cache, and TestPages.Hits counts server requests per page.
 */
using System.IO;
using System.Text;
using Xunit;

namespace SiteWatcher.Tests
{
    public class WebCrawlorTests : TempAppData
    {
        [Fact]
        public void PlainTextOfAPage()
        {
            using (var pages = new TestPages())
            {
                string url = pages.Add("p", "<html><body><b>Hello</b> <i>world</i></body></html>");
                // Tags are dropped but the space between the two elements stays, giving exactly
                // "Hello world".
                Assert.Equal("Hello world", WebCrawlor.GetPlainTextFromURL(url, 5000, null));
            }
        }

        [Fact]
        public void CharsetIsTakenFromTheMetaTag()
        {
            using (var pages = new TestPages())
            {
                // The page is served as iso-8859-1 bytes. The é only comes back right if the
                // declared charset, not a default, decodes it.
                string url = pages.Add("latin",
                    "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">caf\u00e9",
                    Encoding.GetEncoding("iso-8859-1"));
                Assert.EndsWith("caf\u00e9", WebCrawlor.GetHTMLWebpageFromURL(url, 5000, null));
                // The short HTML5 form of the charset tag must work as well as http-equiv.
                string shortTag = pages.Add("short", "<meta charset=\"iso-8859-1\">caf\u00e9", Encoding.GetEncoding("iso-8859-1"));
                Assert.EndsWith("caf\u00e9", WebCrawlor.GetHTMLWebpageFromURL(shortTag, 5000, null));
            }
        }

        [Fact]
        public void MetaRefreshIsFollowed()
        {
            using (var pages = new TestPages())
            {
                string target = pages.Add("target", "<p>arrived</p>");
                string start = pages.Add("start", "<META HTTP-EQUIV=Refresh CONTENT=\"0; URL=" + target + "\">");
                Assert.Equal("arrived", WebCrawlor.GetPlainTextFromURL(start, 5000, null));
                Assert.Equal(target, WebCrawlor.GetFinalLinkOfPageRedirection(start, 5000, null));
                // A page with no refresh is its own final link.
                Assert.Equal(target, WebCrawlor.GetFinalLinkOfPageRedirection(target, 5000, null));

                // The lower-case, quoted form carries a relative URL with a query. It must resolve
                // against the page's folder with the query kept, giving target plus "?from=mail".
                string quoted = pages.Add("quoted", "<meta http-equiv=\"refresh\" content=\"0; url=target?from=mail\">");
                Assert.Equal("arrived", WebCrawlor.GetPlainTextFromURL(quoted, 5000, null));
                Assert.Equal(target + "?from=mail", WebCrawlor.GetFinalLinkOfPageRedirection(quoted, 5000, null));
            }
        }

        [Fact]
        public void SecondCallIsServedFromTheCacheButAFailureIsNot()
        {
            string cache = Path.Combine(AppData, "cache");
            using (var pages = new TestPages())
            {
                string url = pages.Add("cached", "<p>kept</p>");
                Assert.Equal("kept", WebCrawlor.GetPlainTextFromURL(url, 5000, cache, 1, null));
                Assert.Equal("kept", WebCrawlor.GetPlainTextFromURL(url, 5000, cache, 1, null));
                // One hit after two calls means the second call came from the cache folder.
                Assert.Equal(1, pages.Hits["cached"]);

                WebCrawlor.GetPlainTextFromURL(pages.Root + "missing", 5000, cache, 1, null);
                WebCrawlor.GetPlainTextFromURL(pages.Root + "missing", 5000, cache, 1, null);
                // A failed fetch is not cached: two calls for the missing page reach the server
                // twice.
                Assert.Equal(2, pages.Hits["missing"]);
                WebCrawlor.GetHTMLWebpageFromURL(pages.Root + "missing", 5000, cache, 1, null);
                WebCrawlor.GetHTMLWebpageFromURL(pages.Root + "missing", 5000, cache, 1, null);
                // The HTML fetcher keeps the same rule, so two more calls take the count from 2 to
                // 4.
                Assert.Equal(4, pages.Hits["missing"]);
            }
        }
    }
}
