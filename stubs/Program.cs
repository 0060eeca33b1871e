// Stand-in for the servers that SubYab reads (dalvovio.example, sub.dalvovio.example and
// www.farsisubtitle2.com), which can't be reached: one small HttpListener server that answers
// for all three by the request's Host header, from the short list of subtitles below.
using System;
using System.Linq;

namespace SubYab.Stubs
{
    /// <summary>
    /// Listens on the prefix given as its argument, port 80 by default, and answers every request
    /// from its path, query and Host header.
    /// </summary>
    public static class StubServer
    {
        /// <summary>
        /// Kind "farsi" is a Farsi subtitle, "movie" a movie, "tv" a TV-show subtitle.
        /// </summary>
        static readonly (string Title, string Kind, int Id)[] Subtitles =
        {
            ("Inception 2010", "farsi", 1),
            ("A Separation 2011", "farsi", 2),
            ("Interstellar 2014", "movie", 3),
            ("The Salesman 2016", "movie", 4),
            ("Breaking Bad S01E01", "tv", 5),
            ("The Office S02E03", "tv", 6),
        };

        /// <summary>
        /// A blank 1 x 1 GIF: every picture address gets it.
        /// </summary>
        static readonly byte[] Placeholder = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");

        public static void Main(string[] args)
        {
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://*:80/");
            listener.Start();
            Console.WriteLine("Answering on " + listener.Prefixes.First());
            while (true)
            {
                System.Net.HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// The page of a subtitle, as the program's lists hold it: TV shows on subscene.com, which
        /// the program rewrites to sub.dalvovio.example, the others on www.farsisubtitle2.com.
        /// </summary>
        static string PageOf((string Title, string Kind, int Id) subtitle)
        {
            return subtitle.Kind == "tv"
                ? "http://subscene.com/subtitles/" + subtitle.Id
                : "http://www.farsisubtitle2.com/index.php?act=view&id=" + subtitle.Id;
        }

        /// <summary>
        /// Rows of td cells directly under table: title, page and, for a movie, its picture.
        /// </summary>
        static string Table(Func<(string Title, string Kind, int Id), bool> which)
        {
            return "<table>" + string.Concat(Subtitles.Where(which).Select(s => "<tr><td>" + s.Title + "</td><td>" + PageOf(s) + "</td>"
                + (s.Kind == "movie" ? "<td>http://dalvovio.example/subyab/images/" + s.Id + ".gif</td>" : "") + "</tr>")) + "</table>";
        }

        static void Answer(System.Net.HttpListenerContext context)
        {
            System.Net.HttpListenerRequest request = context.Request;
            string host = request.Url.Host, words = request.QueryString["q"], act = request.QueryString["act"];
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            if (host == "dalvovio.example" && request.Url.AbsolutePath == "/subyab/subyab.php")
            {
                string tables = words != null
                    ? Table(s => s.Title.IndexOf(words, StringComparison.OrdinalIgnoreCase) >= 0)
                    : Table(s => s.Kind == "farsi") + Table(s => s.Kind == "movie") + Table(s => s.Kind == "tv");
                Send(context, "text/html; charset=utf-8", System.Text.Encoding.UTF8.GetBytes("<html><body>" + tables + "</body></html>"));
                return;
            }
            if (host == "dalvovio.example" && path.Length == 3 && path[1] == "images")
            {
                Send(context, "image/gif", Placeholder);
                return;
            }

            // www.farsisubtitle2.com: index.php?act=view&id=N, index.php?act=download&id=N and
            // download.php?id=N; sub.dalvovio.example: /subtitles/N (its download page) and
            // /subtitles/N/download. Each host knows only its own kinds.
            bool sub = host == "sub.dalvovio.example";
            string asked = sub
                ? (path[0] != "subtitles" ? null : path.Length == 2 ? "download" : path.Length == 3 && path[2] == "download" ? "zip" : null)
                : (host != "www.farsisubtitle2.com" ? null : path[0] == "download.php" ? "zip" : path[0] == "index.php" ? act : null);
            int.TryParse(sub ? path.ElementAtOrDefault(1) : request.QueryString["id"], out int id);
            var subtitle = Subtitles.FirstOrDefault(s => s.Id == id && (s.Kind == "tv") == sub);
            if (subtitle.Title != null && asked == "zip")
            {
                Send(context, "application/zip", Zip(subtitle.Title));
                return;
            }
            string page = subtitle.Title == null ? null
                : asked == "view" ? "<h1>" + subtitle.Title + "</h1><a href=\"/index.php?act=download&id=" + id + "\">دانلود</a>"
                : asked != "download" ? null
                : sub ? "<h1>" + subtitle.Title + "</h1><a id=\"downloadButton\" href=\"/subtitles/" + id + "/download\">Download</a>"
                : "<div id=\"container\"><a href=\"/download.php?id=" + id + "\">" + subtitle.Title + "</a></div>";
            if (page == null)
                context.Response.StatusCode = 404;
            else
                Send(context, "text/html; charset=utf-8", System.Text.Encoding.UTF8.GetBytes("<html><body>" + page + "</body></html>"));
        }

        /// <summary>
        /// A zip archive holding one .srt named after the subtitle.
        /// </summary>
        static byte[] Zip(string title)
        {
            var stream = new System.IO.MemoryStream();
            using (var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create, true))
            using (var writer = new System.IO.StreamWriter(archive.CreateEntry(title + ".srt").Open()))
                writer.Write("1\r\n00:00:01,000 --> 00:00:04,000\r\n" + title + "\r\n");
            return stream.ToArray();
        }

        static void Send(System.Net.HttpListenerContext context, string type, byte[] body)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
