/*
 * Three-valued attachments choice where Blank, the zero default, differs from an explicit Yes or
 * No.
 */
namespace MmSearch
{
    public enum AttachmentsType
    {
        Blank = 0,
        Yes,
        No
    }
}
