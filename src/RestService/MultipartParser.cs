using System;
using System.IO;
using System.Text;

namespace RestService
{
    /// <summary>
    /// Reads a multipart/form-data request body and saves its file part, under the given name, in
    /// the UploadVideoByApp folder that the rows PostVideoUpload writes point to.
    /// </summary>
    public class MultipartParser
    {
        private const string UploadFolder = @"C:\Solnora Com\eduindialogin\UploadVideoByApp/";

        public MultipartParser(Stream stream, string fileName)
        {
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                body = ms.ToArray();
            }
            // Latin-1 keeps one character per byte, so text positions are byte positions.
            string text = Encoding.GetEncoding("iso-8859-1").GetString(body);
            string boundary = text.Substring(0, text.IndexOf("\r\n"));
            int part = text.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
            if (part < 0)
                return;
            int start = text.IndexOf("\r\n\r\n", part) + 4;
            int end = text.IndexOf("\r\n" + boundary, start);
            Directory.CreateDirectory(UploadFolder);
            using (FileStream file = File.Create(UploadFolder + fileName))
                file.Write(body, start, end - start);
        }
    }
}
