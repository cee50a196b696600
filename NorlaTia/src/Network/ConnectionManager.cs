/*
 * Sends HTTP requests and returns each outcome as a TaskResult instead of throwing. Headers added
 * through AddHeader are kept in one dictionary per instance and copied onto every request that
 * instance builds, so they must be added before a send call. The send methods each build a fresh
 * HttpClient and request, attach those headers and, where data is given, serialize it with
 * Json.NET. Exceptions become a failed result with status code InternalServerError.
 * DownloadImageAsync works on its own path: it fetches raw bytes and signals any failure with
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;

namespace NorlaTia.Network
{
    public class ConnectionManager
    {
        /// <summary>
        /// Headers copied onto every request this instance sends. AddHeader fills it, and
        /// SendHttpRequest also adds to it when a token is configured.
        /// </summary>
        Dictionary<string, string> headers;

        const string ApplicationMediaTypeJson = "application/json";
        const string AcceptHeaderTypeImage = "image/*";

        public ConnectionManager()
        {
            headers = new Dictionary<string, string>();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the key is already present, so each header
        /// name can be added only once per instance.
        /// </summary>
        public void AddHeader(string key, string value)
        {
            headers.Add(key, value);
        }

        /// <summary>
        /// BaseAddress needs an absolute URL; a relative one makes new Uri throw
        /// UriFormatException, which the calling method turns into a failed TaskResult. The Accept
        /// header is reset so that it asks for JSON only.
        /// </summary>
        private HttpClient GetHttpClient(string url)
        {
            HttpClient client = new HttpClient() { BaseAddress = new Uri(url) };
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(ApplicationMediaTypeJson));
            return client;
        }

        /// <summary>
        /// An absolute request URI takes precedence over the client's BaseAddress, so the request
        /// goes to the url passed in. Clearing the headers first leaves only the dictionary's
        /// entries on the request.
        /// </summary>
        private HttpRequestMessage GetHttpRequest(string url, HttpMethod method)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, new Uri(url, UriKind.RelativeOrAbsolute));
            request.Headers.Clear();
            if (headers != null && headers.Count > 0)
            {
                for (int i = 0; i < headers.Count; i++)
                {
                    request.Headers.Add(headers.ElementAt(i).Key, headers.ElementAt(i).Value);
                }
            }
            return request;
        }

        public async Task<TaskResult> SendHttpRequest(string url, object data, HttpMethod method)
        {
            try
            {
                // The value is BearerKey, a space, then the token. It is stored in the shared
                // dictionary, so it also goes out on later requests made through this instance.
                if (!string.IsNullOrEmpty(AppConfig.AuthorizationToken))
                    AddHeader(AppConfig.AuthorizationKey, AppConfig.BearerKey + " " + AppConfig.AuthorizationToken);

                HttpClient client = GetHttpClient(url);
                HttpRequestMessage request = GetHttpRequest(url, method);
                // With null data no content is attached, so a GET, for example, is sent without a
                // body.
                if (data != null)
                {
                    StringContent body = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, ApplicationMediaTypeJson);
                    request.Content = body;
                }
                HttpResponseMessage response = await client.SendAsync(request);

                // 401 is checked before EnsureSuccessStatusCode so that it keeps its own status
                // code in the result. The message is the request's text form, not the response
                // body.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    return new TaskResult { message = response.RequestMessage.ToString(), status = false, statusCode = HttpStatusCode.Unauthorized };

                // Any other non-2xx status throws HttpRequestException here and ends in the catch.
                // A 404, for example, comes back as status false with statusCode
                // InternalServerError and the exception message. A result built below therefore
                // always has status true.
                response.EnsureSuccessStatusCode();
                string result = await response.Content.ReadAsStringAsync();

                TaskResult t = new TaskResult { data = result, status = response.IsSuccessStatusCode, statusCode = response.StatusCode, message = response.ReasonPhrase };
                return t;
            }
            catch (Exception ex)
            {
                // Every failure, including network errors and timeouts, is reported as
                // InternalServerError whatever the real cause.
                return new TaskResult { message = ex.Message, status = false, statusCode = HttpStatusCode.InternalServerError };
            }
        }

        /// <summary>
        /// Follows the same flow as SendHttpRequest but asks for text/plain, adds no authorization
        /// header and attaches no request content. A 401 is not handled separately: like any other
        /// non-2xx status, it goes through EnsureSuccessStatusCode to the catch.
        /// </summary>
        public async Task<TaskResult> SendHttpRequestForTxt(string url, object data, HttpMethod method)
        {
            try
            {
                HttpClient client = new HttpClient() { BaseAddress = new Uri(url) };
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
                HttpRequestMessage request = GetHttpRequest(url, method);
         
                HttpResponseMessage response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                string result = await response.Content.ReadAsStringAsync();
                TaskResult t = new TaskResult { data = result, status = response.IsSuccessStatusCode, statusCode = response.StatusCode, message = response.ReasonPhrase };
                return t;
            }
            catch (Exception ex)
            {
                return new TaskResult { message = ex.Message, status = false, statusCode = HttpStatusCode.InternalServerError };
            }
        }

        /// <summary>
        /// Sends the shared headers and, when cookie is non-null, an .ASPXAUTH cookie scoped to
        /// url. The client waits up to ten minutes. When IsJsonBody is false, data.ToString() is
        /// sent as it is, still labelled application/json.
        /// </summary>
        public async Task<TaskResult> SendHttpRequestWithCookies(string url, object data, HttpMethod method, string cookie, bool IsJsonBody)
        {
            try
            {
                HttpClientHandler httpClientHandler = new HttpClientHandler();
                HttpRequestMessage request = new HttpRequestMessage(method, new Uri(url, UriKind.RelativeOrAbsolute));

                if (cookie != null)
                {
                    httpClientHandler.CookieContainer = new System.Net.CookieContainer();
                    Uri baseurl = new Uri(url);
                    httpClientHandler.CookieContainer.Add(baseurl, new Cookie(".ASPXAUTH", cookie));
                }

                request.Headers.Clear();
                if (headers != null && headers.Count > 0)
                {
                    for (int i = 0; i < headers.Count; i++)
                    {
                        request.Headers.Add(headers.ElementAt(i).Key, headers.ElementAt(i).Value);
                    }
                }

                HttpClient client = new HttpClient(httpClientHandler);
                client.Timeout = new TimeSpan(0, 10, 0);
                client.BaseAddress = new Uri(url, UriKind.RelativeOrAbsolute);

                if (data != null)
                {
                    if (IsJsonBody)
                    {
                        StringContent body = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, ApplicationMediaTypeJson);
                        request.Content = body;
                    }
                    else
                    {
                        request.Content = new StringContent(data.ToString(), Encoding.UTF8, ApplicationMediaTypeJson);
                    }
                }

                HttpResponseMessage response = await client.SendAsync(request);
                // Unlike SendHttpRequest, a non-success status is not thrown; the body and status
                // code are returned as they came.
                string result = await response.Content.ReadAsStringAsync();

                TaskResult t = new TaskResult { data = result, status = response.IsSuccessStatusCode, statusCode = response.StatusCode, message = response.ReasonPhrase };
                return t;
            }
            catch (Exception e)
            {
                return new TaskResult { message = e.Message, status = false, statusCode = HttpStatusCode.InternalServerError };
            }
        }


        /// <summary>
        /// Works like the other overload, except that the cookie container is always created and
        /// only AuthCookie is placed in it, as an .ASPXAUTH cookie. A null AuthCookie leaves the
        /// container empty.
        /// </summary>
        public async Task<TaskResult> SendHttpRequestWithCookies(string url, object data, HttpMethod method, string AuthCookie, string ClubIdCookie, string UserName, bool IsJsonBody)
        {
            try
            {
                HttpClientHandler httpClientHandler = new HttpClientHandler();
                HttpRequestMessage request = new HttpRequestMessage(method, new Uri(url, UriKind.RelativeOrAbsolute));

                httpClientHandler.CookieContainer = new System.Net.CookieContainer();
                // new Uri(url) requires an absolute URL even when AuthCookie is null; a relative
                // one throws and is reported as a failed result.
                Uri baseurl = new Uri(url);

                if (AuthCookie != null)
                {
                    httpClientHandler.CookieContainer.Add(baseurl, new Cookie(".ASPXAUTH", AuthCookie));
                }

                request.Headers.Clear();
                if (headers != null && headers.Count > 0)
                {
                    for (int i = 0; i < headers.Count; i++)
                    {
                        request.Headers.Add(headers.ElementAt(i).Key, headers.ElementAt(i).Value);
                    }
                }

                HttpClient client = new HttpClient(httpClientHandler);
                client.Timeout = new TimeSpan(0, 10, 0);
                client.BaseAddress = new Uri(url, UriKind.RelativeOrAbsolute);

                if (data != null)
                {
                    if (IsJsonBody)
                    {
                        StringContent body = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, ApplicationMediaTypeJson);
                        request.Content = body;
                    }
                    else
                    {
                        request.Content = new StringContent(data.ToString(), Encoding.UTF8, ApplicationMediaTypeJson);
                    }
                }

                HttpResponseMessage response = await client.SendAsync(request);
                // As in the other overload, a non-success status is returned as it came rather
                // than thrown.
                string result = await response.Content.ReadAsStringAsync();

                TaskResult t = new TaskResult { data = result, status = response.IsSuccessStatusCode, statusCode = response.StatusCode, message = response.ReasonPhrase };
                return t;
            }
            catch (Exception e)
            {
                return new TaskResult { message = e.Message, status = false, statusCode = HttpStatusCode.InternalServerError };
            }
        }

        /// <summary>
        /// Returns the body bytes only for a 200 response. Any other status, including other 2xx
        /// codes, or any exception such as the 150-second timeout, gives null. None of the shared
        /// headers are sent.
        /// </summary>
        public async Task<byte[]> DownloadImageAsync(string imageUrl)
        {
            try
            {
                HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(150) };

                using (var response = await httpClient.GetAsync(imageUrl))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return await response.Content.ReadAsByteArrayAsync();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
