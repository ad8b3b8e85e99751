using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;
using System.IO;

namespace ValvaRo.Search.Utilities
{
	/// <summary>
	/// Represents a partial filter that will tokenize the attachment list into space separated values (or those quoted in ""), which can then be KeywordAnalyzed
	/// 
	/// Generally attachment streams are supplied in the following format:
	/// 
	/// "C:\Temp\The Project\SitePlan.txt" "C:\Temp\The Project\FrontView.txt" "C:\Temp\The Project\SideView.txt"
	///
	/// Having this analyser allows us to do a WildcardQuery for a file name.
	/// Quoted values are necessary because folders/file-names can include spaces themselves
	/// 
	/// </summary>
	public sealed class AttachmentsTokenizer : CharTokenizer
	{
		public AttachmentsTokenizer(TextReader input) : base (LuceneVersion.LUCENE_48, input)
		{

		}

		public override void Reset()
		{
			base.Reset();
			// Clear both flags so a new stream starts outside quotes and treats its first
			// character as new again.
			insideQuotes = false;
			oldStream = false;
		}

		/// <summary>
		/// For the given character:
		/// 
		///  - " characters toggle the quoted state and are never part of a token
		///  - Inside quotes, every character is part of the token
		///  - Outside quotes, only the first character of the stream is part of a token
		///  
		/// This will allow for tokens like
		/// 
		/// 	"I have spaces in my name.txt" "I don't"
		///  
		/// to be split into
		///  
		///  {I have spaces in my name.txt,   I don't}
		///  
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		protected override bool IsTokenChar(int c)
		{
			// The first character of a stream is kept even outside quotes, so an unquoted value
			// still keeps its first character.
			bool result = true;
			if(c == '"')
			{
				// Quotes only toggle the state and are never part of a token, so "a b" "c" yields
				// the tokens a b and c.
				insideQuotes = !insideQuotes;
				result = false;
			}
			else
			{
				// Outside quotes, only the very first character of the stream counts as a token
				// character; spaces and later unquoted characters split tokens.
				result = !oldStream || insideQuotes;
			}
			// Set after every character, so from here on only quoted characters form tokens until
			// Reset.
			oldStream = true;
			return result;
		}

		/// <summary>
		/// Lower the token
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		protected override int Normalize(int c)
		{
			// Lower-casing uses the invariant culture, so tokens do not depend on the machine
			// locale.
			return c <= char.MaxValue ? char.ToLowerInvariant((char)c) : c;
		}

		private bool insideQuotes = false;
		private bool oldStream = false;
	}
}
