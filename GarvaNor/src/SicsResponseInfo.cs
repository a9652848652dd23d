using System.Collections.Generic;
using System.Linq;

namespace GarvaNor
{
    /// <summary>
    /// One reply line of the SICS protocol, e.g. "M19 4000.0 g" or "RFFORM A 4D". Parts are the
    /// blank-separated tokens, a double-quoted token kept whole with its quotes; Params are the
    /// parts after the command (and after "A" for an acknowledgement), without quotes.
    /// </summary>
    public class SicsResponseInfo
    {
        public enum EAction
        {
            RES,
            action_ok,
        }

        public string MarkBegin { get { return "B"; } }
        public string MarkACK { get { return "A"; } }
        public string MarkFailed { get { return "I"; } }

        public string CommandLine { get; private set; }
        public string[] Parts { get; private set; }
        public string[] Params { get; private set; }
        public EAction Action { get; private set; }
        public string Command { get { return GetPartOrDefault(0); } }

        public string GetPartOrDefault(int index)
        {
            return index >= 0 && index < Parts.Length ? Parts[index] : "";
        }

        public string GetParamOrDefault(int index)
        {
            return index >= 0 && index < Params.Length ? Params[index] : "";
        }

        /// <summary>
        /// Null for a null or blank line.
        /// </summary>
        public static SicsResponseInfo TryParseSicsResponse(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return null;
            }

            var parts = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i]))
                {
                    i++;
                    continue;
                }
                int start = i;
                if (line[i] == '"')
                {
                    int end = line.IndexOf('"', i + 1);
                    i = end < 0 ? line.Length : end + 1;
                }
                else
                {
                    while (i < line.Length && !char.IsWhiteSpace(line[i]))
                    {
                        i++;
                    }
                }
                parts.Add(line.Substring(start, i - start));
            }

            var info = new SicsResponseInfo { CommandLine = line, Parts = parts.ToArray() };
            info.Action = info.GetPartOrDefault(1) == info.MarkACK ? EAction.action_ok : EAction.RES;
            info.Params = parts.Skip(info.Action == EAction.action_ok ? 2 : 1).Select(Unquote).ToArray();
            return info;
        }

        private static string Unquote(string part)
        {
            return part.Length >= 2 && part[0] == '"' && part[part.Length - 1] == '"' ? part.Substring(1, part.Length - 2) : part;
        }
    }
}
