/*
 * Extends the base query builder to turn a QueryEventArgs search form into query, filter and sort
 * contents. The constructors keep the form, its raw query and two date bounds, and the three
 * overridden Build methods then read that state. BuildQueryContents starts from the base text and
 * adds one clause through AppendAndClause for each field that is set. BuildFilterContents adds a
 * SentDate range unless both date bounds are their sentinels, and BuildSortContents adds the
 * optional sort field. The static helpers expand one typed term into parenthesised OR groups over
 * name and email address fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Cyredor.Search;
using Tuple = System.Tuple<string, bool>;

namespace ValvaRo.Search.Utilities {

  /// <summary>
  /// Defines what queries mean in Outspacer using Lucene.
  /// </summary>
  public class QueryBuilder : Cyredor.Search.QueryBuilder {

    #region Fields

    /// <summary>
    /// Read afresh in every BuildQueryContents call, so changes made to this object after
    /// construction show up in later builds. It must not be null, since the constructor reads its
    /// FileName before storing it.
    /// </summary>
    QueryEventArgs searchFields;
    /// <summary>
    /// Null when the four-argument constructor is used, and BuildSortContents then adds no entry.
    /// </summary>
    SortEventArgs sortFields;

    /// <summary>
    /// The raw query.
    /// </summary>
    string rawQuery;

    /// <summary>
    /// The start date.
    /// </summary>
    string startDate;

    /// <summary>
    /// The end date.
    /// </summary>
    string endDate;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes an instance of <see cref="Utilities.QueryBuilder" />.
    /// </summary>
    /// <param name="directories">The collection of directories to search.</param>
    /// <param name="searchFields">The queriable fields.</param>
    public QueryBuilder(IEnumerable<Location> directories,
                                 QueryEventArgs searchFields,
                                 string startDate,
                                 string endDate)
      : base(directories, searchFields.FileName) {
      this.searchFields = searchFields;
      // RawQuery is copied once here, so unlike the other fields it does not follow later changes
      // to searchFields. A null value would make BuildQueryContents throw on its Length.
      this.rawQuery = searchFields.RawQuery;
      this.startDate = startDate;
      this.endDate = endDate;
    }

    /// <summary>
    /// Initializes an instance of <see cref="Utilities.QueryBuilder" />.
    /// </summary>
    /// <param name="directories">The collection of directories to search.</param>
    /// <param name="searchFields">The queriable fields.</param>
    /// <param name="sortFields">The sortable fields.</param>
    public QueryBuilder(IEnumerable<Location> directories,
                                 QueryEventArgs searchFields,
                                 SortEventArgs sortFields,
                                 string startDate,
                                 string endDate)
      : this(directories, searchFields, startDate, endDate) {
      // Chains to the four-argument constructor, so this overload only adds the sort field. A null
      // sortFields behaves the same as that overload.
      this.sortFields = sortFields;
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Overloads <see cref="Cyredor.Search.QueryBuilder.BuildFilterContents()" />.
    /// </summary>
    protected override ReadOnlyCollection<Tuple> BuildFilterContents() {
      // Copies the base entries into a new list so the date range can be appended without touching
      // the base collection.
      var filterContents = new List<Tuple>(base.BuildFilterContents());

      // The strings "maximum" and "minimum" mean unbounded. One range covers both ends, so when
      // only one end is real the sentinel is passed through as the other bound. For example,
      // startDate "minimum" with a real endDate still yields a SentDate range whose lower end is
      // "minimum".
      bool hasEndDate = endDate != "maximum";
      bool hasStartDate = startDate != "minimum";
      if (hasEndDate || hasStartDate)
        filterContents.Add(new Tuple(BuildRangeClause("SentDate", startDate, endDate), false));

      return filterContents.AsReadOnly();
    }

    /// <summary>
    /// Overloads <see cref="Cyredor.Search.QueryBuilder.BuildSortContents()" />.
    /// </summary>
    protected override ReadOnlyCollection<Tuple> BuildSortContents() {
      // Base sort entries come first, and the optional field is appended after them with its
      // Reversed flag as the second tuple item.
      var sortContents = new List<Tuple>(base.BuildSortContents());

      if (sortFields != null)
        sortContents.Add(new Tuple(sortFields.FieldName, sortFields.Reversed));

      return sortContents.AsReadOnly();
    }

    /// <summary>
    /// Overloads <see cref="Cyredor.Search.QueryBuilder.BuildQueryContents()" />.
    /// </summary>
    protected override string BuildQueryContents() {
      var contents = new StringBuilder(base.BuildQueryContents());

      // The parentheses keep any operators inside the user's raw text grouped as one clause beside
      // the other clauses.
      if (rawQuery.Length > 0)
        AppendAndClause(contents, "(" + rawQuery + ")");

      // Called even when both Between fields are empty, in which case BuildBetweenQuery returns an
      // empty string.
      AppendAndClause(contents, BuildBetweenQuery(searchFields.BetweenFirst,
                                                  searchFields.BetweenSecond));
      // ConversationID, From, To, Cc and AppointmentLocation are trimmed before the emptiness
      // test, while Subject, Body and Comments are not. A value of only spaces in those three
      // still adds a match clause.
      string conversationIDValue = searchFields.ConversationID.Trim();
      if (conversationIDValue.Length > 0)
        AppendAndClause(contents,
                        BuildAndClauseFormattedQuery("ConversationID",
                                                     "ConversationID:" + conversationIDValue));
      string fromValue = searchFields.From.Trim();
      if (fromValue.Length > 0)
        AppendAndClause(contents, BuildFromClause(fromValue));

      string toValue = searchFields.To.Trim();
      if (toValue.Length > 0)
        AppendAndClause(contents, BuildToClause(toValue));

      string ccValue = searchFields.Cc.Trim();
      if (ccValue.Length > 0)
        AppendAndClause(contents, BuildCcClause(ccValue));

      string subjectValue = searchFields.Subject;
      if (subjectValue.Length > 0)
        AppendAndClause(contents, BuildMatches("Subject", subjectValue));

      string bodyValue = searchFields.Body;
      if (bodyValue.Length > 0)
        AppendAndClause(contents, BuildMatches("Body", bodyValue));

      string commentsValue = searchFields.Comments;
      if (commentsValue.Length > 0)
        AppendAndClause(contents, BuildMatches("Comment", commentsValue));

      // AllTypes adds nothing, and so does any value without a case here. Every other listed type
      // adds one MessageClass group of the classes it lists.
      switch (searchFields.MessageType) {
        case MessageType.AllTypes:
          break;
        case MessageType.Appointment: {
            string query = "MessageClass:IPM.Appointment OR MessageClass:IPM.Appointment.MP";
            AppendAndClause(contents, BuildAndClauseFormattedQuery("MessageClass", query));
            break;
          }
        case MessageType.CalendarItemsAll: {
            string query = "MessageClass:IPM.Appointment OR " +
                           "MessageClass:IPM.Appointment.MP OR " +
                           "MessageClass:IPM.Schedule.Meeting.Canceled OR " +
                           "MessageClass:IPM.Schedule.Meeting.Request OR " +
                           "MessageClass:IPM.Schedule.Meeting.Resp.Neg OR " +
                           "MessageClass:IPM.Schedule.Meeting.Resp.Pos OR " +
                           "MessageClass:IPM.Schedule.Meeting.Resp.Tent";
            AppendAndClause(contents, BuildAndClauseFormattedQuery("MessageClass", query));
            break;
          }
        case MessageType.MeetingRequest: {
            string query = "MessageClass:IPM.Schedule.Meeting.Request";
            AppendAndClause(contents, BuildAndClauseFormattedQuery("MessageClass", query));
            break;
          }
        case MessageType.MeetingResponse: {
            string query = "MessageClass:IPM.Schedule.Meeting.Resp.Neg OR " +
                           "MessageClass:IPM.Schedule.Meeting.Resp.Pos OR " +
                           "MessageClass:IPM.Schedule.Meeting.Resp.Tent";
            AppendAndClause(contents, BuildAndClauseFormattedQuery("MessageClass", query));
            break;
          }
        case MessageType.Report: {
            string query = "MessageClass:REPORT.IPM.Note.IPNRN OR " +
                           "MessageClass:REPORT.IPM.Note.IPNNRN OR " +
                           "MessageClass:REPORT.IPM.Note.DR OR " +
                           "MessageClass:REPORT.IPM.Note.NDR OR " +
                           "MessageClass:REPORT.IPM.Note.Relayed.DR";
            AppendAndClause(contents, BuildAndClauseFormattedQuery("MessageClass", query));
            break;
          }
        case MessageType.Message: {
            // Matches nothing other than Outlook mail messages
            AppendAndClause(contents, BuildAndClauseFormattedQuery("MessageClass", "MessageClass:IPM.Note"));
            break;
          }
      }

      string apptLocationValue = searchFields.AppointmentLocation.Trim();
      if (apptLocationValue.Length > 0) {
        string apptLocationQuery = "(AppointmentLocation:{0}* OR " +
                                   "AppointmentLocation:{0} OR " +
                                   "AppointmentLocation:*{0}*)";
        // The trimmed location fills every {0} in the pattern, so it is matched as a prefix, as an
        // exact term or as a substring of AppointmentLocation.
        AppendAndClause(contents, BuildAndClauseFormattedQuery(apptLocationValue, apptLocationQuery));
      }

      // The defaults of 0 and Int64.MaxValue mean unbounded. They are also the widest bounds, so
      // an unbounded end keeps its default: Size is a number field, and a "*" end would not parse
      // as a number and would fall back to a text range.
      bool hasMinimum = searchFields.MinSize != 0;
      bool hasMaximum = searchFields.MaxSize != Int64.MaxValue;
      if (hasMinimum || hasMaximum) {
        // For example, MinSize 1024 with MaxSize left at Int64.MaxValue gives one Size range from
        // 1024 up to the largest long value.
        string from = Writer.ToPaddedString(searchFields.MinSize);
        string to = Writer.ToPaddedString(searchFields.MaxSize);
        AppendAndClause(contents, BuildRangeClause("Size", from, to));
      }

      string attachmentsValue = searchFields.Attachments;
      if (attachmentsValue.Length > 0)
        AppendAndClause(contents, BuildAttachmentsClause(attachmentsValue));

      // Yes asks for one or more non-embedded attachments through the range 1 to Int32.MaxValue,
      // No asks for exactly 0, and Blank adds no clause.
      if (searchFields.AttachmentsContains == AttachmentsType.Yes)
        AppendAndClause(contents,
                        BuildRangeClause("NonEmbeddedAttachments",
                        Writer.ToPaddedString(1L),
                        Writer.ToPaddedString(Int32.MaxValue)));
      else if (searchFields.AttachmentsContains == AttachmentsType.No)
        AppendAndClause(contents,
                        BuildRangeClause("NonEmbeddedAttachments",
                        Writer.ToPaddedString(0L),
                        Writer.ToPaddedString(0L)));

      // Encrypted is matched as a one-value range, 1 for Yes and 0 for No, and Blank adds no
      // clause.
      if (searchFields.Encrypted == EncryptedType.Yes)
        AppendAndClause(contents,
                        BuildRangeClause("Encrypted",
                        Writer.ToPaddedString(1L),
                        Writer.ToPaddedString(1L)));
      else if (searchFields.Encrypted == EncryptedType.No)
        AppendAndClause(contents,
                        BuildRangeClause("Encrypted",
                        Writer.ToPaddedString(0L),
                        Writer.ToPaddedString(0L)));

      // Each comma becomes a tab before the clause is built, so "Red,Blue" is passed on as Red, a
      // tab, then Blue. Replace keeps the length, so an empty Categories still adds nothing.
      string categoryValue = searchFields.Categories.Replace(',', '\t');
      if (categoryValue.Length > 0)
        AppendAndClause(contents, BuildCategoriesClause(categoryValue));

      return contents.ToString();
    }

    #endregion

    #region Other methods

    /// <summary>
    /// Builds the 'between' query string.
    /// </summary>
    static string BuildBetweenQuery(string first, string second) {
      // Returns an empty string when both names are empty, and throws if either is null.
      var between = new StringBuilder();

      bool hasFirst = first.Length > 0;
      bool hasSecond = second.Length > 0;
      // Example: first "ann" and second "bob" give ((from ann AND (to bob OR cc bob)) OR (from bob
      // AND (to ann OR cc ann))), which matches mail sent in either direction between the two.
      if (hasFirst && hasSecond) {
        // '(A is in from/to >AND< (second to OR second cc)) OR (second is in from/to >AND< (first to OR first cc))' 
        between.Append("(");
        between.Append("(");
        between.Append(BuildFromClause(first));
        between.Append(" AND ");
        between.Append("(");
        between.Append(BuildToClause(second));
        between.Append("OR");
        between.Append(BuildCcClause(second));
        between.Append(")");
        between.Append(")");
        between.Append("OR");
        between.Append("(");
        between.Append(BuildFromClause(second));
        between.Append(" AND ");
        between.Append("(");
        between.Append(BuildToClause(first));
        between.Append("OR");
        between.Append(BuildCcClause(first));
        between.Append(")");
        between.Append(")");
        between.Append(")");
      }
      else if (hasFirst) {
        // '(first is in from/to)'
        between.Append("(");
        // With only one name, that person may be the sender or a To recipient. Cc is not searched
        // in this case, unlike the two-name case.
        between.Append(BuildFromClause(first));
        between.Append(" OR ");
        between.Append(BuildToClause(first));
        between.Append(")");
      }
      else if (hasSecond) {
        // '(second is in from/to)'
        between.Append("(");
        between.Append(BuildFromClause(second));
        between.Append(" OR ");
        between.Append(BuildToClause(second));
        between.Append(")");
      }

      return between.ToString();
    }

    /// <summary>
    /// Builds the 'from' constraint.
    /// </summary>
    static string BuildFromClause(string matches) {
      // Six alternatives: the From name starting with or equal to the term, the domain after @
      // starting with or equal to it, the part before @ containing it, or that part equal to it.
      // For example "ann" matches a sender address beginning "ann@", and "example" matches one
      // whose domain starts with example.
      string formatted = "(From:{0}* OR " +
                         "From:{0} OR " +
                         "SenderEmailAddress:*@{0}* OR " +
                         "SenderEmailAddress:*@{0} OR " +
                         "SenderEmailAddress:*{0}*@* OR " +
                         "SenderEmailAddress:{0}@*)";
      return BuildAndClauseFormattedQuery(matches, formatted);
    }

    /// <summary>
    /// Builds the 'to' constraint.
    /// </summary>
    static string BuildToClause(string matches) {
      // Same six alternatives as BuildFromClause, applied to the To name and ToEmailAddresses.
      string formatted = "(To:{0}* OR " +
                         "To:{0} OR " +
                         "ToEmailAddresses:*@{0}* OR " +
                         "ToEmailAddresses:*@{0} OR " +
                         "ToEmailAddresses:*{0}*@* OR " +
                         "ToEmailAddresses:{0}@*)";
      return BuildAndClauseFormattedQuery(matches, formatted);
    }

    /// <summary>
    /// Builds the 'cc' constraint.
    /// </summary>
    static string BuildCcClause(string matches) {
      // Same six alternatives as BuildFromClause, applied to the Cc name and CcEmailAddresses.
      string formatted = "(Cc:{0}* OR " +
                         "Cc:{0} OR " +
                         "CcEmailAddresses:*@{0}* OR " +
                         "CcEmailAddresses:*@{0} OR " +
                         "CcEmailAddresses:*{0}*@* OR " +
                         "CcEmailAddresses:{0}@*)";
      return BuildAndClauseFormattedQuery(matches, formatted);
    }

    /// <summary>
    /// Builds the 'attachments' constraint.
    /// </summary>
    static string BuildAttachmentsClause(string matches) {
      // Matches an attachment name that contains the term or equals it.
      string formatted = "(Attachments:*{0}* OR Attachments:{0})";
      return BuildAndClauseFormattedQuery(matches, formatted);
    }

    /// <summary>
    /// Builds the 'categories' constraint.
    /// </summary>
    static string BuildCategoriesClause(string matches) {
      // Matches a category value that contains the term or equals it. BuildQueryContents has
      // already turned the commas into tabs.
      string formatted = "(Categories:*{0}* OR Categories:{0})";
      return BuildAndClauseFormattedQuery(matches, formatted);
    }

    #endregion
  }
}
