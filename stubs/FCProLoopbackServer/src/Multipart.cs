// Part of the FCProLoopbackServer stand-in: reads a multipart/form-data request body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace FCProLoopbackServer
{
    public static class Multipart
    {
        public class Part
        {
            public string FileName;
            public byte[] Data;
        }

        /// <summary>
        /// The parts of the body by field name.
        /// </summary>
        public static Dictionary<string, Part> Parse(HttpListenerRequest request)
        {
            var result = new Dictionary<string, Part>();
            string contentType = request.ContentType ?? "";
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0)
                return result;
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Trim('"'));
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            int pos = IndexOf(body, boundary, 0);
            while (pos >= 0)
            {
                int start = pos + boundary.Length + 2;   // skip the boundary and its CRLF
                int next = IndexOf(body, boundary, start);
                if (next < 0 || start >= body.Length)
                    break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headerEnd < 0 || headerEnd > next)
                    break;
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                string name = HeaderParam(headers, "name");
                int dataStart = headerEnd + 4;
                var data = new byte[Math.Max(0, next - 2 - dataStart)];   // the part ends with CRLF before the boundary
                Array.Copy(body, dataStart, data, 0, data.Length);
                if (name != null)
                    result[name] = new Part { FileName = HeaderParam(headers, "filename"), Data = data };
                pos = next;
            }
            return result;
        }

        private static string HeaderParam(string headers, string key)
        {
            string marker = " " + key + "=\"";
            int i = headers.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (i < 0)
                marker = ";" + key + "=\"";
            i = headers.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (i < 0)
                return null;
            int start = i + marker.Length;
            int end = headers.IndexOf('"', start);
            return end < 0 ? null : headers.Substring(start, end - start);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i <= data.Length - pattern.Length; i++)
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
