// Стенд вместо сайта продукта meomarket: разбор тела multipart/form-data запроса цен.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace meomarket
{
    public class MultipartForm
    {
        public class Part
        {
            public string Name;
            /// <summary>null для простого поля</summary>
            public string FileName;
            public string ContentType;
            public byte[] Content;
        }

        /// <summary>
        /// Части тела по разделителю из Content-Type. Тело может начинаться с "\r\n" перед первым
        /// разделителем и должно кончаться завершающим разделителем ("--" после него).
        /// </summary>
        public static List<Part> Parse(string content_type, byte[] body)
        {
            var m = Regex.Match(content_type ?? "", "boundary=\"?([^\";]+)\"?");
            if (!m.Success)
                throw new ArgumentException("no boundary in Content-Type: " + content_type);

            // разделитель "\r\n--boundary"; перед телом ставим "\r\n", чтобы первый нашёлся так же
            byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + m.Groups[1].Value);
            byte[] data = new byte[body.Length + 2];
            data[0] = (byte)'\r';
            data[1] = (byte)'\n';
            Array.Copy(body, 0, data, 2, body.Length);

            var parts = new List<Part>();
            int pos = IndexOf(data, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                // "--" после разделителя - конец тела
                if (data.Length - start >= 2 && data[start] == '-' && data[start + 1] == '-')
                    break;
                int next = IndexOf(data, delimiter, start);
                if (next < 0)
                    throw new FormatException("body without the closing delimiter");
                if (next - start > 2)
                    parts.Add(ParsePart(data, start + 2, next));
                pos = next;
            }
            return parts;
        }

        static Part ParsePart(byte[] data, int start, int end)
        {
            int headers_end = IndexOf(data, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
            if (headers_end < 0 || headers_end > end)
                throw new FormatException("part without headers");

            var part = new Part();
            string headers = Encoding.UTF8.GetString(data, start, headers_end - start);
            foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                {
                    var name = Regex.Match(line, "[; ]name=\"([^\"]*)\"");
                    var file_name = Regex.Match(line, "filename=\"([^\"]*)\"");
                    part.Name = name.Success ? name.Groups[1].Value : null;
                    part.FileName = file_name.Success ? file_name.Groups[1].Value : null;
                }
                else if (line.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
                {
                    part.ContentType = line.Substring("Content-Type:".Length).Trim();
                }
            }
            int content_start = headers_end + 4;
            part.Content = new byte[end - content_start];
            Array.Copy(data, content_start, part.Content, 0, part.Content.Length);
            return part;
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
