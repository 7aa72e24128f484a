/*
 * Value types for text handling: TextSource pairs a text with an optional list of predefined
 * matches, and ParsedText describes one fragment by its text, offset, length, format, group name
 * and reference name.
 */
namespace RenveDex.Helpers
{
	public struct TextSource
	{
		public string Text;
		public System.Collections.IList PredefinedMatches;

		public TextSource(string text, System.Collections.IList predefinedMatches = null)
		{
			Text = text;
			PredefinedMatches = predefinedMatches;
		}
	}

	public struct ParsedText
	{
		string _text;
		FormatType _format;
		string _groupName;
		string _referenceName;

		public int Offset;
	    public int Length;

        /// <summary>
        /// Length comes from text, so text must be non-null; an omitted offset stays -1.
        /// </summary>
        public ParsedText(string text,int offset=-1, FormatType format = FormatType.None, string group=null, string reference=null)
		{
		    Offset = offset;
		    Length = text.Length;
            _text = text;
			_format = format;
			_groupName = group;
			_referenceName = reference;
		}

        /// <summary>
        /// Length is taken as given and need not equal text.Length.
        /// </summary>
        public ParsedText(string text, int offset, int length, FormatType format = FormatType.None, string group = null, string reference = null)
        {
            Offset = offset;
            Length = length;
            _text = text;
            _format = format;
            _groupName = group;
            _referenceName = reference;
        }

        public string Text
		{
			get { return _text; }
		}

		public FormatType Format
		{
			get { return _format; }
		}

		public string GroupName
		{
			get { return _groupName; }
		}

		public string ReferenceName
		{
			get { return _referenceName; }
		}
	}
}
