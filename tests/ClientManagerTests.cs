using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Core.ClientService.Client;
using Core.ClientService.DataContract;
using Core.ClientService.Model;
using Core.Model;
using Core.Model.PdfConvert;
using NetRpc;
using NetRpc.Contract;
using NetRpc.Grpc;
using Server;
using Xunit;
using File = System.IO.File;

namespace Tests
{
    /// <summary>
    /// xUnit builds one StandInFixture for every test class marked with the "ClientManager"
    /// collection and never runs tests of one collection in parallel, which the static
    /// ClientManager needs.
    /// </summary>
    [CollectionDefinition("ClientManager")]
    public class ClientManagerCollection : ICollectionFixture<StandInFixture>
    {
    }

    // ClientManager is static: its tests run one after another in this collection.
    [Collection("ClientManager")]
    public class ClientManagerTests : IDisposable
    {
        private readonly StandInFixture _standIn;
        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID gives every test a separate
        /// directory under the temp path.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cm-" + Guid.NewGuid().ToString("N"));

        public ClientManagerTests(StandInFixture standIn)
        {
            _standIn = standIn;
            Directory.CreateDirectory(_dir);
        }

        /// <summary>
        /// Dispose is synchronous, so the close is awaited with Wait; it comes before the delete
        /// because ClientManager was handed this directory in Init.
        /// </summary>
        public void Dispose()
        {
            ClientManager.CloseAsync().Wait();
            Directory.Delete(_dir, true);
        }

        private async Task SignInAsync(string user = "alice", int? port = null)
        {
            ClientManager.Init("127.0.0.1", "127.0.0.1", port ?? _standIn.Port, _dir);
            await ClientManager.ConnectAsync();
            await ClientManager.LoginAsync(user, user + "-pwd", default);
        }

        private string Write(string name, byte[] data)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        private string Write(string name, string text) => Write(name, Encoding.UTF8.GetBytes(text));

        // A .docx holding incompressible filler and the given number of page breaks.
        private string WriteDocx(string name, int fillerBytes, int pageBreaks = 0)
        {
            // The stream is copied out with ToArray only after the archive and writer are
            // disposed, because disposing the ZipArchive is what writes the zip's closing records.
            var zip = new MemoryStream();
            // leaveOpen true keeps the MemoryStream open when the archive is disposed.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("word/document.xml", CompressionLevel.NoCompression).Open()))
            {
                // Base64 gives 4 characters per 3 bytes, so fillerBytes * 3 / 4 random bytes make
                // about fillerBytes characters, e.g. 2500 gives 1875 bytes and 2500 characters;
                // random bytes plus NoCompression keep the entry that large inside the zip.
                writer.Write(Convert.ToBase64String(RandomNumberGenerator.GetBytes(fillerBytes * 3 / 4)));
                // The page breaks follow the filler; GetWordPageCountAsync_CountsThePages expects
                // one more page than there are breaks.
                writer.Write(string.Concat(Enumerable.Repeat("<w:br w:type=\"page\"/>", pageBreaks)));
            }

            return Write(name, zip.ToArray());
        }

        [Fact]
        public async Task ConnectAsync_ConnectsAndRaisesConnected()
        {
            var connected = 0;
            // Counts raises of the static Connected event; the handler is detached in finally so
            // later tests don't add to it.
            EventHandler onConnected = (s, e) => connected++;
            ClientManager.Connected += onConnected;
            try
            {
                ClientManager.Init("127.0.0.1", "127.0.0.1", _standIn.Port, _dir);
                // ConnectAsync returns the address it reached, and Connected must fire exactly
                // once for one connect.
                Assert.Equal("127.0.0.1", await ClientManager.ConnectAsync());
                Assert.Equal(1, connected);
            }
            finally
            {
                ClientManager.Connected -= onConnected;
            }
        }

        [Fact]
        public async Task ConnectAsync_FallsBackToTheNextAddress()
        {
            ClientManager.Init("127.0.0.2", new List<string> { "127.0.0.2", "127.0.0.1" }, _standIn.Port, _dir);
            Assert.Equal("127.0.0.1", await ClientManager.ConnectAsync());
        }

        [Fact]
        public async Task LoginAsync_SignsInAndGivesTheSecurityLevel()
        {
            ClientManager.Init("127.0.0.1", "127.0.0.1", _standIn.Port, _dir);
            await ClientManager.ConnectAsync();
            // The domain and "zh" arguments are the optional ones; alice's secret level is
            // expected to be 2, the same value GetThirdUserInfo reports for her below.
            var result = await ClientManager.LoginAsync("alice", "alice-pwd", default, DomainType.工程, "zh");
            Assert.NotEqual(Guid.Empty, result.SessionId);
            Assert.Equal((SecretLevel)2, await ClientManager.GetUserSecretAsync());
        }

        [Fact]
        public async Task LoginAsync_Refuses_AWrongPassword_ADongleUserAndALicenseUser()
        {
            ClientManager.Init("127.0.0.1", "127.0.0.1", _standIn.Port, _dir);
            await ClientManager.ConnectAsync();
            // A wrong password and an unknown name come back as distinct faults.
            await Assert.ThrowsAsync<FaultException<UserNameOrPasswordIsWrongException>>(() => ClientManager.LoginAsync("alice", "wrong", default));
            await Assert.ThrowsAsync<FaultException<UserNameDoNotExistException>>(() => ClientManager.LoginAsync("nobody", "x", default));
            // The dongle refusal is expected as a plain DongleIsNotFoundException, not wrapped in
            // FaultException like the other refusals.
            await Assert.ThrowsAsync<DongleIsNotFoundException>(() => ClientManager.LoginAsync("dongle", "dongle-pwd", default));
            await Assert.ThrowsAsync<FaultException<MachineCodeOverLimitException>>(() => ClientManager.LoginAsync("license", "license-pwd", default));
            // After four refused logins a call that needs a session must fault with
            // UserNotLoginedException, so no failed attempt may leave the client signed in.
            await Assert.ThrowsAsync<FaultException<UserNotLoginedException>>(() => ClientManager.GetUserSecretAsync());
        }

        [Fact]
        public async Task LoginByFingerAsync_SignsInWithTheUsersFeature()
        {
            ClientManager.Init("127.0.0.1", "127.0.0.1", _standIn.Port, _dir);
            await ClientManager.ConnectAsync();
            Assert.True((await ClientManager.GetFingerConfig()).IsEnabled);
            Assert.Contains("\"SecretLevel\":2", await ClientManager.GetThirdUserInfo("alice"));
            // The feature string decides the finger login: "other" is refused as a wrong password,
            // "alice-finger" signs alice in.
            await Assert.ThrowsAsync<FaultException<UserNameOrPasswordIsWrongException>>(() => ClientManager.LoginByFingerAsync("alice", "other", default));
            await ClientManager.LoginByFingerAsync("alice", "alice-finger", default);
            Assert.Equal((SecretLevel)2, await ClientManager.GetUserSecretAsync());
        }

        [Fact]
        public async Task MergeTranslateFileAsync_MergesTheTranslatedPartsOfADocx()
        {
            await SignInAsync();
            var src = WriteDocx("report.docx", 2500);
            var tgtDir = Path.Combine(_dir, "out");
            var steps = new List<StepInfo<CS_MergeTranslateStep>>();
            var count = 0;
            // The first callback receives every step with its progress, the second receives the
            // number of split parts; with 2500 characters of filler the test expects 3 parts.
            var path = await ClientManager.MergeTranslateFileAsync(
                new TranslateParam { SrcFullPath = src, TgtDir = tgtDir, EngineType = "Google" },
                s =>
                {
                    steps.Add(s);
                    return Task.CompletedTask;
                },
                c =>
                {
                    count = c;
                    return Task.CompletedTask;
                });

            Assert.Equal(3, count);
            // The result's file name starts with the engine name and then the source's base name.
            Assert.StartsWith("Google_report", Path.GetFileName(path));
            // The merged file must equal the source byte for byte, so joining the parts back must
            // lose or reorder nothing.
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(path));
            var translated = steps.Where(s => s.Step == CS_MergeTranslateStep.TranslateFile).Select(s => s.Progress).ToList();
            // With three parts the first TranslateFile report is expected at about one third or
            // less (0 to 34), and the last within 99.9 to 100 to allow for rounding.
            Assert.InRange(translated.Min(), 0, 34);
            Assert.InRange(translated.Max(), 99.9, 100);
            Assert.Contains(steps, s => s.Step == CS_MergeTranslateStep.MergeFile);
            // Completed must be the final step, reported at exactly 100.
            Assert.Equal(CS_MergeTranslateStep.Completed, steps.Last().Step);
            Assert.Equal(100, steps.Last().Progress);
        }

        [Fact]
        public async Task MergeTranslateFileAsync_RetriesWhenTheTranslateLimitIsReached()
        {
            await SignInAsync();
            // 4096 characters of filler plus "last part" in a text file; the test expects five
            // translated parts through splitFileTranslated and an output holding only "last part".
            var text = new string('x', 4 * 1024) + "last part";
            var src = Write("long.txt", text);
            var parts = new List<string>();
            var path = await ClientManager.MergeTranslateFileAsync(
                new TranslateParam { SrcFullPath = src, TgtDir = _dir },
                splitFileTranslated: p =>
                {
                    parts.Add(p);
                    return Task.CompletedTask;
                });

            Assert.Equal(5, parts.Count);
            Assert.Equal("last part", File.ReadAllText(path));
        }

        [Fact]
        public async Task MergeTranslateFileAsync_RefusesAnUnknownEngine()
        {
            await SignInAsync();
            var src = Write("a.txt", "text");
            // An engine name the service doesn't know must surface as the
            // EngineTypeNotSupportTranslateException fault.
            await Assert.ThrowsAsync<FaultException<EngineTypeNotSupportTranslateException>>(() =>
                ClientManager.MergeTranslateFileAsync(new TranslateParam { SrcFullPath = src, TgtDir = _dir, EngineType = "Unknown" }));
        }

        [Fact]
        public async Task TranslateFileByFileLibId_GivesAZipOfTheLibrarysEntry()
        {
            await SignInAsync("bob");
            var src = Write("notes.txt", "notes of bob");
            // Translating as bob is what gives the library an entry; the test expects it to be
            // entry 1.
            await ClientManager.MergeTranslateFileAsync(new TranslateParam { SrcFullPath = src, TgtDir = _dir });

            // The entry comes back as a zip whose Tgt.txt entry holds the translated text, here
            // the source text unchanged.
            var zipPath = await ClientManager.TranslateFileByFileLibId(1, _dir, default, default, default);
            using (var zip = ZipFile.OpenRead(zipPath))
            using (var reader = new StreamReader(zip.GetEntry("Tgt.txt").Open()))
            {
                Assert.Equal("notes of bob", reader.ReadToEnd());
            }

            // Entry 99 doesn't exist, so the overload that takes a step callback must fault with
            // DocumentHandlingException.
            await Assert.ThrowsAsync<FaultException<DocumentHandlingException>>(() =>
                ClientManager.TranslateFileByFileLibId(99, _dir, default, default, default, s => Task.CompletedTask));
        }

        [Fact]
        public async Task CreateUrls_GiveLinksOnTheWebApp()
        {
            await SignInAsync();
            var web = _standIn.WebApp;
            // Each link starts with the signed-in user, then the endpoint's query keys in order; a
            // language is written as its name, here Chinese.
            Assert.Equal(web + "chat?user=alice&type=t&lang=Chinese", await ClientManager.CreateChatUrl("t", LanguageType.Chinese));
            Assert.Equal(web + "chat?user=alice&productType=0", await ClientManager.CreateThirdPartyChatUrlAsync(default));
            // The space in the file name must arrive percent-encoded as %20, and no lang key
            // appears since none was passed.
            Assert.Equal(web + "edit?user=alice&fileId=7&fileName=a%20b.docx", await ClientManager.CreateTranslatedEditUrlAsync(7, "a b.docx"));
            Assert.Equal(web + "edit?user=alice&productType=0&fileId=7&lang=Chinese", await ClientManager.CreateThirdPartyTranslatedEditUrlAsync(default, 7, LanguageType.Chinese));
            Assert.Equal(web + "align?user=alice", await ClientManager.CreateAlignUrlAsync());
            Assert.Equal(web + "library?user=alice", await ClientManager.CreateLibraryUrlAsync());
            Assert.Equal(web + "term?user=alice&lang=Chinese", await ClientManager.CreateTermUrlAsync(LanguageType.Chinese));
        }

        [Fact]
        public async Task DocumentTools_DownloadTheResultEachNames()
        {
            await SignInAsync();
            // The input starts like a PDF, and every tool is expected to write a file with these
            // exact bytes.
            var input = Encoding.UTF8.GetBytes("%PDF-1.4 a document");
            var src = Write("in.pdf", input);
            var tgt = Path.Combine(_dir, "tools");
            var completed = 0;
            Func<StepInfo<CS_PdfConvertStep>, Task> cb = s =>
            {
                // Counts Completed steps; nine tool calls are expected to report one each, hence 9
                // below.
                completed += s.Step == CS_PdfConvertStep.Completed ? 1 : 0;
                return Task.CompletedTask;
            };

            await ClientManager.PdfConvertAsync(src, tgt, LanguageType.Chinese, default, default, new PdfFixSettings(), 1, cb);
            await ClientManager.ToPdfAsync(src, tgt, cb);
            await ClientManager.PdfToImagePdfAsync(src, tgt, cb);
            await ClientManager.ExtractPdfPagesAsync(src, tgt, new List<int> { 1, 2 }, cb);
            await ClientManager.PdfRotateAsync(src, tgt, new List<PdfPageRotate> { new PdfPageRotate() }, cb);
            await ClientManager.SplitPdfAsync(src, tgt, new List<int> { 1, 2 }, cb);
            await ClientManager.SplitWordAsync(src, tgt, new List<int> { 3 }, cb);
            await ClientManager.EncryptPdfAsync(src, tgt, "open", "modify", cb);
            await ClientManager.DecryptPdfAsync(src, tgt, "open", "modify", cb);

            Assert.Equal(9, completed);
            // The names are sorted with the ordinal comparer so the order doesn't depend on
            // culture; '.' sorts before '_', which puts in.docx and in.pdf first.
            Assert.Equal(
                new[] { "in.docx", "in.pdf", "in_decrypted.pdf", "in_encrypted.pdf", "in_image.pdf", "in_pages_1-2.pdf", "in_rotate_1.pdf", "in_split_1-2.pdf", "in_split_3.pdf" },
                Directory.GetFiles(tgt).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // Every file in the folder must hold the input bytes unchanged.
            Assert.All(Directory.GetFiles(tgt), f => Assert.Equal(input, File.ReadAllBytes(f)));
        }

        [Fact]
        public async Task MergePdfAndMergeWord_JoinTheInputsInOrder()
        {
            await SignInAsync();
            var a = Write("a.pdf", "first ");
            var b = Write("b.pdf", "second");
            var tgt = Path.Combine(_dir, "merged");
            // Each merge names its output after the first input plus "_merged" and the target
            // format's extension, and joins the contents in list order.
            await ClientManager.MergePdfAsync(new List<string> { a, b }, tgt);
            await ClientManager.MergeWordAsync(new List<string> { b, a }, tgt);
            // This third merge makes a second a_merged.pdf, so it must come out as "a_merged
            // (1).pdf" and leave the first file alone.
            await ClientManager.MergePdfAsync(new List<string> { a, a }, tgt);

            Assert.Equal("first second", File.ReadAllText(Path.Combine(tgt, "a_merged.pdf")));
            Assert.Equal("secondfirst ", File.ReadAllText(Path.Combine(tgt, "b_merged.docx")));
            Assert.Equal("first first ", File.ReadAllText(Path.Combine(tgt, "a_merged (1).pdf")));
        }

        [Fact]
        public async Task GetWordPageCountAsync_CountsThePages()
        {
            await SignInAsync();
            var steps = new List<CS_PdfConvertStep>();
            // 100 characters of filler and 2 page breaks, so 3 pages are expected.
            var count = await ClientManager.GetWordPageCountAsync(WriteDocx("pages.docx", 100, 2), _dir, s =>
            {
                steps.Add(s.Step);
                return Task.CompletedTask;
            });

            Assert.Equal(3, count);
            // Counting pages reports only the upload and the completion, with no conversion steps
            // in between.
            Assert.Equal(new[] { CS_PdfConvertStep.UploadFile, CS_PdfConvertStep.Completed }, steps);
        }

        [Fact]
        public async Task CorpusAndMemoryImport_AnalyzeAndImport()
        {
            await SignInAsync();
            // Four lines with one of them blank; 3 entries are expected, so the empty line is not
            // counted.
            var corpus = Write("corpus.txt", "one\ntwo\n\nthree\n");
            // Only the two tab-separated lines are pairs; "no pair" has no tab and is not counted.
            var pairs = Write("pairs.txt", "one\t一\ntwo\t二\nno pair\n");

            Assert.Equal(3, (await ClientManager.CorpusAnalyzeAsync(corpus)).EntryCount);
            Assert.Equal(2, (await ClientManager.CorpusPairAnalyzeAsync(pairs)).PairCount);
            // An empty ImportCorpusPairs and a memory import into library 1 are expected to finish
            // without a fault.
            await ClientManager.AddCorpusPairsAsync(new ImportCorpusPairs());
            await ClientManager.ImportMemoryLibAsync(1, pairs);

            // Each fault the contract declares, but the cancellation the RPC carries itself, is
            // registered under a status and error code of its own.
            var defines = typeof(IClientService).GetCustomAttributes<FaultExceptionDefineAttribute>().ToList();
            // No two registrations may share a status code and error code pair, or a client could
            // not tell them apart.
            Assert.Equal(defines.Count, defines.Select(d => (d.StatusCode, d.ErrorCode)).Distinct().Count());
            // Each fault type a service method declares, cancellation excepted, must also be
            // registered on IClientService.
            Assert.All(typeof(IClientService).GetMethods().SelectMany(m => m.GetCustomAttributes<FaultExceptionAttribute>())
                .Where(f => f.DetailType != typeof(TaskCanceledException)), f => Assert.Contains(defines, d => d.DetailType == f.DetailType));
        }

        [Fact]
        public async Task DomainsAndLanguages_AreTheUsers()
        {
            await SignInAsync();
            // The full domain list for "zh" comes in this order, while the user's list below is a
            // different set.
            Assert.Equal(new[] { DomainType.规划, DomainType.石油, DomainType.工程, DomainType.海事, DomainType.法律 },
                (await ClientManager.GetDomainTypesListAsync("zh")).Select(d => (DomainType)d.EnumValue));
            Assert.Equal(new[] { DomainType.规划, DomainType.工程, DomainType.法律, DomainType.医药 },
                (await ClientManager.GetUserDomainTypesAsync()).Select(d => (DomainType)d.EnumValue));
            // 工程 is in alice's list, so setting it succeeds; 石油 appears only in the full list, so
            // setting it must fault with WrongDomainTypeException.
            await ClientManager.SetUserCurrentDomainTypeAsync((int)DomainType.工程);
            await Assert.ThrowsAsync<FaultException<WrongDomainTypeException>>(() =>
                ClientManager.SetUserCurrentDomainTypeAsync((int)DomainType.石油));
            Assert.Contains((await ClientManager.GetUserLanguageTypeListAsync()), l => l.LanguageType == LanguageType.Chinese);
        }

        [Fact]
        public async Task ShareTranslateTextsAsync_SendsTheTexts()
        {
            await SignInAsync();
            // Only checks that sharing finishes without a fault; null is passed as the last
            // argument.
            await ClientManager.ShareTranslateTextsAsync(Write("texts.txt", "to share"), "reader@example.org", LanguageType.Chinese, null);
        }

        [Fact]
        public async Task StatisticsWordAsync_CountsTheWords()
        {
            await SignInAsync();
            var progress = new List<double>();
            var result = await ClientManager.StatisticsWordAsync(new WordStatisticsInputDto(), Write("stats.txt", "hello world\n翻译"), p =>
            {
                progress.Add(p);
                return Task.CompletedTask;
            }, default);

            // Two English words and two Chinese characters, so the test expects 4.
            Assert.Equal(4, result.WordCount);
            Assert.Equal("stats.txt", result.FileName);
            // The last progress report must be exactly 100.
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public async Task SigningInElsewhere_RaisesAccountLoginedOnOtherPlace()
        {
            await SignInAsync();
            var raised = 0;
            EventHandler onRaised = (s, e) => raised++;
            ClientManager.AccountLoginedOnOtherPlace += onRaised;
            try
            {
                // A second proxy with its own gRPC connection to the same service, independent of
                // ClientManager's connection.
                using var other = NManager.CreateClientProxy<IClientService>(new GrpcClientOptions { Host = "127.0.0.1", Port = _standIn.Port }, 10000, 10000);
                // The "sid" header is given the session id that GetUserTypeAsync returns for alice
                // before this proxy logs in with it.
                other.AdditionHeader["sid"] = (await other.Proxy.GetUserTypeAsync("alice")).SessionId;
                await other.Proxy.LoginAsync(new LoginParam { UserName = "alice", Password = "alice-pwd" });

                // Once alice signs in on the other proxy, ClientManager's next call must fault
                // with UserLoginedOnOtherPlaceException and raise AccountLoginedOnOtherPlace
                // exactly once.
                await Assert.ThrowsAsync<FaultException<UserLoginedOnOtherPlaceException>>(() => ClientManager.GetUserSecretAsync());
                Assert.Equal(1, raised);
            }
            finally
            {
                ClientManager.AccountLoginedOnOtherPlace -= onRaised;
            }
        }

        [Fact]
        public async Task StoppingTheService_RaisesDisConnected()
        {
            var port = StandInFixture.FreePort();
            var standIn = StandIn.Start(port, StandInFixture.FreePort());
            var disconnected = new TaskCompletionSource();
            EventHandler onDisConnected = (s, e) => disconnected.TrySetResult();
            ClientManager.DisConnected += onDisConnected;
            try
            {
                await SignInAsync(port: port);
                standIn.Dispose();
                // WhenAny with a 30-second delay bounds the wait; Same passes only if DisConnected
                // fired before the delay ended.
                Assert.Same(disconnected.Task, await Task.WhenAny(disconnected.Task, Task.Delay(30000)));
            }
            finally
            {
                ClientManager.DisConnected -= onDisConnected;
            }
        }
    }
}
