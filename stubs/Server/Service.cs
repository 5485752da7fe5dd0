// The stand-in service's calls: only the IClientService methods that ClientManager calls, by name,
// each printing one line for what it received.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Core.ClientService.DataContract;
using Core.ClientService.Model;
using Core.Model;
using NetRpc;
using NetRpc.Contract;

namespace Server
{
    public sealed class Service
    {
        private sealed class Session
        {
            public Guid Id { get; } = Guid.NewGuid();
            public User User { get; set; }
            public bool SignedIn { get; set; }
            public string Name { get; set; }
            public byte[] Upload { get; set; }
            public DomainType? DomainType { get; set; }
            public Queue<DateTime> Translations { get; } = new Queue<DateTime>();
            public ConcurrentDictionary<string, byte[]> Results { get; } = new ConcurrentDictionary<string, byte[]>();
        }

        private readonly Settings _settings;
        private readonly string _webApp;
        private readonly ConcurrentDictionary<Guid, Session> _sessions = new ConcurrentDictionary<Guid, Session>();
        private readonly ConcurrentDictionary<string, Guid> _signedIn = new ConcurrentDictionary<string, Guid>();
        private readonly ConcurrentDictionary<string, List<(string Name, byte[] Data)>> _fileLibs =
            new ConcurrentDictionary<string, List<(string Name, byte[] Data)>>();

        public Service(Settings settings, string webApp)
        {
            _settings = settings;
            _webApp = webApp;
        }

        /// <summary>
        /// A method marked [SecurityApiKey("sid")] needs the "sid" header of a signed-in session;
        /// HeartbeatAsync answers any caller whose sid is absent or known.
        /// </summary>
        public void Check(string method)
        {
            var key = typeof(IClientService).GetMethod(method)?.GetCustomAttribute<SecurityApiKeyAttribute>()?.Key;
            if (key != "sid")
            {
                return;
            }

            ServiceHost.Headers.TryGetValue("sid", out var sid);
            var session = Find(sid);
            if (method == nameof(IClientService.HeartbeatAsync))
            {
                if (sid != null && session == null)
                {
                    throw new SessionDoNotExistException();
                }

                return;
            }

            if (sid == null)
            {
                throw new UserNotLoginedException();
            }

            if (session == null)
            {
                throw new SessionDoNotExistException();
            }

            if (!session.SignedIn)
            {
                throw new UserNotLoginedException();
            }

            if (_signedIn[session.User.Name] != session.Id)
            {
                throw new UserLoginedOnOtherPlaceException();
            }
        }

        private Session Find(string sid) =>
            Guid.TryParse(sid, out var id) && _sessions.TryGetValue(id, out var session) ? session : null;

        private Session Current => Find(ServiceHost.Headers.GetValueOrDefault("sid"));

        private User FindUser(string name) =>
            _settings.Users.FirstOrDefault(u => u.Name == name) ?? throw new UserNameDoNotExistException();

        private static void Print(string line) => Console.WriteLine(line);

        #region Sessions

        public Task HeartbeatAsync()
        {
            Print($"HeartbeatAsync: sid {ServiceHost.Headers.GetValueOrDefault("sid") ?? "none"}");
            return Task.CompletedTask;
        }

        public Task<UserTypeResult> GetUserTypeAsync(string userName)
        {
            var user = FindUser(userName);
            var session = new Session { User = user };
            _sessions[session.Id] = session;
            Print($"GetUserTypeAsync: {userName}, session {session.Id}");
            var dongle = user.EncryptionType.HasFlag(UserEncryptionType.Dongle);
            return Task.FromResult(new UserTypeResult
            {
                SessionId = session.Id,
                Type = user.EncryptionType,
                DongleUserPassword = dongle ? user.DonglePassword : null,
                DongleToken = dongle ? Guid.NewGuid().ToString("N") : null
            });
        }

        public Task<ClientLoginResult> LoginAsync(LoginParam param)
        {
            Print($"LoginAsync: {param.UserName}, app {param.App}, domain {param.DomainType}, machine {param.MachineCode?.ComputerName}");
            var user = FindUser(param.UserName);
            if (user.Password != param.Password)
            {
                throw new UserNameOrPasswordIsWrongException();
            }

            return Task.FromResult(SignIn(user, param, Current));
        }

        public Task<ClientLoginResult> LoginByFingerAsync(LoginParam param)
        {
            Print($"LoginByFingerAsync: {param.UserName}");
            var user = FindUser(param.UserName);
            if (user.FingerFeature == null || user.FingerFeature != param.FingerFeature)
            {
                throw new UserNameOrPasswordIsWrongException();
            }

            return Task.FromResult(SignIn(user, param, null));
        }

        // The licence check of a Dongle or License user: this stand-in always refuses it.
        private ClientLoginResult SignIn(User user, LoginParam param, Session session)
        {
            var type = user.EncryptionType;
            if (type.HasFlag(UserEncryptionType.Dongle) && type.HasFlag(UserEncryptionType.License))
            {
                throw new DongleValidateAndMachineCodeOverLimitException();
            }

            if (type.HasFlag(UserEncryptionType.Dongle) && param.DongleEncrypted == null)
            {
                throw new DongleValidateException();
            }

            if (type.HasFlag(UserEncryptionType.Dongle) || type.HasFlag(UserEncryptionType.License))
            {
                throw new MachineCodeOverLimitException();
            }

            if (session == null || session.User != user)
            {
                session = new Session { User = user };
                _sessions[session.Id] = session;
            }

            session.SignedIn = true;
            _signedIn[user.Name] = session.Id;
            return new ClientLoginResult { SessionId = session.Id };
        }

        public Task<FingerConfig> GetFingerConfig()
        {
            Print("GetFingerConfig");
            return Task.FromResult(new FingerConfig { IsEnabled = _settings.FingerEnabled });
        }

        public Task<string> GetThirdUserInfo(string userName)
        {
            Print($"GetThirdUserInfo: {userName}");
            var user = FindUser(userName);
            return Task.FromResult(JsonSerializer.Serialize(new { user.Name, user.SecretLevel, user.DomainTypes }));
        }

        public Task<SecretLevel> GetUserSecretAsync()
        {
            Print("GetUserSecretAsync");
            return Task.FromResult((SecretLevel)Current.User.SecretLevel);
        }

        #endregion

        #region Translation

        public async Task<PreTranslateFileResult> PreTranslateFileAsync(PreTranslateFileParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token)
        {
            var session = Current;
            var data = ReadAll(stream);
            session.Upload = data;
            session.Name = param.FileName + Kind(data);
            _fileLibs.GetOrAdd(session.User.Name, _ => new List<(string, byte[])>()).Add((session.Name, data));
            var count = Math.Max(1, (data.Length + _settings.PartSize - 1) / _settings.PartSize);
            Print($"PreTranslateFileAsync: {session.Name}, {data.Length} bytes, {count} parts");
            for (var i = 1; i <= count; i++)
            {
                await Call(cb, new StepInfo { Progress = i * 100d / count, Message = session.Name });
            }

            return new PreTranslateFileResult { Count = count };
        }

        public async Task<FileResult> TranslateFileAsync(TranslateFileParam param, Func<StepInfo, Task> cb, CancellationToken token)
        {
            Print($"TranslateFileAsync: part {param.Index}, engine {param.EngineType ?? "default"}");
            var session = Current;
            CheckEngine(param.EngineType);
            lock (session.Translations)
            {
                var now = DateTime.UtcNow;
                while (session.Translations.Count > 0 && now - session.Translations.Peek() > TimeSpan.FromSeconds(1))
                {
                    session.Translations.Dequeue();
                }

                if (session.Translations.Count >= _settings.TranslatesPerSecond)
                {
                    throw new TranslateReachLimitException();
                }

                session.Translations.Enqueue(now);
            }

            var part = session.Upload?.Skip(param.Index * _settings.PartSize).Take(_settings.PartSize).ToArray();
            if (part == null || param.Index < 0 || part.Length == 0 && param.Index > 0)
            {
                throw new DocumentHandlingException();
            }

            await Call(cb, new StepInfo { Progress = 100, Message = session.Name });
            return new FileResult { Name = session.Name, Data = new MemoryStream(part) };
        }

        public async Task<FileResult> MergeFileAsync(MergeFileParam param, Func<StepInfo, Task> cb, CancellationToken token)
        {
            var session = Current;
            Print($"MergeFileAsync: {session.Name}, engine {param.EngineType ?? "default"}");
            CheckEngine(param.EngineType);
            await Call(cb, new StepInfo { Progress = 100, Message = session.Name });
            return new FileResult { Name = session.Name, Data = new MemoryStream(session.Upload) };
        }

        public async Task<FileResult> TranslateFileByFileLibIdAsync(ExportFileParam param, Func<StepInfo, Task> cb, CancellationToken token)
        {
            Print($"TranslateFileByFileLibIdAsync: file {param.FileLibId}, ui {param.CurrUiLanguage}");
            var files = _fileLibs.GetValueOrDefault(Current.User.Name);
            if (files == null || param.FileLibId < 1 || param.FileLibId > (ulong)files.Count)
            {
                throw new DocumentHandlingException();
            }

            var (name, data) = files[(int)param.FileLibId - 1];
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var entry = archive.CreateEntry("Tgt" + Path.GetExtension(name)).Open())
            {
                entry.Write(data);
            }

            await Call(cb, new StepInfo { Progress = 100, Message = name });
            zip.Position = 0;
            return new FileResult { Name = Path.GetFileNameWithoutExtension(name) + ".zip", Data = zip };
        }

        private void CheckEngine(string engineType)
        {
            if (engineType != null && !_settings.Engines.Contains(engineType))
            {
                throw new EngineTypeNotSupportTranslateException();
            }
        }

        // The document kind as recognised from the content.
        private static string Kind(byte[] data)
        {
            if (Encoding.ASCII.GetString(data.Take(4).ToArray()) == "%PDF")
            {
                return ".pdf";
            }

            var entries = ZipEntries(data);
            return entries.Any(e => e.StartsWith("word/")) ? ".docx" : entries.Any(e => e.StartsWith("ppt/")) ? ".pptx" : ".txt";
        }

        private static List<string> ZipEntries(byte[] data)
        {
            try
            {
                using var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
                return archive.Entries.Select(e => e.FullName).ToList();
            }
            catch (InvalidDataException)
            {
                return new List<string>();
            }
        }

        #endregion

        #region Document tools

        // Keeps the result under its name, calls back once with a StepInfo naming it, and hands it
        // over through GetFileResult.
        private async Task<FileResult> Tool(string method, string name, byte[] data, Func<StepInfo, Task> cb)
        {
            Print($"{method}: {name}, {data.Length} bytes");
            Current.Results[name] = data;
            await Call(cb, new StepInfo { Progress = 100, Message = name });
            return new FileResult { Name = name, Data = new MemoryStream(data) };
        }

        private static string Renamed(string inputFileName, string suffix, string ext = null) =>
            Path.GetFileNameWithoutExtension(inputFileName) + suffix + (ext ?? Path.GetExtension(inputFileName));

        public Task<FileResult> GetFileResult(StepInfo step)
        {
            Print($"GetFileResult: {step.Message}");
            if (step.Message == null || !Current.Results.TryGetValue(step.Message, out var data))
            {
                throw new DocumentHandlingException();
            }

            return Task.FromResult(new FileResult { Name = step.Message, Data = new MemoryStream(data) });
        }

        public Task<FileResult> PdfConvertAsync(PdfConvertParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(PdfConvertAsync), Renamed(param.InputFileName, "", ".docx"), ReadAll(stream), cb);

        public Task<FileResult> ToPdfAsync(ToPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(ToPdfAsync), Renamed(param.InputFileName, "", ".pdf"), ReadAll(stream), cb);

        public Task<FileResult> PdfToImagePdfAsync(ToPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(PdfToImagePdfAsync), Renamed(param.InputFileName, "_image", ".pdf"), ReadAll(stream), cb);

        public Task<FileResult> ExtractPdfPagesAsync(ExtractPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(ExtractPdfPagesAsync), Renamed(param.InputFileName, "_pages_" + string.Join("-", param.PageNumList)), ReadAll(stream), cb);

        public Task<FileResult> PdfRotateAsync(PdfRotateParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(PdfRotateAsync), Renamed(param.InputFileName, "_rotate_" + param.RotateList.Count), ReadAll(stream), cb);

        public Task<FileResult> SplitPdfAsync(SplitPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(SplitPdfAsync), Renamed(param.InputFileName, "_split_" + string.Join("-", param.PageNumList)), ReadAll(stream), cb);

        public Task<FileResult> SplitWordAsync(SplitWordParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(SplitWordAsync), Renamed(param.InputFileName, "_split_" + string.Join("-", param.PageNumList)), ReadAll(stream), cb);

        public Task<FileResult> EncryptPdfAsync(EncryptPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(EncryptPdfAsync), Renamed(param.InputFileName, "_encrypted"), ReadAll(stream), cb);

        public Task<FileResult> DecryptPdfAsync(DecryptPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(DecryptPdfAsync), Renamed(param.InputFileName, "_decrypted"), ReadAll(stream), cb);

        public Task<FileResult> MergePdfAsync(MergePdfParam param, List<Stream> streams, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(MergePdfAsync), Renamed(param.InputFileNameList[0], "_merged", ".pdf"), streams.SelectMany(ReadAll).ToArray(), cb);

        public Task<FileResult> MergeWordAsync(MergeWordParam param, List<Stream> streams, Func<StepInfo, Task> cb, CancellationToken token) =>
            Tool(nameof(MergeWordAsync), Renamed(param.InputFileNameList[0], "_merged", ".docx"), streams.SelectMany(ReadAll).ToArray(), cb);

        // The pages are the page breaks found in the document, plus one.
        public async Task<int> GetWordPageCountAsync(WordPageParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token)
        {
            var data = ReadAll(stream);
            string text;
            try
            {
                using var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
                using var reader = new StreamReader(archive.GetEntry("word/document.xml").Open());
                text = reader.ReadToEnd();
            }
            catch (Exception e) when (e is InvalidDataException || e is NullReferenceException)
            {
                throw new FileTypeIsNotSupportedException();
            }

            var count = Regex.Matches(text, "w:type=\"page\"").Count + 1;
            Print($"GetWordPageCountAsync: {param.InputFileName}, {count} pages");
            await Call(cb, new StepInfo { Progress = 100, Message = param.InputFileName });
            return count;
        }

        #endregion

        #region Domains and languages

        public Task<IList<DomainTypeItem>> GetDomainTypesListAsync(string lang)
        {
            Print($"GetDomainTypesListAsync: lang {lang}");
            return Task.FromResult<IList<DomainTypeItem>>(Enum.GetValues<DomainType>().Select(Item).ToList());
        }

        public Task<IList<DomainTypeItem>> GetUserDomainTypesAsync()
        {
            Print("GetUserDomainTypesAsync");
            return Task.FromResult<IList<DomainTypeItem>>(Current.User.DomainTypes.Select(Item).ToList());
        }

        private static DomainTypeItem Item(DomainType type) => new DomainTypeItem { EnumValue = (int)type };

        public Task SetUserCurrentDomainTypeAsync(DomainType domainType)
        {
            Print($"SetUserCurrentDomainTypeAsync: {domainType}");
            var session = Current;
            if (!session.User.DomainTypes.Contains(domainType))
            {
                throw new WrongDomainTypeException();
            }

            session.DomainType = domainType;
            return Task.CompletedTask;
        }

        public Task<List<LanguageTypeInfo>> GetUserLanguageTypeList(string lang)
        {
            Print($"GetUserLanguageTypeList: lang {lang}");
            return Task.FromResult(Enum.GetValues<LanguageType>().Select(l => new LanguageTypeInfo { LanguageType = l }).ToList());
        }

        #endregion

        #region Corpus, memory, sharing and statistics

        public Task<CorpusResult> CorpusAnalyzeAsync(Stream stream)
        {
            var count = Lines(stream).Count;
            Print($"CorpusAnalyzeAsync: {count} entries");
            return Task.FromResult(new CorpusResult { EntryCount = count });
        }

        public Task<CorpusPairResult> CorpusPairAnalyzeAsync(Stream stream)
        {
            var count = Lines(stream).Count(l => l.Split('\t') is var p && p.Length == 2 && p.All(s => s.Trim() != ""));
            Print($"CorpusPairAnalyzeAsync: {count} pairs");
            return Task.FromResult(new CorpusPairResult { PairCount = count });
        }

        public Task ImportMemoryLibAsync(ImportMemoryLibParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token)
        {
            Print($"ImportMemoryLibAsync: library {param.MemoryLibId}, {param.InputFileName}, {Lines(stream).Count} entries");
            return Task.CompletedTask;
        }

        public Task AddCorpusPairsAsync(ImportCorpusPairs param)
        {
            Print("AddCorpusPairsAsync");
            return Task.CompletedTask;
        }

        public Task ShareTranslateTextsAsync(Stream stream, string email, string fileName, LanguageType? srcLang, LanguageType? tgtLang)
        {
            Print($"ShareTranslateTextsAsync: {fileName}, {ReadAll(stream).Length} bytes to {email}, {srcLang} to {tgtLang}");
            return Task.CompletedTask;
        }

        // Each CJK character is a word, as is each run of other non-space characters.
        public async Task<WordStatisticsOutputDto> StatisticsWordAsync(WordStatisticsInputDto input, Stream stream, Func<double, Task> progress, CancellationToken cancellation)
        {
            var lines = Lines(stream);
            var count = 0;
            for (var i = 0; i < lines.Count; i++)
            {
                count += Regex.Matches(lines[i], @"[\u4e00-\u9fff]|[^\s\u4e00-\u9fff]+").Count;
                await Call(progress, (i + 1) * 100d / lines.Count);
            }

            Print($"StatisticsWordAsync: {input.FileName}, {count} words");
            return new WordStatisticsOutputDto { FileName = input.FileName, WordCount = count };
        }

        #endregion

        #region Links on the web app

        public Task<string> CreateChatUrlAsync(ChatUrlParam param) =>
            Link("chat", param.UserName, ("type", param.Type), ("lang", param.LanguageType));

        public Task<string> CreateThirdPartyChatUrlAsync(ThirdPartyChatUrlParam param) =>
            Link("chat", param.UserName, ("productType", param.ProductType), ("lang", param.LanguageType));

        public Task<string> CreateTranslatedEditUrlAsync(TranslatedEditUrlParam param) =>
            Link("edit", param.UserName, ("fileId", param.FileId), ("fileName", param.FileName), ("lang", param.LanguageType));

        public Task<string> CreateThirdPartyTranslatedEditUrlAsync(TranslatedEditUrlParam param) =>
            Link("edit", param.UserName, ("productType", param.ProductType), ("fileId", param.FileId), ("lang", param.LanguageType));

        public Task<string> CreateAlignUrlAsync(AlignUrlParam param) => Link("align", param.UserName, ("lang", param.LanguageType));

        public Task<string> CreateLibraryUrlAsync(LibraryUrlParam param) => Link("library", param.UserName, ("lang", param.LanguageType));

        public Task<string> CreateTermUrlAsync(TermUrlParam param) => Link("term", param.UserName, ("lang", param.LanguageType));

        private Task<string> Link(string page, string userName, params (string, object)[] query)
        {
            var link = StandIn.Link(_webApp, page, query.Prepend(("user", userName)).ToArray());
            Print($"Create link: {link}");
            return Task.FromResult(link);
        }

        #endregion

        private static async Task Call<T>(Func<T, Task> cb, T value)
        {
            if (cb != null)
            {
                await cb(value);
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream?.CopyTo(buffer);
            return buffer.ToArray();
        }

        private static List<string> Lines(Stream stream) =>
            Encoding.UTF8.GetString(ReadAll(stream)).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim() != "").ToList();
    }
}
