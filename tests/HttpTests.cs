/*
 * These tests run HttpController, DiscordHelper and GroupModel's JSON mapping against
 * LocalHttpServer, then check the method, path, content type and body the server recorded. Request
 * failures, including HTTP error codes and refused connections, are expected to come back as
 * result values and not as exceptions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace GalsaVex.Tests
{
    public class HttpTests
    {
        [Fact]
        public async Task GetAddsTheQueryAndReturnsTheBody()
        {
            using (var server = new LocalHttpServer(200, "[]"))
            {
                // Parameters are appended as a query in dictionary order.
                var result = HttpController.SendGetRequest(server.Url + "app/all", new Dictionary<string, string> { { "a", "1" }, { "b", "2" } });
                Assert.Equal(RESULT_ENUM.RS_OK, result.Result);
                Assert.Equal("[]", result.Data);
                Assert.Equal("GET", server.Method);
                Assert.Equal("/app/all?a=1&b=2", server.RawUrl);

                // When the URL already has a query, the parameters are joined with "&" instead of
                // "?".
                result = await HttpController.SendGetRequestAsync(server.Url + "app/all?x=0", new Dictionary<string, string> { { "a", "1" } });
                Assert.Equal(RESULT_ENUM.RS_OK, result.Result);
                Assert.Equal("/app/all?x=0&a=1", server.RawUrl);
            }
        }

        [Fact]
        public void PostSendsTheObjectAsJson()
        {
            using (var server = new LocalHttpServer(200, "ok"))
            {
                // The object is serialised as compact JSON in property order.
                var result = HttpController.SendPostRequest(server.Url + "app/update?skey=k", new { client_id = "c1", unnotify = "1" });
                Assert.Equal(RESULT_ENUM.RS_OK, result.Result);
                Assert.Equal("POST", server.Method);
                Assert.Equal("/app/update?skey=k", server.RawUrl);
                Assert.Equal("application/json", server.ContentType);
                Assert.Equal("{\"client_id\":\"c1\",\"unnotify\":\"1\"}", server.Body);
            }
        }

        [Fact]
        public void PostSendsAFormBody()
        {
            using (var server = new LocalHttpServer(200, "ok"))
            {
                // The form body is built from the object's properties; the integer 2 is written as
                // plain text.
                var result = HttpController.SendPostRequestWithContentType(server.Url, HTTP_CONTENT_TYPE.FORM_URLENCODED, HTTP_CONTENT_ENCODING.ASCII, new { a = "1", b = 2 });
                Assert.Equal(RESULT_ENUM.RS_OK, result.Result);
                Assert.Equal("application/x-www-form-urlencoded", server.ContentType);
                Assert.Equal("a=1&b=2", server.Body);
            }
        }

        [Fact]
        public void GetReadsShiftJis()
        {
            // Shift-JIS comes from the code pages provider, which the built-in encodings lack; the
            // reply bytes must decode back to the same text.
            var shiftJis = System.Text.CodePagesEncodingProvider.Instance.GetEncoding("shift-jis");
            using (var server = new LocalHttpServer(200, shiftJis.GetBytes("監視カメラ")))
            {
                var result = HttpController.SendGetRequest(server.Url, HTTP_CONTENT_ENCODING.SHIFT_JIS);
                Assert.Equal(RESULT_ENUM.RS_OK, result.Result);
                Assert.Equal("監視カメラ", result.Data);
            }
        }

        [Fact]
        public void FailuresBecomeResults()
        {
            // A 500 reply becomes RS_EXCEPTION, and Data starts with the response body followed by
            // a space.
            using (var server = new LocalHttpServer(500, "bad key"))
            {
                var result = HttpController.SendGetRequest(server.Url);
                Assert.Equal(RESULT_ENUM.RS_EXCEPTION, result.Result);
                Assert.StartsWith("bad key ", result.Data.ToString());
            }

            // A free port with nothing listening refuses the connection; only "not RS_OK" is
            // asserted, not which failure code.
            var closed = HttpController.SendPostRequest("http://127.0.0.1:" + LocalHttpServer.FreePort() + "/", new { a = 1 });
            Assert.NotEqual(RESULT_ENUM.RS_OK, closed.Result);
        }

        [Fact]
        public void GroupListReadsFromJson()
        {
            var groups = JsonConvert.DeserializeObject<List<GroupModel>>("[{\"id\":\"2\",\"name\":\"North\",\"company_name\":\"ACME\"},{\"id\":\"6\",\"name\":\"Hidden\"}]");
            Assert.Equal(2, groups.Count);
            Assert.Equal("2", groups[0].id);
            Assert.Equal("North", groups[0].name);
            Assert.Equal("ACME", groups[0].company_name);
            // Apps is an empty list even though the JSON has no such field.
            Assert.Empty(groups[0].Apps);
        }

        [Fact]
        public void DiscordPostsContentAndUsername()
        {
            // Discord answers 204 with an empty body, and that still counts as RS_OK.
            using (var server = new LocalHttpServer(204, ""))
            {
                var result = DiscordHelper.Send("Client A is offline", server.Url + "webhook");
                Assert.Equal(RESULT_ENUM.RS_OK, result.Result);
                var body = JObject.Parse(server.Body);
                Assert.Equal("Client A is offline", (string)body["content"]);
                Assert.Equal("Monitoring", (string)body["username"]);
            }
        }
    }
}
