// Stands in for Outlook's SaveAs of an item (Microsoft.Office.Interop.Outlook._MailItem.SaveAs): writes
// the item as an Outlook message file (.msg, the compound file of [MS-OXMSG], with its properties,
// recipients and attachments; internet headers set as named properties go into the transport
// headers, other named properties are not written), as plain text or as HTML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using OpenMcdf;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class SavedFile
    {
        private const ushort PtLong = 0x0003;
        private const ushort PtBoolean = 0x000B;
        private const ushort PtSysTime = 0x0040;
        private const ushort PtUnicode = 0x001F;
        private const ushort PtBinary = 0x0102;

        internal static void Write(OutlookItem item, string path, OlSaveAsType type)
        {
            switch (type)
            {
                case OlSaveAsType.olMSG:
                case OlSaveAsType.olMSGUnicode:
                    WriteMsg(item, path);
                    break;
                case OlSaveAsType.olTXT:
                    File.WriteAllText(path, "Subject: " + item.Subject + Environment.NewLine + Environment.NewLine + item.Body, Encoding.UTF8);
                    break;
                case OlSaveAsType.olHTML:
                    File.WriteAllText(path, item.HTMLBody.Length > 0 ? item.HTMLBody : "<html><body><pre>" + WebUtility.HtmlEncode(item.Body) + "</pre></body></html>", Encoding.UTF8);
                    break;
                default:
                    throw new COMException("Saving as " + type + " is not supported by this Outlook.", unchecked((int)0x80004001));
            }
        }

        private static void WriteMsg(OutlookItem item, string path)
        {
            var properties = new List<(ushort id, ushort type, object value)>
            {
                (0x001A, PtUnicode, item.MessageClass),
                (0x0037, PtUnicode, item.Subject),
                (0x0E1D, PtUnicode, item.NormalizedSubject),
                (0x0070, PtUnicode, item.NormalizedSubject),
                (0x1000, PtUnicode, item.Body),
                (0x0C1A, PtUnicode, item.SenderName),
                (0x0C1F, PtUnicode, item.SenderEmailAddress),
                (0x0C1E, PtUnicode, item.SenderEmailAddress.Contains("@") ? "SMTP" : null),
                (0x0042, PtUnicode, item.SenderName),
                (0x0065, PtUnicode, item.SenderEmailAddress),
                (0x0E04, PtUnicode, item.To),
                (0x0E03, PtUnicode, item.CC),
                (0x0E02, PtUnicode, item.BCC),
                (0x0E07, PtLong, item.Sent ? 1 : 8),
                (0x340D, PtLong, 0x00040000),
            };
            if (item.HTMLBody.Length > 0)
            {
                properties.Add((0x1013, PtBinary, Encoding.UTF8.GetBytes(item.HTMLBody)));
            }
            if (item.Sent)
            {
                properties.Add((0x0039, PtSysTime, item.SentOn));
            }
            if (item.ReceivedTime != OutlookItem.NoDate)
            {
                properties.Add((0x0E06, PtSysTime, item.ReceivedTime));
            }
            string headers = TransportHeaders(item);
            if (headers.Length > 0)
            {
                properties.Add((0x007D, PtUnicode, headers));
            }
            AddSetProperties(item.Properties, properties);

            using (var root = RootStorage.Create(path, OpenMcdf.Version.V3, StorageModeFlags.None))
            {
                var nameId = root.CreateStorage("__nameid_version1.0");
                foreach (string stream in new[] { "__substg1.0_00020102", "__substg1.0_00030102", "__substg1.0_00040102" })
                {
                    nameId.CreateStream(stream).Dispose();
                }

                var recipients = item.RecipientList.Cast<RecipientClass>().ToList();
                var attachments = item.AttachmentList.All;
                var header = new byte[32];
                BitConverter.GetBytes(recipients.Count).CopyTo(header, 8);
                BitConverter.GetBytes(attachments.Count).CopyTo(header, 12);
                BitConverter.GetBytes(recipients.Count).CopyTo(header, 16);
                BitConverter.GetBytes(attachments.Count).CopyTo(header, 20);
                WriteProperties(root, header, properties);

                for (int i = 0; i < recipients.Count; i++)
                {
                    var recipient = recipients[i];
                    var storage = root.CreateStorage("__recip_version1.0_#" + i.ToString("X8"));
                    WriteProperties(storage, new byte[8], new List<(ushort, ushort, object)>
                    {
                        (0x0C15, PtLong, recipient.Type),
                        (0x3001, PtUnicode, recipient.Name),
                        (0x3002, PtUnicode, "SMTP"),
                        (0x3003, PtUnicode, recipient.Address),
                        (0x39FE, PtUnicode, recipient.Address),
                        (0x3000, PtLong, i),
                    });
                }

                for (int i = 0; i < attachments.Count; i++)
                {
                    var attachment = attachments[i];
                    var storage = root.CreateStorage("__attach_version1.0_#" + i.ToString("X8"));
                    var attachmentProperties = new List<(ushort, ushort, object)>
                    {
                        (0x3705, PtLong, 1),
                        (0x3707, PtUnicode, attachment.FileName),
                        (0x3704, PtUnicode, attachment.FileName),
                        (0x3001, PtUnicode, attachment.DisplayName),
                        (0x3703, PtUnicode, Path.GetExtension(attachment.FileName)),
                        (0x3701, PtBinary, attachment.Data),
                        (0x0E20, PtLong, attachment.Data.Length),
                        (0x0E21, PtLong, i),
                    };
                    AddSetProperties(attachment.Properties, attachmentProperties);
                    WriteProperties(storage, new byte[8], attachmentProperties);
                }
            }
        }

        /// <summary>Transport headers the item was given, followed by its internet-header named properties.</summary>
        private static string TransportHeaders(OutlookItem item)
        {
            var headers = new StringBuilder();
            foreach (var property in item.Properties.SetProperties)
            {
                if (PropertyAccessorClass.PropertyId(property.Key) == 0x007D)
                {
                    headers.Append(property.Value.ToString().TrimEnd('\r', '\n')).Append("\r\n");
                }
            }
            foreach (var property in item.Properties.SetProperties)
            {
                if (property.Key.StartsWith(PropertyAccessorClass.InternetHeadersSchema, StringComparison.OrdinalIgnoreCase))
                {
                    headers.Append(property.Key.Substring(PropertyAccessorClass.InternetHeadersSchema.Length)).Append(": ").Append(property.Value).Append("\r\n");
                }
            }
            return headers.ToString();
        }

        /// <summary>Properties set by proptag, with the type their tag names; the item's own win.</summary>
        private static void AddSetProperties(PropertyAccessorClass accessor, List<(ushort id, ushort type, object value)> properties)
        {
            foreach (var property in accessor.SetProperties)
            {
                int id = PropertyAccessorClass.PropertyId(property.Key);
                if (id < 0 || id == 0x007D || properties.Exists(p => p.id == id))
                {
                    continue;
                }
                string tag = property.Key.Substring(PropertyAccessorClass.ProptagSchema.Length + 2);
                if (tag.Length >= 8 && ushort.TryParse(tag.Substring(4, 4), System.Globalization.NumberStyles.HexNumber, null, out ushort type))
                {
                    properties.Add(((ushort)id, type == 0x001E ? PtUnicode : type, property.Value));
                }
            }
        }

        /// <summary>The property stream of a storage: its header, then 16 bytes per property; variable-size values go into their own streams.</summary>
        private static void WriteProperties(Storage storage, byte[] header, List<(ushort id, ushort type, object value)> properties)
        {
            using (var stream = new MemoryStream())
            {
                stream.Write(header, 0, header.Length);
                foreach (var (id, type, value) in properties)
                {
                    if (value == null)
                    {
                        continue;
                    }
                    var entry = new byte[16];
                    BitConverter.GetBytes((uint)(id << 16 | type)).CopyTo(entry, 0);
                    BitConverter.GetBytes(6).CopyTo(entry, 4);
                    switch (type)
                    {
                        case PtLong:
                            BitConverter.GetBytes(Convert.ToInt32(value)).CopyTo(entry, 8);
                            break;
                        case PtBoolean:
                            BitConverter.GetBytes(Convert.ToBoolean(value) ? 1 : 0).CopyTo(entry, 8);
                            break;
                        case PtSysTime:
                            BitConverter.GetBytes(Convert.ToDateTime(value).ToFileTime()).CopyTo(entry, 8);
                            break;
                        case PtUnicode:
                        case PtBinary:
                            byte[] data = type == PtUnicode ? Encoding.Unicode.GetBytes(value.ToString() + "\0") : (byte[])value;
                            BitConverter.GetBytes(data.Length).CopyTo(entry, 8);
                            using (var valueStream = storage.CreateStream("__substg1.0_" + id.ToString("X4") + type.ToString("X4")))
                            {
                                valueStream.Write(data, 0, type == PtUnicode ? data.Length - 2 : data.Length);
                            }
                            break;
                        default:
                            continue;
                    }
                    stream.Write(entry, 0, entry.Length);
                }
                using (var propertyStream = storage.CreateStream("__properties_version1.0"))
                {
                    propertyStream.Write(stream.ToArray(), 0, (int)stream.Length);
                }
            }
        }
    }
}
