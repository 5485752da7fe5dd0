/*
 * Wraps a gRPC client proxy for the client service in one static class. Init stores the server
 * domain, fallback addresses, port and temp folder. ConnectAsync builds a proxy and probes hosts
 * by heartbeat, and the login methods store the session id header and login parameters that later
 * calls reuse. File operations upload a local file stream, take the server's step notifications,
 * fetch the result file and stream it to disk under a checked path while reporting progress. All
 * state is static and shared, so Init and ConnectAsync must run before any call through Proxy, and
 * the URL builders also need a prior login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Core.ClientService.DataContract;
using Core.ClientService.Model;
using Core.Model;
using Core.Model.PdfConvert;
using Jaeger;
using Lib.Base;
using Lib.Log;
using Lib.Transfer;
using NetRpc;
using NetRpc.Contract;
using NetRpc.Grpc;
using Polly;
using File = System.IO.File;

namespace Core.ClientService.Client
{
	public static class ClientManager
	{
		/// <summary>
		/// Host name tried first by ConnectAsync; set only by Init.
		/// </summary>
		private static string _domain;
		/// <summary>
		/// Fallback hosts tried in list order when the domain fails. The list overload of Init
		/// keeps the caller's list reference, so later changes to that list are seen here.
		/// </summary>
		private static List<string> _ips;
		private static int _port;
		private static string _tempFolder;
		/// <summary>
		/// Replaced on every ConnectAsync and on every fallback attempt inside it; null until the
		/// first connect, so Proxy and the trace-id scopes throw NullReferenceException before
		/// then.
		/// </summary>
		private static ClientProxy<IClientService> _clientProxy;
		/// <summary>
		/// Kept from the last login so the URL builders can resend user name, password and dongle
		/// data; null until LoginAsync or LoginByFingerAsync runs.
		/// </summary>
		private static LoginParam _loginParam;
		private static Guid _sid;
		private static readonly LogWrapper Log = new LogWrapper("ClientProxy");
		/// <summary>
		/// PEM certificate handed to the gRPC options of every proxy built by CreateClient.
		/// </summary>
		private const string PublicKey = @"-----BEGIN CERTIFICATE-----
MIIDJjCCAg4CAQEwDQYJKoZIhvcNAQELBQAwWDELMAkGA1UEBhMCQ04xCzAJBgNV
BAgMAlNDMQswCQYDVQQHDAJDRDENMAsGA1UECgwERVNPTjEMMAoGA1UECwwDQ1RD
MRIwEAYDVQQDDAlDVENSb290Q0EwIBcNMTkwNzEyMDkyODE2WhgPMjExOTA2MTgw
OTI4MTZaMFgxCzAJBgNVBAYTAkNOMQswCQYDVQQIDAJTQzELMAkGA1UEBwwCQ0Qx
DTALBgNVBAoMBEVTT04xDDAKBgNVBAsMA0NUQzESMBAGA1UEAwwJQ1RDUm9vdENB
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA1byMDzuxA6GQ4WZw4U32
DVO6mKZ6mlRTJu/EcJ1GLCUW2SFSjMXbikEyB4xWLDvDggJ0y0oOLnKC4LT+dNO7
hh6Kflo+1jMYdGq7zyaObnjyICP0uBFbPMyHXRCV8ZmlZj4zU1H9AK4L7Z553eQp
bUYI1JcYHZr9NCaO3niJm88el3zrDS79Rex4Rcb2MCIcIVPw9NTySGJVqdy6rDVP
EcjeiiZlZ+0tPSrMg62VKF7GYNzEv+5iNfcV4gXaTIEmVBZJaYC4yqh+NzgfeYu4
NHFYpQvodDS2pe1DwrboL/xV6bOeHEopTIXvOq2jQWEJcLXsJUJCBGBQ3jSPjZZh
+wIDAQABMA0GCSqGSIb3DQEBCwUAA4IBAQCFqJVxWvo7mUTcjvIrkQovuaxLarNI
MP+LT53gt+WTgN8upGgUZ2rWx1+NWdc6wGEPJHaSq+0adG7K1+sn4WGN2+CZqUH8
N0gL6EbdvK56VcR+GRSlXOVR7Eb0OlHeBWoS2VYKlYt/p3rL1jtVOad6M/GRowNG
La5wMW/NbzKP/pkD++A7o5GrQBWRdPTLEZL1zlZvCj453E8OhRWE2fuxlyGbllGK
r1B8/3hLigBISVsuAxwrViJr34biuoktZRJc7djz8w+EVdu8wbIG3UVYIKJtuc/6
KxKTxcYkDgjN9xjH9g6Fi/NYATkICYQ+d1+P9N28Os3MKo+vouYC/GvS
-----END CERTIFICATE-----";

		#region Properties

		public static event EventHandler Connected;
		public static event EventHandler DisConnected;
		public static event EventHandler AccountLoginedOnOtherPlace;

		/// <summary>
		/// Throws NullReferenceException if read before ConnectAsync has created _clientProxy.
		/// </summary>
		public static IClientService Proxy => _clientProxy.Proxy;

		#endregion

		#region Public

		/// <summary>
		/// 设置服务端Ip地址以及临时文件夹
		/// </summary>
		/// <param name="ip"></param>
		/// <param name="tempFolder">为空则用Environment.SpecialFolder.Personal</param>
		public static void Init(string domain, string ip, int port, string tempFolder)
		{
			// The single-ip overload passes a string to string.Join, which picks the params
			// object[] overload and logs the string as given.
			Log.Info("ClientManager Init start. domain:" + domain + ", ip:" + string.Join(",", ip) + ", " + tempFolder);
			_domain = domain;
			_ips = new List<string> { ip };
			_port = port;
			// Null or empty tempFolder falls back to the user's Personal folder; GetNewTempDir and
			// GetTgtDir build their paths under this folder.
			if (string.IsNullOrEmpty(tempFolder))
			{
				_tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
			else
			{
				_tempFolder = tempFolder;
			}
			Log.Info("ClientManager Init end");
		}

		public static void Init(string domain, List<string> ips, int port, string tempFolder)
		{
			Log.Info("ClientManager Init start. domain:" + domain + ", ip:" + string.Join(",", ips) + ", " + tempFolder);
			_domain = domain;
			_ips = ips;
			_port = port;
			if (string.IsNullOrEmpty(tempFolder))
			{
				_tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
			else
			{
				_tempFolder = tempFolder;
			}

			Log.Info("ClientManager Init end");
		}

		private static ClientProxy<IClientService> CreateClient(string host)
		{
			// Each proxy gets its own empty AdditionHeader, so the "sid" header set by a login is
			// lost when ConnectAsync builds a new proxy and must be set again by logging in. The
			// handlers wired here route heartbeat, connect, disconnect and exception events back
			// into this class.
			var proxy = NManager.CreateClientProxy<IClientService>(new GrpcClientOptions
			{
				Host = host,
				Port = _port,
				PublicKey = PublicKey,
				SslTargetName = "TELBEZORootCA"
			}, 1200000, 10000);
			proxy.AdditionHeader = new Dictionary<string, object>();
			proxy.HeartbeatAsync += ClientProxyHeartbeat;
			proxy.Connected += ClientProxyConnected;
			proxy.DisConnected += ClientDisConnected;
			proxy.ExceptionInvoked += ClientExceptionInvoked;
			return proxy;
		}

		/// <summary>
		/// Returns the host that answered: the domain if its heartbeat succeeds, otherwise the
		/// first ip in _ips that succeeds. If every host fails, the domain is still returned and
		/// _clientProxy is the proxy for the last ip tried.
		/// </summary>
		public static async Task<string> ConnectAsync()
		{
			var connectStr = _domain;
			Log.Info("Close before Connect, start.");
			// Disposes any earlier proxy before a new one replaces the field.
			await CloseAsync();

			Log.Info("Connect, start. domain:" + _domain);
			_clientProxy = CreateClient(_domain);
			try
			{
				await _clientProxy.InvokeHeartbeatAsync();
				Log.Info("Connect " + _domain + ", ok.");
			}
			catch (FaultException<SessionDoNotExistException>)
			{
				Log.Warn("SessionDoNotExistException, StopHeartBeat");
				_clientProxy.StopHeartBeat();
			}
			catch (Exception e)
			{
				Log.Info("Connect, failed.", e);

				// Each fallback disposes the proxy from the previous attempt first, so only one
				// proxy is live at a time.
				foreach (var ip in _ips)
				{
					Log.Info("Connect, start. ip:" + ip);
					await CloseAsync();

					_clientProxy = CreateClient(ip);
					var reTry = false;
					try
					{
						await _clientProxy.InvokeHeartbeatAsync();
						Log.Info("Connect " + ip + ", ok.");
					}
					catch (FaultException<SessionDoNotExistException>)
					{
						Log.Warn("SessionDoNotExistException, StopHeartBeat");
						_clientProxy.StopHeartBeat();
					}
					catch (Exception ee)
					{
						Log.Info("Connect ips, failed.", ee);
						reTry = true;
					}

					// Only a general exception sets reTry; a success or a missing-session fault
					// ends the loop and records this ip as the connected host.
					if (!reTry)
					{
						connectStr = ip;
						break;
					}
				}
			}
			finally
			{
				// Runs after the domain attempt and any fallback loop, so heartbeats start on
				// whichever proxy is current, even one whose probe failed.
				_clientProxy.StartHeartbeat(false);
			}

			Log.Info("Connect, end.");
			return connectStr;
		}

		public static async Task CloseAsync()
		{
			Log.Info("Close, start.");
			_clientProxy?.Dispose();
			Log.Info("Close, end.");
		}

		/// <summary>
		/// Takes two server calls: GetUserTypeAsync yields the session id and the user's encryption
		/// type, then LoginAsync sends a LoginParam built from them.
		/// </summary>
		public static async Task<ClientLoginResult> LoginAsync(string userName, string password, LoginApp app, DomainType? type = null, string twoLetterISOLanguageName = null)
		{
            var userTypeResult = await Proxy.GetUserTypeAsync(userName);
			// The sid header must be in place before the login call so that call carries the
			// session from GetUserTypeAsync.
			_clientProxy.AdditionHeader["sid"] = userTypeResult.SessionId;
			_sid = userTypeResult.SessionId;
			byte[] dongleEncrypted = null;
			MachineCode machineCode = null;
			// With both Dongle and License flags set, a dongle failure is swallowed and the login
			// goes on with hardware data alone. With only the Dongle flag, the same failure
			// propagates and the login is abandoned.
			if (userTypeResult.Type.HasFlag(UserEncryptionType.Dongle) &&
				userTypeResult.Type.HasFlag(UserEncryptionType.License))
			{
				try
				{
					dongleEncrypted = Dongle.EncryptionData(userTypeResult.DongleUserPassword, userTypeResult.DongleToken);
				}
				catch
				{
					//Ignore
				}
                var (code, mac, computerName) = HardwareHelper.GetHardwareInformation();
				machineCode = new MachineCode
				{
					Code = code,
					ComputerName = computerName,
					Mac = mac
				};
			}
			else if (userTypeResult.Type.HasFlag(UserEncryptionType.Dongle))
			{
				dongleEncrypted = Dongle.EncryptionData(userTypeResult.DongleUserPassword, userTypeResult.DongleToken);
			}
			else if (userTypeResult.Type.HasFlag(UserEncryptionType.License))
			{
                var (code, mac, computerName) = HardwareHelper.GetHardwareInformation();
				machineCode = new MachineCode
				{
					Code = code,
					ComputerName = computerName,
					Mac = mac
				};
			}
			// Stored in a static field so the URL builders below can reuse the credentials; each
			// login replaces it.
			_loginParam = new LoginParam()
			{
				App = app,
				DomainType = type,
				DongleEncrypted = dongleEncrypted,
				MachineCode = machineCode,
				Password = password,
				TwoLetterIsoLanguageName = twoLetterISOLanguageName,
				UserName = userName
			};
			return await Proxy.LoginAsync(_loginParam);
		}

		public static async Task<SecretLevel> GetUserSecretAsync()
		{
			return await Proxy.GetUserSecretAsync();
		}

		#region 合并翻译

		/// <summary>
		/// Runs on the thread pool. The server first splits the file into count pieces, then each
		/// piece is downloaded in index order with retry. Pieces are merged only for .docx or .pptx
		/// with more than one piece. Returns the last piece's path or the merged path; with a count
		/// of 0 the loop never runs and null is returned.
		/// </summary>
		public static async Task<string> MergeTranslateFileAsync(
			TranslateParam param,
			Func<StepInfo<CS_MergeTranslateStep>, Task> cb = null, //+ 回调
			Func<int, Task> splitCount = null,
			Func<string, Task> splitFileTranslated = null,
			CancellationToken token = default(CancellationToken))
		{
			return await Task.Run(async () =>
			{
				using (new UberTraceId(_clientProxy.AdditionContextHeader))
				{
					var count = await PreTranslateFileAsync(param, 
						step => cb.SetAsync(CS_MergeTranslateStep.PreTranslateFile, step),
						token);
					// The returned Task of splitCount and splitFileTranslated is not awaited, so
					// these callbacks may still be running while the next step starts.
					splitCount?.Invoke(count);
					var mStep = Prog.Get_CS_MergeTranslateStep(count);
					string tgtPath = null;
					for (var i = 0; i < count; i++)
					{
						tgtPath = await PolicyTranslateFileAsync(param.SrcFullPath, i, param.TgtDir,
							step => cb.SetAsync(mStep, i, step), token, param.EngineType);
						splitFileTranslated?.Invoke(tgtPath);
					}

					// Decided from the extension of the last downloaded piece, e.g. count 3 and
					// "a.docx" merges, while count 1 or "a.pdf" does not.
					if (NeedMergeFile(tgtPath, count))
					{
						tgtPath = await MergeFileAsync(param.TgtDir, 
							step => cb.SetAsync(CS_MergeTranslateStep.MergeFile, step), token, param.EngineType);
					}

					await cb.SetAsync(CS_MergeTranslateStep.Completed, 100);
					return tgtPath;
				}
			}, token);
		}

		/// <summary>
		/// 返回预拆分后的预拆分份数
		/// </summary>
		private static async Task<int> PreTranslateFileAsync(TranslateParam param, Func<StepInfo<CS_PreTranslateStep>, Task> cb = null, CancellationToken token = new CancellationToken())
		{
			// FileShare.ReadWrite lets the source be uploaded while another program holds it open
			// for writing.
			using (var stream = File.Open(param.SrcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				var result = await Proxy.PreTranslateFileAsync(new PreTranslateFileParam()
				{
					FileName = Path.GetFileNameWithoutExtension(param.SrcFullPath),
					Type = param.TranslateType,
					Strategies = param.Strategies,
					IsPassthroughTag = param.IsPassthroughTag,
					IsFilterTranslate = param.IsFilterTranslate,
					IsLockPdfParagraph = param.IsLockPdfParagraph,
					IsClearSourceTranslatedContentsColor = param.IsClearSourceTranslatedContentsColor,
					IsStretchFullWidthSpace = param.IsStretchFullWidthSpace,
					TranslatedStatusFilterConditions = param.TranslatedStatusFilterConditions,
				}, stream, 
					step => cb.SetAsync(CS_PreTranslateStep.UploadFile, step.Step, step.Progress, step.Message), token);
				// The piece count is what MergeTranslateFileAsync loops over; the server keeps the
				// pieces and serves them by index.
				return result.Count;
			}
		}

		private static async Task<string> TranslateFileAsync(int index, string tgtDir,
			Func<StepInfo<CS_TranslateStep>, Task> cb,
			CancellationToken token,
			string engineType = null)
		{
			var fileResult = await Proxy.TranslateFileAsync(new TranslateFileParam
			{
				Index = index,
				EngineType = engineType
			}, step => cb.SetAsync(CS_TranslateStep.DownloadFile,100, step), token);
			// The server's file name, after any engine prefix, is checked by CombineTgtPath so it
			// cannot leave tgtDir, then adjusted by GetNotExistFilePath before the download writes
			// to it.
			var tgtPath = CombineTgtPath(tgtDir, GetTgtFileName(fileResult.Name, engineType)).GetNotExistFilePath();
			using (var stream = fileResult.Data)
			{
				await DownloadAsync(stream, tgtPath, progress => cb.SetAsync(CS_TranslateStep.DownloadFile, progress), token);
			}

			return tgtPath;
		}

		/// <summary>
		/// Retries only on the TranslateReachLimitException fault, up to 10 retries one second
		/// apart, so at most 11 attempts. Any other exception propagates at once. The name argument
		/// is used only in log text.
		/// </summary>
		private static async Task<string> PolicyTranslateFileAsync(string name, int index, string tgtDir,
			Func<StepInfo<CS_TranslateStep>, Task> cb,
			CancellationToken token,
			string engineType = null)
		{
			var result = await Policy<string>
				.Handle<FaultException<TranslateReachLimitException>>()
				.WaitAndRetryAsync(10, retryAttempt =>
				{
					return TimeSpan.FromSeconds(1);
				}, (delegateResult, timeSpan, retryCount, context) =>
				{
					//可能是被别人超过了，或者翻译过多被限制了
					Log.Warn($"【翻译:{name}】第{retryCount}次重试！");
					// Logged when the tenth retry is scheduled; the last attempt still runs after
					// it.
					if (retryCount >= 10)
					{
						Log.Warn($"【翻译:{name}】执行了{retryCount}次，最终失败了！");
					}
				})
				.ExecuteAsync(() => TranslateFileAsync(index, tgtDir, cb,token, engineType));
			return result;
		}

		private static async Task<string> MergeFileAsync(
			string tgtDir,
			Func<StepInfo<CS_MergeFileStep>, Task> cb,
			CancellationToken token,
			string engineType = null)
		{
			// Asks the server to merge the pieces it already holds, then downloads the merged file
			// the same way a piece is downloaded.
			var fileResult = await Proxy.MergeFileAsync(new MergeFileParam
			{
				EngineType = engineType
			}, step => cb.SetAsync(CS_MergeFileStep.Merge,100, step), token);
			var tgtPath = CombineTgtPath(tgtDir, GetTgtFileName(fileResult.Name, engineType)).GetNotExistFilePath();
			using (var stream = fileResult.Data)
			{
				await DownloadAsync(stream, tgtPath,
					progress => cb.SetAsync(CS_MergeFileStep.DownloadFile,progress), token);
			}

			return tgtPath;
		}

		/// <summary>
		/// Guards against server-supplied names that escape tgtDir. Both paths are resolved to full
		/// form and the base gets a trailing separator, so "C:\out" with "..\x.docx" resolves to
		/// "C:\x.docx", which does not start with "C:\out\" and throws. "C:\outer\x" is also
		/// rejected because of that separator. An empty tgtDir means the current directory.
		/// </summary>
		private static string CombineTgtPath(string tgtDir, string fileName)
		{
			var combined = Path.Combine(tgtDir, fileName);
			var baseDir = Path.GetFullPath(tgtDir.Length == 0 ? "." : tgtDir)
				              .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!Path.GetFullPath(combined).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidDataException("File name is outside the target directory: " + fileName);
			}

			return combined;
		}

		/// <summary>
		/// With a non-null engineType, "report.docx" becomes the engine code + "_report.docx"; with
		/// null the name is returned unchanged. An empty engineType is not null, so it still gets a
		/// prefix.
		/// </summary>
		private static string GetTgtFileName(string tgtFileName, string engineType)
		{
			var targetName = tgtFileName;
			if (engineType != null)
			{
				targetName = engineType.ToEngineTypeCodeFromName() + "_" + Path.GetFileNameWithoutExtension(targetName) +
				             Path.GetExtension(targetName);
			}

			return targetName;
		}

		/// <summary>
		/// Any existing file at the target is deleted first. The stream is then copied to disk in
		/// 80 KiB (81920-byte) blocks. The stream's Length is read up front, so it must report one;
		/// Stream.Length throws NotSupportedException on streams that cannot seek.
		/// </summary>
		private static async Task DownloadAsync(Stream stream, string tgtFullPath, Func<double, Task> prog, CancellationToken token)
		{
			await Lib.Base.FileHelper.DeleteFileAsync(tgtFullPath, Log.Error, false);

			var transfer = new SimpleTransfer(
				new TransferPath(
					new SourcePath(new StreamPath(stream, stream.Length, 1024 * 80)),
					new TargetPath(new LocalDiskPath(tgtFullPath), true)));
			transfer.Progress += (sender, args) =>
			{
				Console.WriteLine($"{args.CurrSize}, {args.TotalSize}");
				// The byte counts become a percentage for the caller. Wait blocks the transfer's
				// progress event until the callback's task finishes.
				prog(OtherExtensions.GetProgressPercent(args.CurrSize, args.TotalSize)).Wait();
			};
			await transfer.TransferAsync(token);
		}

		/// <summary>
		/// Expects the archive to hold a file named "Tgt" plus the target extension. The zip is
		/// deleted after extraction, the target directory is created if needed, and the copy's last
		/// write time is set to now before its full path is returned.
		/// </summary>
		private static async Task<string> ExtractAsync(string tgtDir, string zipFullPath, string tempDir, string tgtFileName)
		{
			ZipFile.ExtractToDirectory(zipFullPath, tempDir);
			await Lib.Base.FileHelper.DeleteFileAsync(zipFullPath, null, true);
			var tempFullPath = Path.Combine(tempDir, "Tgt" + Path.GetExtension(tgtFileName));
			var tgtFullPath = Path.Combine(tgtDir, tgtFileName).GetNotExistFilePath();
			var tgtFullDir = Path.GetDirectoryName(tgtFullPath);
			if (!Directory.Exists(tgtFullDir))
			{
				Directory.CreateDirectory(tgtFullDir);
			}
			File.Copy(tempFullPath, tgtFullPath);
			return new FileInfo(tgtFullPath)
			{
				LastWriteTimeUtc = DateTimeOffset.Now.UtcDateTime
			}.FullName;
		}

		private static string GetNewTempDir()
		{
			// Returns a path under _tempFolder named by a timestamp string; the directory is not
			// created here.
			var timeStampString = OtherExtensions.GetTimeStampString();
			var tempDir = Path.Combine(_tempFolder, timeStampString);
			return tempDir;
		}

		private static string GetTgtDir(string fileName)
		{
			// The name comes from the file name without extension, adjusted by GetNotExistDirPath
			// and created before it is returned.
			var tgtDir = Path.Combine(_tempFolder, Path.GetFileNameWithoutExtension(fileName)).GetNotExistDirPath();
			Directory.CreateDirectory(tgtDir);
			return tgtDir;
		}

		#endregion

		#endregion


		#region Events

		/// <summary>
		/// The proxy events are forwarded as the static events of this class, raised with a null
		/// sender.
		/// </summary>
		private static void ClientDisConnected(object sender, EventArgs e)
		{
			Log.Info("DisConnected.");
			OnDisConnected();
		}

		private static void ClientProxyConnected(object sender, EventArgs e)
		{
			Log.Info("Connected.");
			OnConnected();
		}

		/// <summary>
		/// The proxy runs this on each heartbeat. A missing session stops further heartbeats, and
		/// the rethrow passes the fault on to the proxy.
		/// </summary>
		private static async Task ClientProxyHeartbeat(object sender, EventArgs e)
		{
			try
			{
				await _clientProxy.Proxy.HeartbeatAsync();
			}
			catch (FaultException<SessionDoNotExistException>)
			{
				Log.Warn("SessionDoNotExistException, StopHeartBeat");
				_clientProxy.StopHeartBeat();
				throw;
			}
		}

		private static void ClientExceptionInvoked(object sender, EventArgsT<Exception> e)
		{
			// Only the logged-in-elsewhere fault raises an event here; the handler raises nothing
			// for any other exception.
			if (e.Value is FaultException<UserLoginedOnOtherPlaceException>)
			{
				OnAccountLoginedOnOtherPlace();
			}
		}

		#endregion

		private static void OnConnected()
		{
			Connected?.Invoke(null, EventArgs.Empty);
		}

		private static void OnDisConnected()
		{
			DisConnected?.Invoke(null, EventArgs.Empty);
		}

		private static bool NeedMergeFile(string tgtPath, int count)
		{
			var extension = Path.GetExtension(tgtPath);
			// The comparison is case-sensitive, so ".DOCX" is never merged; a null path gives a
			// null extension and returns false.
			return (extension == ".docx" || extension == ".pptx") && count > 1;
		}

		internal static void OnAccountLoginedOnOtherPlace()
		{
			AccountLoginedOnOtherPlace?.Invoke(null, EventArgs.Empty);
		}

		#region Flow

		/// <summary>
		/// The URL builders resend the stored login credentials with each request, so they throw
		/// NullReferenceException if no login has run yet.
		/// </summary>
		public static async Task<string> CreateChatUrl(string type, LanguageType? lang = null)
		{
			var result = await Proxy.CreateChatUrlAsync(new ChatUrlParam()
			{
				DongleEncrypted = _loginParam.DongleEncrypted,
				UserName = _loginParam.UserName,
				Password = _loginParam.Password,
				Type = type,
				LanguageType = lang
			});
			return result;
		}

		public static async Task<string> CreateThirdPartyChatUrlAsync(ProductType productType,LanguageType? lang = null)
		{
			var result = await Proxy.CreateThirdPartyChatUrlAsync(new ThirdPartyChatUrlParam()
			{
				DongleEncrypted = _loginParam.DongleEncrypted,
				UserName = _loginParam.UserName,
				Password = _loginParam.Password,
				ProductType = productType,
				LanguageType = lang
			});
			return result;
		}

		public static async Task<string> CreateTranslatedEditUrlAsync(ulong fileId, string fileName, LanguageType? lang = null)
		{
			var result = await Proxy.CreateTranslatedEditUrlAsync(new TranslatedEditUrlParam
			{
				DongleEncrypted = _loginParam.DongleEncrypted,
				UserName = _loginParam.UserName,
				Password = _loginParam.Password,
				FileId = fileId,
				FileName = fileName,
				LanguageType = lang
			});
			return result;
		}

		public static async Task<string> CreateThirdPartyTranslatedEditUrlAsync(ProductType productType, ulong fileId, LanguageType? lang = null)
		{
			var result = await Proxy.CreateThirdPartyTranslatedEditUrlAsync(new TranslatedEditUrlParam
			{
				DongleEncrypted = _loginParam.DongleEncrypted,
				UserName = _loginParam.UserName,
				Password = _loginParam.Password,
				ProductType = productType,
				LanguageType = lang,
				FileId = fileId
			});
			return result;
		}

		public static async Task<string> CreateAlignUrlAsync(LanguageType? lang = null)
		{
			var result = await Proxy.CreateAlignUrlAsync(new AlignUrlParam()
			{
				DongleEncrypted = _loginParam.DongleEncrypted,
				UserName = _loginParam.UserName,
				Password = _loginParam.Password,
				LanguageType = lang
			});
			return result;
		}

		public static async Task<string> CreateLibraryUrlAsync(LanguageType? lang = null)
		{
			var result = await Proxy.CreateLibraryUrlAsync(new LibraryUrlParam()
			{
				DongleEncrypted = _loginParam.DongleEncrypted,
				UserName = _loginParam.UserName,
				Password = _loginParam.Password,
				LanguageType = lang
			});
			return result;
		}

		public static async Task<string> CreateTermUrlAsync(LanguageType? lang = null)
		{
			var result = await Proxy.CreateTermUrlAsync(new TermUrlParam()
			{
				DongleEncrypted = _loginParam.DongleEncrypted,
				UserName = _loginParam.UserName,
				Password = _loginParam.Password,
				LanguageType = lang
			});
			return result;
		}

		#endregion

		#region PdfConvert

		/// <summary>
		/// Shares one pattern with the PDF and Word operations below. The source is uploaded as an
		/// open stream and the server signals each step. The callback fetches that step's result
		/// file and downloads it into tgtDir under the server's name, checked by CombineTgtPath.
		/// Completed at 100 is reported only after the download ends.
		/// </summary>
		public static Task PdfConvertAsync(
			string srcFullPath,
			string tgtDir,
			LanguageType lang,
			PdfConvertType pdfConvertType,
			PdfConvertMode pdfConvertMode,
			PdfFixSettings pdfFixSettings,
			int blockSize,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			// The trace-id scope wraps only the start of the call; the returned task is not
			// awaited inside the using block.
			using (new UberTraceId(_clientProxy.AdditionContextHeader))
			{
				return Proxy.PdfConvertAsync(
					new PdfConvertParam()
					{
						Lang = lang,
						PdfConvertMode = pdfConvertMode,
						InputFileName = Path.GetFileName(srcFullPath),
						PdfConvertType = pdfConvertType,
						PdfFixSettings = pdfFixSettings,
						BlockSize = blockSize,
					},
					File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
					async step =>
					{
						var result = await Proxy
													.GetFileResult(step);
						using (var stream = result.Data)
						{
							await DownloadAsync(
                                    stream,
                                    CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
							progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile, progress)
							, token);
						}

						await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
					},
				    token);
			}
		}

		public static Task ToPdfAsync(
			string srcFullPath,
			string tgtDir,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			using (new UberTraceId(_clientProxy.AdditionContextHeader))
			{
				return Proxy.ToPdfAsync(
					new ToPdfParam()
					{
						InputFileName = Path.GetFileName(srcFullPath),
					},
					File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
					async step =>
					{
						var result = await Proxy
													.GetFileResult(step);
						using (var stream = result.Data)
						{
							await DownloadAsync(stream,
								CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
								progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile, progress), token);
						}

						await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
					},
				    token);
			}
		}

		public static Task PdfToImagePdfAsync(
			string srcFullPath,
			string tgtDir,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			using (new UberTraceId(_clientProxy.AdditionContextHeader))
			{
				return Proxy.PdfToImagePdfAsync(
					new ToPdfParam()
					{
						InputFileName = Path.GetFileName(srcFullPath),
					},
					File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
					async step =>
					{
						var result = await Proxy
													.GetFileResult(step);
						using (var stream = result.Data)
						{
							await DownloadAsync(stream,
								CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
								progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile, progress), token);
						}

						await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
					},
				    token);
			}
		}

		public static Task ExtractPdfPagesAsync(
			string srcFullPath,
			string tgtDir,
			List<int> pageNumList,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			using (new UberTraceId(_clientProxy.AdditionContextHeader))
			{
				return Proxy.ExtractPdfPagesAsync(
					new ExtractPdfParam()
					{
						InputFileName = Path.GetFileName(srcFullPath),
						PageNumList = pageNumList,
					},
					File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
					async step =>
					{
						var result = await Proxy
													.GetFileResult(step);
						using (var stream = result.Data)
						{
							await DownloadAsync(stream,
								CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
								progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile, progress), token);
						}

						await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
					},
				    token);
			}
		}

		public static Task PdfRotateAsync(
			string srcFullPath,
			string tgtDir,
			List<PdfPageRotate> rotateList,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			using (new UberTraceId(_clientProxy.AdditionContextHeader))
			{
				return Proxy.PdfRotateAsync(
					new PdfRotateParam()
					{
						InputFileName = Path.GetFileName(srcFullPath),
						RotateList = rotateList
					},
					File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
					async step =>
					{
						var result = await Proxy
													.GetFileResult(step);
						using (var stream = result.Data)
						{
							await DownloadAsync(stream,
								CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
								progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile, progress), token);
						}

						await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
					},
				    token);
			}
		}

		public static Task SplitPdfAsync(
			string srcFullPath,
			string tgtDir,
			List<int> pageNumList,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			using (new UberTraceId(_clientProxy.AdditionContextHeader))
			{
				return Proxy.SplitPdfAsync(new SplitPdfParam()
					{
						InputFileName = Path.GetFileName(srcFullPath),
						PageNumList = pageNumList
					},
					File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
					async step =>
					{
						var result = await Proxy
													.GetFileResult(step);
						using (var stream = result.Data)
						{
							await DownloadAsync(stream,
								CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
								progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile, progress), token);
						}

						await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
					},
				    token);
			}
		}

		public static Task MergePdfAsync(
			List<string> srcFullPathList,
			string tgtDir,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			using (new UberTraceId(_clientProxy.AdditionContextHeader))
			{
				return Proxy.MergePdfAsync(
					new MergePdfParam()
					{
						InputFileNameList = srcFullPathList.Select(Path.GetFileName)
															 .ToList()
					},
					new List<Stream>(srcFullPathList.Select(path => File.Open(path,
						FileMode.Open,
						FileAccess.Read,
						FileShare.ReadWrite))),
					async step =>
					{
						var result = await Proxy
													.GetFileResult(step);
						using (var stream = result.Data)
						{
							await DownloadAsync(
                                stream,
                                CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
								progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile, progress),
								token);
						}

						await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
					},
				    token);
			}
		}

		public static Task MergeWordAsync(
			List<string> srcFullPathList,
			string tgtDir,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			// Follows the PdfConvertAsync pattern but starts the call without the trace-id scope
			// the PDF methods use.
			return Proxy.MergeWordAsync(
				new MergeWordParam()
				{
					InputFileNameList =
						srcFullPathList.Select(Path.GetFileName).ToList()
				},
				new List<Stream>(srcFullPathList.Select(path => File.Open(path,
					FileMode.Open,
					FileAccess.Read,
					FileShare.ReadWrite))),
				async step =>
				{
					var result = await Proxy
												.GetFileResult(step);
					using (var stream = result.Data)
					{
						await DownloadAsync(
							stream,
							CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
							progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile, progress), token);
					}

					await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
				},
			    token);
		}

		public static Task SplitWordAsync(
			string srcFullPath,
			string tgtDir,
			List<int> pageNumList,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			return Proxy.SplitWordAsync(new SplitWordParam()
				{
					InputFileName = Path.GetFileName(srcFullPath),
					PageNumList = pageNumList
				},
				File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
				async step =>
				{
					var result = await Proxy
												.GetFileResult(step);
					using (var stream = result.Data)
					{
						await DownloadAsync(stream,
							CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
							progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile,progress), token);
					}

					await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
				},
			    token);
		}

		/// <summary>
		/// Only the upload steps are forwarded to the callback. Completed is reported after the
		/// server returns the page count, and no file is written to disk.
		/// </summary>
		public static async Task<int> GetWordPageCountAsync(
			string srcFullPath,
			string tgtDir,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			using (var stream = File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				var result = await Proxy.GetWordPageCountAsync(
					new WordPageParam()
					{
						InputFileName = Path.GetFileName(srcFullPath)
					},
					stream,
					async step =>
					{
						await cb.SetAsync(CS_PdfConvertStep.UploadFile, step.Step, step.Progress, step.Message);
					},
					token);
				await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
				return result;
			}
		}

		/// <summary>
		/// The open and modify passwords go to the server inside the request parameters; the
		/// encrypted result is saved like the other PDF results.
		/// </summary>
		public static Task EncryptPdfAsync(
			string srcFullPath,
			string tgtDir,
			string openPwd,
			string modifyPwd,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			using (new UberTraceId(_clientProxy.AdditionContextHeader))
			{
				return Proxy.EncryptPdfAsync(
					new EncryptPdfParam()
					{
						InputFileName = Path.GetFileName(srcFullPath),
						OpenPwd = openPwd,
						ModifyPwd = modifyPwd
					},
					File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
					async step =>
					{
						var result = await Proxy
													.GetFileResult(step);
						using (var stream = result.Data)
						{
							await DownloadAsync(stream,
								CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
								progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile, progress), token);
						}

						await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
					},
				    token);
			}
		}

		public static Task DecryptPdfAsync(
			string srcFullPath,
			string tgtDir,
			string openPwd,
			string modifyPwd,
			Func<StepInfo<CS_PdfConvertStep>, Task> cb = null,
			CancellationToken token = new CancellationToken())
		{
			using (new UberTraceId(_clientProxy.AdditionContextHeader))
			{
				return Proxy.DecryptPdfAsync(
					new DecryptPdfParam()
					{
						InputFileName = Path.GetFileName(srcFullPath),
						OpenPwd = openPwd,
						ModifyPwd = modifyPwd
					},
					File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
					async step =>
					{
						var result = await Proxy
													.GetFileResult(step);
						using (var stream = result.Data)
						{
							await DownloadAsync(stream,
								CombineTgtPath(tgtDir, result.Name).GetNotExistFilePath(),
								progress => cb.SetAsync(CS_PdfConvertStep.DownloadFile, progress), token);
						}

						await cb.SetAsync(CS_PdfConvertStep.Completed, 100);
					},
				    token);
			}
		}

		#endregion

		#region CorpusAnalyze

		/// <summary>
		/// Opens the file with read-write sharing and returns the server's analysis; the stream is
		/// disposed once the call completes.
		/// </summary>
		public static async Task<CorpusResult> CorpusAnalyzeAsync(
			string srcFullPath)
		{
			using (var stream = File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return await Proxy.CorpusAnalyzeAsync(stream);
			}
		}

		public static async Task ImportMemoryLibAsync(
			ulong memoryLibId,
			string srcFullPath,
			CancellationToken token = default(CancellationToken))
		{
			var param = new ImportMemoryLibParam()
			{
				MemoryLibId = memoryLibId,
				InputFileName = Path.GetFileName(srcFullPath)
			};
			using (var stream = File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				// No progress callback is passed for the import.
				await Proxy.ImportMemoryLibAsync(param, stream, null, token);
			}
		}

		public static async Task<string> TranslateFileByFileLibId(
			ulong fileLibId,
			string tgtDir,
			EBilingualType bilingualType,
			RunMode runMode,
		    TranslateMode translateMode,
			// + 回调
			Func<StepInfo<CS_TranslateStep>, Task> cb = null,
			CancellationToken token = default(CancellationToken))
		{
			// The server builds the export for the library file; its steps are wrapped as
			// DownloadFile steps for the caller. The result is saved under the server's name and
			// returned without being unpacked.
			var fileResult = await Proxy.TranslateFileByFileLibIdAsync(
				new ExportFileParam()
				{
					FileLibId = fileLibId,
					BilingualType = bilingualType,
					RunMode = runMode,
				    TranslateMode = translateMode,
                    CurrUiLanguage = BasicInfo.UiLanguageType
				},
				step => cb?.Invoke(new StepInfo<CS_TranslateStep>(CS_TranslateStep.DownloadFile,inner: step)),
				token);
			var zipFullPath = CombineTgtPath(tgtDir, fileResult.Name).GetNotExistFilePath();
			using (var stream = fileResult.Data)
			{
				await DownloadAsync(stream, zipFullPath,progress=> cb.SetAsync(CS_TranslateStep.DownloadFile, progress), token);
			}

			return zipFullPath;
		}

		public static async Task<IList<DomainTypeItem>> GetDomainTypesListAsync(string lang = null)
		{
			// Only these five domain types are passed through from the server's list; any other
			// item is dropped.
			var allList = new List<DomainType>()
			{
				DomainType.规划,
				DomainType.石油,
				DomainType.工程,
				DomainType.海事,
				DomainType.法律,
			};
			var result = await Proxy.GetDomainTypesListAsync(lang);
			return result.Where(x => allList.Contains((DomainType)x.EnumValue)).ToList();
		}

		public static async Task<IList<DomainTypeItem>> GetUserDomainTypesAsync()
		{
			// Eleven domain types are allowed here, a wider set than GetDomainTypesListAsync
			// keeps.
			var allList = new List<DomainType>()
			{
				DomainType.规划,
				DomainType.石油,
				DomainType.工程,
				DomainType.海事,
				DomainType.法律,
				DomainType.电气电力,
				DomainType.医药,
				DomainType.建材,
				DomainType.化工,
				DomainType.航天,
				DomainType.核电核能,
			};
			var result = await Proxy.GetUserDomainTypesAsync();
			return result.Where(x => allList.Contains((DomainType)x.EnumValue)).ToList();
		}

		public static async Task SetUserCurrentDomainTypeAsync(int domainTypeEnumValue)
		{
			// Any int converts to DomainType in C#, so values outside the enum reach the server
			// unchanged.
			await Proxy.SetUserCurrentDomainTypeAsync((DomainType)domainTypeEnumValue);
		}

		public static async Task<IList<LanguageTypeInfo>> GetUserLanguageTypeListAsync(string lang = null)
		{
			var result = await Proxy.GetUserLanguageTypeList(lang);
			return result;
		}

		public static async Task AddCorpusPairsAsync(ImportCorpusPairs param)
		{
			await Proxy.AddCorpusPairsAsync(param);
		}

		public static async Task<CorpusPairResult> CorpusPairAnalyzeAsync(string srcFullPath)
		{
			using (var stream = File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return await Proxy.CorpusPairAnalyzeAsync(stream);
			}
		}

		#endregion

		#region 指纹

		/// <summary>
		/// Unlike LoginAsync, the sid header is set from the login result after the call, and _sid
		/// is not updated.
		/// </summary>
		public static async Task<ClientLoginResult> LoginByFingerAsync(string userName, string featureDataBuf, LoginApp app,
			DomainType? type = null, string twoLetterISOLanguageName = null)
		{
			_loginParam = new LoginParam()
			{
				App = app,
				DomainType = type,
				UserName = userName,
				TwoLetterIsoLanguageName = twoLetterISOLanguageName,
				FingerFeature = featureDataBuf
			};
			// The stored parameters carry no password or dongle data, so URL builders called after
			// a fingerprint login send null for those.
			var result = await Proxy.LoginByFingerAsync(_loginParam);
			_clientProxy.AdditionHeader["sid"] = result.SessionId;
			return result;
		}

		public static async Task<string> GetThirdUserInfo(string userName)
		{
			return await Proxy.GetThirdUserInfo(userName);
		}
		public static async Task<FingerConfig> GetFingerConfig()
		{
			return await Proxy.GetFingerConfig();
		}
		#endregion

        /// <summary>
        /// Uploads the text file together with its file name, the email and the optional languages
        /// in one call.
        /// </summary>
        public static async Task ShareTranslateTextsAsync(string txtFilePath, string email, LanguageType? srcLang, LanguageType? tgtLang)
        {
            using (var stream = File.Open(txtFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                await Proxy.ShareTranslateTextsAsync(stream, email, Path.GetFileName(txtFilePath), srcLang, tgtLang);
            }
        }

		public static async Task<WordStatisticsOutputDto> StatisticsWordAsync(WordStatisticsInputDto input, string srcFullPath, Func<double, Task> progress, CancellationToken cancellation)
        {
			// Writes the extensionless name into the caller's input object before upload, then
			// appends the original extension to the returned name, e.g. "dir/report.docx" sends
			// "report" and a returned "report" becomes "report.docx".
			input.FileName = Path.GetFileNameWithoutExtension(srcFullPath);
			string extension = Path.GetExtension(srcFullPath);
			using (var stream = File.Open(srcFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				var wordStatisticsOutputDto = await Proxy.StatisticsWordAsync(input, stream, progress,cancellation);
				wordStatisticsOutputDto.FileName = wordStatisticsOutputDto.FileName + extension;
				return wordStatisticsOutputDto;
            }
        }
	}
}
