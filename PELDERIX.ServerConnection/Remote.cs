/*
 * Handles all HTTP traffic with the backend: it resolves the backend host URLs, keeps the shared
 * API client, fetches agent configuration and print jobs, reports printers and completed jobs, and
 * runs connectivity checks for proxy setup. HostUrls calls NegotiateConnection on first use, and
 * NegotiateConnection asks the API host for the service paths, falling back to configured or
 * built-in defaults. ApiHttpClient builds one shared HttpClient on first use. Its base address
 * comes from HostUrls and its proxy from Proxy, and both read Settings.LocalSetting, so settings
 * must be loaded before the first request. Get_Config rebuilds that client with the returned auth
 * header, so later requests carry it. The connection checks each build their own client and report
 * through ConnectionTest objects.
 */
using PELDERIX.PrintAgent3.Logging;
using PELDERIX.PrintAgent3.Models;
using PELDERIX.ServerConnection.Helpers;
using Newtonsoft.Json;
using PrintServerSharedModels;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace PELDERIX.ServerConnection
{
    public class Remote
    {
        /// <summary>
        /// Cached negotiation result. It is null until negotiation first runs and counts as unset
        /// while PrintServer is empty.
        /// </summary>
        private static BackendServicePaths _backendHosts;

        public static BackendServicePaths HostUrls
        {
            get
            {
                // Negotiates synchronously by blocking on Result. NegotiateConnection writes
                // _backendHosts itself, so the returned value is discarded.
                if (_backendHosts == null || string.IsNullOrEmpty(_backendHosts.PrintServer))
                {
                    _ = NegotiateConnection().Result;
                }
                return _backendHosts;
            }
        }
        /// <summary>
        /// Calls the negotiate endpoint on the API host, passing Settings.Company as the query
        /// value, and stores the returned paths. A non-success status or any exception is only
        /// logged; the method then fills in the default hosts, so callers still get paths when the
        /// endpoint is unreachable.
        /// </summary>
        internal async static Task<BackendServicePaths> NegotiateConnection()
        {
            // An AppSettings value wins when the key exists. The literal is used only when the key
            // is absent, so an empty configured value stays empty.
            String defaultApiHost = ConfigurationManager.AppSettings["ApiPath"] ?? "https://dev-ps3.printagent.example";
            String defaultShipHost = ConfigurationManager.AppSettings["ShipPath"] ?? "https://dev-ship.printagent.example";
            try
            {
                using (var client = GenericHttpClient())
                {
                    // The trailing slash matters: the relative request "negotiate?..." resolves
                    // under /api/ only because the base address ends in a slash.
                    client.BaseAddress = new Uri(defaultApiHost + "/api/");

                    HttpResponseMessage response = await client.GetAsync(string.Format("negotiate?c={0}", Settings.Company));
                    if (response.IsSuccessStatusCode)
                    {
                        // Deserializes the JSON body. A successful response that lacks a
                        // PrintServer value still falls through to the defaults below.
                        _backendHosts = await response.Content.ReadAsAsync<BackendServicePaths>();
                    }
                    else
                    {
                        EventLogging.Write("Failed to negotiate server paths");
                        var strFail = response.StatusCode.ToString();
                        var strMessage = await response.Content.ReadAsStringAsync();
                        EventLogging.Write(strFail + ": " + strMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogging.Write("Failed to negotiate: " + ex.Message);
            }
            // Covers both a failed call and a successful response without a print server path. The
            // ship server default is applied only together with the API default.
            if (_backendHosts == null || string.IsNullOrEmpty(_backendHosts.PrintServer))
                _backendHosts = new BackendServicePaths() { PrintServer = defaultApiHost, ShipServer = defaultShipHost };
            // Reading HostUrls here returns the cached value without negotiating again, because
            // PrintServer is set by now whenever the default host is non-empty.
            EventLogging.Write("Home: " + HostUrls.ShipServer);
            EventLogging.Write("Print Server: " + HostUrls.PrintServer);
            return HostUrls;
        }
        /// <summary>
        /// Builds a short-lived client for negotiation only. It carries the settings-based proxy,
        /// its own cookie container, and the version and id headers. If anything throws, for
        /// example because Settings.LocalSetting is not loaded yet, it logs the error and returns a
        /// bare client with neither headers nor proxy.
        /// </summary>
        private static HttpClient GenericHttpClient()
        {
            try
            {

                CookieContainer cont = new System.Net.CookieContainer();
                HttpClient httpClient = new HttpClient(new HttpClientHandler()
                {
                    Proxy = Proxy,
                    CookieContainer = cont,
                    UseCookies = true,
                    UseProxy = true,
                });
                httpClient.DefaultRequestHeaders.Add("X-SS-Version", Settings.Version);
                httpClient.DefaultRequestHeaders.Add("X-SS-Id", Settings.LocalSetting.UId.ToString());
                return httpClient;
            }
            catch (Exception ex)
            {
                EventLogging.Write("GenericHttpClient: " + ex.Message);
                return new HttpClient();
            }
        }
        /// <summary>
        /// Tries three routes in order and returns the first success: direct, the OS proxy, then
        /// the saved manual proxy. If all three fail, the result's Details joins the three reports
        /// with newlines, and IsSuccess is never set in this method.
        /// </summary>
        internal static ConnectionTest VerifyProxyConnection()
        {
            ConnectionTest body = new ConnectionTest();


            // Each check blocks on Result, so a later route is tried only after the earlier one
            // has completed and failed.
            ConnectionTest directResult = CheckDirectConnection().Result;
            if (directResult.IsSuccess) return directResult;
            body.Details += directResult.Details;
            ConnectionTest defaultProxyResult = CheckConnectionWithDefaultProxy().Result;
            if (defaultProxyResult.IsSuccess) return defaultProxyResult;
            body.Details += "\n" + defaultProxyResult.Details;
            if (defaultProxyResult.IsSuccess) return defaultProxyResult;
            ConnectionTest savedProxyResult = CheckConnectionWithSpecifiedProxyCredentials(Settings.LocalSetting.ProxyServer, Settings.LocalSetting.ProxyPort, Settings.LocalSetting.ProxyUsername, Settings.LocalSetting.ProxyPassword, Settings.LocalSetting.ProxyDomain).Result;
            if (savedProxyResult.IsSuccess) return savedProxyResult;
            body.Details += "\n" + savedProxyResult.Details;
            if (savedProxyResult.IsSuccess) return savedProxyResult;
            return body;
        }
        /// <summary>
        /// Uses a default HttpClient with no explicit proxy. Details collects a multi-line report
        /// and Message a one-line summary. Network errors land in the catch, so the method returns
        /// a failed result instead of throwing.
        /// </summary>
        private async static Task<ConnectionTest> CheckDirectConnection()
        {
            ConnectionTest result = new ConnectionTest();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Checking for direct connection, no proxy detection logic used...");
            try
            {
                HttpClient httpClient = new HttpClient();
                HttpResponseMessage responseMessage = await httpClient.GetAsync("http://ps3.printagent.example");
                if (responseMessage.IsSuccessStatusCode)
                {
                    sb.AppendLine("Connected successfully.");
                    sb.AppendLine("Your connection will auto-detect the proxy. No special configuration required.");
                    result.IsSuccess = true;
                    result.Message = "Direct Connection successful.";
                }
                else
                {
                    // The response body goes only into Details, which keeps Message to the status
                    // code and reason phrase.
                    sb.AppendLine("Failed to connect. :" + responseMessage.StatusCode.ToString() + " " + responseMessage.ReasonPhrase + " --> " + await responseMessage.Content.ReadAsStringAsync());
                    result.Message = "Failed to connect. :" + responseMessage.StatusCode.ToString() + " " + responseMessage.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("Failed to connect." + ex.Message);
                result.Message = "Failed to connect. :" + ex.Message;
            }
            result.Details = sb.ToString();
            return result;
        }
        /// <summary>
        /// Same flow as the direct check, except the handler uses the proxy returned by
        /// WebRequest.GetSystemWebProxy.
        /// </summary>
        private async static Task<ConnectionTest> CheckConnectionWithDefaultProxy()
        {
            ConnectionTest result = new ConnectionTest();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Checking for connection using default OS proxy settings...");
            try
            {
                HttpClient httpClient = new HttpClient(new HttpClientHandler()
                {
                    Proxy = WebRequest.GetSystemWebProxy()
                });
                HttpResponseMessage responseMessage = await httpClient.GetAsync("http://ps3.printagent.example");
                if (responseMessage.IsSuccessStatusCode)
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    sb.AppendLine("Connected successfully.");
                    sb.AppendLine("Your connection will auto-detect the proxy. No special configuration required.");
                    result.IsSuccess = true;
                    result.Message = "Auto-detect proxy connection successful.";
                }
                else
                {
                    sb.AppendLine("Failed to connect. :" + responseMessage.StatusCode.ToString() + " " + responseMessage.ReasonPhrase + " --> " + await responseMessage.Content.ReadAsStringAsync());
                    result.Message = "Failed to connect. :" + responseMessage.StatusCode.ToString() + " " + responseMessage.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("Failed to connect." + ex.Message);
                result.Message = "Failed to connect. :" + ex.Message;
            }
            result.Details = sb.ToString();
            return result;
        }
        private async static Task<ConnectionTest> CheckConnectionWithSpecifiedProxyCredentials(string server, string port, string user, string pass, string domain)
        {
            ConnectionTest result = new ConnectionTest();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Checking for connection manual proxy credentials...");
            try
            {

                var proxyUri = server;
                if (!server.StartsWith("http"))
                    proxyUri = "http://" + server;
                proxyUri = proxyUri + ":" + port;

                HttpClient httpClient = new HttpClient(new HttpClientHandler()
                {
                    Proxy = new WebProxy(proxyUri, true, null, new System.Net.NetworkCredential(user, pass, domain))
                });
                HttpResponseMessage responseMessage = await httpClient.GetAsync("http://ps.printagent.example");
                if (responseMessage.IsSuccessStatusCode)
                {
                    sb.AppendLine("Connected successfully.");
                    sb.AppendLine("Your seteup requires the proxy settings to be declared explicitly.");
                    result.IsSuccess = true;
                    result.Message = "Auto-detect proxy connection successful.";
                }
                else
                {
                    sb.AppendLine("Failed to connect. :" + responseMessage.StatusCode.ToString() + " " + responseMessage.ReasonPhrase + " --> " + await responseMessage.Content.ReadAsStringAsync());
                    result.Message = "Failed to connect. :" + responseMessage.StatusCode.ToString() + " " + responseMessage.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("Failed to connect." + ex.Message);
                result.Message = "Failed to connect. :" + ex.Message;
            }
            result.Details = sb.ToString();
            return result;
        }
        /// <summary>
        /// Checks proxy values supplied by the caller, so they can be tried before SaveProxy stores
        /// them. With useProxy false it only runs the direct check. Errors are reported using
        /// GetInnerMostMessage instead of the top-level exception message.
        /// </summary>
        internal async static Task<ConnectionTest> TestProxyCredentials(bool useProxy, string server, string port, bool useAuthentication, string username, string password, string domain)
        {
            // Handle the case where proxy is not enabled in the configuration
            if (!useProxy)  return await CheckDirectConnection();

            ConnectionTest result = new ConnectionTest();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Checking for connection manual proxy credentials...");
            try
            {

                var proxyUri = server;
                if (!server.StartsWith("http"))
                    proxyUri = "http://" + server;
                proxyUri = proxyUri + ":" + (string.IsNullOrEmpty(port) ? "80" : port);
                // Uses the process's default network credentials unless authentication is
                // requested with a non-empty username. Password and domain are used only together
                // with a username.
                var credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                if (useAuthentication && !String.IsNullOrEmpty(username))
                {
                    credentials = new System.Net.NetworkCredential(username, password, domain);
                }

                HttpClient httpClient = new HttpClient(new HttpClientHandler()
                {
                    Proxy = new WebProxy(proxyUri, true, null, credentials)
                });
                HttpResponseMessage responseMessage = await httpClient.GetAsync("http://ps.printagent.example");
                if (responseMessage.IsSuccessStatusCode)
                {
                    sb.AppendLine("Connected successfully.");
                    sb.AppendLine("Your seteup requires the proxy settings to be declared explicitly.");
                    result.IsSuccess = true;
                    result.Message = "Auto-detect proxy connection successful.";
                }
                else
                {
                    sb.AppendLine("Failed to connect. :" + responseMessage.StatusCode.ToString() + " " + responseMessage.ReasonPhrase + " --> " + await responseMessage.Content.ReadAsStringAsync());
                    result.Message = "Failed to connect. :" + responseMessage.StatusCode.ToString() + " " + responseMessage.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("Failed to connect." + ex.GetInnerMostMessage());
                result.Message = "Failed to connect. :" + ex.GetInnerMostMessage();
            }
            result.Details = sb.ToString();
            return result;
        }

        /// <summary>
        /// Fetches this agent's configuration, passing the local UId as the token plus the agent
        /// name. A non-success status is logged and then thrown as HttpRequestException by
        /// EnsureSuccessStatusCode. A non-empty AuthToken makes the shared client be rebuilt, so
        /// every later call sends the X-SS-Auth header; an empty token keeps the current client.
        /// </summary>
        public static async Task<PrintAgentV3> Get_Config()
        {

            HttpResponseMessage response = await ApiHttpClient.GetAsync(string.Format("api/agent3?token={0}&agentname={1}", Settings.LocalSetting.UId, Settings.LocalSetting.AgentName));
            if (!response.IsSuccessStatusCode)
            {
                var strFail = response.StatusCode.ToString();
                var strMessage = await response.Content.ReadAsStringAsync();
                EventLogging.Write(strFail + ": " + strMessage);
            }
            response.EnsureSuccessStatusCode();
            CurrentConfigResponse result = await response.Content.ReadAsAsync<CurrentConfigResponse>();

            if (!string.IsNullOrEmpty(result.AuthToken))
            {
                CreateHttpClientWithCredentials(result.AuthToken);
            }

            return result.Agent;
        }
        /// <summary>
        /// Every request method below goes through this property, so the first request also
        /// triggers negotiation through HostUrls. The client is created without an auth header
        /// until Get_Config supplies one.
        /// </summary>
        public static HttpClient ApiHttpClient
        {
            get
            {
                if (_httpClient == null)
                {
                    CreateHttpClientWithCredentials(string.Empty);
                }
                return _httpClient;
            }
        }
        /// <summary>
        /// Replaces the shared client instead of editing headers on the existing one, so each call
        /// starts with a fresh cookie container and header set. Errors are logged and swallowed, so
        /// callers get no exception from here.
        /// </summary>
        public static void CreateHttpClientWithCredentials(string auth)
        {
            try
            {
                CookieContainer cont = new System.Net.CookieContainer();
                _httpClient = new HttpClient(new HttpClientHandler()
                {
                    Proxy = Proxy,
                    CookieContainer = cont,
                    UseCookies = true,
                    UseProxy = true,
                });
                // Request paths such as "api/printjobs" have no leading slash and resolve relative
                // to this negotiated address.
                _httpClient.BaseAddress = new Uri(HostUrls.PrintServer);
                _httpClient.DefaultRequestHeaders.Add("X-SS-Version", Settings.Version);
                _httpClient.DefaultRequestHeaders.Add("X-SS-Id", Settings.LocalSetting.UId.ToString());
                if (!string.IsNullOrEmpty(auth))
                {
                    _httpClient.DefaultRequestHeaders.Add("X-SS-Auth", auth);
                }
            }
            catch (Exception ex)
            {
                EventLogging.Write("CreateHttpClientWithCredentials: " + ex.Message);
            }
        }
        private static HttpClient _httpClient;
        /// <summary>
        /// Recomputed on every read. It starts from the OS proxy and, when HasProxy is set,
        /// replaces it with a WebProxy built from the saved server and port, with the port
        /// defaulting to 80. The saved username, password and domain are used only when a username
        /// is stored; otherwise the process's default network credentials apply. Local addresses
        /// bypass the manual proxy.
        /// </summary>
        internal static System.Net.IWebProxy Proxy
        {
            get
            {
                var proxy = WebRequest.GetSystemWebProxy();
                if (Settings.LocalSetting.HasProxy)
                {
                    var proxyUri = Settings.LocalSetting.ProxyServer;
                    if (!Settings.LocalSetting.ProxyServer.StartsWith("http"))
                        proxyUri = "http://" + Settings.LocalSetting.ProxyServer;
                    proxyUri = proxyUri + ":" + (string.IsNullOrEmpty(Settings.LocalSetting.ProxyPort) ? "80" : Settings.LocalSetting.ProxyPort);
                    var credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    if (!String.IsNullOrEmpty(Settings.LocalSetting.ProxyUsername))
                    {
                        credentials = new System.Net.NetworkCredential(Settings.LocalSetting.ProxyUsername, Settings.LocalSetting.ProxyPassword, Settings.LocalSetting.ProxyDomain);
                    }
                    proxy = new WebProxy(proxyUri, true, null, credentials);
                }
                return proxy;
            }
        }
        /// <summary>
        /// Posts the printer names as a JSON array, with the id, host and username in the query
        /// string. It returns false after logging a non-success status, while network exceptions
        /// propagate to the caller.
        /// </summary>
        internal static async Task<Boolean> Send_Printers(Guid uId, List<string> printers, string host = "", string username = "")
        {
            HttpResponseMessage response = await ApiHttpClient.PostAsJsonAsync(string.Format("api/printers?id={0}&host={1}&username={2}", uId, host, username), printers);
            if (!response.IsSuccessStatusCode)
            {
                var strFail = response.StatusCode.ToString();
                var strMessage = await response.Content.ReadAsStringAsync();
                EventLogging.Write(strFail + ": " + strMessage);
            }
            return response.IsSuccessStatusCode;
        }

        public void Send_Events()
        {
        }

        /// <summary>
        /// Returns the pending jobs. It returns null on a non-success status or any exception, so
        /// callers must treat null as "nothing retrieved", which is different from an empty list.
        /// The request and the body read both run inside the ProcessTimer scope.
        /// </summary>
        internal static async Task<List<PrintJob>> Get_PendingPrintJobs()
        {
            try
            {
                using (new ProcessTimer("Get_PendingPrintJobs"))
                {
                    HttpResponseMessage response = await ApiHttpClient.GetAsync(string.Format("api/printjobs"));
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsAsync<List<PrintJob>>();
                    }
                    else
                    {
                        var strFail = response.StatusCode.ToString();
                        var strMessage = await response.Content.ReadAsStringAsync();
                        EventLogging.Write(strFail + ": " + strMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                PELDERIX.PrintAgent3.Logging.Logger.Error(ex, "Get_PendingPrintJobs");
                EventLogging.Write(ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Requests the items of one job with the PNG label type. It returns null on a non-success
        /// status, but exceptions are not caught here and reach the caller.
        /// </summary>
        public static async Task<List<PrintItem>> Get_JobDetails(int jobId)
        {
            using (new ProcessTimer("Get_JobDetails"))
            {
                HttpResponseMessage response = await ApiHttpClient.GetAsync(string.Format("api/printjobs?id={0}&labelTypeId={1}", jobId, (int)PrintItem.LabelTypeEnum.PNG));
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsAsync<List<PrintItem>>();
                }
                else
                {
                    var strFail = response.StatusCode.ToString();
                    var strMessage = await response.Content.ReadAsStringAsync();
                    EventLogging.Write(strFail + ": " + strMessage);
                    return null;
                }
            }
        }

        /// <summary>
        /// Confirms that a job completed and retries on any failure, up to 11 attempts in total
        /// (the first plus 10 retries) with a 5-second sleep between them. Trace: attempts with
        /// retry 0 through 9 fail and sleep; the attempt with retry 10 fails, is logged, and -1 is
        /// returned, about 50 seconds plus request time. On success the server's int is returned
        /// widened to long.
        /// </summary>
        internal static async Task<long> Post_PrintCompleted(int id)
        {
            using (new ProcessTimer("Post_PrintCompleted"))
            {
                int retry = 0;
                while (true)
                {
                    try
                    {
                        EventLogging.Write("Confirm Job [" + id.ToString() + "] completed, retry: " + retry.ToString());
                        var intParam = new { Id = id };
                        // The id is sent both in the query string and as the JSON body {"Id": id}.
                        HttpResponseMessage response = await ApiHttpClient.PostAsJsonAsync("api/printjobs?id=" + id.ToString(), intParam);

                        if (!response.IsSuccessStatusCode)
                        {
                            var strFail = response.StatusCode.ToString();
                            var strMessage = await response.Content.ReadAsStringAsync();
                            EventLogging.Write(strFail + ": " + strMessage);
                        }
                        // Turns a failed status into an exception, so the catch below retries it
                        // the same way as a network error.
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsAsync<int>();
                    }
                    catch (Exception ex)
                    {
                        if (retry >= 10)
                        {
                            Logger.Error(ex);
                            return -1;
                        }
                        else
                        {
                            // Thread.Sleep blocks the thread running this async method instead of
                            // yielding it for the 5 seconds.
                            Thread.Sleep(5000);
                            retry++;
                            continue;
                        }
                    }
                }
            }
        }
    }
}
