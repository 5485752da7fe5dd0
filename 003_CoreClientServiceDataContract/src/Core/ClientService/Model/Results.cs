/*
 * Holds what the client service's calls return, as settable properties with no logic. FileResult
 * pairs a name with a Stream. The NetRpc wire leaves Stream properties out of the JSON and sends
 * them in a separate frame after the result.
 */
using System;
using System.IO;
using Core.Model;

namespace Core.ClientService.Model
{
    public class UserTypeResult
    {
        public Guid SessionId { get; set; }
        /// <summary>
        /// UserEncryptionType is a Flags enum, so Type can be Dongle | License, value 3; test it
        /// with HasFlag or a mask, since == would miss the combined value.
        /// </summary>
        public UserEncryptionType Type { get; set; }
        public string DongleUserPassword { get; set; }
        public string DongleToken { get; set; }
    }

    public class ClientLoginResult
    {
        public Guid SessionId { get; set; }
    }

    public class PreTranslateFileResult
    {
        public int Count { get; set; }
    }

    public class FileResult
    {
        public string Name { get; set; }
        public Stream Data { get; set; }
    }

    public class DomainTypeItem
    {
        public int EnumValue { get; set; }
    }

    public class WordStatisticsOutputDto
    {
        public string FileName { get; set; }
        public int WordCount { get; set; }
    }

    public class LanguageTypeInfo
    {
        public LanguageType LanguageType { get; set; }
    }

    public class CorpusResult
    {
        public int EntryCount { get; set; }
    }

    public class CorpusPairResult
    {
        public int PairCount { get; set; }
    }

    public class FingerConfig
    {
        public bool IsEnabled { get; set; }
    }

    public class UserWord
    {
    }

    public class Domain
    {
    }

    public class MemoryLib
    {
    }

    public class MemoryItem
    {
    }

    public class PageResult<T>
    {
    }

    public class File
    {
    }

    public class FileItem
    {
    }
}
