/*
 * Extends a base query builder with mail-specific search terms taken from a QueryEventArgs, and
 * each overridden Build method starts from the base class's result and adds to it. The query text
 * gets one AND-ed clause per filled field, such as addresses, subject, body, message class, size,
 * attachments, encryption and categories. Filters get a SentDate range when either date is
 * bounded, and sorting gets the chosen field appended after the base sort keys. Address fields
 * expand into groups of wildcard patterns over both display names and email addresses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Cyredor.Search;
using ValvaRo.Search;

namespace MmSearch
{
  public class QueryBuilder : global::Cyredor.Search.QueryBuilder
  {
    private QueryEventArgs searchFields;
    private SortEventArgs sortFields;

    private string rawQuery;
    private string startDate;
    private string endDate;

    /// <summary>
    /// searchFields must not be null, because the base call reads its FileName; startDate and
    /// endDate use the words minimum and maximum to mean unbounded.
    /// </summary>
    public QueryBuilder(IEnumerable<ValvaRo.Search.Location> directories, QueryEventArgs searchFields, string startDate, string endDate)
      : base(directories, searchFields.FileName)
    {
      this.searchFields = searchFields;
      this.rawQuery = searchFields.RawQuery;
      this.startDate = startDate;
      this.endDate = endDate;
    }

    public QueryBuilder(IEnumerable<ValvaRo.Search.Location> directories, QueryEventArgs searchFields, SortEventArgs sortFields,
      string startDate, string endDate)
      : this(directories, searchFields, startDate, endDate)
    {
      this.sortFields = sortFields;
    }

    protected override ReadOnlyCollection<Tuple<string, bool>> BuildFilterContents()
    {
      var clauses = new List<Tuple<string, bool>>(base.BuildFilterContents());
      // The words minimum and maximum mark unset ends. If either end is set, one SentDate range is
      // added that carries both values, so an unset end passes its sentinel on to
      // BuildRangeClause; for example, a set start with end maximum still adds the range.
      var hasEnd = endDate != "maximum";
      var hasStart = startDate != "minimum";

      if ((hasEnd) || (hasStart))
      {
        clauses.Add(new Tuple<string, bool>(BuildRangeClause("SentDate", startDate, endDate), false));
      }

      return clauses.AsReadOnly();
    }

    protected override ReadOnlyCollection<Tuple<string, bool>> BuildSortContents()
    {
      var clauses = new List<Tuple<string, bool>>(base.BuildSortContents());
      // Without sortFields (the first constructor) the base keys are used alone; Reversed is
      // carried as the pair's flag.
      if (sortFields != null)
      {
        clauses.Add(
          new Tuple<string, bool>(sortFields.FieldName, sortFields.Reversed));
      }
      return clauses.AsReadOnly();
    }

    protected override string BuildQueryContents()
    {
      StringBuilder query = new StringBuilder(base.BuildQueryContents());

      // The parentheses keep the raw text's own OR terms grouped as a single AND-ed operand.
      if(rawQuery.Length > 0)
      {
        AppendAndClause(query, "(" + rawQuery + ")");
      }
      // Called even when both between fields are empty, in which case it passes an empty string.
      AppendAndClause(query, BuildBetweenQuery(searchFields.BetweenFirst, searchFields.BetweenSecond));
      // Address-like fields are trimmed before the emptiness check, but Subject, Body, Comments
      // and Attachments are not, so whitespace alone still adds a clause for those fields.
      string conversationID = searchFields.ConversationID.Trim();
      if (conversationID.Length > 0)
      {
        AppendAndClause(query, BuildAndClauseFormattedQuery("ConversationID", "ConversationID:" + conversationID));
      }
      string from = searchFields.From.Trim();
      if (from.Length > 0)
      {
        AppendAndClause(query, BuildFromClause(from));
      }
      string to = searchFields.To.Trim();
      if (to.Length > 0)
      {
        AppendAndClause(query, BuildToClause(to));
      }
      string cc = searchFields.Cc.Trim();
      if (cc.Length > 0)
      {
        AppendAndClause(query, BuildCcClause(cc));
      }
      string subject = searchFields.Subject;
      if (subject.Length > 0)
      {
        AppendAndClause(query, BuildMatches("Subject", subject));
      }
      string body = searchFields.Body;
      if (body.Length > 0)
      {
        AppendAndClause(query, BuildMatches("Body", body));
      }
      string comments = searchFields.Comments;
      if (comments.Length > 0)
      {
        AppendAndClause(query, BuildMatches("Comment", comments));
      }
      // Each message type maps to an OR list of MessageClass values; types not listed in the
      // switch add no clause.
      switch (searchFields.MessageType)
      {
        case MessageType.Appointment:
          var formattedAppointmentMessageClass = "MessageClass:IPM.Appointment OR MessageClass:IPM.Appointment.MP";
          AppendAndClause(query,BuildAndClauseFormattedQuery("MessageClass", formattedAppointmentMessageClass));
          break;
        case MessageType.CalendarItemsAll:
          var formattedCalendarMessageClass =
            "MessageClass:IPM.Appointment OR MessageClass:IPM.Appointment.MP OR MessageClass:IPM.Schedule.Meeting.Canceled OR MessageClass:IPM.Schedule.Meeting.Request OR MessageClass:IPM.Schedule.Meeting.Resp.Neg OR MessageClass:IPM.Schedule.Meeting.Resp.Pos OR MessageClass:IPM.Schedule.Meeting.Resp.Tent";
          AppendAndClause(query, BuildAndClauseFormattedQuery("MessageClass", formattedCalendarMessageClass));
          break;
        case MessageType.MeetingRequest:
          AppendAndClause(query, BuildAndClauseFormattedQuery("MessageClass", "MessageClass:IPM.Schedule.Meeting.Request"));
          break;
        case MessageType.MeetingResponse:
          var formattedMeetingResponseMessageClass =
            "MessageClass:IPM.Schedule.Meeting.Resp.Neg OR MessageClass:IPM.Schedule.Meeting.Resp.Pos OR MessageClass:IPM.Schedule.Meeting.Resp.Tent";
          AppendAndClause(query, BuildAndClauseFormattedQuery("MessageClass", formattedMeetingResponseMessageClass));
          break;
        case MessageType.Report:
          var formattedReportMessageClass =
            "MessageClass:REPORT.IPM.Note.IPNRN OR MessageClass:REPORT.IPM.Note.IPNNRN OR MessageClass:REPORT.IPM.Note.DR OR MessageClass:REPORT.IPM.Note.NDR OR MessageClass:REPORT.IPM.Note.Relayed.DR";
          AppendAndClause(query, BuildAndClauseFormattedQuery("MessageClass", formattedReportMessageClass));
          break;
        case MessageType.Message:
          AppendAndClause(query,BuildAndClauseFormattedQuery("MessageClass", "MessageClass:IPM.Note"));
          break;
      }
      string appointmentLocation = searchFields.AppointmentLocation.Trim();
      if (appointmentLocation.Length > 0)
      {
        // The prefix, exact and contains forms are joined with OR, so a partial location still
        // matches.
        const string formattedAppointmentLocation = "(AppointmentLocation:{0}* OR AppointmentLocation:{0} OR AppointmentLocation:*{0}*)";
        AppendAndClause(query, BuildAndClauseFormattedQuery(appointmentLocation, formattedAppointmentLocation));
      }
      // 0 and long.MaxValue mean no bound. They are also the widest bounds, so an unset end keeps
      // its default: Size is a number field, and a "*" end would not parse as a number. Sizes are
      // padded so that text order matches number order.
      bool hasMin = searchFields.MinSize != 0L;
      bool hasMax = searchFields.MaxSize != long.MaxValue;
      if (hasMin || hasMax)
      {
        string min = Writer.ToPaddedString(searchFields.MinSize);
        string max = Writer.ToPaddedString(searchFields.MaxSize);
        AppendAndClause(query, BuildRangeClause("Size", min, max));
      }
      string attachments = searchFields.Attachments;
      if (attachments.Length > 0)
      {
        AppendAndClause(query, BuildAttachmentsClause(attachments));
      }
      // Yes requires at least one non-embedded attachment (range 1 to int.MaxValue) and No
      // requires exactly zero; any other value leaves attachments unconstrained. The bounds are
      // padded like Size.
      if (searchFields.AttachmentsContains == AttachmentsType.Yes)
      {
        AppendAndClause(query, BuildRangeClause("NonEmbeddedAttachments", Writer.ToPaddedString(1L), 
          Writer.ToPaddedString(int.MaxValue)));
      }
      else if (searchFields.AttachmentsContains == AttachmentsType.No)
      {
        AppendAndClause(query, BuildRangeClause("NonEmbeddedAttachments", Writer.ToPaddedString(0L), 
          Writer.ToPaddedString(0L)));
      }
      // Encrypted is matched as the padded flag 1 or 0 through a single-value range; values other
      // than Yes and No add nothing.
      if (searchFields.Encrypted == EncryptedType.Yes)
      {
        AppendAndClause(query, BuildRangeClause("Encrypted", Writer.ToPaddedString(1L), 
          Writer.ToPaddedString(1L)));
      }
      else if (searchFields.Encrypted == EncryptedType.No)
      {
        AppendAndClause(query, BuildRangeClause("Encrypted", Writer.ToPaddedString(0L),
          Writer.ToPaddedString(0L)));
      }
      // Commas become tabs before matching, so Red,Blue is searched as Red, a tab, then Blue.
      string categories = searchFields.Categories.Replace(',', '\t');
      if (categories.Length > 0)
      {
        AppendAndClause(query, BuildCategoriesClause(categories));
      }
      string filedBy = searchFields.FiledBy.Trim();
      if (filedBy.Length > 0)
      {
        AppendAndClause(query, BuildFiledByClause(filedBy));
      }
     
      return query.ToString();
    }

    /// <summary>
    /// With both names, this matches mail sent by either person to the other: From one and To or Cc
    /// the other, in both directions. With one name, it matches From or To that name only, leaving
    /// out Cc. With neither name, it returns an empty string.
    /// </summary>
    private static string BuildBetweenQuery(string first, string second)
    {
      StringBuilder between = new StringBuilder();
      bool hasFirst = first.Length > 0;
      bool hasSecond = second.Length > 0;
      if (hasFirst && hasSecond)
      {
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
      else if (hasFirst)
      {
        if (hasSecond) throw new InvalidOperationException("second field cannot be present");
        between.Append("(");
        between.Append(BuildFromClause(first));
        between.Append(" OR ");
        between.Append(BuildToClause(first));
        between.Append(")");
      }
      else if (hasSecond)
      {
        if (hasFirst) throw new InvalidOperationException("first field cannot be present");
        between.Append("(");
        between.Append(BuildFromClause(second));
        between.Append(" OR ");
        between.Append(BuildToClause(second));
        between.Append(")");
      }
      return between.ToString();
    }

    private static string BuildFromClause(string matches)
    {
      var formattedClauses = "(From:{0}* OR " +
          "From:{0} OR " +
          "SenderEmailAddress:*@{0}* OR " +
          "SenderEmailAddress:*@{0} OR " +
          "SenderEmailAddress:*{0}*@* OR " +
          "SenderEmailAddress:{0}@*)";
      return BuildAndClauseFormattedQuery(matches, formattedClauses);
    }

    /// <summary>
    /// Uses the same six patterns as BuildFromClause, applied to the To display name and
    /// ToEmailAddresses.
    /// </summary>
    private static string BuildToClause(string matches)
    {
      var formattedClauses = "(To:{0}* OR " +
                              "To:{0} OR " +
                              "ToEmailAddresses:*@{0}* OR " +
                              "ToEmailAddresses:*@{0} OR " +
                              "ToEmailAddresses:*{0}*@* OR " +
                              "ToEmailAddresses:{0}@*)";
      return BuildAndClauseFormattedQuery(matches, formattedClauses);
    }

    /// <summary>
    /// Uses the same six patterns again, applied to Cc and CcEmailAddresses.
    /// </summary>
    private static string BuildCcClause(string matches)
    {
      var formattedClauses = "(Cc:{0}* OR " +
                               "Cc:{0} OR " +
                              "CcEmailAddresses:*@{0}* OR " +
                              "CcEmailAddresses:*@{0} OR " +
                              "CcEmailAddresses:*{0}*@* OR " +
                              "CcEmailAddresses:{0}@*)";
      return BuildAndClauseFormattedQuery(matches, formattedClauses);
    }

    /// <summary>
    /// Matches the text anywhere inside an attachment name, or as the whole value.
    /// </summary>
    private static string BuildAttachmentsClause(string matches)
    {
      var formattedClauses = "(Attachments:*{0}* OR " +
                              "Attachments:{0})";
      return BuildAndClauseFormattedQuery(matches, formattedClauses);
    }
    
    private static string BuildCategoriesClause(string matches)
    {
      var formattedClauses = "(Categories:*{0}* OR " +
                              "Categories:{0})";
      return BuildAndClauseFormattedQuery(matches, formattedClauses);
    }
    
    /// <summary>
    /// Allows only prefix or exact matches, unlike attachments and categories, which also match
    /// text inside the value.
    /// </summary>
    private static string BuildFiledByClause(string matches)
    {
      var formattedClauses = "(FiledBy:{0}* OR " +
                               "FiledBy:{0})";
      return BuildAndClauseFormattedQuery(matches, formattedClauses);
    }
  }
}
