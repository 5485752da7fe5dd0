#pragma warning disable 1591
namespace ChatUrlClient
{
    using System = global::System;
    using Core.Model;

    using System.Threading.Tasks;

    /// <summary>
    /// Contract for getting chat page links; lang may be left null to use the service default.
    /// </summary>
    public interface IAppService
    {
        Task<System.String> CreateChatUrlAsync(System.String type,
            Core.Model.LanguageType? lang = null);
        
        Task<System.String> CreateThirdPartyChatUrlAsync(
            Core.Model.ProductType productType, Core.Model.LanguageType? lang);
    }
}
#pragma warning restore 1591
