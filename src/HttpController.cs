/*
 * Wraps HttpWebRequest in a single request routine that always returns an FQResult instead of
 * throwing. Relative addresses get the API base URL in front, and POST bodies are written as JSON
 * or form-encoded text in the chosen encoding. The response body is read back as a string. The
 * public GET and POST helpers only choose method, content type and encoding. GET helpers append
 * query strings first, and the async variant runs the GET on a thread-pool task.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace GalsaVex
{
    public class HttpController
    {
        const string API_URL = "https://monitoring-api.example/api";

        /// <summary>
        /// Result codes: RS_OK with the body text on success, RS_TIMEOUT for timeouts, RS_EXCEPTION
        /// for other web errors, and RS_FAIL for anything else, with the message as Data.
        /// </summary>
        private static FQResult DoWebRequest(string address, string method, HTTP_CONTENT_TYPE contentType, HTTP_CONTENT_ENCODING contentEncoding, object body = null, string authHeader = null, int requestTimeout = 10000)
        {
            var result = new FQResult();
            Encoding encoding = null;
            // The chosen encoding is used both to write the request body and to decode the
            // response.
            switch (contentEncoding)
            {
                case HTTP_CONTENT_ENCODING.UTF8:
                    encoding = System.Text.Encoding.UTF8;
                    break;
                case HTTP_CONTENT_ENCODING.ASCII:
                    encoding = System.Text.Encoding.ASCII;
                    break;
                case HTTP_CONTENT_ENCODING.SHIFT_JIS:
                    // CodePagesEncodingProvider supplies code pages such as Shift-JIS that .NET
                    // Core does not include by default.
                    encoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding("shift-jis");
                    break;
            }

            string tmpResult = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create((address.Contains("http://") || address.Contains("https://")) ? address : API_URL + address);

                request.Method = method;
                request.Credentials = CredentialCache.DefaultCredentials;

                if (authHeader != null)
                {
                    // The same bearer token is sent under two header names.
                    request.Headers.Add("X-Authorization", "Bearer " + authHeader);
                    request.Headers.Add("Authorization", "Bearer " + authHeader);
                }

                request.Timeout = requestTimeout;

                if (method == "POST")
                {
                    if (body != null)
                    {
                        switch (contentType)
                        {
                            case HTTP_CONTENT_TYPE.JSON:
                                //POST
                                var bytes = encoding.GetBytes(JsonConvert.SerializeObject(body));
                                request.ContentLength = bytes.Length;
                                request.ContentType = "application/json";

                                using (var stream = request.GetRequestStream())
                                {
                                    stream.Write(bytes, 0, bytes.Length);
                                }
                                break;
                            case HTTP_CONTENT_TYPE.FORM_URLENCODED:
                                var posts = encoding.GetBytes(GetFormDataBody(body));
                                request.ContentLength = posts.Length;
                                request.ContentType = "application/x-www-form-urlencoded";
                                using (var stream = request.GetRequestStream())
                                {
                                    stream.Write(posts, 0, posts.Length);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // A POST without a body still states a zero content length.
                        request.ContentLength = 0;
                    }
                }

                // Bypassing the cache makes every call reach the server.
                request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);

                using (WebResponse response = request.GetResponse())
                {
                    using (var data = new StreamReader(response.GetResponseStream(), encoding))
                    {
                        tmpResult = data.ReadToEnd();
                    }
                }
                result.Result = RESULT_ENUM.RS_OK;
                result.Data = tmpResult;
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    // For HTTP error statuses the server's body is read, so callers see its
                    // message and not only the status text. A body that breaks off is left out.
                    try
                    {
                        using (var data = new StreamReader(e.Response.GetResponseStream(), encoding))
                        {
                            tmpResult = data.ReadToEnd();
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
                else
                {
                    tmpResult = e.Message;
                }
                // Data joins the read body with the exception message. For non-protocol errors
                // tmpResult already holds e.Message, so the message appears twice.
                result.Result = e.Status == WebExceptionStatus.Timeout ? RESULT_ENUM.RS_TIMEOUT : RESULT_ENUM.RS_EXCEPTION;
                result.Data = tmpResult + " " + e.Message;
            }
            catch (TimeoutException e)
            {
                result.Result = RESULT_ENUM.RS_TIMEOUT;
                result.Data = e.Message;
            }
            catch (Exception e)
            {
                result.Result = RESULT_ENUM.RS_FAIL;
                result.Data = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Builds name=value pairs joined by "&amp;" from the object's public properties; for
        /// example, new { a = 1, b = "x" } gives "a=1&amp;b=x". Values are written with ToString()
        /// as they are.
        /// </summary>
        private static string GetFormDataBody(object body)
        {
            StringBuilder request_param = new StringBuilder();
            PropertyInfo[] propertyInfos = body.GetType().GetProperties();

            foreach (var p in propertyInfos)
            {
                if (request_param.Length > 0)
                    request_param.Append("&");

                request_param.Append(p.Name);
                request_param.Append("=");
                request_param.Append(p.GetValue(body).ToString());
            }
            return request_param.ToString();
        }

        /// <summary>
        /// Uses a 5000 ms default timeout, shorter than DoWebRequest's 10000 ms.
        /// </summary>
        public static FQResult SendPostRequest(string address, object body = null, string authHeader = null, int requestTimeout = 5000)
        {
            return DoWebRequest(address, "POST", HTTP_CONTENT_TYPE.JSON, HTTP_CONTENT_ENCODING.UTF8, body, authHeader, requestTimeout);
        }

        public static FQResult SendPostRequestWithContentType(string address, HTTP_CONTENT_TYPE contentType, HTTP_CONTENT_ENCODING encoding, object body = null, string authHeader = null, int requestTimeout = 5000)
        {
            return DoWebRequest(address, "POST", contentType, encoding, body, authHeader, requestTimeout);
        }

        public static FQResult SendGetRequest(string address, Dictionary<string, string> queryStrings = null, string authHeader = null, int requestTimeout = 5000)
        {
            if (queryStrings != null)
            {
                // The built string is appended to address; BuildHttpQueryString reads the address
                // only to check for an existing "?".
                address += BuildHttpQueryString(address, queryStrings);
            }
            return DoWebRequest(address, "GET", HTTP_CONTENT_TYPE.JSON, HTTP_CONTENT_ENCODING.UTF8, null, authHeader, requestTimeout);
        }

        public static FQResult SendGetRequest(string address, HTTP_CONTENT_ENCODING encoding, Dictionary<string, string> queryStrings = null, string authHeader = null, int requestTimeout = 5000)
        {
            if (queryStrings != null)
            {
                address += BuildHttpQueryString(address, queryStrings);
            }
            return DoWebRequest(address, "GET", HTTP_CONTENT_TYPE.JSON, encoding, null, authHeader, requestTimeout);
        }

        public static Task<FQResult> SendGetRequestAsync(string address, Dictionary<string, string> queryStrings = null, string authHeader = null, int requestTimeout = 5000)
        {
            // Runs the blocking GET on a task so callers can await it; the request itself is
            // unchanged.
            return Task.Factory.StartNew(() => { return SendGetRequest(address, queryStrings, authHeader, requestTimeout); });
        }

        private static string BuildHttpQueryString(string url, Dictionary<string, string> queryStrings)
        {
            if (queryStrings == null || queryStrings.Count == 0)
            {
                return string.Empty;
            }
            // The first pair starts with "?" unless the URL already has one. For example, "/list"
            // with {a:1, b:2} gives "?a=1&b=2", and "/list?x=0" gives "&a=1&b=2". Keys and values
            // are appended as they are.
            bool containQuestionMark = url.Contains("?");
            StringBuilder builder = new StringBuilder();
            foreach (var pair in queryStrings)
            {
                builder.Append((!containQuestionMark && builder.Length == 0) ? "?" : "&");
                builder.Append(pair.Key);
                builder.Append("=");
                builder.Append(pair.Value);
            }
            return builder.ToString();
        }

    }
}
