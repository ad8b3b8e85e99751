/*
 * Turns query text for fields configured with a numeric or date type into Lucene numeric term and
 * range queries. It returns null when the field has no configuration, its type is not handled or
 * the text does not parse, so the calling parser can fall back to an ordinary text query. Each
 * public Create looks up the field's MarshalAs type, parses the text with the matching TryParse
 * overload and passes the value to a CreateTermQuery or CreateRangeQuery overload. Dates are
 * parsed as local time, converted to UTC and queried as whole seconds in an Int64 field, while
 * Single and Double values are first mapped to sortable integers.
 */
using System;
using System.Globalization;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Util;


namespace Cyredor.Search
{
	public sealed class NumericQueryFactory
	{
		/// <summary>
		/// Exact date formats that the DateTime TryParse tries in order; set once in the static
		/// constructor and only read afterwards.
		/// </summary>
		private static String[] m_dateTimeformats;

		/// <summary>
		/// Builds an exact-match query for one term. On an Int field, "1,000" parses to 1000 and
		/// yields a prefix-coded term query, while "abc" or "3000000000" fails to parse and gives
		/// null. Empty term text throws from TryParse instead of giving null.
		/// </summary>
		public static Query Create(FieldConfigurationDictionary fieldConfigurations, Term term)
		{
			String field;
			FieldConfiguration configuration;
			FieldType fieldType;
			Int32 intValue;
			Int64 longValue;
			Single singleValue;
			Double doubleValue;
			DateTime dateValue;
			if (fieldConfigurations == null)
			{
				throw new ArgumentNullException("fieldConfigurations");
			}
			if (term == null)
			{
				throw new ArgumentNullException("term");
			}
			field = term.Field;
			configuration = fieldConfigurations[field];
			doubleValue = default(Double);
			singleValue = default(Single);
			intValue = default(Int32);
			longValue = default(Int64);
			if (configuration != null)
			{
				fieldType = configuration.MarshalAs;
				// The enum's default value is handled as Double; a MarshalAs value other than the
				// five handled ones gives null.
				if (fieldType != default(FieldType))
				{
					if (fieldType != FieldType.Single)
					{
						if (fieldType != FieldType.Int)
						{
							if (fieldType != FieldType.Long)
							{
								if (fieldType == FieldType.DateTime)
								{
									dateValue = default(DateTime);
									if (TryParse(term.Text, ref dateValue))
									{
										return CreateTermQuery(field, dateValue);
									}
								}
							}
							else if (TryParse(term.Text, ref longValue))
							{
								return CreateTermQuery(field, longValue);
							}
						}
						else if (TryParse(term.Text, ref intValue))
						{
							return CreateTermQuery(field, intValue);
						}
					}
					else if (TryParse(term.Text, ref singleValue))
					{
						return CreateTermQuery(field, singleValue);
					}
				}
				else if (TryParse(term.Text, ref doubleValue))
				{
					return CreateTermQuery(field, doubleValue);
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a range query with one inclusive flag for both ends. Both bounds must parse with
		/// the field's type, otherwise the result is null. A bound of "*" parses as neither a
		/// number nor a date, so an open-ended range also gives null here, while an empty bound
		/// throws.
		/// </summary>
		public static Query Create(FieldConfigurationDictionary fieldConfigurations, String field, String lower, String upper, Boolean inclusive)
		{
			FieldConfiguration configuration;
			FieldType fieldType;
			Double upperDouble, lowerDouble;
			Single lowerSingle, upperSingle;
			Int32 upperInt, lowerInt;
			Int64 lowerLong, upperLong;
			if (fieldConfigurations == null)
			{
				throw new ArgumentNullException("fieldConfigurations");
			}
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			if (String.IsNullOrEmpty(lower))
			{
				throw new ArgumentNullException("lower");
			}
			if (String.IsNullOrEmpty(upper))
			{
				throw new ArgumentNullException("upper");
			}
			configuration = fieldConfigurations[field];
			upperDouble = default(Double);
			lowerDouble = default(Double);
			lowerSingle = default(Single);
			upperSingle = default(Single);
			upperInt = default(Int32);
			lowerInt = default(Int32);
			lowerLong = default(Int64);
			upperLong = default(Int64);
			if (configuration != null)
			{
				fieldType = configuration.MarshalAs;
				if (fieldType != default(FieldType))
				{
					if (fieldType != FieldType.Single)
					{
						if (fieldType != FieldType.Int)
						{
							if (fieldType != FieldType.Long)
							{
								if (fieldType == FieldType.DateTime)
								{
									DateTime lowerDate, upperDate;
									lowerDate = default(DateTime);
									upperDate = default(DateTime);
									// The && skips the upper parse once the lower one fails, so a
									// bad lower bound gives null without the upper bound being
									// read.
									if (TryParse(lower, ref lowerDate) && TryParse(upper, ref upperDate))
									{
										return CreateRangeQuery(field, lowerDate, upperDate, inclusive);
									}
								}
							}
							else if (TryParse(lower, ref lowerLong) && TryParse(upper, ref upperLong))
							{
								return CreateRangeQuery(field, lowerLong, upperLong, inclusive);
							}
						}
						else if (TryParse(lower, ref lowerInt) && TryParse(upper, ref upperInt))
						{
							return CreateRangeQuery(field, lowerInt, upperInt, inclusive);
						}
					}
					else if (TryParse(lower, ref lowerSingle) && TryParse(upper, ref upperSingle))
					{
						return CreateRangeQuery(field, lowerSingle, upperSingle, inclusive);
					}
				}
				else if (TryParse(lower, ref lowerDouble) && TryParse(upper, ref upperDouble))
				{
					return CreateRangeQuery(field, lowerDouble, upperDouble, inclusive);
				}
			}
			return null;
		}

		/// <summary>
		/// The formats run from longest to shortest: a 14-digit input is read to the second, an
		/// 8-digit one as midnight of that day and a 4-digit one as the first day of that year, and
		/// AssumeLocal marks the result as local time.
		/// </summary>
		static NumericQueryFactory()
		{
			m_dateTimeformats = new String[6] { "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMddHH", "yyyyMMdd", "yyyyMM", "yyyy" };
		}

		/// <summary>
		/// Private, so the class is used only through its static methods.
		/// </summary>
		private NumericQueryFactory()
		{
		}

		private static Query CreateTermQuery(String field, DateTime term)
		{
			Int64 seconds;
			DateTime value;
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			// Any Kind other than Utc, Unspecified included, is rejected, so callers must convert
			// first, as the date TryParse does.
			if (term.Kind != DateTimeKind.Utc)
			{
				throw new ArgumentOutOfRangeException("term", term, "Non-UTC date/time passed");
			}
			value = term;
			// Ticks are 100-nanosecond units counted from DateTime.MinValue, so dividing by ten
			// million gives whole seconds and drops any fraction: 25,000,000 ticks give 2.
			seconds = value.Ticks / 10000000L;
			return CreateTermQuery(field, seconds);
		}

		private static Query CreateTermQuery(String field, Int64 term)
		{
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			BytesRef bytes = new BytesRef(NumericUtils.BUF_SIZE_INT64);
			// Shift 0 writes the full-precision prefix-coded form, the term a numeric Int64 field
			// holds for the exact value, so the term query can match it.
			NumericUtils.Int64ToPrefixCoded(term, 0, bytes);
			return new TermQuery(new Term(field, bytes));
		}

		private static Query CreateTermQuery(String field, Int32 term)
		{
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			BytesRef bytes = new BytesRef(NumericUtils.BUF_SIZE_INT32);
			NumericUtils.Int32ToPrefixCoded(term, 0, bytes);
			return new TermQuery(new Term(field, bytes));
		}

		private static Query CreateTermQuery(String field, Single term)
		{
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			BytesRef bytes = new BytesRef(NumericUtils.BUF_SIZE_INT32);
			// The float is first mapped to an Int32 whose order follows the float order, then
			// encoded like any Int32 value.
			NumericUtils.Int32ToPrefixCoded(NumericUtils.SingleToSortableInt32(term), 0, bytes);
			return new TermQuery(new Term(field, bytes));
		}

		private static Query CreateTermQuery(String field, Double term)
		{
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			BytesRef bytes = new BytesRef(NumericUtils.BUF_SIZE_INT64);
			// The double is mapped to an order-keeping Int64 and then encoded like an Int64 value.
			NumericUtils.Int64ToPrefixCoded(NumericUtils.DoubleToSortableInt64(term), 0, bytes);
			return new TermQuery(new Term(field, bytes));
		}

		private static Query CreateRangeQuery(String field, DateTime lowerBound, DateTime upperBound, Boolean inclusive)
		{
			Int64 lowerSeconds, upperSeconds;
			DateTime lower;
			DateTime upper;
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			if (lowerBound.Kind != DateTimeKind.Utc)
			{
				throw new ArgumentOutOfRangeException("lowerBound", lowerBound, "Non-UTC date/time passed");
			}
			if (upperBound.Kind != DateTimeKind.Utc)
			{
				throw new ArgumentOutOfRangeException("upperBound", upperBound, "Non-UTC date/time passed");
			}
			upper = upperBound;
			// Both bounds are cut to whole seconds in the same way as a single date, so a date
			// range works as a range over Int64 seconds.
			upperSeconds = upper.Ticks / 10000000L;
			lower = lowerBound;
			lowerSeconds = lower.Ticks / 10000000L;
			return CreateRangeQuery(field, lowerSeconds, upperSeconds, inclusive);
		}

		private static Query CreateRangeQuery(String field, Int64 lowerBound, Int64 upperBound, Boolean inclusive)
		{
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			// Both bounds are given, so the range is closed at both ends, and the one flag sets
			// the lower and upper inclusiveness alike.
			return NumericRangeQuery.NewInt64Range(field, new Int64?(lowerBound), new Int64?(upperBound), inclusive, inclusive);
		}

		private static Query CreateRangeQuery(String field, Int32 lowerBound, Int32 upperBound, Boolean inclusive)
		{
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			return NumericRangeQuery.NewInt32Range(field, new Int32?(lowerBound), new Int32?(upperBound), inclusive, inclusive);
		}

		private static Query CreateRangeQuery(String field, Single lowerBound, Single upperBound, Boolean inclusive)
		{
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			return NumericRangeQuery.NewSingleRange(field, new Single?(lowerBound), new Single?(upperBound), inclusive, inclusive);
		}

		private static Query CreateRangeQuery(String field, Double lowerBound, Double upperBound, Boolean inclusive)
		{
			if (String.IsNullOrEmpty(field))
			{
				throw new ArgumentNullException("field");
			}
			return NumericRangeQuery.NewDoubleRange(field, new Double?(lowerBound), new Double?(upperBound), inclusive, inclusive);
		}

		/// <summary>
		/// Tries the exact formats first, then the keywords minimum, maximum, today, yesterday and
		/// tomorrow in any case, then an amount followed by a one-letter unit counted from now. For
		/// example, "-3d" is local midnight three days ago and "2h" is now plus two hours. The
		/// local value is converted by Metadata.LocalTimeToUtc, and the query builders throw unless
		/// that gives a UTC-kind value.
		/// </summary>
		private static Boolean TryParse(String input, ref DateTime output)
		{
			Double amount;
			DateTime value;
			Boolean parsed;
			amount = default(Double);
			if (String.IsNullOrEmpty(input))
			{
				throw new ArgumentNullException("input");
			}
			value = default(DateTime);
			parsed = DateTime.TryParseExact(input, m_dateTimeformats, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out value);
			if (!parsed)
			{
				DateTime now;
				DateTime shifted;
				Char unit;
				Int32 length;
				now = DateTime.Now;
				// "minimum" and "maximum" still enter the relative branch below, where the number
				// parse of "minimu" or "maximu" fails, so parsed stays true and the keyword value
				// is kept.
				if (String.Compare(input, "minimum", StringComparison.OrdinalIgnoreCase) == 0)
				{
					value = DateTime.MinValue;
					parsed = true;
				}
				else if (String.Compare(input, "maximum", StringComparison.OrdinalIgnoreCase) == 0)
				{
					value = DateTime.MaxValue;
					parsed = true;
				}
				if (String.Compare(input, "today", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// The day keywords drop the time of day, which gives local midnight.
					value = new DateTime(now.Year, now.Month, now.Day);
					parsed = true;
				}
				else if (String.Compare(input, "yesterday", StringComparison.OrdinalIgnoreCase) == 0)
				{
					shifted = now.AddDays(-1.0);
					value = new DateTime(shifted.Year, shifted.Month, shifted.Day);
					parsed = true;
				}
				else if (String.Compare(input, "tomorrow", StringComparison.OrdinalIgnoreCase) == 0)
				{
					shifted = now.AddDays(1.0);
					value = new DateTime(shifted.Year, shifted.Month, shifted.Day);
					parsed = true;
				}
				else
				{
					// If the text before the last letter is not a number, parsed stays false and
					// control reaches the conversion below, so output is still assigned, but the
					// false result tells callers to ignore it.
					length = input.Length;
					if (length > 1)
					{
						unit = input[length - 1];
						// The amount parses with the Double overload, so signs and fractions are
						// accepted, and months and years cast it to Int32, so "1.5m" counts as one
						// month.
						if (TryParse(input.Substring(0, length - 1), ref amount))
						{
							parsed = true;
							switch (unit)
							{
								// The day, month, week and year units keep only the date, while
								// the hour, minute ('i') and second units keep the clock time.
								case 'D':
								case 'd':
									shifted = now.AddDays(amount);
									value = new DateTime(shifted.Year, shifted.Month, shifted.Day);
									break;
								case 'H':
								case 'h':
									value = now.AddHours(amount);
									break;
								case 'I':
								case 'i':
									value = now.AddMinutes(amount);
									break;
								case 'M':
								case 'm':
									shifted = now.AddMonths((Int32) amount);
									value = new DateTime(shifted.Year, shifted.Month, shifted.Day);
									break;
								case 'S':
								case 's':
									value = now.AddSeconds(amount);
									break;
								case 'W':
								case 'w':
									shifted = now.AddDays(amount * 7.0);
									value = new DateTime(shifted.Year, shifted.Month, shifted.Day);
									break;
								case 'Y':
								case 'y':
									shifted = now.AddYears((Int32) amount);
									value = new DateTime(shifted.Year, shifted.Month, shifted.Day);
									break;
								// An unknown unit letter fails the whole parse.
								default:
									return false;
							}
						}
					}
					else if (!parsed)
					{
						// A single character that matched no format or keyword fails here, since
						// it is too short to hold both an amount and a unit.
						return false;
					}
				}
			}
			output = Metadata.LocalTimeToUtc(DateTime.SpecifyKind(value, DateTimeKind.Local));
			return parsed;
		}

		private static Boolean TryParse(String input, ref Int64 output)
		{
			// Null or empty input throws rather than returning false, so callers must pass
			// non-empty text.
			if (String.IsNullOrEmpty(input))
			{
				throw new ArgumentNullException("input");
			}
			// NumberStyles.Any with the invariant culture accepts signs, thousands separators, a
			// currency symbol, parentheses and a decimal point, so "(5)" gives -5 and "1.0" gives
			// 1, while "1.5" fails for the integer types.
			return Int64.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out output);
		}

		private static Boolean TryParse(String input, ref Int32 output)
		{
			if (String.IsNullOrEmpty(input))
			{
				throw new ArgumentNullException("input");
			}
			return Int32.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out output);
		}

		private static Boolean TryParse(String input, ref Single output)
		{
			if (String.IsNullOrEmpty(input))
			{
				throw new ArgumentNullException("input");
			}
			return Single.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out output);
		}

		private static Boolean TryParse(String input, ref Double output)
		{
			if (String.IsNullOrEmpty(input))
			{
				throw new ArgumentNullException("input");
			}
			return Double.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out output);
		}
	}
}
