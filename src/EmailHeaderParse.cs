using System;

namespace QuadaLia
{
    public static class EmailHeaderParse
    {
        /// <summary>
        /// The value of the Message-ID field of an internet header block, the field name in any
        /// case and a folded value unfolded; "" when there is none.
        /// </summary>
        public static string GetMessID(string header)
        {
            string[] lines = header.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                if (!lines[i].StartsWith("Message-ID:", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string value = lines[i].Substring("Message-ID:".Length);
                while (i + 1 < lines.Length && lines[i + 1].Length > 0 && (lines[i + 1][0] == ' ' || lines[i + 1][0] == '\t'))
                {
                    value += lines[++i];
                }
                return value.Trim();
            }
            return "";
        }
    }
}
