/*
 * Declares enums for automatic versus manual filing and for the ways a location guid can be
 * matched.
 */
namespace ValvaRo.Suggestions.Enums
{
    public enum FilingType
    {
        AutoFiling,
        ManualFiling
    }

    public enum LocationGuidMethodType
    {
        Body,
        ConversationID,
        Recipient_Sender,
        Subject_Identical,
        Subject_Partial,
        Subject_Split_ProjectCodes,
        Subject_Split_Only_Digits,
        Subject_Split_LettersOrDigits
    }
}
