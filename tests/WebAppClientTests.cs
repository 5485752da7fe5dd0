/*
 * Tests WebAppClient against the StandIn web app. The client signs in from its constructor, builds
 * links for the signed-in account and signs out on Dispose. The constructor reports failed
 * sign-ins as exceptions, and one running server is shared by every test in the class.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Authentication;
using System.Threading.Tasks;
using ChatUrlClient;
using Core.ClientService.Client;
using Core.Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// IClassFixture creates one StandInFixture for the whole class and disposes it after the last
    /// test.
    /// </summary>
    public class WebAppClientTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture _standIn;

        public WebAppClientTests(StandInFixture standIn) => _standIn = standIn;

        [Fact]
        public async Task SignIn_ThenEachLinkIsBuiltForTheAccount()
        {
            using var client = new WebAppClient(_standIn.WebApp, "alice", "alice-pwd");
            var web = _standIn.WebApp;
            // Example: product type default appears as 0, and the language is sent by name, so
            // LanguageType.Chinese gives lang=Chinese.
            Assert.Equal(web + "chat?user=alice&type=t&lang=Chinese", await client.CreateChatUrlAsync("t", LanguageType.Chinese));
            Assert.Equal(web + "chat?user=alice&productType=0&lang=Chinese", await client.CreateThirdPartyChatUrlAsync(default, LanguageType.Chinese));
            Assert.Equal(web + "edit?user=alice&productType=0&fileId=7", await client.CreateThirdPartyTranslatedEditUrlAsync(default, 7));
            Assert.Equal(web + "align?user=alice&lang=Chinese", await client.CreateAlignUrlAsync(LanguageType.Chinese));
        }

        [Fact]
        public async Task CreateTranslatedEditUrlAsync_SendsTheLanguageByName()
        {
            using var client = new WebAppClient(_standIn.WebApp, "alice", "alice-pwd");
            // The space in "a b.docx" is escaped as %20 in the query.
            Assert.Equal(_standIn.WebApp + "edit?user=alice&fileId=7&fileName=a%20b.docx&lang=Chinese",
                await client.CreateTranslatedEditUrlAsync(7, "a b.docx", LanguageType.Chinese));
        }

        [Fact]
        public async Task Dispose_SignsOut()
        {
            var client = new WebAppClient(_standIn.WebApp, "alice", "alice-pwd");
            // Reflection reads the private httpClient field so a second client can reuse its
            // Authorization header.
            var http = (HttpClient)typeof(WebAppClient).GetField("httpClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            using var sameToken = new HttpClient { BaseAddress = new Uri(_standIn.WebApp) };
            sameToken.DefaultRequestHeaders.Add("Authorization", http.DefaultRequestHeaders.GetValues("Authorization"));
            Assert.Equal(HttpStatusCode.OK, (await sameToken.GetAsync("api/App/CreateAlignUrlAsync?")).StatusCode);

            client.Dispose();
            // After Dispose the same token is refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await sameToken.GetAsync("api/App/CreateAlignUrlAsync?")).StatusCode);
        }

        [Fact]
        public void SignIn_Refuses_AWrongPassword_AServerThatDoesNotAnswer_AndADongleUser()
        {
            Assert.Throws<AuthenticationException>(() => new WebAppClient(_standIn.WebApp, "alice", "wrong"));
            // Nothing listens on a freshly freed port, and that is still expected to surface as
            // AuthenticationException.
            Assert.Throws<AuthenticationException>(() => new WebAppClient($"http://127.0.0.1:{StandInFixture.FreePort()}/", "alice", "alice-pwd"));
            Assert.Throws<DongleIsNotFoundException>(() => new WebAppClient(_standIn.WebApp, "dongle", "dongle-pwd"));
        }
    }
}
