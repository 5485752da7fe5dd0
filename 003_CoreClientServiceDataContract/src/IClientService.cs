/*
 * Declares the NetRpc service contract that clients call for login, session settings, document
 * translation and PDF or Word tools, translation memory and file libraries, corpus import, text
 * translation and building editor or chat URLs. At the interface level it gives every fault type a
 * status and error code pair and defines two API keys: "sid", read from a header named sid, and
 * "auth", read from the Authorization header. Most calls require the sid key and declare
 * not-logged-in faults, so a client is expected to log in first and send its session with later
 * calls. Long-running document calls take an upload stream, a callback that receives StepInfo
 * updates, and a cancellation token.
 */
using Core.ClientService.Model;
using Core.Model;
using NetRpc.Contract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace Core.ClientService.DataContract
{
    // Every fault type a method lists must also be registered below with a status code and an
    // error code. The pair is what tells one fault from another on the wire. Codes 202/1 to 202/36
    // are already taken and shared across all methods, so a new fault needs an unused pair.
    // Renumbering an existing entry would change how clients that are already deployed read that
    // fault.
    [HttpRoute("Client")]
    [HttpTrimAsync]
    [SecurityApiKeyDefine("sid", "sid", "")]
    [SecurityApiKeyDefine("auth", "Authorization", "auth2.0 token")]

    [FaultExceptionDefine(typeof(WordsIsNotEnoughException), 202, 1)]
    [FaultExceptionDefine(typeof(DueDateIsExpiredException), 202, 2)]
    [FaultExceptionDefine(typeof(FileHasNoWordsException), 202, 3)]
    [FaultExceptionDefine(typeof(DocumentHandlingException), 202, 4)]
    [FaultExceptionDefine(typeof(SourceLanguageIsWrongException), 202, 5)]
    [FaultExceptionDefine(typeof(PdfIsEncryptedException), 202, 6)]
    [FaultExceptionDefine(typeof(DataCenterRequestException), 202, 7)]
    [FaultExceptionDefine(typeof(PdfOperateException), 202, 8)]
    [FaultExceptionDefine(typeof(EngineTypeNotSupportTranslateException), 202, 9)]
    [FaultExceptionDefine(typeof(PagesIsNotEnoughException), 202, 10)]
    [FaultExceptionDefine(typeof(NotEditablePdfException), 202, 11)]
    [FaultExceptionDefine(typeof(NotSupportOcrException), 202, 12)]
    [FaultExceptionDefine(typeof(UserNameIsNullException), 202, 13)]
    [FaultExceptionDefine(typeof(PasswordIsNullException), 202, 14)]
    [FaultExceptionDefine(typeof(UserNameDoNotExistException), 202, 15)]
    [FaultExceptionDefine(typeof(UserNameOrPasswordIsWrongException), 202, 16)]
    [FaultExceptionDefine(typeof(UserNameLockedException), 202, 17)]
    [FaultExceptionDefine(typeof(WrongDomainTypeException), 202, 18)]
    [FaultExceptionDefine(typeof(DongleValidateAndMachineCodeOverLimitException), 202, 19)]
    [FaultExceptionDefine(typeof(MachineCodeOverLimitException), 202, 20)]
    [FaultExceptionDefine(typeof(WrongAppTypeException), 202, 21)]
    [FaultExceptionDefine(typeof(SessionDoNotExistException), 202, 22)]
    [FaultExceptionDefine(typeof(UserNotLoginedException), 202, 23)]
    [FaultExceptionDefine(typeof(UserLoginedOnOtherPlaceException), 202, 24)]
    [FaultExceptionDefine(typeof(PasswordMustHasOneCharException), 202, 25)]
    [FaultExceptionDefine(typeof(PasswordLengthException), 202, 26)]
    [FaultExceptionDefine(typeof(PasswordIsWrongException), 202, 27)]
    [FaultExceptionDefine(typeof(FileTypeIsNotSupportedException), 202, 28)]
    [FaultExceptionDefine(typeof(PdfInvalidException), 202, 29)]
    [FaultExceptionDefine(typeof(DongleValidateException), 202, 30)]
    [FaultExceptionDefine(typeof(WebAppClientException), 202, 31)]
    [FaultExceptionDefine(typeof(FileTooLargeException), 202, 32)]
    [FaultExceptionDefine(typeof(TranslateReachLimitException), 202, 33)]
    [FaultExceptionDefine(typeof(MemoryLibAlreadyExistException), 202, 34)]
    [FaultExceptionDefine(typeof(MemoryItemAlreadyExistException), 202, 35)]
    [FaultExceptionDefine(typeof(CorpusAnalyzeException), 202, 36)]
    [FaultExceptionDefine(typeof(AuthenticationException), 400, 1, "auth2.0 failed. eg. b")]
    public interface IClientService
    {
        // LoginByTokenAsync is the only method bound to the "auth" key, so its credential comes
        // from the Authorization header and not from a sid. AuthenticationException is also the
        // only fault registered outside the 202 family, as 400/1, and here it is declared with
        // status 400. The language name is passed in at login, while SetLanguageAsync changes it
        // for an existing session.
        [FaultException(typeof(AuthenticationException), 400)]
        [SecurityApiKey("auth")]
        Task<ClientLoginResult> LoginByTokenAsync(LoginApp app, DomainType domainType, string TwoLetterISOLanguageName);

        // GrpcIgnore keeps this call off the gRPC side, so only the other transports expose it. It
        // carries no SecurityApiKey, so it can be called before any session exists. Its fault list
        // is a subset of LoginAsync's and leaves out the dongle, machine-code and session faults.
        [GrpcIgnore]
        [FaultException(typeof(WordsIsNotEnoughException), 400)]
        [FaultException(typeof(PasswordIsNullException), 400)]
        [FaultException(typeof(UserNameDoNotExistException), 400)]
        [FaultException(typeof(UserNameOrPasswordIsWrongException), 400)]
        [FaultException(typeof(UserNameLockedException), 400)]
        [FaultException(typeof(WrongDomainTypeException), 400)]
        [FaultException(typeof(WrongAppTypeException), 400)]
        Task<ClientLoginResult> LoginTestAsync(LoginTestParam param);

        // LoginAsync needs no key, because it is the call that starts a session. Of the login
        // calls, only this one declares the dongle and machine-code limit faults, 202/19, 202/20
        // and 202/30. Every fault here is sent with status 400.
        [FaultException(typeof(WordsIsNotEnoughException), 400)]
        [FaultException(typeof(PasswordIsNullException), 400)]
        [FaultException(typeof(UserNameDoNotExistException), 400)]
        [FaultException(typeof(UserNameOrPasswordIsWrongException), 400)]
        [FaultException(typeof(UserNameLockedException), 400)]
        [FaultException(typeof(WrongDomainTypeException), 400)]
        [FaultException(typeof(DongleValidateAndMachineCodeOverLimitException), 400)]
        [FaultException(typeof(DongleValidateException), 400)]
        [FaultException(typeof(MachineCodeOverLimitException), 400)]
        [FaultException(typeof(WrongAppTypeException), 400)]
        [FaultException(typeof(SessionDoNotExistException), 400)]
        Task<ClientLoginResult> LoginAsync(LoginParam param);

        // Takes only a user name and no session, so it can run before login. Its one declared
        // fault, 202/15, is raised with status 400 when the name is unknown.
        [FaultException(typeof(UserNameDoNotExistException), 400)]
        Task<UserTypeResult> GetUserTypeAsync(string userName);

        // The lang argument defaults to null, so callers can omit it. This call declares no
        // faults, unlike GetUserDomainTypesAsync, which returns the list for the logged-in user
        // and declares the three session faults.
        [SecurityApiKey("sid")]
        Task<IList<DomainTypeItem>> GetDomainTypesListAsync(string lang = null);

        // Returns the domain types of the user behind the sid. All three faults are session checks
        // with status 400: not logged in, logged in elsewhere, or no such session.
        [FaultException(typeof(UserNotLoginedException), 400)]
        [FaultException(typeof(UserLoginedOnOtherPlaceException), 400)]
        [FaultException(typeof(SessionDoNotExistException), 400)]
        [SecurityApiKey("sid")]
        Task<IList<DomainTypeItem>> GetUserDomainTypesAsync();

        // Sets the current domain type for the session's user and declares the same three session
        // faults as the getter above it.
        [FaultException(typeof(UserNotLoginedException), 400)]
        [FaultException(typeof(UserLoginedOnOtherPlaceException), 400)]
        [FaultException(typeof(SessionDoNotExistException), 400)]
        [SecurityApiKey("sid")]
        Task SetUserCurrentDomainTypeAsync(DomainType domainType);


        // Unlike SetUserCurrentDomainTypeAsync, this call declares only WrongDomainTypeException
        // and none of the session faults, so an invalid domain type is the only failure its
        // contract names.
        [SecurityApiKey("sid")]
        [FaultException(typeof(WrongDomainTypeException), 400)]
        Task SetDomainTypeAsync(DomainType domainType);

        // Returns the SecretLevel of the user behind the sid. It declares the same session faults
        // as the other per-user getters.
        [FaultException(typeof(UserNotLoginedException), 400)]
        [FaultException(typeof(UserLoginedOnOtherPlaceException), 400)]
        [FaultException(typeof(SessionDoNotExistException), 400)]
        [SecurityApiKey("sid")]
        Task<SecretLevel> GetUserSecretAsync();

        // Takes the same LoginParam as LoginAsync and also needs no key. It declares a narrower
        // fault list with no dongle, machine-code or session faults, and each is sent with status
        // 400.
        [FaultException(typeof(UserNameDoNotExistException), 400)]
        [FaultException(typeof(UserNameOrPasswordIsWrongException), 400)]
        [FaultException(typeof(UserNameLockedException), 400)]
        [FaultException(typeof(WrongDomainTypeException), 400)]
        [FaultException(typeof(WrongAppTypeException), 400)]
        Task<ClientLoginResult> LoginByFingerAsync(LoginParam param);

        // PreTranslateFileAsync is the step of the file-translation flow that receives the upload
        // stream. Its faults carry no status code, unlike the login calls, which pass 400.
        // Progress reaches the caller through cb as StepInfo values.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<PreTranslateFileResult> PreTranslateFileAsync(PreTranslateFileParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);

        // This method takes the part's index and the engine type, and no stream. It therefore
        // depends on a file prepared earlier in the same session, which points to
        // PreTranslateFileAsync.
        // TaskCanceledException is declared, so cancelling the token reaches the caller as that
        // fault.
        [FaultException(typeof(WordsIsNotEnoughException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(TaskCanceledException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(SourceLanguageIsWrongException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(FileHasNoWordsException))]
        [FaultException(typeof(PdfIsEncryptedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(DataCenterRequestException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(EngineTypeNotSupportTranslateException))]
        [FaultException(typeof(FileTooLargeException))]
        [FaultException(typeof(TranslateReachLimitException))]
        [SecurityApiKey("sid")]
        Task<FileResult> TranslateFileAsync(TranslateFileParam param, Func<StepInfo, Task> cb, CancellationToken token);

        // MergeFileAsync takes only the engine type, the callback and the token. It works on
        // whatever the session already holds, so call it only after the translate steps have
        // finished.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> MergeFileAsync(MergeFileParam param, Func<StepInfo, Task> cb, CancellationToken token);

        // Imports a translation memory library from the uploaded stream and reports progress
        // through cb. It returns no value, so a caller learns of failure only through one of the
        // three declared faults.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task ImportMemoryLibAsync(ImportMemoryLibParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);

        // Builds a translated file from an existing file library entry described by
        // ExportFileParam, so no stream is uploaded. Besides the session and data-center faults,
        // it can raise DocumentHandlingException (202/4).
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> TranslateFileByFileLibIdAsync(ExportFileParam param, Func<StepInfo, Task> cb, CancellationToken token);

        // The document tools from here to DecryptPdfAsync share the same eleven declared faults:
        // unsupported file type, OCR, non-editable or invalid PDF, page count, due date, session
        // and data-center errors. A change to one list does not carry over to the others.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> PdfConvertAsync(PdfConvertParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);/*pdf到word*/

        // Converts the uploaded stream to PDF. It uses ToPdfParam, the same parameter type that
        // PdfToImagePdfAsync takes.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> ToPdfAsync(ToPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);

        // Shares ToPdfParam with ToPdfAsync, so any field added there affects both calls. The
        // result is returned as a FileResult, like the other tools.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> PdfToImagePdfAsync(ToPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);/*pdf转换为整页图片的pdf*/

        // Extracts pages from the uploaded PDF. The pages to keep are described by
        // ExtractPdfParam, and the call declares the shared eleven-fault list.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> ExtractPdfPagesAsync(ExtractPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);/*抽取pdf指定页*/

        // Rotates the uploaded PDF according to PdfRotateParam and returns the output as a single
        // FileResult.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> PdfRotateAsync(PdfRotateParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);/*旋转pdf*/

        // Although the split yields several documents, the contract returns one FileResult, so all
        // the outputs must come back through that single result.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> SplitPdfAsync(SplitPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);/*pdf拆分为多个*/

        // MergePdfAsync and MergeWordAsync take one stream per input document, in the order of
        // InputFileNameList.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> MergePdfAsync(MergePdfParam param, List<Stream> streams, Func<StepInfo, Task> cb, CancellationToken token);/*合并pdf*/

        // Like MergePdfAsync, it takes a list of streams, one per input document. It declares the
        // shared document-tool faults, PDF ones included.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> MergeWordAsync(MergeWordParam param, List<Stream> streams, Func<StepInfo, Task> cb, CancellationToken token);/*合并word*/

        // Of the document tools, SplitWordAsync is the only one that declares
        // TaskCanceledException, so cancelling its token is part of its declared contract, while
        // the other tools list no such fault.
        [FaultException(typeof(TaskCanceledException))]
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> SplitWordAsync(SplitWordParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);/*word拆分为多个*/

        // Unlike the other tools, it returns a plain int page count and no FileResult, yet it
        // still takes a stream, callback and token and declares the full eleven-fault list.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<int> GetWordPageCountAsync(WordPageParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);

        // Encrypts the uploaded PDF using EncryptPdfParam. DecryptPdfAsync below is its
        // counterpart, and both declare the same faults.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> EncryptPdfAsync(EncryptPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);/*pdf加密*/

        // Decrypts the uploaded PDF using DecryptPdfParam. It has the same signature shape and
        // fault list as EncryptPdfAsync.
        [FaultException(typeof(FileTypeIsNotSupportedException))]
        [FaultException(typeof(NotSupportOcrException))]
        [FaultException(typeof(NotEditablePdfException))]
        [FaultException(typeof(DocumentHandlingException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(PagesIsNotEnoughException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(PdfInvalidException))]
        [FaultException(typeof(PdfOperateException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<FileResult> DecryptPdfAsync(DecryptPdfParam param, Stream stream, Func<StepInfo, Task> cb, CancellationToken token);/*pdf解密*/

        // The document tools call back once their result file is ready, with the StepInfo that
        // names it; this call fetches that file.
        [SecurityApiKey("sid")]
        Task<FileResult> GetFileResult(StepInfo step);

        // Changes the language of an existing session, the same language that LoginByTokenAsync
        // receives at login. It declares the three session faults with status 400.
        [FaultException(typeof(UserNotLoginedException), 400)]
        [FaultException(typeof(UserLoginedOnOtherPlaceException), 400)]
        [FaultException(typeof(SessionDoNotExistException), 400)]
        [SecurityApiKey("sid")]
        Task SetLanguageAsync(string twoLetterISOLanguageName);

        // TracerIgnore leaves this call out of tracing, which keeps frequent keep-alive calls out
        // of the trace output. It still requires the sid key and declares no faults.
        [TracerIgnore]
        [SecurityApiKey("sid")]
        Task HeartbeatAsync();

        // The faults cover both the password rules (null, length, at least one required character,
        // wrong old password) and the session checks. None of these faults carries a status code.
        [FaultException(typeof(UserNameDoNotExistException))]
        [FaultException(typeof(PasswordIsNullException))]
        [FaultException(typeof(PasswordLengthException))]
        [FaultException(typeof(PasswordMustHasOneCharException))]
        [FaultException(typeof(PasswordIsWrongException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [SecurityApiKey("sid")]
        Task ChangePasswordAsync(string oldPassword, string newPassword);

        // Requires a session and declares only the unknown-user and missing-session faults, not
        // the not-logged-in ones that most sid calls list.
        [FaultException(typeof(UserNameDoNotExistException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [SecurityApiKey("sid")]
        Task UnRemindModifyPwdAsync();

        #region 翻译记忆库

        // Creates a memory library for the given domain id. MemoryLibAlreadyExistException
        // (202/34) is declared only here, for a library that already exists.
        [FaultException(typeof(MemoryLibAlreadyExistException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task AddMemoryLibAsync(ulong domainId);

        // Returns the domains available to the session's user. Its ids are the ulong values that
        // AddMemoryLibAsync and AddOrUpdateMemoryItemsAsync take.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<List<Domain>> GetDomainsAsync();

        // Lists the memory libraries of the session's user. Their ids feed GetMemoryItemsAsync,
        // AddOrUpdateMemoryItemAsync and DeleteMemoryLibAsync.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<List<MemoryLib>> GetMemoryLibsAsync();

        // Returns one page of items from a memory library. The language, date and sort-order
        // parameters are nullable, so a caller may pass null for any of them, while pageIndex and
        // pageSize must always be given.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<PageResult<MemoryItem>> GetMemoryItemsAsync(ulong memoryLibId, string searchText, LanguageType? srcLang, LanguageType? tgtLang, DateTimeOffset? dateFrom, DateTimeOffset? dateTo, int pageIndex, int pageSize, bool? isCreateTimeAsc);

        // Updates one memory item by id, replacing both its source and target text in a single
        // call.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task UpdateMemoryItemAsync(ulong memoryItemId, string srcContent, string tgtContent);

        // Adds or updates a single item with explicit source and target languages. It is the only
        // call that declares MemoryItemAlreadyExistException (202/35).
        [FaultException(typeof(MemoryItemAlreadyExistException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task AddOrUpdateMemoryItemAsync(ulong memoryLibId, LanguageType srcLang, LanguageType tgtLang, string srcContent, string tgtContent);


        // Deletes a whole memory library by id and declares the same four session and data-center
        // faults as the other memory calls.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task DeleteMemoryLibAsync(ulong memoryLibId);

        // Deletes several memory items in one call, taking a list of ids.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task DeleteMemoryItemsAsync(List<ulong> memoryItemIds);

        // The return type is fully qualified because both Core.ClientService.Model and System.IO
        // are imported, and a bare File would clash with System.IO.File.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<PageResult<Core.ClientService.Model.File>> GetFileLibsAsync(FileLibParam param);

        // Lists the items of one file library, selected by an id from GetFileLibsAsync.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<List<FileItem>> GetFileItemsAsync(ulong fileLibId);

        // Writes a batch of memory items tied to both a domain and a file library. Unlike
        // AddOrUpdateMemoryItemAsync, it declares no already-exists fault.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task AddOrUpdateMemoryItemsAsync(ulong domainId, ulong fileLibId, List<MemoryItemForAdd> items);

        // Deletes several file libraries in one call, using ids taken from GetFileLibsAsync.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task DeleteFileLibsAsync(List<ulong> fileLibIds);

        // Updates file items in a batch. Each UpdateFileItem carries the data for one item.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(SessionDoNotExistException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task UpdateFileItemsAsync(List<UpdateFileItem> items);


        #endregion

        // Ends the session and declares no faults, so the contract names no error for an unknown
        // or already closed session.
        [SecurityApiKey("sid")]
        Task LogoutAsync();


        // Returns the remaining word allowance as a UserWord, with the session faults sent as
        // status 400.
        [FaultException(typeof(UserNotLoginedException), 400)]
        [FaultException(typeof(UserLoginedOnOtherPlaceException), 400)]
        [FaultException(typeof(SessionDoNotExistException), 400)]
        [SecurityApiKey("sid")]
        Task<UserWord> GetRemainWordsAsync();

        // The lang argument defaults to null, as in GetDomainTypesListAsync. This variant is per
        // user and declares the three session faults.
        [FaultException(typeof(UserNotLoginedException), 400)]
        [FaultException(typeof(UserLoginedOnOtherPlaceException), 400)]
        [FaultException(typeof(SessionDoNotExistException), 400)]
        [SecurityApiKey("sid")]
        Task<List<LanguageTypeInfo>> GetUserLanguageTypeList(string lang = null);

        // Only the corpus fault (202/36) carries status 400. The session and document faults here
        // declare no status code, so their status pair comes from the interface registrations
        // alone.
        [FaultException(typeof(CorpusAnalyzeException), 400)]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(DocumentHandlingException))]
        [SecurityApiKey("sid")]
        Task<CorpusResult> CorpusAnalyzeAsync(Stream stream);

        // Analyzes the uploaded stream as corpus pairs and returns a CorpusPairResult. Its faults
        // match CorpusAnalyzeAsync.
        [FaultException(typeof(CorpusAnalyzeException), 400)]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(DocumentHandlingException))]
        [SecurityApiKey("sid")]
        Task<CorpusPairResult> CorpusPairAnalyzeAsync(Stream stream);

        // Imports corpus pairs passed in ImportCorpusPairs. It takes no stream, so the pairs
        // travel inside the parameter object.
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task AddCorpusPairsAsync(ImportCorpusPairs param);

        // 翻译
        [FaultException(typeof(WordsIsNotEnoughException))]
        [FaultException(typeof(DueDateIsExpiredException))]
        [FaultException(typeof(UserNotLoginedException))]
        [FaultException(typeof(SourceLanguageIsWrongException))]
        [FaultException(typeof(UserLoginedOnOtherPlaceException))]
        [FaultException(typeof(DataCenterRequestException))]
        [SecurityApiKey("sid")]
        Task<string> TranslateTextsAsync(TranslateTextsParam data);

        // 未登录翻译写作接口
        [FaultException(typeof(DataCenterRequestException))]
        Task<string> TranslateTextsNoLoginAsync(TranslateTextsParam data);

        // Shares a translated file from the file library with an email address. It declares no
        // faults.
        [SecurityApiKey("sid")]
        Task ShareTranslateFileAsync(ulong fileLibId, string email);

        // Shares text sent as a stream. The language pair is nullable, so either side may be left
        // as null.
        [SecurityApiKey("sid")]
        Task ShareTranslateTextsAsync(Stream stream, string email, string fileName, LanguageType? srcLang, LanguageType? tgtLang);

        // Returns the LanguageType for the given text. It declares no faults and needs a session.
        [SecurityApiKey("sid")]
        Task<LanguageType> GetTranslateTextsLangAsync(string text);

        // The Create…Url calls from here to CreateTermUrlAsync each take a parameter object,
        // return the URL as a string and require a session. None of them declares a fault.
        [SecurityApiKey("sid")]
        Task<string> CreateChatUrlAsync(ChatUrlParam param);

        // The third-party chat variant uses its own ThirdPartyChatUrlParam, not ChatUrlParam.
        [SecurityApiKey("sid")]
        Task<string> CreateThirdPartyChatUrlAsync(ThirdPartyChatUrlParam param);

        // Both translated-edit URL calls take TranslatedEditUrlParam, so one field change affects
        // both of them.
        [SecurityApiKey("sid")]
        Task<string> CreateTranslatedEditUrlAsync(TranslatedEditUrlParam param);

        // This is the third-party counterpart of CreateTranslatedEditUrlAsync and shares its
        // parameter type.
        [SecurityApiKey("sid")]
        Task<string> CreateThirdPartyTranslatedEditUrlAsync(TranslatedEditUrlParam param);

        // Builds an align URL from AlignUrlParam and returns it as a string.
        [SecurityApiKey("sid")]
        Task<string> CreateAlignUrlAsync(AlignUrlParam param);

        // Builds a library URL from LibraryUrlParam and returns it as a string.
        [SecurityApiKey("sid")]
        Task<string> CreateLibraryUrlAsync(LibraryUrlParam param);

        // Builds a term URL from TermUrlParam and returns it as a string.
        [SecurityApiKey("sid")]
        Task<string> CreateTermUrlAsync(TermUrlParam param);


        // Carries no SecurityApiKey and declares no faults, so it is reachable without a session.
        // It takes a user name and returns a string.
        Task<string> GetThirdUserInfo(string userName);

        // Also needs no key, so a client can fetch the finger configuration before logging in with
        // LoginByFingerAsync.
        Task<FingerConfig> GetFingerConfig();

        // Reports progress as a double, not as the StepInfo callbacks the document tools use. It
        // needs no session key and declares no faults.
        Task<WordStatisticsOutputDto> StatisticsWordAsync(WordStatisticsInputDto input, Stream stream, Func<double, Task> progress, CancellationToken cancellation);
    }
}
