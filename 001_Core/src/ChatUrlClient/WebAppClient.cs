/*
 * Signs in to a web service over HTTP, then asks it for chat, translation-edit and alignment URLs.
 * The constructor blocks while Create posts the credentials. Create retries once with a
 * hex-encoded dongle response when the server asks for one, and stores the returned token as a
 * bearer Authorization header on the shared HttpClient. Each URL method then reuses that client
 * with relative paths under api/App/, so requests resolve against the base address given at
 * construction. Dispose sends a sign-out request limited to one second before it releases the
 * client; later calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Core.ClientService.Client;
using Core.Model;


namespace ChatUrlClient
{
    /// <summary>
    /// Request body posted to the sign-in endpoint. IsPCLogin is set only on the first attempt, and
    /// DongleEncrypted is filled only on the retry.
    /// </summary>
    public class LoginViewModel
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public string DongleEncrypted { get; set; }
        public bool IsPCLogin { get; set; }
    }
    public class WebAppClient : IAppService, IDisposable
    {


        /// <summary>
        /// Created and authenticated once in the constructor and owned by this instance. It carries
        /// the bearer header that every later request relies on.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Guards Dispose so that sign-out and disposal run at most once.
        /// </summary>
        private bool disposedValue;
        private readonly string prefix = "api/App/";
        public WebAppClient(string baseAddress, string account, string pwd)
        {
            httpClient = Create(baseAddress, account, pwd);

        }

        /// <summary>
        /// Blocks on .Result for each call, so it can run from the constructor. A reply whose
        /// ErrorDictionary maps CheckDongle to 10001 triggers exactly one retry, in which
        /// Dongle.EncryptionData combines the returned dongle password and token. The status check
        /// comes after the possible retry, so only the final response decides success. On any
        /// exception the client is disposed before the error leaves, so a failed constructor does
        /// not keep the client open.
        /// </summary>
        private static HttpClient Create(string baseAddress, string account, string pwd)
        {
            var httpClient = HttpClientFactory.Create(new HttpClientHandler());
            httpClient.BaseAddress = new Uri(baseAddress);
            try
            {


                var responseLogin = httpClient.PostAsJsonAsync("api/App/SignInAsync", new LoginViewModel { Account = account, Password = pwd, IsPCLogin = true }).Result;

                var resultDataDto = responseLogin.Content.ReadAsAsync<ResultDataDto<SystemUserLoginResult>>().Result;
                if (resultDataDto.ErrorDictionary.ContainsKey("CheckDongle") && resultDataDto.ErrorDictionary["CheckDongle"] == "10001")
                {
                    var bytes = Dongle.EncryptionData(resultDataDto.Data.DongleInfo.UserDonglePWD, resultDataDto.Data.DongleInfo.Token);
                    responseLogin = httpClient.PostAsJsonAsync("api/App/SignInAsync", new LoginViewModel { Account = account, Password = pwd, DongleEncrypted = ByteToHexStr(bytes) }).Result;
                    resultDataDto = responseLogin.Content.ReadAsAsync<ResultDataDto<SystemUserLoginResult>>().Result;
                }


                responseLogin.EnsureSuccessStatusCode();
                // Added once here, so every later request sends the token from the last sign-in
                // response.
                httpClient.DefaultRequestHeaders.Add("Authorization", "bearer " + resultDataDto.Data.Token);

            }
            catch (AggregateException ae)
            {
                httpClient.Dispose();
                // Blocking on .Result wraps request failures in AggregateException: they give the
                // same AuthenticationException as a failed status, and the cause stays inside.
                throw ae.InnerException is HttpRequestException
                    ? new AuthenticationException(ae.InnerException.Message, ae.InnerException)
                    : new InvalidOperationException(ae.InnerException.Message, ae.InnerException);
            }
            catch (HttpRequestException ex)
            {
                httpClient.Dispose();
                throw new AuthenticationException(ex.Message);
            }
            catch (System.Exception)
            {
                // Any other failure, such as a reply without Data, is rethrown unchanged after the
                // client is released.
                httpClient.Dispose();
                throw;
            }
            return httpClient;


        }
        /// <summary>
        /// Writes each byte as two uppercase hex digits, so {0x0A, 0xFF} becomes "0AFF". Null or
        /// empty input yields an empty string.
        /// </summary>
        private static string ByteToHexStr(byte[] bytes)
        {
            string hex = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    hex += bytes[i].ToString("X2");
                }
            }
            return hex;
        }
        /// <summary>
        /// Gives a path relative to BaseAddress, e.g. "CreateAlignUrlAsync?lang=2" becomes
        /// "api/App/CreateAlignUrlAsync?lang=2".
        /// </summary>
        string CreateUrl(string apiName)
        {
            return prefix + apiName;
        }

        /// <summary>
        /// The endpoint is named after the method through nameof, so renaming the method changes
        /// the request path. The query collection URL-encodes values, so a type of "a&amp;b" is
        /// sent as type=a%26b. lang is sent as the enum's numeric value, not its name. A
        /// non-success status throws HttpRequestException; otherwise the body is read as a single
        /// string.
        /// </summary>
        public async Task<string> CreateChatUrlAsync(string type, LanguageType? lang = null)
        {
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("type", type);
            if (lang.HasValue)
            {
                query.Add("lang", ((int)lang.Value).ToString());
            }
            var url = CreateUrl($"{nameof(CreateChatUrlAsync)}?{query.ToString()}");
            var response = await httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<string>();
        }
        /// <summary>
        /// Same request shape as CreateChatUrlAsync, with productType sent as its integer value.
        /// lang has no default here, so callers must pass it, even as null.
        /// </summary>
        public async Task<string> CreateThirdPartyChatUrlAsync(ProductType productType
           , LanguageType? lang)
        {
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("productType", ((int)productType).ToString());
            if (lang.HasValue)
            {
                query.Add("lang", ((int)lang.Value).ToString());
            }
            var url = CreateUrl($"{nameof(CreateThirdPartyChatUrlAsync)}?{query.ToString()}");
            var response = await httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<string>();
        }
        /// <summary>
        /// Builds the query by hand: only fileName is URL-encoded, fileId is written as decimal
        /// digits, and lang is appended through string interpolation of the enum.
        /// </summary>
        public async Task<string> CreateTranslatedEditUrlAsync(ulong fileId, string fileName, LanguageType? lang = null)
        {
            string query = $"?fileId={fileId}&fileName={HttpUtility.UrlEncode(fileName)}";
            if (lang.HasValue)
            {
                query += $"&lang={lang}";
            }
            var response = await httpClient.GetAsync(CreateUrl(nameof(CreateTranslatedEditUrlAsync)) + query);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<string>();
        }
        /// <summary>
        /// fileId is added after lang, so when lang is present the query reads productType, lang,
        /// fileId in that order.
        /// </summary>
        public async Task<string> CreateThirdPartyTranslatedEditUrlAsync(ProductType productType
        , ulong fileId, LanguageType? lang = null)
        {
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("productType", ((int)productType).ToString());
            if (lang.HasValue)
            {
                query.Add("lang", ((int)lang.Value).ToString());
            }
            query.Add("fileId", fileId.ToString());
            var url = CreateUrl($"{nameof(CreateThirdPartyTranslatedEditUrlAsync)}?{query.ToString()}");
            var response = await httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<string>();
        }
        /// <summary>
        /// With no lang the query is empty, and the path ends in a bare question mark.
        /// </summary>
        public async Task<string> CreateAlignUrlAsync(LanguageType? lang = null)
        {
            var query = HttpUtility.ParseQueryString(string.Empty);
            if (lang.HasValue)
            {
                query.Add("lang", ((int)lang.Value).ToString());
            }
            var url = CreateUrl($"{nameof(CreateAlignUrlAsync)}?{query.ToString()}");
            var response = await httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<string>();
        }
        /// <summary>
        /// Waits up to one second for the sign-out request. The same token cancels both the request
        /// and the wait, and any failure or timeout is swallowed so disposal continues.
        /// </summary>
        void SignOut()
        {
            try
            {
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    cancellationTokenSource.CancelAfter(1000);
                    httpClient.GetAsync("api/App/SignOutAsync", cancellationTokenSource.Token).Wait(cancellationTokenSource.Token);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Sign-out runs before the client is disposed because it needs the still-open, authorized
        /// client. With disposing false nothing is released; only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    SignOut();
                    httpClient.Dispose();
                }
                disposedValue = true;
            }
        }


        /// <summary>
        /// Calls Dispose(true) directly. The type has no finalizer, so an instance that is never
        /// disposed is never signed out.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);

        }
    }
    /// <summary>
    /// Envelope read from the sign-in response; Create reads its ErrorDictionary and Data.
    /// </summary>
    public class ResultDataDto<T>
    {
        /// <summary>
        /// 错误码 or DataDto's Verification Message
        /// </summary>
        public Dictionary<string, string> ErrorDictionary { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// 返回值
        /// </summary>
        public T Data { get; set; }
    }

    /// <summary>
    /// Data of the sign-in reply: Token becomes the bearer header, and DongleInfo supplies the
    /// inputs for the dongle retry.
    /// </summary>
    public class SystemUserLoginResult
    {
        public ulong Id { get; set; }
        public string Account { get; set; }
        public DongleInfoDto DongleInfo { get; set; }
        public string Token { get; set; }
    }
    /// <summary>
    /// 加密狗信息 设置后返回给客户端，用户加密认证
    /// </summary>
    public class DongleInfoDto
    {
        public DongleType EncryptionType { get; set; }
        public string ChromeDownLoad { get; set; }
        public string IEDownLoad { get; set; }
        /// <summary>
        /// Passed with Token to Dongle.EncryptionData when the server asks for a dongle check.
        /// </summary>
        public string UserDonglePWD { get; set; }
        public string Token { get; set; }
    }
}
