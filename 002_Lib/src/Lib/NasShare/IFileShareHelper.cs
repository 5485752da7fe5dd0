/*
 * Contract the extension methods build on: a share root, plus creation of unique directories and
 * file paths.
 */
namespace Lib.NasShare
{
    public interface IFileShareHelper
    {
        string ShareRoot { get; }

        string CreateUniqueSharePath();

        string CreateUniqueTempPath();

        string CreateUniqueFile(string absolutePath, string ext);
    }
}
