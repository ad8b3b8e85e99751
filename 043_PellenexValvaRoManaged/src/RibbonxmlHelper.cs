/*
 * Builds Office ribbon XML at run time with System.Xml. One path takes an existing ribbon document
 * and appends a contextualTabs element holding appointment and recurring-appointment tab sets,
 * plus an inline-compose tab set when Connect.OutlookVersion is above 14, then returns the whole
 * document as text. The other path builds a detached menu element for a quick-search dropdown
 * whose buttons depend on the selection count and on whether the selected object is a mail item.
 * Small factories create the controls, and callers set each id afterwards so one factory can serve
 * several tab sets.
 */
using System;
using System.IO;
using System.Xml;
using Pellenex.ValvaRo.FilingUI;
using Pellenex.ValvaRo.FilingUI.Model;
using Pellenex.Diagnostics;
using Cyredor.DmLib.Clr;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// This class is used for creating dynamic RibbonXML.
    /// </summary>
    public static class RibbonxmlHelper
    {
        /// <summary>
        /// Generate contextual tab menus specifically for inline response and appointment items.
        /// </summary>
        /// <param name="ribbonXML">existing/current ribbon</param>
        /// <returns>new ribbon contextual menu</returns>
        public static string BuildContextualTabMenuXML(string ribbonXML)
        {
            XmlDocument XMLDoc = new XmlDocument();

            // Malformed input makes Load throw XmlException. Nothing here catches it, so the
            // caller sees the failure.
            XMLDoc.Load(new StringReader(ribbonXML));

            // New elements are created in this namespace so they match the existing customUI
            // document. In any other namespace they would serialise with their own xmlns and fall
            // outside the ribbon schema.
            const string nameSpace = "http://schemas.microsoft.com/office/2009/07/customui";

            // Navigation is positional. FirstChild is taken to be a node before the root, such as
            // the XML declaration, its NextSibling the root element, and that element's first
            // child the ribbon. Input without a leading node, or with a comment before the ribbon
            // element, lands on null or on the wrong node and throws.
            XmlNode rootNode = XMLDoc.FirstChild;
            XmlNode RibbonNode = rootNode.NextSibling.FirstChild;

            XmlElement tabMenuNode = XMLDoc.CreateElement("contextualTabs", nameSpace);

            // The inline-compose tab set is added only when the version number is greater than 14,
            // and it goes first. The two appointment tab sets are always added after it.
            if (Connect.OutlookVersion > 14)
            {
                XmlElement tabSetInlineMsg = CreateInlineComposeTabset(XMLDoc, nameSpace);
                tabMenuNode.AppendChild(tabSetInlineMsg);
            }

            XmlElement tabSetNode = CreateAppointmentTabset(XMLDoc, nameSpace);
            tabMenuNode.AppendChild(tabSetNode);
            XmlElement tabSetNode2 = CreateRecurringAppointmentTabset(XMLDoc, nameSpace);
            tabMenuNode.AppendChild(tabSetNode2);

            // contextualTabs is appended after whatever the ribbon already holds, so it becomes
            // the ribbon element's last child.
            RibbonNode.AppendChild(tabMenuNode);

            // OuterXml of the document includes the declaration node, so the returned string keeps
            // the leading node that the input had.
            return XMLDoc.OuterXml;
        }

        /// <summary>
        /// Builds an xml string for the quick search menu
        /// </summary>
        /// <param name="selectedObject"></param>
        /// <param name="ribbonMode"></param>
        /// <param name="itemsSelected"></param>
        /// <returns></returns>
        public static string BuildQuickSearchXml(object selectedObject, RibbonMode ribbonMode, int itemsSelected)
        {
            // The document only serves as a node factory. The menu is never appended to it, and
            // OuterXml of a detached element still serialises the element with all its children.
            XmlDocument xmlDocDropdown = new XmlDocument();

            XmlElement container = xmlDocDropdown.CreateElement("menu");
            // The menu and its buttons are created with no namespace, and the default namespace is
            // written as a plain xmlns attribute. Once the returned text is parsed again, every
            // button falls under it. Explorer and Inspector each get a different customui
            // namespace URI, and any other RibbonMode leaves the menu with no xmlns.
            if (ribbonMode == RibbonMode.Explorer)
            {
                container.SetAttribute("xmlns", "http://schemas.microsoft.com/office/2009/07/customui");
            }
            else if (ribbonMode == RibbonMode.Inspector)
            {
                container.SetAttribute("xmlns", "http://schemas.microsoft.com/office/2006/01/customui");
            }

            // BuildQuickSearchOptions appends to the menu and returns the same element. The
            // reassignment therefore leaves container pointing at the same object.
            container = BuildQuickSearchOptions(xmlDocDropdown, selectedObject, container, itemsSelected);

            return container.OuterXml;
        }

        /// <summary>
        /// Nests tabSet, tab, group and buttons in that order under built-in idMso targets, reusing
        /// the shared button factories and giving each button its own id. The group and button ids
        /// here must differ from those in the appointment tab sets, because ids within one ribbon
        /// have to be unique.
        /// </summary>
        private static XmlElement CreateInlineComposeTabset(XmlDocument xmlDoc, string currentNameSpace)
        {
            XmlElement elementGroup = xmlDoc.CreateElement("group", currentNameSpace);
            elementGroup.SetAttribute("label", "ValvaRo");
            elementGroup.SetAttribute("id", "GroupValvaRoInlineResponse2");

            XmlElement elementTabSet = xmlDoc.CreateElement("tabSet", currentNameSpace);
            elementTabSet.SetAttribute("idMso", "TabComposeTools");

            XmlElement ElementTab = xmlDoc.CreateElement("tab", currentNameSpace);
            ElementTab.SetAttribute("idMso", "TabMessage");


            XmlElement elementSearchButton = CreateSearchButtonElement(xmlDoc, currentNameSpace);
            elementSearchButton.SetAttribute("id", "SearchInlineButton");

            XmlElement elementCommentButton = CreateCommentButtonElement(xmlDoc, currentNameSpace);
            elementCommentButton.SetAttribute("id", "CommentInlineButton");


            elementGroup.AppendChild(elementSearchButton);
            elementGroup.AppendChild(elementCommentButton);


            ElementTab.AppendChild(elementGroup);
            elementTabSet.AppendChild(ElementTab);

            return elementTabSet;
        }

        private static XmlElement CreateAppointmentTabset(XmlDocument xmlDoc, string currentNameSpace)
        {
            XmlElement elementGroup = xmlDoc.CreateElement("group", currentNameSpace);
            elementGroup.SetAttribute("label", "ValvaRo");
            // Each tab-set builder uses a different group id suffix, which keeps the ids distinct
            // when all three sit in the same contextualTabs element.
            elementGroup.SetAttribute("id", "GroupValvaRoInlineResponse3");

            XmlElement elementTabSet = xmlDoc.CreateElement("tabSet", currentNameSpace);
            elementTabSet.SetAttribute("idMso", "TabSetAppointment");

            XmlElement ElementTab = xmlDoc.CreateElement("tab", currentNameSpace);
            ElementTab.SetAttribute("idMso", "TabAppointment");

            XmlElement elementSearchButton = CreateSearchButtonElement(xmlDoc, currentNameSpace);
            elementSearchButton.SetAttribute("id", "SearchButtonAppointment");


            XmlElement elementFileEmailButton = CreateFileEmailButton(xmlDoc, currentNameSpace);
            elementFileEmailButton.SetAttribute("id", "FileEmailsAppointmentExplorer");


            XmlElement elementDynamicFileEmailsButton = CreateDynamicFileEmailMenu(xmlDoc, currentNameSpace);
            elementDynamicFileEmailsButton.SetAttribute("id", "DynamicFileEmailsAppointmentExplorer");


            // Append order sets the order shown in the group: the file button, then the dynamic
            // file menu, then Search.
            elementGroup.AppendChild(elementFileEmailButton);
            elementGroup.AppendChild(elementDynamicFileEmailsButton);
            elementGroup.AppendChild(elementSearchButton);

            ElementTab.AppendChild(elementGroup);
            elementTabSet.AppendChild(ElementTab);

            return elementTabSet;
        }

        /// <summary>
        /// Same structure as the appointment tab set but with Rec-prefixed ids, so both tab sets
        /// can be present in one ribbon without duplicate ids.
        /// </summary>
        private static XmlElement CreateRecurringAppointmentTabset(XmlDocument xmlDoc, string currentNameSpace)
        {
            XmlElement elementGroup = xmlDoc.CreateElement("group", currentNameSpace);
            elementGroup.SetAttribute("label", "ValvaRo");
            elementGroup.SetAttribute("id", "GroupValvaRoInlineResponse4");

            XmlElement elementTabSet = xmlDoc.CreateElement("tabSet", currentNameSpace);
            elementTabSet.SetAttribute("idMso", "TabSetReccurringAppointment");

            XmlElement ElementTab = xmlDoc.CreateElement("tab", currentNameSpace);
            ElementTab.SetAttribute("idMso", "TabRecurringAppointment");

            XmlElement elementSearchButton = CreateSearchButtonElement(xmlDoc, currentNameSpace);
            elementSearchButton.SetAttribute("id", "SearchButtonRecAppointment");


            XmlElement elementFileEmailButton = CreateFileEmailButton(xmlDoc, currentNameSpace);
            elementFileEmailButton.SetAttribute("id", "FileEmailsRecAppointmentExplorer");


            XmlElement elementDynamicFileEmailsButton = CreateDynamicFileEmailMenu(xmlDoc, currentNameSpace);
            elementDynamicFileEmailsButton.SetAttribute("id", "DynamicFileEmailsRecAppointmentExplorer");


            elementGroup.AppendChild(elementFileEmailButton);
            elementGroup.AppendChild(elementDynamicFileEmailsButton);
            elementGroup.AppendChild(elementSearchButton);

            ElementTab.AppendChild(elementGroup);
            elementTabSet.AppendChild(ElementTab);

            return elementTabSet;
        }

        // ########### Explorer/Inspector Elements
        private static XmlElement CreateFileEmailButton(XmlDocument xmlDoc, string currentNameSpace)
        {
            XmlElement elementButton = xmlDoc.CreateElement("button", currentNameSpace);
            elementButton.SetAttribute("label", "File Email");
            elementButton.SetAttribute("size", "large");
            elementButton.SetAttribute("image", "OnFileAdvanced");
            elementButton.SetAttribute("keytip", "SE");
            elementButton.SetAttribute("onAction", "OnRibbonControlAction");
            elementButton.SetAttribute("getEnabled", "OnCommonEnabled");
            elementButton.SetAttribute("getVisible", "OnCommonVisible");

            return elementButton;
        }

        /// <summary>
        /// Shares label, image and keytip with the plain file button. Both carry getVisible, so the
        /// callback decides at run time which of the two shows. The menu's items come from the
        /// getContent callback when the menu opens.
        /// </summary>
        private static XmlElement CreateDynamicFileEmailMenu(XmlDocument xmlDoc, string currentNameSpace)
        {
            XmlElement newElement = xmlDoc.CreateElement("dynamicMenu", currentNameSpace);
            newElement.SetAttribute("label", "File Email");
            newElement.SetAttribute("size", "large");
            newElement.SetAttribute("image", "OnFileAdvanced");
            newElement.SetAttribute("getContent", "OnGetDynamicContentExplorer");
            newElement.SetAttribute("screentip", "File selected email/s");
            newElement.SetAttribute("keytip", "SE");
            newElement.SetAttribute("getVisible", "OnCommonVisible");
            newElement.SetAttribute("getEnabled", "OnCommonEnabled");

            return newElement;
        }

        /// <summary>
        /// Creates the search button element.
        /// </summary>
        /// <returns>Returns a button XML Element object with content.</returns>
        private static XmlElement CreateSearchButtonElement(XmlDocument xmlDoc, string currentNameSpace)
        {
            // The following line creates the element button.
            XmlElement elementButton = xmlDoc.CreateElement("button", currentNameSpace);

            elementButton.SetAttribute("label", "Search");
            elementButton.SetAttribute("size", "large");
            elementButton.SetAttribute("image", "OnSearch");
            elementButton.SetAttribute("keytip", "SE");
            elementButton.SetAttribute("screentip", "Search filed emails");
            elementButton.SetAttribute("onAction", "OnSearchButtonAction");
            elementButton.SetAttribute("getEnabled", "OnSearchDropDownEnabled");

            // Return the complete search button element with its content.
            return elementButton;
        }

        /// <summary>
        /// Creates the comment button element.
        /// </summary>
        /// <returns>Returns a button XML Element object with content.</returns>
        private static XmlElement CreateCommentButtonElement(XmlDocument xmlDoc, string currentNameSpace)
        {
            // The following line creates the element button.
            XmlElement elementButton = xmlDoc.CreateElement("button", currentNameSpace);

            // Shares the onAction callback with the file button. That handler can tell the two
            // apart only by the control id, which the caller sets.
            elementButton.SetAttribute("label", "Comment");
            elementButton.SetAttribute("size", "large");
            elementButton.SetAttribute("image", "OnComment");
            elementButton.SetAttribute("keytip", "OM");
            elementButton.SetAttribute("screentip", "Add free text that can be searched later");
            elementButton.SetAttribute("onAction", "OnRibbonControlAction");
            elementButton.SetAttribute("getEnabled", "OnCommonEnabled");

            return elementButton;
        }

        /// <summary>
        /// Built without a namespace, like the quick-search buttons, so it takes its namespace only
        /// from an enclosing xmlns such as the one BuildQuickSearchXml writes. It gets no id, and
        /// its label comes from the getLabel callback.
        /// </summary>
        private static XmlElement CreatePauseIndexerButton(XmlDocument xmlDoc)
        {
            XmlElement elementButton = xmlDoc.CreateElement("button");
            elementButton.SetAttribute("getLabel", "OnPauseButtonGetLabel");
            elementButton.SetAttribute("onAction", "OnPauseIndexerButtonAction");
            elementButton.SetAttribute("getEnabled", "OnPauseButtonEnabled");

            return elementButton;
        }

        /// <summary>
        /// Get the quick search options for the given item
        /// </summary>
        private static XmlElement BuildQuickSearchOptions(XmlDocument xmlDoc, object selectedObject, XmlElement parent, int itemsSelected)
        {
            ManagedAddInLogger.Instance.Profile();

            // The selection count is tested before the object type. More than one item, or none
            // (including a negative count), gives a single disabled button even if selectedObject
            // is a mail item. Only exactly one selected MailItem produces search buttons.
            if (itemsSelected > 1)
            {
                XmlElement disabledButton = CreateDisabledButton(xmlDoc, "QuickSearch", "Multiple items are not supported");
                parent.AppendChild(disabledButton);
            }
            else if (itemsSelected < 1)
            {
                XmlElement disabledButton = CreateDisabledButton(xmlDoc, "QuickSearch", "Select an item to search by content");
                parent.AppendChild(disabledButton);
            }
            else if (selectedObject is Outlook.MailItem)
            {
                Outlook.MailItem mailItem = selectedObject as Outlook.MailItem;

                // The normalized subject is read through the property accessor and then has its
                // tags stripped. If the result is empty, the subject button is still added, with
                // an empty value in its tag and label.
                string subject = Pellenex.ValvaRo.FilingUI.OutlookMethods.Message.GetNormalizedSubject(mailItem.PropertyAccessor);
                subject = MMUtils.StripSubjectTags(subject);

                // Create the subject button
                XmlElement subjectButton = xmlDoc.CreateElement("button");
                subjectButton.SetAttribute("id", "QuickSearchSubject");
                // The C# literal puts a backslash before each quote. A subject of Budget review
                // gives the tag Subject:\"Budget review\" with the backslashes kept in the
                // attribute value. XML escaping of the quotes happens on serialisation.
                subjectButton.SetAttribute("tag", "Subject" + ":\\\"" + subject + "\\\"");
                subjectButton.SetAttribute("label", "With Subject: " + subject);
                subjectButton.SetAttribute("image", "OnSearchEmailSubject");
                subjectButton.SetAttribute("screentip", "Search for emails with the subject \"" + subject + "\"");
                subjectButton.SetAttribute("onAction", "OnQuickSearchButtonAction");
                parent.AppendChild(subjectButton);

                // Create the from sender button
                string senderSmtpAddress = Pellenex.ValvaRo.FilingUI.OutlookMethods.Message.GetSenderSmtpAddress(mailItem);
                string senderName = mailItem.SenderName;

                if (!String.IsNullOrEmpty(senderName))
                {
                    XmlElement fromButton = xmlDoc.CreateElement("button");
                    // The comparison is ordinal and case-sensitive. When the display name is just
                    // the SMTP address, the tag searches SenderEmailAddress by that address;
                    // otherwise it searches From by the quoted name. A null address makes Equals
                    // return false, so that case takes the From path.
                    if (senderName.Equals(senderSmtpAddress))
                    {
                        fromButton.SetAttribute("tag", "SenderEmailAddress" + ":" + senderSmtpAddress);
                    }
                    else
                    {
                        fromButton.SetAttribute("tag", "From" + ":\\\"" + senderName + "\\\"");
                    }
                    fromButton.SetAttribute("id", "QuickSearchFrom");
                    fromButton.SetAttribute("label", "From: " + senderName);
                    fromButton.SetAttribute("image", "OnSenderChosenLocation");
                    fromButton.SetAttribute("screentip", "Search for emails from \"" + senderName + "\"");
                    fromButton.SetAttribute("onAction", "OnQuickSearchButtonAction");
                    parent.AppendChild(fromButton);
                }
                else
                {
                    ManagedAddInLogger.Instance.Log("Sender name not found for the message", String.Empty, ReportLevelType.Debug);
                }

                // Create the from sender domain button
                if (!(String.IsNullOrEmpty(senderSmtpAddress)))
                {
                    string[] emailAddressParts = senderSmtpAddress.Split('@');

                    if (emailAddressParts.Length > 1)
                    {
                        string senderDomain = emailAddressParts[emailAddressParts.Length - 1];

                        XmlElement senderSmtpDomainFromButton = xmlDoc.CreateElement("button");
                        senderSmtpDomainFromButton.SetAttribute("id", "QuickSearchDomainName");
                        senderSmtpDomainFromButton.SetAttribute("tag", "SenderEmailAddress" + ":" + "*" + senderDomain);
                        senderSmtpDomainFromButton.SetAttribute("label", "From: " + senderDomain);
                        senderSmtpDomainFromButton.SetAttribute("image", "OnSenderChosenLocation");
                        senderSmtpDomainFromButton.SetAttribute("screentip", "Search for emails from \"" + senderDomain + "\"");
                        senderSmtpDomainFromButton.SetAttribute("onAction", "OnQuickSearchButtonAction");
                        parent.AppendChild(senderSmtpDomainFromButton);
                    }
                }
                else
                {
                    ManagedAddInLogger.Instance.Log("Sender address not found for the message", String.Empty, ReportLevelType.Debug);
                }

            }
            else
            {
                // Reached when the one selected object is not a MailItem. This includes a null
                // selectedObject, since the is test fails on null.
                XmlElement disabledButton = CreateDisabledButton(xmlDoc, "QuickSearch", "The selected item is not supported");
                parent.AppendChild(disabledButton);
            }

            return parent;
        }

        /// <summary>
        /// Uses the static enabled attribute instead of a getEnabled callback, so the button stays
        /// disabled without any call into the add-in. Every disabled case passes the id
        /// QuickSearch, and only one of them is appended per menu.
        /// </summary>
        private static XmlElement CreateDisabledButton(XmlDocument xmlDoc, string id, string label)
        {
            XmlElement disabledButton = xmlDoc.CreateElement("button");
            disabledButton.SetAttribute("id", id);
            disabledButton.SetAttribute("label", label);
            disabledButton.SetAttribute("enabled", "false");
            return disabledButton;
        }
    }
}
