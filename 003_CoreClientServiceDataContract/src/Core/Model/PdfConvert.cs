/*
 * Declares the PDF conversion enums and two classes without members that PdfConvertParam and
 * PdfRotateParam use.
 */
namespace Core.Model.PdfConvert
{
    public enum PdfConvertType
    {
    }

    public enum PdfConvertMode
    {
    }

    public enum CS_PdfConvertStep
    {
        UploadFile,
        DownloadFile,
        Completed
    }

    public class PdfFixSettings
    {
    }

    public class PdfPageRotate
    {
    }
}
