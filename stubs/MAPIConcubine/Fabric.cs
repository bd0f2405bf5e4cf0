// A replacement for MAPIConcubine, which reads a mail's internet headers through MAPI. Here a
// mail is an .eml file, and the stand-in Outlook's MAPIOBJECT hands over that file.
using System.Collections.Generic;
using System.IO;

namespace MAPIConcubine
{
    public class Fabric
    {
        /// <summary>
        /// The lines of the mail up to its first empty line, joined with CRLF; "" when the file
        /// starts with an empty line.
        /// </summary>
        public string ReadMessageHeader(object mapiObject)
        {
            FileInfo file = (FileInfo)mapiObject;
            List<string> lines = new List<string>();
            using (StreamReader reader = file.OpenText())
            {
                string line;
                while ((line = reader.ReadLine()) != null && line != "")
                {
                    lines.Add(line);
                }
            }
            return string.Join("\r\n", lines);
        }
    }
}
