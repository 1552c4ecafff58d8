// Stand-in for the update server: serves the files of a folder over HTTP on 127.0.0.1. HEAD answers
// with Content-Length, GET with the file, "Range: bytes=N-" with 206 and the rest of the file, a
// missing file with 404; an optional rate limit slows the answers so that a download can be paused.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UpdateServer
{
  public class clsUpdateServer : IDisposable
  {
    public const int CDEFAULTPORT = 8765;

    private readonly HttpListener m_Listener = new HttpListener();
    private readonly string m_Folder;

    /// <param name="bytespersecond">Rate limit of each answer; 0 for none.</param>
    public clsUpdateServer(string folder, int port, int bytespersecond)
    {
      m_Folder = Path.GetFullPath(folder);
      BytesPerSecond = bytespersecond;
      m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
      m_Listener.Start();
      new Thread(Listen) { IsBackground = true }.Start();
    }

    public int BytesPerSecond { get; set; }

    private void Listen()
    {
      while (m_Listener.IsListening)
      {
        try
        {
          HttpListenerContext context = m_Listener.GetContext();
          ThreadPool.QueueUserWorkItem(state => Answer(context));
        }
        catch (Exception)
        {
          // The listener was stopped.
        }
      }
    }

    private void Answer(HttpListenerContext context)
    {
      HttpListenerRequest request = context.Request;
      HttpListenerResponse response = context.Response;
      Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + (request.Headers["Range"] != null ? " Range: " + request.Headers["Range"] : ""));
      try
      {
        string path = Path.GetFullPath(Path.Combine(m_Folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/')));
        if (!path.StartsWith(m_Folder, StringComparison.Ordinal) || !File.Exists(path))
        {
          response.StatusCode = 404;
          return;
        }
        byte[] content = File.ReadAllBytes(path);
        long start = 0;
        string range = request.Headers["Range"];
        if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
        {
          start = Math.Min(long.Parse(range.Substring(6, range.Length - 7)), content.Length);
          response.StatusCode = 206;
          response.AddHeader("Content-Range", "bytes " + start + "-" + (content.Length - 1) + "/" + content.Length);
        }
        response.ContentLength64 = content.Length - start;
        if (request.HttpMethod == "HEAD")
        {
          return;
        }
        int chunk = BytesPerSecond > 0 ? Math.Max(1, BytesPerSecond / 10) : 65536;
        for (long offset = start; offset < content.Length; offset += chunk)
        {
          response.OutputStream.Write(content, (int)offset, (int)Math.Min(chunk, content.Length - offset));
          if (BytesPerSecond > 0)
          {
            Thread.Sleep(100);
          }
        }
      }
      catch (Exception excep)
      {
        Console.WriteLine("Answer ended: " + excep.Message);
      }
      finally
      {
        try
        {
          response.Close();
        }
        catch (Exception)
        {
          // The client has gone.
        }
      }
    }

    public void Dispose()
    {
      m_Listener.Close();
    }
  }

  internal static class Program
  {
    private static int Main(string[] args)
    {
      if (args.Length < 1)
      {
        Console.Error.WriteLine("Usage: UpdateServer.exe <folder> [<port> [<bytes per second>]]");
        return 2;
      }
      int port = args.Length > 1 ? int.Parse(args[1]) : clsUpdateServer.CDEFAULTPORT;
      using (new clsUpdateServer(args[0], port, args.Length > 2 ? int.Parse(args[2]) : 0))
      {
        Console.WriteLine("Serving " + args[0] + " on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
      }
      return 0;
    }
  }
}
