/*
 * Exercises helper classes against real files, folders and a local HTTP listener. It covers path
 * and file utilities, the check for paths that must not be encrypted, a circular list, XML
 * deserialization with its error messages, and a multipart form upload whose exact body is
 * compared.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using BeldaRel.Core;
using BeldaRel.Core.Collections;
using BeldaRel.Installer;
using BeldaRel.IO;
using RenleNo.Utils.Web;
using RenleNo.Utils.Xml;
using Xunit;

namespace EncryptUSBInstaller.Tests
{
    public class HelperTests
    {
        [Fact]
        public void IOUtilRules()
        {
            // Only the drive letter and colon are removed; a path with no drive comes back
            // unchanged.
            Assert.Equal(@"\data\x", IOUtil.GetPathWithoutDrive(@"E:\data\x"));
            Assert.Equal("/data/x", IOUtil.GetPathWithoutDrive("/data/x"));
            using (var folder = new TempFolder())
            {
                var nested = Path.Combine(folder.Path, "a", "b", "c");
                Assert.True(IOUtil.EnsureDirectoryExists(nested));
                File.WriteAllText(Path.Combine(nested, "one.bin"), "12345");
                File.WriteAllText(Path.Combine(folder.Path, "a", "two.bin"), "123");
                // Without a pattern, only files directly in "a" count: two.bin, 3 bytes. With
                // "*.bin" and the recursive flag, one.bin joins it: 3 + 5 = 8.
                Assert.Equal(3, IOUtil.GetDirectoryFilesTotalSize(Path.Combine(folder.Path, "a")));
                Assert.Equal(8, IOUtil.GetDirectoryFilesTotalSize(Path.Combine(folder.Path, "a"), "*.bin", true));

                // The destination exists, so a copy without overwrite fails. With overwrite it
                // succeeds, and two.bin then holds one.bin's content.
                Assert.False(IOUtil.CopyFile(Path.Combine(nested, "one.bin"), Path.Combine(folder.Path, "a", "two.bin"), false, 2, 1));
                Assert.True(IOUtil.CopyFile(Path.Combine(nested, "one.bin"), Path.Combine(folder.Path, "a", "two.bin"), true, 2, 1));
                Assert.Equal("12345", File.ReadAllText(Path.Combine(folder.Path, "a", "two.bin")));

                Assert.False(IOUtil.IsAnyParentDirectoryHidden(Path.Combine(nested, "one.bin")));
                var hidden = Path.Combine(folder.Path, ".hidden", "x");
                Directory.CreateDirectory(hidden);
                // A parent folder whose name starts with a dot counts as hidden here.
                Assert.True(IOUtil.IsAnyParentDirectoryHidden(Path.Combine(hidden, "file.txt")));

                Assert.True(IOUtil.DeleteDirectory(Path.Combine(folder.Path, "a"), 2, 1));
                Assert.False(Directory.Exists(Path.Combine(folder.Path, "a")));
                // Deleting a folder that is already gone returns false.
                Assert.False(IOUtil.DeleteDirectory(Path.Combine(folder.Path, "a"), 2, 1));
            }
        }

        [Fact]
        public void EncryptionProhibitedPathRules()
        {
            using (var folder = new TempFolder())
            {
                // The first two characters of the path stand for its drive.
                var prohibited = new[] { folder.Path.Substring(2) + "/BIN/" };
                // Entries omit the drive, so the full path matches once its first two characters
                // are dropped. A relative path matches no entry.
                Assert.True(EncryptionProhibitedPathHelper.IsEncryptionProhibitedPath(folder.Path + "/BIN/app.exe", prohibited));
                Assert.False(EncryptionProhibitedPathHelper.IsEncryptionProhibitedPath("relative/a.txt", prohibited));

                var hiddenFile = Path.Combine(folder.Path, ".secret", "a.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(hiddenFile));
                File.WriteAllText(hiddenFile, "a");
                var plainFile = Path.Combine(folder.Path, "a.txt");
                File.WriteAllText(plainFile, "a");
                // A file inside a hidden folder counts as prohibited by default; passing false as
                // the third argument turns that check off. A plain file outside BIN is allowed.
                Assert.True(EncryptionProhibitedPathHelper.IsEncryptionProhibitedPath(hiddenFile, prohibited));
                Assert.False(EncryptionProhibitedPathHelper.IsEncryptionProhibitedPath(hiddenFile, prohibited, false));
                Assert.False(EncryptionProhibitedPathHelper.IsEncryptionProhibitedPath(plainFile, prohibited));
            }
        }

        [Fact]
        public void CircularListCyclesThroughItsItems()
        {
            var list = new ConcurrentCircularList<string>();
            // An empty list gives null rather than throwing.
            Assert.Null(list.GetNext());
            list.Set(new[] { "a", "b", "c" });
            var round = new[] { list.GetNext(), list.GetNext(), list.GetNext() };
            // Only the members of one round are checked, not their order. The fourth call starts
            // the next round with the first call's item.
            Assert.Equal(new[] { "a", "b", "c" }, round.OrderBy(s => s));
            Assert.Equal(round[0], list.GetNext());
            list.Set(null);
            Assert.Null(list.GetNext());
        }

        [Fact]
        public void XmlHelperRules()
        {
            string message;
            var info = XmlHelper.GetObjectFromXml<EncryptUSB_VersionInfo>("<EncryptUSB_VersionInfo><CurrentVersion>7.2.0.0</CurrentVersion></EncryptUSB_VersionInfo>", out message);
            Assert.Equal("7.2.0.0", info.CurrentVersion);
            // Success leaves the message empty rather than null.
            Assert.Equal("", message);

            // Whitespace counts as empty content. A document whose root is another element also
            // gives null, with a message starting "Internal error".
            Assert.Null(XmlHelper.GetObjectFromXml<EncryptUSB_VersionInfo>(" ", out message));
            Assert.Equal("Error parsing xml: content is empty", message);
            Assert.Null(XmlHelper.GetObjectFromXml<EncryptUSB_VersionInfo>("<Other/>", out message));
            Assert.StartsWith("Internal error", message);
        }

        [Fact]
        public async Task MultipartFormDataPostSendsFieldsAndFile()
        {
            // A fixed local port, so the test fails if it is in use. HttpListener prefixes must
            // end with a slash.
            const string prefix = "http://127.0.0.1:8767/upload/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // The listener answers a single request on its own task, handing back the content
                // type and body it received.
                var received = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    var contentType = context.Request.ContentType;
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                    return new[] { contentType, body };
                });

                // The stream was just written, so it stands at its end.
                var stream = new MemoryStream();
                // 14 is the byte length of "stream content". The expected body holds all of it, so
                // the upload has to send the stream from its start, not from its current position.
                stream.Write(Encoding.UTF8.GetBytes("stream content"), 0, 14);
                var parameters = new Dictionary<string, object>
                {
                    { "name", "value" },
                    { "file", new FileParameter(null, Encoding.UTF8.GetBytes("file content"), "a.txt", "text/plain") },
                    { "stream", new FileParameter(stream, "b.txt") }
                };
                // Run on a task with a 20-second limit so a hung upload fails the test.
                var post = Task.Run(() => FormUpload.MultipartFormDataPost(prefix, "tests", parameters));
                Assert.True(post.Wait(20000), "the upload did not end");
                using (var response = post.Result)
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                }

                var contentTypeAndBody = await received;
                Assert.StartsWith("multipart/form-data; boundary=", contentTypeAndBody[0]);
                var boundary = contentTypeAndBody[0].Substring("multipart/form-data; boundary=".Length);
                // Parts follow the dictionary's insertion order, and each opens with the boundary.
                // A file's disposition line ends in a semicolon. The last content is followed by
                // CRLF, the boundary and "--".
                Assert.Equal(
                    "--" + boundary + "\r\nContent-Disposition: form-data; name=\"name\"\r\n\r\nvalue\r\n" +
                    "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"a.txt\";\r\nContent-Type: text/plain\r\n\r\nfile content\r\n" +
                    "--" + boundary + "\r\nContent-Disposition: form-data; name=\"stream\"; filename=\"b.txt\";\r\nContent-Type: application/octet-stream\r\n\r\nstream content" +
                    "\r\n--" + boundary + "--\r\n",
                    contentTypeAndBody[1]);
            }
        }
    }
}
