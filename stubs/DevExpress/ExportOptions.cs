// Stand-in for the DevExpress.XtraPrinting export options (commercial, not served): only the members the service sets or reads.
namespace DevExpress.XtraPrinting
{
    public class ExportOptions
    {
        private readonly EmailOptions email = new EmailOptions();

        public EmailOptions Email
        {
            get { return email; }
        }
    }

    public class EmailOptions
    {
        public string Subject { get; set; }
    }

    public class HtmlExportOptions
    {
        public bool EmbedImagesInHTML { get; set; }
    }

    public enum ImageExportMode
    {
        SingleFile
    }

    public class ImageExportOptions
    {
        public ImageExportMode ExportMode { get; set; }
    }
}
