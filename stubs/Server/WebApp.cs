// The stand-in web app's api/App/ endpoints, which WebAppClient calls: sign-in with a bearer token,
// the links, and sign-out. A Dongle user's licence check always fails here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Core.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class WebApp
    {
        public class SignIn
        {
            public string Account { get; set; }
            public string Password { get; set; }
            public string DongleEncrypted { get; set; }
        }

        public static WebApplication Create(Settings settings, string webApp)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(webApp);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var tokens = new ConcurrentDictionary<string, string>();

            IResult Refused(string why)
            {
                Console.WriteLine("SignInAsync refused: " + why);
                return Results.Json(new { ErrorDictionary = new Dictionary<string, string>(), ErrorMessage = why }, statusCode: 401);
            }

            app.MapPost("api/App/SignInAsync", (SignIn model) =>
            {
                var user = settings.Users.FirstOrDefault(u => u.Name == model.Account);
                if (user == null || user.Password != model.Password)
                {
                    return Refused("Unknown user or wrong password.");
                }

                if (user.EncryptionType.HasFlag(UserEncryptionType.Dongle))
                {
                    if (!string.IsNullOrEmpty(model.DongleEncrypted))
                    {
                        return Refused("The dongle check failed.");
                    }

                    Console.WriteLine($"SignInAsync: {user.Name} must pass the dongle check");
                    return Results.Json(new
                    {
                        ErrorDictionary = new Dictionary<string, string> { ["CheckDongle"] = "10001" },
                        Data = new { Account = user.Name, DongleInfo = new { UserDonglePWD = user.DonglePassword, Token = Guid.NewGuid().ToString("N") } }
                    });
                }

                var token = Guid.NewGuid().ToString("N");
                tokens[token] = user.Name;
                Console.WriteLine($"SignInAsync: {user.Name} signed in");
                return Results.Json(new
                {
                    ErrorDictionary = new Dictionary<string, string>(),
                    Data = new { Id = (ulong)settings.Users.IndexOf(user) + 1, Account = user.Name, Token = token }
                });
            });

            string Token(HttpRequest request)
            {
                var header = request.Headers.Authorization.ToString();
                return header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
            }

            void MapLink(string action, string page, bool langByName, params string[] keys) => app.MapGet("api/App/" + action, (HttpRequest request) =>
            {
                var token = Token(request);
                if (token == null || !tokens.TryGetValue(token, out var account))
                {
                    return Results.Unauthorized();
                }

                var query = keys.Select(k => (k, (object)(k == "lang" ? Language(request.Query[k], langByName) : request.Query[k].ToString())));
                var link = StandIn.Link(webApp, page, query.Prepend(("user", account)).ToArray());
                Console.WriteLine($"{action}: {link}");
                return Results.Json(link);
            });

            MapLink("CreateChatUrlAsync", "chat", false, "type", "lang");
            MapLink("CreateThirdPartyChatUrlAsync", "chat", false, "productType", "lang");
            MapLink("CreateTranslatedEditUrlAsync", "edit", true, "fileId", "fileName", "lang");
            MapLink("CreateThirdPartyTranslatedEditUrlAsync", "edit", false, "productType", "fileId", "lang");
            MapLink("CreateAlignUrlAsync", "align", false, "lang");

            app.MapGet("api/App/SignOutAsync", (HttpRequest request) =>
            {
                var token = Token(request);
                if (token == null || !tokens.TryRemove(token, out var account))
                {
                    return Results.Unauthorized();
                }

                Console.WriteLine($"SignOutAsync: {account} signed out");
                return Results.Ok();
            });

            return app;
        }

        // The language, sent by its name or by its value as the endpoint takes it, written by its
        // name; anything else stays as it came.
        private static string Language(string lang, bool byName) =>
            byName ? lang : int.TryParse(lang, out var value) && Enum.IsDefined((LanguageType)value) ? ((LanguageType)value).ToString() : lang;
    }
}
