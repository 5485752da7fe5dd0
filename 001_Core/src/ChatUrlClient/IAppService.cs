/*
 * Declares asynchronous operations that return chat URL strings, chosen by a type string or a
 * product, with an optional language.
 */
namespace ChatUrlClient
{
    using Core.Model;

    using System.Threading.Tasks;

    public interface IAppService
    {
        Task<string> CreateChatUrlAsync(string type,
            LanguageType? lang = null);
        
        Task<string> CreateThirdPartyChatUrlAsync(
            ProductType productType, LanguageType? lang);
    }
}
