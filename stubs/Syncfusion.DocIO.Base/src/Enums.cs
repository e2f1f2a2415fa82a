// Stand-in for Syncfusion Essential DocIO (Syncfusion.DocIO, Syncfusion.DocIO.DLS): the enumerations the callers name.
namespace Syncfusion.DocIO
{
    /// <summary>
    /// Only five formats here; DocIO's FormatType also names others, such as Rtf and Dotx.
    /// </summary>
    public enum FormatType
    {
        Automatic,
        Doc,
        Docx,
        Html,
        Txt
    }
}

namespace Syncfusion.DocIO.DLS
{
    public enum EntityType
    {
        WordDocument,
        Section,
        TextBody,
        Paragraph,
        Table,
        TableRow,
        TableCell,
        TextRange,
        Picture,
        BookmarkStart,
        BookmarkEnd,
        CheckBox,
        Break,
        Field,
        Undefined
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    public enum BorderStyle
    {
        None,
        Single,
        Double,
        Dot,
        DashLargeGap,
        Thick,
        Cleared
    }

    public enum HyperlinkType
    {
        None,
        FileLink,
        WebLink,
        EMailLink,
        Bookmark
    }

    public enum ImportOptions
    {
        UseDestinationStyles,
        KeepSourceFormatting,
        MergeFormatting,
        KeepTextOnly
    }

    public enum CssStyleSheetType
    {
        External,
        Internal,
        Inline
    }
}
