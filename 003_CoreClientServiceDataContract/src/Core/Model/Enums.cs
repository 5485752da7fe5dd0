/*
 * Defines the enums that the contract classes use. Several have no members, so their properties
 * can only hold 0 or values cast from integers.
 */
using System;

namespace Core.Model
{
    public enum LanguageType
    {
        Chinese
    }

    public enum DomainType
    {
        /// <summary>
        /// Members are numbered 0 to 10 in declaration order, so inserting one renumbers every
        /// member after it and changes which member a stored number names.
        /// </summary>
        规划,
        石油,
        工程,
        海事,
        法律,
        电气电力,
        医药,
        建材,
        化工,
        航天,
        核电核能
    }

    /// <summary>
    /// Dongle is 1 and License is 2, so both together give 3 and 0 means neither.
    /// </summary>
    [Flags]
    public enum UserEncryptionType
    {
        Dongle = 1,
        License = 2
    }

    public enum CS_MergeTranslateStep
    {
        PreTranslateFile,
        TranslateFile,
        MergeFile,
        Completed
    }

    public enum CS_PreTranslateStep
    {
        UploadFile
    }

    public enum CS_TranslateStep
    {
        DownloadFile
    }

    public enum CS_MergeFileStep
    {
        Merge,
        DownloadFile
    }

    public enum ProductType
    {
    }

    public enum DongleType
    {
    }

    public enum SecretLevel
    {
    }

    public enum EBilingualType
    {
    }

    public enum RunMode
    {
    }

    public enum TranslateMode
    {
    }

    public enum TgtFileTypeForPdfOrImage
    {
    }

    public enum LoginApp
    {
    }

    public enum TranslateType
    {
    }
}
