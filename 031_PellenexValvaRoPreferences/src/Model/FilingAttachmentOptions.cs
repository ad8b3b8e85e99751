/*
 * Maps three filing flags (attachments only, separate, remove from message) to and from five
 * localized display strings for an attachment-filing choice, and also carries the settings for a
 * fixed-text entry window. The static constructor fills a table keyed by fixed option names with
 * resource strings. Every method looks options up through that table, so lists, defaults and
 * selections are all compared by their display text. GenerateApplicationOptions narrows the full
 * list by the locked flags, DefaultFileAttachmentOption picks the entry that matches the current
 * flags, and SettingValuesOnSelectionChange turns a chosen entry back into flags.
 * FixedTextWindowCaller only holds values given to its constructor.
 */
using System;
using System.Collections.Generic;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
namespace Pellenex.ValvaRo.Preferences.Model
{
    public static class FilingAttachmentOptions
    {
        /// <summary>
        /// Keyed by the fixed option names, with Properties.Resources strings as values; the
        /// strings are read once, when the static constructor runs.
        /// </summary>
        private static System.Collections.Hashtable attachmentsOptions;

        /// <summary>
        /// Runs once before the first use of the class; Hashtable.Add throws on a duplicate key,
        /// and the five keys here are distinct.
        /// </summary>
        static FilingAttachmentOptions()
        {
            attachmentsOptions = new System.Collections.Hashtable();
            attachmentsOptions.Add("AttachmentsOnly", Properties.Resources.FA_AttachmentsOnly);
            attachmentsOptions.Add("MessageAndCopyAttachments", Properties.Resources.FA_MessageAndCopyAttachments);
            attachmentsOptions.Add("MessageAndMoveAttachments", Properties.Resources.FA_MessageAndMoveAttachments);
            attachmentsOptions.Add("MessageWithAttachments", Properties.Resources.FA_MessageWithAttachments);
            attachmentsOptions.Add("MessageWithoutAttachments", Properties.Resources.FA_MessageWithoutAttachments);
        }

        /// <summary>
        /// Reloads the comboBox data based on the files settings.
        /// </summary>
        public static List<string> GenerateApplicationOptions(bool fileAttOnlyValue, bool fileAttSeparateValue, bool removeMsgAttValue, bool fileAttOnlyLocked, bool fileAttSeparateLocked, bool removeMsgAttLocked)
        {
            PreferencesLogger.Instance.Log("Generating Filing Attachment options", string.Empty, Diagnostics.ReportLevelType.Debug);
            // Starts from all five options in a fixed order, and each locked flag then removes the
            // entries that contradict its value; an unlocked flag removes nothing, whatever its
            // value.
            List<string> lookupValues = new List<string>();
            lookupValues.Add (Convert.ToString(attachmentsOptions["AttachmentsOnly"]));
            lookupValues.Add(Convert.ToString(attachmentsOptions["MessageAndCopyAttachments"]));
            lookupValues.Add(Convert.ToString(attachmentsOptions["MessageAndMoveAttachments"]));
            lookupValues.Add(Convert.ToString(attachmentsOptions["MessageWithAttachments"]));
            lookupValues.Add(Convert.ToString(attachmentsOptions["MessageWithoutAttachments"]));

            // List.Remove drops the first matching string and does nothing if that string is
            // already gone, so later rules that name an entry removed earlier don't clash.
            if (!fileAttOnlyValue && fileAttOnlyLocked)
            {
                lookupValues.Remove(Convert.ToString(attachmentsOptions["AttachmentsOnly"]));
            }
            // Attachments-only locked on leaves AttachmentsOnly as the only possible entry,
            // because no later rule removes it.
            if (fileAttOnlyValue && fileAttOnlyLocked)
            {
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageAndCopyAttachments"]));
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageAndMoveAttachments"]));
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageWithAttachments"]));
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageWithoutAttachments"]));
            }

            // Example: attachments-only locked off, separate locked on and remove locked on.
            // AttachmentsOnly goes first, then MessageWithAttachments and
            // MessageWithoutAttachments, then MessageAndCopyAttachments, which leaves only
            // MessageAndMoveAttachments.
            if (fileAttSeparateValue && fileAttSeparateLocked)
            {
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageWithAttachments"]));
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageWithoutAttachments"]));
            }
            if (!fileAttSeparateValue & fileAttSeparateLocked)
            {
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageAndCopyAttachments"]));
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageAndMoveAttachments"]));
            }

            if (removeMsgAttValue && removeMsgAttLocked)
            {
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageWithAttachments"]));
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageAndCopyAttachments"]));
            }
            if (!removeMsgAttValue & removeMsgAttLocked)
            {
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageAndMoveAttachments"]));
                lookupValues.Remove(Convert.ToString(attachmentsOptions["MessageWithoutAttachments"]));
            }
            return lookupValues;
        }

        /// <summary>
        /// selects the default filing attachment option based on the file value
        /// </summary>
        public static string DefaultFileAttachmentOption(bool fileAttOnlyValue, bool fileAttSeparateValue, bool removeMsgAttValue)
        {
            PreferencesLogger.Instance.Log("Generating Default Attachment options", string.Empty, Diagnostics.ReportLevelType.Debug);
            // The four branches with attachments-only off cover every combination of the other two
            // flags, and attachments-only on returns AttachmentsOnly whatever the others are.
            // Example: (false, true, false) gives MessageAndCopyAttachments.
            if (!fileAttOnlyValue && fileAttSeparateValue && removeMsgAttValue)
            {
                return Convert.ToString(attachmentsOptions["MessageAndMoveAttachments"]);
            }
            else if (!fileAttOnlyValue && fileAttSeparateValue && !removeMsgAttValue)
            {
                return Convert.ToString(attachmentsOptions["MessageAndCopyAttachments"]);
            }
            else if (!fileAttOnlyValue && !fileAttSeparateValue && removeMsgAttValue)
            {
                return Convert.ToString(attachmentsOptions["MessageWithoutAttachments"]);
            }
            else if (!fileAttOnlyValue && !fileAttSeparateValue && !removeMsgAttValue)
            {
                return Convert.ToString(attachmentsOptions["MessageWithAttachments"]);
            }
            else if (fileAttOnlyValue)
            {
                return Convert.ToString(attachmentsOptions["AttachmentsOnly"]);
            }

            return Convert.ToString(attachmentsOptions["MessageWithAttachments"]);
        }

        /// <summary>
        /// Modifies settings based on the selecting option.
        /// </summary>
        public static object[] SettingValuesOnSelectionChange(string comboBoxSelectedValue)
        {
            PreferencesLogger.Instance.Log("Modifying values on Attachment options selection change", string.Empty, Diagnostics.ReportLevelType.Debug);
            // These defaults stand when the string matches no option, for example null or empty
            // text, and the result is then {true, true, true}.
            bool isFileAttOnly = true;
            bool? isFileAttSeparate = true;
            bool? isRemoveMsgAtt = true;

            // The argument is compared by display text against the table, so it must come from the
            // same resources, such as an entry from GenerateApplicationOptions; with distinct
            // strings, at most one of these checks matches.
            if (comboBoxSelectedValue == Convert.ToString(attachmentsOptions["MessageAndMoveAttachments"]))
            {
                isFileAttOnly = false;
                isFileAttOnly = false;
                isFileAttSeparate = true;
                isRemoveMsgAtt = true;
            }
            // Example: MessageAndCopyAttachments gives {false, true, false}, and
            // DefaultFileAttachmentOption maps those flags back to the same entry.
            if (comboBoxSelectedValue == Convert.ToString(attachmentsOptions["MessageAndCopyAttachments"]))
            {
                isFileAttOnly = false;
                isFileAttSeparate = true;
                isRemoveMsgAtt = false;
            }
            if (comboBoxSelectedValue == Convert.ToString(attachmentsOptions["MessageWithoutAttachments"]))
            {
                isFileAttOnly = false;
                isFileAttSeparate = false;
                isRemoveMsgAtt = true;
            }
            if (comboBoxSelectedValue == Convert.ToString(attachmentsOptions["MessageWithAttachments"]))
            {
                isFileAttOnly = false;
                isFileAttSeparate = false;
                isRemoveMsgAtt = false;
            }
            if (comboBoxSelectedValue == Convert.ToString(attachmentsOptions["AttachmentsOnly"]))
            {
                isFileAttOnly = true;
                isFileAttSeparate = false;
                isFileAttSeparate = false;
            }
            // The array order is fixed as attachments-only, separate, remove, and callers read the
            // values by position. The first is a boxed bool; the other two are nullable bools that
            // always hold a value here, so they box as bool too.
            return new object[] { isFileAttOnly, isFileAttSeparate, isRemoveMsgAtt };
        }
    }

    /// <summary>
    /// Holds the name, message, illegal characters, whitespace flag and title for a fixed-text
    /// entry window; it only stores them and does no checking.
    /// </summary>
    public class FixedTextWindowCaller
    {
        /// <summary>
        /// fixedTextTitle falls back to "Enter fixed text..." when the caller omits it.
        /// </summary>
        public FixedTextWindowCaller(string name, string message, string illegalCharacters, bool onlyWhiteSpaceCharsAllowed, string fixedTextTitle = "Enter fixed text...")
        {
            Name = name;
            Message = message;
            IllegalCharacters = illegalCharacters;
            OnlyWhiteSpaceCharsAllowed = onlyWhiteSpaceCharsAllowed;
            FixedTextTitle = fixedTextTitle;
        }

        public string Name { set; get; }
        public string Message { set; get; }
        public string IllegalCharacters { set; get; }
        public bool OnlyWhiteSpaceCharsAllowed { set; get; }
        public string FixedTextTitle { set; get; }
    }
}
