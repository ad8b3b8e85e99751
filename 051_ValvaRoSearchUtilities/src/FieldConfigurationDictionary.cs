/*
 * Builds the table of per-field index settings for mail and appointment items. Create asks the
 * base library's factory for a dictionary, assigns a configuration to each named field, and
 * returns that base-typed object. Callers such as Index.Create and CustomIndex.Create therefore
 * receive the library type, not an instance of this class. Every field here is stored and
 * analyzed. The fields differ in value type, whether term vectors are kept, load timing,
 * query-field and similarity flags, and analyzer. One static AttachmentsAnalyzer instance is
 * passed into every dictionary Create returns.
 */
using System;

using Lucene.Net.Documents;
using Lucene.Net.Analysis;

namespace ValvaRo.Search.Utilities
{
	/// <summary>
	/// Deriving from the library dictionary lets Create name the base class's static
	/// DefaultAnalyzer and KeywordAnalyzer members without qualification.
	/// </summary>
	public class FieldConfigurationDictionary : global::Cyredor.Search.FieldConfigurationDictionary
	{
		#region Constructor

		/// <summary>
		/// Protected and empty, so only a subclass can construct one, and Create never does; the
		/// class serves as a holder for Create and the shared analyzer.
		/// </summary>
		protected FieldConfigurationDictionary ()
		{ }
		#endregion

		#region Properties
		/// <summary>
		/// Private static accessor for the shared analyzer; the Attachments entry is its one use in
		/// this class.
		/// </summary>
		static Analyzer AttachmentAnalyzer
		{
			get { return attachmentAnalyzer; }
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Callers use the result as the field table for a new index; CustomIndex.Create assigns
		/// one more entry, LastWriteTime, before building its index.
		/// </summary>
		public static global::Cyredor.Search.FieldConfigurationDictionary Create()
		{
			// In Lucene, Field.Store.YES keeps the original value retrievable from a hit, and
			// Field.Index.ANALYZED passes it through the field's analyzer before indexing; every
			// entry below uses both.
			global::Cyredor.Search.FieldConfigurationDictionary Fields = global::Cyredor.Search.FieldConfigurationDictionary.Create();

			// "From" field must be lower cased, so that we can use it as a
			// true separator between mail items
			Fields["From"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.NonDefault,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			// To, Cc and Bcc repeat the From settings exactly: lazily loaded text, a non-default
			// query field, similarity on and the default analyzer.
			Fields["To"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.NonDefault,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			Fields["Cc"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.NonDefault,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			Fields["Bcc"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.NonDefault,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			// SentDate is a DateTime field, always loaded and a default query field. It goes
			// through the keyword analyzer instead of the default one, and the two appointment
			// times below copy these settings.
			Fields["SentDate"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.DateTime,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Always,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			// Subject has the same settings as From; Normalised_Subject after it differs by
			// keeping term vectors, being a default query field and having similarity turned off.
			Fields["Subject"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.NonDefault,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			// Term vectors keep, per document, the list of terms and their frequencies; only this
			// field, Comment and Categories store them here.
			Fields["Normalised_Subject"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.YES,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.No,
				DefaultAnalyzer);
			// The address fields from here through BccEmailAddresses differ from From, To, Cc and
			// Bcc only in being default query fields rather than non-default ones.
			Fields["SenderEmailAddress"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			Fields["ToEmailAddresses"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			Fields["CcEmailAddresses"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			// This field and EmbeddedAttachments are loaded when required, which is lazily, like the
			// other requested fields.
			Fields["BccEmailAddresses"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			// Comment keeps term vectors like Normalised_Subject but stays a non-default query
			// field with similarity on.
			Fields["Comment"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.YES,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.NonDefault,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			// The embedded and non-embedded attachment counts are long numbers, so each count is
			// indexed as one whole term.
			Fields["EmbeddedAttachments"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Long,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			// Same settings as EmbeddedAttachments.
			Fields["NonEmbeddedAttachments"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Long,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			// The shared AttachmentsAnalyzer drops quote characters and whatever lies between
			// quoted names, keeps text inside quotes as tokens, and lowercases each character. For
			// example, "C:\Temp\A B.txt" "D:\x.txt" yields the terms c:\temp\a b.txt and d:\x.txt,
			// so a name with spaces stays one term. The tokenizer's Reset clears its quote state,
			// which matters because the analyzer reuses one tokenizer across values.
			Fields["Attachments"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				AttachmentAnalyzer);
			// Categories matches Normalised_Subject in keeping term vectors and turning similarity
			// off, but is a non-default query field.
			Fields["Categories"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.YES,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.NonDefault,
				global::Cyredor.Search.SimilarityFieldType.No,
				DefaultAnalyzer);
			// MessageClass, RecurrencePattern and ConversationID are text fields that are always
			// loaded and use the keyword analyzer rather than the default one.
			Fields["MessageClass"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Always,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			// Both appointment times share the SentDate settings.
			Fields["AppointmentStartTime"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.DateTime,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Always,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			Fields["AppointmentEndTime"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.DateTime,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Always,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			// AppointmentLocation is the only always-loaded text field that keeps the default
			// analyzer.
			Fields["AppointmentLocation"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Always,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);
			Fields["RecurrencePattern"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Always,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			// Recurring, AllDayEvent and Encrypted are Int fields with identical settings: always
			// loaded, default query fields and the keyword analyzer.
			Fields["Recurring"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Int,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Always,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			Fields["AllDayEvent"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Int,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Always,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			Fields["Encrypted"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Int,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Always,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			Fields["ConversationID"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Always,
				global::Cyredor.Search.QueryFieldType.Default,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				KeywordAnalyzer);
			// FiledBy ends the list with the same settings as From.
			Fields["FiledBy"] = new global::Cyredor.Search.FieldConfiguration(
				Field.Store.YES,
				Field.Index.ANALYZED,
				Field.TermVector.NO,
				global::Cyredor.Search.FieldType.Text,
				global::Cyredor.Search.CompressionType.Uncompressed,
				global::Cyredor.Search.LoadType.Lazy,
				global::Cyredor.Search.QueryFieldType.NonDefault,
				global::Cyredor.Search.SimilarityFieldType.Yes,
				DefaultAnalyzer);

			// The returned object also holds whatever entries the base factory placed in it before
			// these assignments.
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
