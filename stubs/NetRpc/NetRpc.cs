// Stand-in for NetRpc and NetRpc.Grpc (not served by NuGet), own code written from its callers.
// A ClientProxy<T> sends each call of T to Host:Port over plain TCP, one connection a call, and
// ServiceHost serves one object over the same wire for the stand-in service. No TLS: the stand-in
// service speaks plain TCP on this machine, so GrpcClientOptions.PublicKey and SslTargetName are
// kept and unused.
//
// The wire: frames of one kind byte, a little-endian Int32 length (-1 for null) and the bytes.
// 'C' the call (method name, headers, arguments as JSON), then one 'S' frame for each Stream
// argument and for each item of a List<Stream> argument; the service answers with any number of
// 'B' callbacks, each acknowledged by an 'A' frame once the client's callback has run, and ends
// with 'R' (the result as JSON, then an 'S' frame for its Stream property) or 'F' (a fault).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading;
using System.Threading.Tasks;
using NetRpc.Grpc;

namespace NetRpc
{
    public class FaultException<T> : Exception where T : Exception
    {
        public FaultException(T detail, string message) : base(message, detail) => Detail = detail;

        public T Detail { get; }
    }

    public class EventArgsT<T> : EventArgs
    {
        public EventArgsT(T value) => Value = value;

        public T Value { get; }
    }

    internal sealed class CallMessage
    {
        public string Method { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public List<JsonElement> Args { get; set; }
    }

    internal sealed class CallbackMessage
    {
        public int Index { get; set; }
        public JsonElement Value { get; set; }
    }

    internal sealed class FaultMessage
    {
        public string Type { get; set; }
        public string Message { get; set; }
    }

    internal static class Wire
    {
        // Stream properties travel as 'S' frames, not as JSON.
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SkipStreams } }
        };

        private static void SkipStreams(JsonTypeInfo info)
        {
            for (var i = info.Kind == JsonTypeInfoKind.Object ? info.Properties.Count - 1 : -1; i >= 0; i--)
            {
                if (typeof(Stream).IsAssignableFrom(info.Properties[i].PropertyType))
                {
                    info.Properties.RemoveAt(i);
                }
            }
        }

        public static PropertyInfo StreamProperty(Type type) =>
            type.GetProperties().FirstOrDefault(p => p.CanWrite && typeof(Stream).IsAssignableFrom(p.PropertyType));

        public static async Task WriteAsync(Stream net, char kind, byte[] data, CancellationToken token)
        {
            var head = new byte[5];
            head[0] = (byte)kind;
            BinaryPrimitives.WriteInt32LittleEndian(head.AsSpan(1), data?.Length ?? -1);
            await net.WriteAsync(head, token);
            if (data != null)
            {
                await net.WriteAsync(data, token);
            }
        }

        public static Task WriteJsonAsync(Stream net, char kind, object value, Type type, CancellationToken token) =>
            WriteAsync(net, kind, JsonSerializer.SerializeToUtf8Bytes(value, type, Json), token);

        public static async Task WriteStreamAsync(Stream net, Stream stream, CancellationToken token)
        {
            byte[] data = null;
            if (stream != null)
            {
                using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer, token);
                data = buffer.ToArray();
            }

            await WriteAsync(net, 'S', data, token);
        }

        public static async Task<(char Kind, byte[] Data)> ReadAsync(Stream net, CancellationToken token)
        {
            var head = new byte[5];
            await net.ReadExactlyAsync(head, token);
            var length = BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(1));
            byte[] data = null;
            if (length >= 0)
            {
                data = new byte[length];
                await net.ReadExactlyAsync(data, token);
            }

            return ((char)head[0], data);
        }

        public static async Task<Stream> ReadStreamAsync(Stream net, CancellationToken token)
        {
            var (kind, data) = await ReadAsync(net, token);
            if (kind != 'S')
            {
                throw new InvalidDataException($"Expected a stream frame, got '{kind}'.");
            }

            return data == null ? null : new MemoryStream(data);
        }
    }

    /// <summary>
    /// The runtime proxy of a contract: every call goes to its ClientProxy.
    /// </summary>
    public class CallProxy : DispatchProxy
    {
        internal Func<MethodInfo, object[], object> Handler;

        protected override object Invoke(MethodInfo targetMethod, object[] args) => Handler(targetMethod, args);
    }

    public sealed class ClientProxy<T> : IDisposable where T : class
    {
        private readonly GrpcClientOptions _options;
        private readonly int _timeoutInterval;
        private readonly int _hearbeatInterval;
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();
        private CancellationTokenSource _heartbeat;
        private bool? _isConnected;

        internal ClientProxy(GrpcClientOptions options, int timeoutInterval, int hearbeatInterval)
        {
            _options = options;
            _timeoutInterval = timeoutInterval;
            _hearbeatInterval = hearbeatInterval;
            Proxy = DispatchProxy.Create<T, CallProxy>();
            ((CallProxy)(object)Proxy).Handler = Invoke;
        }

        public T Proxy { get; }

        public Dictionary<string, object> AdditionHeader { get; set; } = new Dictionary<string, object>();

        public Dictionary<string, object> AdditionContextHeader { get; } = new Dictionary<string, object>();

        public event Func<object, EventArgs, Task> HeartbeatAsync;

        public event EventHandler Connected;

        public event EventHandler DisConnected;

        public event EventHandler<EventArgsT<Exception>> ExceptionInvoked;

        public async Task InvokeHeartbeatAsync()
        {
            var wasConnected = _isConnected;
            try
            {
                var heartbeat = HeartbeatAsync;
                if (heartbeat != null)
                {
                    await heartbeat(this, EventArgs.Empty);
                }
            }
            catch
            {
                _isConnected = false;
                if (wasConnected == true)
                {
                    DisConnected?.Invoke(this, EventArgs.Empty);
                }

                throw;
            }

            _isConnected = true;
            if (wasConnected != true)
            {
                Connected?.Invoke(this, EventArgs.Empty);
            }
        }

        public void StartHeartbeat(bool isImmediately)
        {
            StopHeartBeat();
            var heartbeat = CancellationTokenSource.CreateLinkedTokenSource(_disposed.Token);
            _heartbeat = heartbeat;
            Task.Run(async () =>
            {
                try
                {
                    if (!isImmediately)
                    {
                        await Task.Delay(_hearbeatInterval, heartbeat.Token);
                    }

                    while (!heartbeat.IsCancellationRequested)
                    {
                        try
                        {
                            await InvokeHeartbeatAsync();
                        }
                        catch
                        {
                            // DisConnected tells of it; the next beat tries again.
                        }

                        await Task.Delay(_hearbeatInterval, heartbeat.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            });
        }

        public void StopHeartBeat() => _heartbeat?.Cancel();

        public void Dispose()
        {
            StopHeartBeat();
            _disposed.Cancel();
        }

        private object Invoke(MethodInfo method, object[] args)
        {
            // The headers are read when the call is made, before it returns its task.
            var headers = new Dictionary<string, string>();
            foreach (var header in (AdditionHeader ?? new Dictionary<string, object>()).Concat(AdditionContextHeader))
            {
                headers[header.Key] = header.Value?.ToString();
            }

            var returnType = method.ReturnType;
            var resultType = returnType.IsGenericType ? returnType.GetGenericArguments()[0] : typeof(object);
            return typeof(ClientProxy<T>).GetMethod(nameof(CallAsync), BindingFlags.NonPublic | BindingFlags.Instance)
                .MakeGenericMethod(resultType)
                .Invoke(this, new object[] { method, args, headers });
        }

        private async Task<TResult> CallAsync<TResult>(MethodInfo method, object[] args, Dictionary<string, string> headers)
        {
            var parameters = method.GetParameters();
            var token = args.OfType<CancellationToken>().FirstOrDefault();
            using var timeout = new CancellationTokenSource(_timeoutInterval);
            using var call = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, token, _disposed.Token);
            try
            {
                using var client = new TcpClient();
                await client.ConnectAsync(_options.Host, _options.Port, call.Token);
                var net = client.GetStream();
                await Wire.WriteJsonAsync(net, 'C', new CallMessage
                {
                    Method = method.Name,
                    Headers = headers,
                    Args = parameters.Select((p, i) => EncodeArg(p.ParameterType, args[i])).ToList()
                }, typeof(CallMessage), call.Token);
                foreach (var stream in args.SelectMany(a => a is Stream s ? new List<Stream> { s } : a as List<Stream> ?? new List<Stream>()))
                {
                    await Wire.WriteStreamAsync(net, stream, call.Token);
                    stream?.Dispose();
                }

                while (true)
                {
                    var (kind, data) = await Wire.ReadAsync(net, call.Token);
                    switch (kind)
                    {
                        case 'B':
                            var callback = JsonSerializer.Deserialize<CallbackMessage>(data, Wire.Json);
                            await InvokeCallbackAsync((Delegate)args[callback.Index], callback.Value);
                            await Wire.WriteAsync(net, 'A', Array.Empty<byte>(), call.Token);
                            break;
                        case 'R':
                            var result = JsonSerializer.Deserialize<TResult>(data, Wire.Json);
                            var streamProperty = Wire.StreamProperty(typeof(TResult));
                            if (result != null && streamProperty != null)
                            {
                                streamProperty.SetValue(result, await Wire.ReadStreamAsync(net, call.Token));
                            }

                            return result;
                        case 'F':
                            throw ToException(JsonSerializer.Deserialize<FaultMessage>(data, Wire.Json));
                        default:
                            throw new InvalidDataException($"Unknown frame '{kind}'.");
                    }
                }
            }
            catch (OperationCanceledException) when (timeout.IsCancellationRequested && !token.IsCancellationRequested)
            {
                var e = new TimeoutException($"{method.Name} did not end within {_timeoutInterval} ms.");
                ExceptionInvoked?.Invoke(this, new EventArgsT<Exception>(e));
                throw e;
            }
            catch (Exception e)
            {
                ExceptionInvoked?.Invoke(this, new EventArgsT<Exception>(e));
                throw;
            }
        }

        private static JsonElement EncodeArg(Type type, object arg)
        {
            if (arg is Stream || arg is CancellationToken)
            {
                return JsonSerializer.SerializeToElement<object>(null);
            }

            if (arg is List<Stream> streams)
            {
                return JsonSerializer.SerializeToElement(streams.Count);
            }

            // The service is told only whether a callback is there.
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                return JsonSerializer.SerializeToElement(arg != null);
            }

            return JsonSerializer.SerializeToElement(arg, type, Wire.Json);
        }

        private static async Task InvokeCallbackAsync(Delegate callback, JsonElement value)
        {
            Task task;
            try
            {
                task = (Task)callback.DynamicInvoke(value.Deserialize(callback.GetType().GetGenericArguments()[0], Wire.Json));
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            if (task != null)
            {
                await task;
            }
        }

        // A fault becomes FaultException<X> when X, the service's exception, is a type of the
        // contract's assembly or of the framework; else a plain exception with its message.
        private static Exception ToException(FaultMessage fault)
        {
            Type type;
            try
            {
                type = typeof(T).Assembly.GetType(fault.Type.Split(',')[0]) ?? Type.GetType(fault.Type, false);
            }
            catch (IOException)
            {
                type = null;
            }

            if (type == null || !typeof(Exception).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
            {
                return new Exception(fault.Message);
            }

            return (Exception)Activator.CreateInstance(typeof(FaultException<>).MakeGenericType(type),
                Activator.CreateInstance(type), fault.Message);
        }
    }

    /// <summary>
    /// Serves one object on a port: each call runs its public method of the call's name, with the
    /// arguments converted to that method's parameter types. beforeCall, when given, sees each
    /// method's name first, and a fault it throws is the call's answer.
    /// </summary>
    public sealed class ServiceHost : IDisposable
    {
        private static readonly AsyncLocal<IReadOnlyDictionary<string, string>> CurrentHeaders =
            new AsyncLocal<IReadOnlyDictionary<string, string>>();

        private readonly object _service;
        private readonly Action<string> _beforeCall;
        private readonly TcpListener _listener;
        private readonly CancellationTokenSource _stopped = new CancellationTokenSource();

        public ServiceHost(object service, IPAddress address, int port, Action<string> beforeCall = null)
        {
            _service = service;
            _beforeCall = beforeCall;
            _listener = new TcpListener(address, port);
            _listener.Start();
            Task.Run(AcceptAsync);
        }

        /// <summary>
        /// The headers of the call being served.
        /// </summary>
        public static IReadOnlyDictionary<string, string> Headers =>
            CurrentHeaders.Value ?? new Dictionary<string, string>();

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Dispose()
        {
            _stopped.Cancel();
            _listener.Stop();
        }

        private async Task AcceptAsync()
        {
            while (!_stopped.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_stopped.Token);
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => ServeAsync(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            var token = _stopped.Token;
            using (client)
            {
                try
                {
                    var net = client.GetStream();
                    var (_, data) = await Wire.ReadAsync(net, token);
                    var call = JsonSerializer.Deserialize<CallMessage>(data, Wire.Json);
                    var method = _service.GetType().GetMethod(call.Method, BindingFlags.Public | BindingFlags.Instance)
                                 ?? throw new MissingMethodException(_service.GetType().Name, call.Method);
                    var args = await ReadArgsAsync(method.GetParameters(), call.Args, net, token);
                    CurrentHeaders.Value = call.Headers;
                    object result = null;
                    var resultType = method.ReturnType.IsGenericType ? method.ReturnType.GetGenericArguments()[0] : typeof(object);
                    try
                    {
                        _beforeCall?.Invoke(call.Method);
                        var task = (Task)method.Invoke(_service, args);
                        await task;
                        result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task) : null;
                    }
                    catch (Exception e)
                    {
                        var fault = e is TargetInvocationException t ? t.InnerException : e;
                        await Wire.WriteJsonAsync(net, 'F', new FaultMessage
                        {
                            Type = fault.GetType().AssemblyQualifiedName,
                            Message = fault.Message
                        }, typeof(FaultMessage), token);
                        return;
                    }

                    await Wire.WriteJsonAsync(net, 'R', result, resultType, token);
                    var streamProperty = Wire.StreamProperty(resultType);
                    if (result != null && streamProperty != null)
                    {
                        await Wire.WriteStreamAsync(net, (Stream)streamProperty.GetValue(result), token);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine($"call ended: {e.Message}");
                }
            }
        }

        private static async Task<object[]> ReadArgsAsync(ParameterInfo[] parameters, List<JsonElement> values, Stream net, CancellationToken token)
        {
            var args = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                var value = i < values.Count ? values[i] : default;
                if (type == typeof(Stream))
                {
                    args[i] = await Wire.ReadStreamAsync(net, token);
                }
                else if (type == typeof(List<Stream>))
                {
                    var streams = new List<Stream>();
                    for (var n = value.GetInt32(); n > 0; n--)
                    {
                        streams.Add(await Wire.ReadStreamAsync(net, token));
                    }

                    args[i] = streams;
                }
                else if (type == typeof(CancellationToken))
                {
                    args[i] = token;
                }
                else if (typeof(Delegate).IsAssignableFrom(type))
                {
                    args[i] = value.GetBoolean()
                        ? typeof(ServiceHost).GetMethod(nameof(Callback), BindingFlags.NonPublic | BindingFlags.Static)
                            .MakeGenericMethod(type.GetGenericArguments()[0])
                            .Invoke(null, new object[] { i, net, token })
                        : null;
                }
                else
                {
                    args[i] = value.ValueKind == JsonValueKind.Undefined
                        ? parameters[i].DefaultValue
                        : value.Deserialize(type, Wire.Json);
                }
            }

            return args;
        }

        private static Func<TArg, Task> Callback<TArg>(int index, Stream net, CancellationToken token) => async value =>
        {
            await Wire.WriteJsonAsync(net, 'B', new CallbackMessage
            {
                Index = index,
                Value = JsonSerializer.SerializeToElement(value, Wire.Json)
            }, typeof(CallbackMessage), token);
            await Wire.ReadAsync(net, token);
        };
    }
}

namespace NetRpc.Grpc
{
    public class GrpcClientOptions
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string PublicKey { get; set; }
        public string SslTargetName { get; set; }
    }

    public static class NManager
    {
        public static ClientProxy<T> CreateClientProxy<T>(GrpcClientOptions options, int timeoutInterval, int hearbeatInterval)
            where T : class =>
            new ClientProxy<T>(options, timeoutInterval, hearbeatInterval);
    }
}
