
// <summary>
// Defines Calveria' File Path Enumeration.
// </summary>
namespace Integration
{
    /// <summary>
    /// Enumeration List for Calveria File Paths.
    /// </summary>
    enum AbFilePath
    {
        /// <summary>
        /// Member order sets the underlying values; insert new paths only at the end.
        /// </summary>
        Application,
        Reports,
        Resource,
        Configuration,
        Users,
        Temp,
        Synchronization,
        Backup,
        Help,
        XMLSchema,
        ImportLog,
        ImportExcelFormat,
        WindowsTemp,
        MDBData,
        UpdateStructure,
        GridConfig,
        ServiceLog,
        HtmlMails,
        docLink,
        docBlankFormat,
        GSTRFiling,
        Whatsapp,
        AmazonReport,
        DocumentAttachment
    }
}
