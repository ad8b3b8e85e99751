/*
 * Validates collection XML against the schema file and gathers errors as a count and one text.
 * Schema errors reach ValidationHandler and reading goes on, so one pass reports them all; a
 * well-formedness error ends the read as an XmlException and counts as one more error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	internal class XmlValidator : FileManager
	{
		private int errorCount;
		private string errorMessage = string.Empty;
		private readonly List<string> errorMessages = new List<string>();

		public XmlValidator(string fileName) : base(fileName)
		{

		}

		public int ErrorCount
		{
			get
			{
				return errorCount;
			}
		}

		public string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
		}

		/// <summary>
		/// The string is opened by XmlReader as a path or URI, not parsed as XML text. Count and
		/// message are reset, so they cover only the latest call; only XmlException is caught.
		/// </summary>
		public void Validate(string xmlDoc)
		{
			try
			{
				errorCount = 0;
				errorMessage = string.Empty;
				var settings = new XmlReaderSettings();

				settings.Schemas.Add(string.Empty, PathLocator.SchemaFile);
				settings.ValidationType = ValidationType.Schema;
				settings.ValidationEventHandler += ValidationHandler;
				using (var r = XmlReader.Create(xmlDoc, settings))
				{
					//read the XML doc and Validate it.
					do
					{
						//while loop iterates as elements are encountered.
					} while (r.Read());
				}
			}
			catch (XmlException xe)
			{
				errorMessages.Add(xe.Message);
				errorMessage = errorMessage + xe.Message + "\r\n";
				errorCount++;
			}
		}

		public void Validate(Stream stream)
		{
			try
			{
				errorCount = 0;
				errorMessage = string.Empty;
				var settings = new XmlReaderSettings();

				settings.Schemas.Add(string.Empty, PathLocator.SchemaFile);
				settings.ValidationType = ValidationType.Schema;
				settings.ValidationEventHandler += ValidationHandler;

				using (var r = XmlReader.Create(stream, settings))
				{
					do
					{
					} while (r.Read());
				}
			}
			catch (XmlException xe)
			{
				errorMessages.Add(xe.Message);
				errorMessage = errorMessage + xe.Message + "\r\n";
				errorCount++;
			}
		}
		private void ValidationHandler(object sender, ValidationEventArgs args)
		{
			var message = "Line " + args.Exception.LineNumber.ToString(CultureInfo.CurrentCulture).PadLeft(3) +
						  ": " + args.Message + "\r\n";
			errorMessages.Add(message);
			errorMessage += message;
			errorCount++;
		}
	}
}
