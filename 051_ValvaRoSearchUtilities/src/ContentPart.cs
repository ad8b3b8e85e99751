using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ValvaRo.Search.Utilities
{
	/// <summary>
	/// Parses a MIME part from text lines: headers up to the first empty line, then a body that is
	/// split into child parts when the part is multipart.
	/// </summary>
	public sealed class ContentPart
	{
		#region Private member variables

		Dictionary<string, Dictionary<string, string>> m_controls;
		List<ContentPart> m_children;
		List<string> m_content;

		#endregion

		public ContentPart(string content)
		{
			Build(content);
		}

		public ContentPart(IEnumerable<string> content)
		{
			Build(content);
		}

		/// <summary>
		/// Returns the dictionary of dictionaries
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> Controls
		{
			get { return m_controls; }
		}

		/// <summary>
		/// Returns the list of children
		/// </summary>
		public IEnumerable<ContentPart> Children
		{
			get { return m_children.AsReadOnly(); }
		}

		/// <summary>
		/// Returns this content part as a list
		/// 
		/// Arguably this should be merged into a single list,
		/// however it is possible to use one and not the other so
		/// both are returned... 
		/// </summary>
		public IEnumerable<string> Content
		{
			get { return m_content.AsReadOnly(); }
		}

		/// <summary>
		/// Returns whether this is a multipart message or not
		/// </summary>
		public bool Multipart
		{
			// An absent Content-Type gives an empty string here, so a part without headers is
			// never multipart.
			get { return ContentType.StartsWith("multipart", StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// Returns the content type of this particular part
		/// </summary>
		public string ContentType
		{
			// Returns the value stored under the empty subkey, which is the part before the first
			// ';' that has no '='.
			get { return GetControlValue("Content-Type"); }
		}

		/// <summary>
		/// Returns the value of the first level of control, ignoring case on the key
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public string GetControlValue(string key)
		{
			return GetControlValue(key, string.Empty);
		}

		/// <summary>
		/// Returns the value of the first and the second level of control, ignoring case ON BOTH keys
		/// </summary>
		/// <param name="key"></param>
		/// <param name="subkey"></param>
		/// <returns></returns>
		public string GetControlValue(string key, string subkey)
		{
			string result = string.Empty;
			// First find the Dictionary<string, string>
			Dictionary<string, string> outerDictionary;
			string innerValue;
			// Both levels use case-insensitive comparers, so "Content-type" and "Content-Type"
			// find the same entry.
			if (Controls.TryGetValue(key, out outerDictionary) && outerDictionary.TryGetValue(subkey, out innerValue))
				result = innerValue;

			return result;
		}

		/// <summary>
		/// Finds the first content on given content type
		/// </summary>
		/// <param name="requested"></param>
		/// <returns></returns>
		public ContentPart FindByContentType(string requested)
		{
			return FindByContentType(this, requested);
		}

		#region Private methods
		#region Breaking down

		void Build(IEnumerable<string> content)
		{
			// Split the content
			List<string> headers = new List<string>();
			List<string> body = new List<string>();
			// Start in header mode
			bool inheader = true;
			foreach (string line in content)
			{
				if (inheader)
				{
					// Only the first empty line ends the headers; later empty lines are kept as
					// body lines.
					if (line.Length == 0)
					{
						// No longer in the header - start body
						inheader = false;
						// Skip
					}
					else
					{
						headers.Add(line);
					}
				}
				else
				{
					// Add the line to the body
					body.Add(line);
				}
			}

			// Process the headers
			m_controls = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
			// A repeated header keeps only its last value.
			foreach (KeyValuePair<string, string> pair in DecodeHeader(headers))
				m_controls[pair.Key] = DecodeHeaderValue(pair.Value);

			// Break down the rest of the content into children first
			m_children = new List<ContentPart>();
			m_content = new List<string>();
			if (Multipart)
			{
				// To break down into children, need to be parsing the content
				// for the boundary markers
				List<List<string>> childContent = new List<List<string>>();
				// If there is no boundary, the markers become "--" and "----", so any line
				// starting with "--" opens a section.
				string boundary = GetControlValue("Content-Type", "boundary");
				string sectionStart = "--" + boundary;
				string messageEnd = "--" + boundary + "--";
				int found = -1;
				foreach (string line in body)
				{
					// The closing marker also starts with the section marker, so it has to be
					// tested first or it would open an empty child.
					if (line.StartsWith(messageEnd, StringComparison.Ordinal))
						break;
					if (line.StartsWith(sectionStart, StringComparison.Ordinal))
					{
						childContent.Add(new List<string>());
						found++;
					}
					else if (found >= 0)
					{
						childContent[found].Add(line);
					}
				}

				// Create the content parts - recursively down the content tree
				m_children.Capacity = childContent.Count;
				foreach (List<string> childPart in childContent)
				{
					m_children.Add(new ContentPart(childPart));
				}
			}
			else
			{
				// Check the encoding
				if (string.Compare(GetControlValue("Content-Transfer-Encoding"), "quoted-printable", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// Decodes with the charset parameter, or ASCII when it is missing; an unknown
					// charset makes Encoding.GetEncoding throw.
					m_content = new List<string>(BuildContentFromQuotedPrintable(body));
				}
				else
				{
					// Less work to do
					m_content = body;
				}
			}
		}

		void Build(string content)
		{
			Build(SplitContent(content));
		}

		IEnumerable<string> BuildContentFromQuotedPrintable(IEnumerable<string> input)
		{
			string charset = GetControlValue("Content-type", "charset");
			return BuildContentFromQuotedPrintable(charset.Length > 0 ? Encoding.GetEncoding(charset) : Encoding.ASCII, input);
		}

		static KeyValuePair<string, string> SplitKeyValue(string input, int delimiterPosition)
		{
			string key;
			string value;
			// A delimiter at position 0 means an empty key, so the whole input is kept as the
			// value under the empty key.
			if (delimiterPosition > 0)
			{
				key = input.Substring(0, delimiterPosition).Trim();
				// Surrounding quotes are removed, so boundary="abc" is stored as abc.
				value = input.Substring(delimiterPosition + 1).Trim().Trim('"');
			}
			else
			{
				key = string.Empty;
				value = input;
			}
			return new KeyValuePair<string, string>(key, value);
		}

		static KeyValuePair<string, string> SplitKeyValuePair(string input)
		{
			int delimiterPosition = FindHeaderValuePairDelimiter(input);
			return SplitKeyValue(input, delimiterPosition);
		}

		/// <summary>
		/// Finds the given delimiter, making sure it is not quoted
		/// </summary>
		/// <param name="line"></param>
		/// <param name="delimiter"></param>
		/// <returns></returns>
		static int FindDelimiter(string line, char delimiter)
		{
			int result = -1;
			bool inQuote = false;
			for (int index = 0; index < line.Length; index++)
			{
				char c = line[index];
				// Quote characters toggle the state, so a delimiter inside "..." is ignored and an
				// unclosed quote hides every later delimiter.
				if (c == '"')
				{
					inQuote = !inQuote;
				}
				else if (!inQuote && c == delimiter)
				{
					result = index;
					break;
				}
			}

			return result;
		}

		static int FindHeaderDelimiter(string line)
		{
			return FindDelimiter(line, ':');
		}

		static int FindHeaderValueDelimiter(string line)
		{
			return FindDelimiter(line, ';');
		}

		static int FindHeaderValuePairDelimiter(string line)
		{
			return FindDelimiter(line, '=');
		}

		static Dictionary<string, string> DecodeHeader(List<string> header)
		{
			Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			string oldKey = string.Empty;
			for (int pos = 0; pos < header.Count; ++pos)
			{
				string line = header[pos].TrimStart();

				// Find the ':'
				int delimiterPosition = FindHeaderDelimiter(line);
				// A line whose ':' is the first character is ignored and does not update the
				// header that continuation lines append to.
				if (delimiterPosition > -1)
				{
					if (delimiterPosition > 0)
					{
						string key = line.Substring(0, delimiterPosition).Trim();
						string value = line.Substring(delimiterPosition + 1).Trim();
						result[key] = value;
						oldKey = key;
					}
				}
				else if (oldKey.Length > 0)
				{
					// Append the line to the last added header
					string builder = result[oldKey];
					result[oldKey] = builder + line;
				}
			}

			return result;
		}

		static Dictionary<string, string> DecodeHeaderValue(string headerValue)
		{
			Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			// Loop while we have another delimiter
			int delimiterPosition;
			string line = headerValue;
			// Splits on ';' outside quotes, e.g. "multipart/mixed; boundary=x" gives "" =>
			// multipart/mixed and boundary => x.
			while ((delimiterPosition = FindHeaderValueDelimiter(line)) != -1)
			{
				// Split up
				KeyValuePair<string, string> keyValuePair = SplitKeyValuePair(line.Substring(0, delimiterPosition));
				// Now set the result
				result[keyValuePair.Key] = keyValuePair.Value;
				// Now move on in the string
				line = line.Substring(delimiterPosition + 1);
			}
			// Now add the remaining line
			if (line.Length > 0)
			{
				KeyValuePair<string, string> keyValuePair = SplitKeyValuePair(line);
				result[keyValuePair.Key] = keyValuePair.Value;
			}

			return result;
		}

		static string[] SplitContent(string content)
		{
			// Splitting on '\n' and then trimming '\r' handles both LF and CRLF line endings.
			string[] result = content.Split('\n');
			for (int index = 0; index < result.Length; index++)
			{
				string line = result[index];
				result[index] = line.TrimEnd('\r');
			}
			return result;
		}
		#endregion

		#region Rebuilding

		static byte HexToByte(string hex)
		{
			return Convert.ToByte(Convert.ToInt32(hex, 16));
		}

		static IEnumerable<string> BuildContentFromQuotedPrintable(Encoding encoder, IEnumerable<string> input)
		{
			List<string> result = new List<string>();
			List<byte> bytes = new List<byte>();

			bool forceaddbytes = false;
			foreach (string line in input)
			{
				for (int index = 0; index < line.Length; ++index)
				{
					forceaddbytes = false;
					char letter = line[index];
					if (letter == '=')
					{
						// An escape needs two characters after '=', so "=4" at the end of a line
						// falls through and is kept literally.
						if (index < line.Length - 2)
						{
							string hex = line.Substring(index + 1, 2);
							try
							{
								byte value = HexToByte(hex);
								bytes.Add(value);
								index += 2;
								continue;
							}
							// If we get an error, just add the character as normal
							catch (SystemException)
							{
								// Running into this often for bodies with unsubstantiated hex codes
								// e.g. "Fri, 16 Dec 2016 at 16:55=00"
								;// Do nothing
							}
						}
						else if (index == line.Length - 1)
						{
							// As we are at the end of this line, and we have an "=" symbol, we know that
							// this line is soft broken, and should therefore not add "\r\n" to the end at the end
							forceaddbytes = true;
							continue;
						}
					}
					// Convert.ToByte throws for characters above 255, so non-Latin-1 characters in
					// the raw body cannot be decoded here.
					bytes.Add(Convert.ToByte(letter));
				}
				if (!forceaddbytes)
				{
					// Each hard line break ends one decoded string, and the line break itself is
					// not added.
					result.Add(encoder.GetString(bytes.ToArray()));
					bytes.Clear();
				}
			}
			// Bytes left after a soft break on the last line are flushed here so they are not
			// lost.
			if (bytes.Count > 0)
			{
				result.Add(encoder.GetString(bytes.ToArray()));
			}
			return result.AsReadOnly();
		}
		#endregion

		/// <summary>
		/// Actually finds the content
		/// </summary>
		/// <param name="contentPart"></param>
		/// <param name="requested"></param>
		/// <returns></returns>
		static ContentPart FindByContentType(ContentPart contentPart, string requested)
		{
			ContentPart result = null;
			// Depth-first search that returns the first match in document order, or null if none
			// matches; the root part is tested too.
			if (string.Compare(contentPart.ContentType, requested, StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = contentPart;
			}
			else
			{
				// Check children
				foreach (ContentPart childPart in contentPart.Children)
				{
					ContentPart found = FindByContentType(childPart, requested);
					if (found != null)
					{
						result = found;
						break;
					}
				}
			}
			return result;
		}
		#endregion
	}
}
