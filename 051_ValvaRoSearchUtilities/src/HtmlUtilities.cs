using System;
using System.IO;

using HtmlAgilityPack;

namespace ValvaRo.Search.Utilities
{
	public class HtmlUtilities
	{
		public static string ConvertToPlainText(string html)
		{
			// Converts HTML to text: comments, script and style are dropped, and p and br each add
			// a line break.
			HtmlDocument doc = new HtmlDocument();
			doc.LoadHtml(html);

			StringWriter sw = new StringWriter();
			ConvertTo(doc.DocumentNode, sw);
			sw.Flush();
			return sw.ToString();
		}

		private static void ConvertTo(HtmlNode node, TextWriter outText)
		{
			switch (node.NodeType)
			{
				case HtmlNodeType.Comment:
					// Don't output comments at all
					break;

				case HtmlNodeType.Document:
					ConvertContentTo(node, outText);
					break;

				case HtmlNodeType.Text:
					// script and style must not be output
					string parentName = node.ParentNode.Name;
					if ((parentName == "script") || (parentName == "style"))
					{
						break;
					}

					// get text
					string html = ((HtmlTextNode)node).Text;

					// is it in fact OVERLAPPED? It will be considered overlapped if there is a 
					// closing tag in it. In this case, it is skipped.
					if (HtmlNode.IsOverlappedClosingElement(html))
					{
						break;
					}

					// check the text is meaningful and not a bunch of empty whitespaces
					if (html.Trim().Length > 0)
					{
						outText.Write(HtmlEntity.DeEntitize(html));
					}
					break;

				case HtmlNodeType.Element:
					switch (node.Name)
					{
						case "p":
							// treat paragraphs as crlf-ed
							outText.Write(Environment.NewLine);
							break;

						case "br":
							// treat breakrulers as crlf
							outText.Write(Environment.NewLine);
							break;
					}

					if (node.HasChildNodes)
					{
						ConvertContentTo(node, outText);
					}
					break;
			}
		}

		private static void ConvertContentTo(HtmlNode node, TextWriter outText)
		{
			foreach (HtmlNode subnode in node.ChildNodes)
			{
				ConvertTo(subnode, outText);
			}
		}
	}
}
