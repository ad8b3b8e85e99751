/*
 * Three-valued encryption choice where Blank, the zero default, differs from an explicit Yes or
 * No.
 */
namespace MmSearch
{
    public enum EncryptedType
    {
        Blank = 0,
        Yes,
        No
    }
}
