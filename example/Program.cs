/*
 * Runs each library once from the command line. It logs in to the client service, translates one
 * file while printing each step's progress, and closes the connection. It then asks the web app
 * for a chat link and asks the NAS share service for a unique temp file. Every call is awaited
 * before the next one starts.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ChatUrlClient;
using Core.ClientService.Client;
using Lib.NasShare;
using Microsoft.Extensions.DependencyInjection;

namespace Example
{
    /// <summary>
    /// How a program starts each library: dotnet run --project example -- address port webPort user password file
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // The six arguments are positional. Fewer than six throw IndexOutOfRangeException, and
            // a port that is not a number throws FormatException. webPort stays a string because
            // it only goes into the URL.
            var (address, port, webPort, user, password, file) = (args[0], int.Parse(args[1]), args[2], args[3], args[4], args[5]);
            var tempFolder = Path.Combine(Path.GetTempPath(), "backend-example");

            ClientManager.Init(address, address, port, tempFolder);
            await ClientManager.ConnectAsync();
            await ClientManager.LoginAsync(user, password, default);
            var translated = await ClientManager.MergeTranslateFileAsync(
                new TranslateParam { SrcFullPath = Path.GetFullPath(file), TgtDir = tempFolder },
                step =>
                {
                    // Progress is printed without decimals, so 49.6 shows as 50%.
                    Console.WriteLine($"{step.Step}: {step.Progress:0}%");
                    return Task.CompletedTask;
                });
            Console.WriteLine("Translated file: " + translated);
            await ClientManager.CloseAsync();

            using (var webApp = new WebAppClient($"http://{address}:{webPort}/", user, password))
            {
                Console.WriteLine("Chat link: " + await webApp.CreateChatUrlAsync("chat"));
            }

            var services = new ServiceCollection();
            services.AddNasShare(options =>
            {
                options.Share = Path.Combine(tempFolder, "share");
                options.Temp = Path.Combine(tempFolder, "temp");
            });
            var share = services.BuildServiceProvider().GetRequiredService<IFileShareHelper>();
            Console.WriteLine("Temp file: " + share.CreateUniqueTempFile(".txt"));
        }
    }
}
