// Stand-in for NetRpc.Contract (not served by NuGet): the contract attributes IClientService uses.
// They only record their arguments; the stand-in service reads SecurityApiKey.
using System;

namespace NetRpc.Contract
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class HttpRouteAttribute : Attribute
    {
        public HttpRouteAttribute(string template) => Template = template;

        public string Template { get; }
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Method)]
    public sealed class HttpTrimAsyncAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class SecurityApiKeyDefineAttribute : Attribute
    {
        public SecurityApiKeyDefineAttribute(string key, string name, string description)
        {
            Key = key;
            Name = name;
            Description = description;
        }

        public string Key { get; }

        public string Name { get; }

        public string Description { get; }
    }

    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class FaultExceptionDefineAttribute : Attribute
    {
        public FaultExceptionDefineAttribute(Type detailType, int statusCode, int errorCode, string description = null)
        {
            DetailType = detailType;
            StatusCode = statusCode;
            ErrorCode = errorCode;
            Description = description;
        }

        public Type DetailType { get; }

        public int StatusCode { get; }

        public int ErrorCode { get; }

        public string Description { get; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class FaultExceptionAttribute : Attribute
    {
        public FaultExceptionAttribute(Type detailType, int statusCode = 0)
        {
            DetailType = detailType;
            StatusCode = statusCode;
        }

        public Type DetailType { get; }

        public int StatusCode { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SecurityApiKeyAttribute : Attribute
    {
        public SecurityApiKeyAttribute(string key) => Key = key;

        public string Key { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class GrpcIgnoreAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TracerIgnoreAttribute : Attribute
    {
    }
}
