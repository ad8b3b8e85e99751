using System;

using LHighlighter = Lucene.Net.Search.Highlight.Highlighter;
using LFragmenter = Lucene.Net.Search.Highlight.IFragmenter;
using LScorer = Lucene.Net.Search.Highlight.QueryScorer;
using LFormatter = Lucene.Net.Search.Highlight.SimpleHTMLFormatter;
using LEncoder = Lucene.Net.Search.Highlight.DefaultEncoder;
using LNullFragmenter = Lucene.Net.Search.Highlight.NullFragmenter;

namespace Cyredor.Search
{
    /// <summary>
    /// Marks query matches in one stored field, wrapping each match in the given prefix and suffix.
    /// Returns the stored text HTML-escaped, without marks, when nothing can be highlighted.
    /// </summary>
    public sealed class Highlighter
    {
        Index m_indexData;
        string m_htmlPrefix;
        string m_htmlSuffix;
        LFormatter m_formatter;
        LEncoder m_encoder;
        LNullFragmenter m_fragmenter;

        public Highlighter(Index indexData, string htmlPrefix, string htmlSuffix)
        {
            m_indexData = indexData;
            m_htmlPrefix = htmlPrefix;
            m_htmlSuffix = htmlSuffix;
            m_formatter = new LFormatter(m_htmlPrefix, m_htmlSuffix);
            m_encoder = new LEncoder();
            m_fragmenter = new LNullFragmenter();
        }

        public string Highlight(QueryProcessor queryProcessor, Metadata document, string field)
        {

            // Throws if the field value is null, because Length is read on it.
            string text = (string)document[field];

            if (text.Length > 0)
            {
                text = text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                // RewrittenQuery stays null until a search has built it. Until then the escaped text
                // is returned without marks.
                Lucene.Net.Search.Query query = queryProcessor.RewrittenQuery;
                if (query != null)
                {
                    var queryScorer = new LScorer(query, field);

                    LHighlighter highlighter = new LHighlighter(m_formatter, m_encoder, queryScorer);
                    // The null fragmenter keeps the whole text as a single fragment, so the result
                    // is the full field with marks added, not an excerpt.
                    highlighter.TextFragmenter = m_fragmenter;
                    // The angle brackets are escaped before highlighting, so that markup inside
                    // the mail text cannot mix with the inserted prefix and suffix. Ampersands are
                    // escaped as well.
                    string toEsc = "<";
                    string replacedChar = "&lt;";
                    var escapedText = text.Replace(toEsc, replacedChar);
                    toEsc = ">";
                    replacedChar = "&gt;";
                    escapedText = escapedText.Replace(toEsc, replacedChar);
                    string bestFragment = highlighter.GetBestFragment(m_indexData.Analyzer, field, escapedText);

                    if (bestFragment != null)
                    {
                        text = bestFragment;
                    }
                }
            }
            GC.KeepAlive(this);

            return text;
        }
    }
}
