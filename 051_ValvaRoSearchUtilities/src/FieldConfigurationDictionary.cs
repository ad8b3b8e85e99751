using System;

using Lucene.Net.Documents;
using Lucene.Net.Analysis;

namespace ValvaRo.Search.Utilities
{
	public class FieldConfigurationDictionary : global::Cyredor.Search.FieldConfigurationDictionary
	{
		#region Constructor

		protected FieldConfigurationDictionary ()
		{ }
		#endregion

		#region Properties
		/// <summary>
		/// One shared analyzer instance serves every dictionary built by Create.
		/// </summary>
		static Analyzer AttachmentAnalyzer
		{
			get { return attachmentAnalyzer; }
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Starts from the base field set and then overwrites or adds the mail fields, so an entry
		/// set here replaces a base entry with the same name.
		/// </summary>
		public static global::Cyredor.Search.FieldConfigurationDictionary Create()
		{
			global::Cyredor.Search.FieldConfigurationDictionary Fields = global::Cyredor.Search.FieldConfigurationDictionary.Create();

			// "From" field must be lower cased, so that we can use it as a
			// true separator between mail items
			Fields["From"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.NONE,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			Fields["To"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.NONE,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			Fields["Cc"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.NONE,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			Fields["Bcc"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.NONE,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			// Dates and times are long numbers under the keyword analyzer, so each value is
			// indexed as one whole term.
			Fields["SentDate"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.LONG_NUMBER,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.NONE,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			Fields["Subject"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.NONE,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			// Term vectors are stored only for Normalised_Subject, Comment and Categories.
			Fields["Normalised_Subject"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.YES,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.NONE,
				DefaultAnalyzer);
			Fields["SenderEmailAddress"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			Fields["ToEmailAddresses"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			Fields["CcEmailAddresses"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			// This field and EmbeddedAttachments use LoadType.WHEN_REQUIRED, while the others use
			// WHEN_REQUESTED or NONE.
			Fields["BccEmailAddresses"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUIRED,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			Fields["Comment"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.YES,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.NONE,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			// The embedded and non-embedded lists go through the keyword analyzer, so each list is
			// indexed as one whole term.
			Fields["EmbeddedAttachments"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.TEXT,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUIRED,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			Fields["NonEmbeddedAttachments"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.TEXT,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			// Attachments go through the quote-aware tokenizer, so each quoted path becomes one
			// lower-cased term that a wildcard query can match.
			Fields["Attachments"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				AttachmentAnalyzer);
			Fields["Categories"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.YES,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.NONE,
				global::Cyredor.Search.SimilarityFieldType.NONE,
				DefaultAnalyzer);
			Fields["MessageClass"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.NONE,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			Fields["AppointmentStartTime"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.LONG_NUMBER,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.NONE,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			Fields["AppointmentEndTime"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.LONG_NUMBER,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.NONE,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			Fields["AppointmentLocation"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.NONE,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);
			Fields["RecurrencePattern"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.NONE,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			// Boolean flags use the keyword analyzer, so each value is stored as one whole term.
			Fields["Recurring"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.BOOLEAN,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.NONE,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			Fields["AllDayEvent"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.BOOLEAN,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.NONE,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			Fields["Encrypted"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.BOOLEAN,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.NONE,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			Fields["ConversationID"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.NONE,
				global::Cyredor.Search.QueryFieldType.FULL_TEXT,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				KeywordAnalyzer);
			Fields["FiledBy"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.KEYWORD,
				global::Cyredor.Search.CompressionType.NONE,
				global::Cyredor.Search.LoadType.WHEN_REQUESTED,
				global::Cyredor.Search.QueryFieldType.NONE,
				global::Cyredor.Search.SimilarityFieldType.FULL_TEXT,
				DefaultAnalyzer);

			return Fields;
		}
		#endregion
		#region Private fields
		/// <summary>
		/// Sets the attachment analyzer
		/// </summary>
		static AttachmentsAnalyzer attachmentAnalyzer = new AttachmentsAnalyzer();
		#endregion
	}
}
