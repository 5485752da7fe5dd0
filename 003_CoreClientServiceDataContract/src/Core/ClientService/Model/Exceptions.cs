/*
 * Declares the client service's failures as empty subclasses of Exception that carry only their
 * type. None sets a message, so Message holds the runtime's generic text. Callers tell failures
 * apart by catching or testing the type. Each type has the default parameterless constructor,
 * which ToException in NetRpc needs to rebuild a fault as FaultException of that type.
 */
using System;

namespace Core.ClientService.Model
{
    /// <summary>
    /// Every type here derives directly from Exception, none from another. A catch must name each
    /// type it handles, or catch Exception to take them all.
    /// </summary>
    public class WordsIsNotEnoughException : Exception
    {
    }

    public class DueDateIsExpiredException : Exception
    {
    }

    public class FileHasNoWordsException : Exception
    {
    }

    public class DocumentHandlingException : Exception
    {
    }

    public class SourceLanguageIsWrongException : Exception
    {
    }

    public class PdfIsEncryptedException : Exception
    {
    }

    public class DataCenterRequestException : Exception
    {
    }

    public class PdfOperateException : Exception
    {
    }

    public class EngineTypeNotSupportTranslateException : Exception
    {
    }

    public class PagesIsNotEnoughException : Exception
    {
    }

    public class NotEditablePdfException : Exception
    {
    }

    public class NotSupportOcrException : Exception
    {
    }

    public class UserNameIsNullException : Exception
    {
    }

    public class PasswordIsNullException : Exception
    {
    }

    public class UserNameDoNotExistException : Exception
    {
    }

    public class UserNameOrPasswordIsWrongException : Exception
    {
    }

    public class UserNameLockedException : Exception
    {
    }

    public class WrongDomainTypeException : Exception
    {
    }

    /// <summary>
    /// This type is not a subclass of DongleValidateException or MachineCodeOverLimitException, so
    /// a catch of either one does not catch it.
    /// </summary>
    public class DongleValidateAndMachineCodeOverLimitException : Exception
    {
    }

    public class MachineCodeOverLimitException : Exception
    {
    }

    public class WrongAppTypeException : Exception
    {
    }

    public class SessionDoNotExistException : Exception
    {
    }

    public class UserNotLoginedException : Exception
    {
    }

    public class UserLoginedOnOtherPlaceException : Exception
    {
    }

    public class PasswordMustHasOneCharException : Exception
    {
    }

    public class PasswordLengthException : Exception
    {
    }

    public class PasswordIsWrongException : Exception
    {
    }

    public class FileTypeIsNotSupportedException : Exception
    {
    }

    public class PdfInvalidException : Exception
    {
    }

    public class DongleValidateException : Exception
    {
    }

    public class WebAppClientException : Exception
    {
    }

    public class FileTooLargeException : Exception
    {
    }

    public class CorpusAnalyzeException : Exception
    {
    }

    public class MemoryLibAlreadyExistException : Exception
    {
    }

    public class MemoryItemAlreadyExistException : Exception
    {
    }

    public class TranslateReachLimitException : Exception
    {
    }
}
