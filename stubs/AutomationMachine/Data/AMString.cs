// Stand-in for AutomationMachine.Data.AMString (the maker's AM library): text helpers.
namespace AutomationMachine.Data
{
    using System.Text;

    public static class AMString
    {
        /// <summary>
        /// Wraps each line of the text at spaces so that no line is longer than max, except where a
        /// single word is longer. Existing line breaks are kept.
        /// </summary>
        public static string BreakLongString(string text, int max)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var result = new StringBuilder();
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    result.Append(System.Environment.NewLine);
                }

                int lineLength = 0;
                bool firstWord = true;
                foreach (string word in lines[i].Split(' '))
                {
                    if (!firstWord && lineLength > 0 && lineLength + 1 + word.Length > max)
                    {
                        result.Append(System.Environment.NewLine);
                        lineLength = 0;
                    }
                    else if (!firstWord)
                    {
                        result.Append(' ');
                        lineLength++;
                    }

                    result.Append(word);
                    lineLength += word.Length;
                    firstWord = false;
                }
            }

            return result.ToString();
        }
    }
}
