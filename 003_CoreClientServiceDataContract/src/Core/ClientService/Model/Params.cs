/*
 * Holds the inputs of the client service's calls as classes with public get/set properties and no
 * logic. A caller fills them with an object initializer and a serializer reads and writes them.
 * Reference properties start as null and value properties at their default, and nothing here
 * checks them. The URL parameter types repeat the same fields: DongleEncrypted, UserName and
 * Password, plus an optional language.
 */
using System.Collections.Generic;
using Core.Model;
using Core.Model.PdfConvert;

namespace Core.ClientService.Model
{
    public class LoginParam
    {
        public LoginApp App { get; set; }
        /// <summary>
        /// Because DomainType is nullable, leaving it unset differs from choosing the first
        /// DomainType member, whose value is 0.
        /// </summary>
        public DomainType? DomainType { get; set; }
        /// <summary>
        /// The NetRpc wire serializes with System.Text.Json, which sends a byte array as a Base64
        /// string.
        /// </summary>
        public byte[] DongleEncrypted { get; set; }
        public MachineCode MachineCode { get; set; }
        public string Password { get; set; }
        public string TwoLetterIsoLanguageName { get; set; }
        public string UserName { get; set; }
        public string FingerFeature { get; set; }
    }

    public class MachineCode
    {
        public string Code { get; set; }
        public string ComputerName { get; set; }
        public string Mac { get; set; }
    }

    public class PreTranslateFileParam
    {
        public string FileName { get; set; }
        public TranslateType Type { get; set; }
        public List<string> Strategies { get; set; }
        public bool IsPassthroughTag { get; set; }
        public bool IsFilterTranslate { get; set; }
        public bool IsLockPdfParagraph { get; set; }
        public bool IsClearSourceTranslatedContentsColor { get; set; }
        public bool IsStretchFullWidthSpace { get; set; }
        public List<string> TranslatedStatusFilterConditions { get; set; }
    }

    public class TranslateFileParam
    {
        public int Index { get; set; }
        public string EngineType { get; set; }
    }

    public class MergeFileParam
    {
        public string EngineType { get; set; }
    }

    public class ExportFileParam
    {
        public ulong FileLibId { get; set; }
        /// <summary>
        /// EBilingualType, RunMode and TranslateMode declare no members, so these properties stay 0
        /// unless a cast value is set. The same holds for TranslateType and LoginApp above.
        /// </summary>
        public EBilingualType BilingualType { get; set; }
        public RunMode RunMode { get; set; }
        public TranslateMode TranslateMode { get; set; }
        /// <summary>
        /// LanguageType's only member is Chinese, with value 0, so a new instance already has
        /// Chinese as CurrUiLanguage.
        /// </summary>
        public LanguageType CurrUiLanguage { get; set; }
    }

    public class ImportMemoryLibParam
    {
        public ulong MemoryLibId { get; set; }
        public string InputFileName { get; set; }
    }

    public class PdfConvertParam
    {
        /// <summary>
        /// Lang likewise defaults to LanguageType.Chinese.
        /// </summary>
        public LanguageType Lang { get; set; }
        public PdfConvertMode PdfConvertMode { get; set; }
        public string InputFileName { get; set; }
        public PdfConvertType PdfConvertType { get; set; }
        public PdfFixSettings PdfFixSettings { get; set; }
        /// <summary>
        /// BlockSize starts at 0, and no minimum or maximum is enforced here.
        /// </summary>
        public int BlockSize { get; set; }
    }

    public class ToPdfParam
    {
        public string InputFileName { get; set; }
    }

    public class WordPageParam
    {
        public string InputFileName { get; set; }
    }

    public class ExtractPdfParam
    {
        public string InputFileName { get; set; }
        /// <summary>
        /// PageNumList is null until it is set. Null and an empty list serialize differently, as
        /// null and as [], so the receiver can tell them apart.
        /// </summary>
        public List<int> PageNumList { get; set; }
    }

    public class SplitPdfParam
    {
        public string InputFileName { get; set; }
        public List<int> PageNumList { get; set; }
    }

    public class SplitWordParam
    {
        public string InputFileName { get; set; }
        public List<int> PageNumList { get; set; }
    }

    public class PdfRotateParam
    {
        public string InputFileName { get; set; }
        public List<PdfPageRotate> RotateList { get; set; }
    }

    public class MergePdfParam
    {
        public List<string> InputFileNameList { get; set; }
    }

    public class MergeWordParam
    {
        public List<string> InputFileNameList { get; set; }
    }

    public class EncryptPdfParam
    {
        public string InputFileName { get; set; }
        public string OpenPwd { get; set; }
        public string ModifyPwd { get; set; }
    }

    public class DecryptPdfParam
    {
        public string InputFileName { get; set; }
        public string OpenPwd { get; set; }
        public string ModifyPwd { get; set; }
    }

    public class ChatUrlParam
    {
        public byte[] DongleEncrypted { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// LanguageType is nullable in every URL parameter type, unlike
        /// ExportFileParam.CurrUiLanguage, so it can be sent as null instead of defaulting to
        /// Chinese.
        /// </summary>
        public LanguageType? LanguageType { get; set; }
    }

    public class ThirdPartyChatUrlParam
    {
        public byte[] DongleEncrypted { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public ProductType ProductType { get; set; }
        public LanguageType? LanguageType { get; set; }
    }

    public class TranslatedEditUrlParam
    {
        public byte[] DongleEncrypted { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public ulong FileId { get; set; }
        public string FileName { get; set; }
        public ProductType ProductType { get; set; }
        public LanguageType? LanguageType { get; set; }
    }

    public class AlignUrlParam
    {
        public byte[] DongleEncrypted { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public LanguageType? LanguageType { get; set; }
    }

    public class LibraryUrlParam
    {
        public byte[] DongleEncrypted { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public LanguageType? LanguageType { get; set; }
    }

    public class TermUrlParam
    {
        public byte[] DongleEncrypted { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public LanguageType? LanguageType { get; set; }
    }

    public class WordStatisticsInputDto
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// This type and the five after it declare no members, so each serializes as an empty JSON
    /// object and carries no data.
    /// </summary>
    public class LoginTestParam
    {
    }

    public class TranslateTextsParam
    {
    }

    public class FileLibParam
    {
    }

    public class ImportCorpusPairs
    {
    }

    public class MemoryItemForAdd
    {
    }

    public class UpdateFileItem
    {
    }
}
