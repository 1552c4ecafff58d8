// Stand-in for the update server: serves the files of a folder over HTTP on 127.0.0.1. HEAD answers
// with Content-Length, GET with the file, "Range: bytes=N-" with 206 and the rest of the file, a
// missing file with 404; an optional rate limit slows the answers so that a download can be paused.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServer
{
  public class clsUpdateServer : IDisposable
  {
    public const int CDEFAULTPORT = 8765;

    private readonly TcpListener m_Listener;
    private readonly string m_Folder;

    /// <param name="bytespersecond">Rate limit of each answer; 0 for none.</param>
    public clsUpdateServer(string folder, int port, int bytespersecond)
    {
      m_Folder = Path.GetFullPath(folder);
      BytesPerSecond = bytespersecond;
      m_Listener = new TcpListener(IPAddress.Loopback, port);
      m_Listener.Start();
      new Thread(Listen) { IsBackground = true }.Start();
    }

    public int BytesPerSecond { get; set; }

    private void Listen()
    {
      try
      {
        while (true)
        {
          TcpClient client = m_Listener.AcceptTcpClient();
          ThreadPool.QueueUserWorkItem(state => Answer(client));
        }
      }
      catch (Exception)
      {
        // The listener was stopped.
      }
    }

    /// <summary>Answers one request and closes the connection.</summary>
    private void Answer(TcpClient client)
    {
      try
      {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
          StreamReader reader = new StreamReader(stream, Encoding.ASCII);
          string[] requestline = reader.ReadLine().Split(' ');
          string range = null;
          string line;
          while (!string.IsNullOrEmpty(line = reader.ReadLine()))
          {
            if (line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase))
            {
              range = line.Substring(6).Trim();
            }
          }
          Console.WriteLine(requestline[0] + " " + requestline[1] + (range != null ? " Range: " + range : ""));
          string path = Path.GetFullPath(Path.Combine(m_Folder, Uri.UnescapeDataString(requestline[1]).TrimStart('/')));
          if (!path.StartsWith(m_Folder, StringComparison.Ordinal) || !File.Exists(path))
          {
            Send(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            return;
          }
          byte[] content = File.ReadAllBytes(path);
          long start = 0;
          string status = "200 OK";
          if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
          {
            start = Math.Min(long.Parse(range.Substring(6, range.Length - 7)), content.Length);
            status = "206 Partial Content\r\nContent-Range: bytes " + start + "-" + (content.Length - 1) + "/" + content.Length;
          }
          Send(stream, "HTTP/1.1 " + status + "\r\nContent-Length: " + (content.Length - start) + "\r\nConnection: close\r\n\r\n");
          if (requestline[0] == "HEAD")
          {
            return;
          }
          int chunk = BytesPerSecond > 0 ? Math.Max(1, BytesPerSecond / 10) : content.Length;
          for (long offset = start; offset < content.Length; offset += chunk)
          {
            stream.Write(content, (int)offset, (int)Math.Min(chunk, content.Length - offset));
            if (BytesPerSecond > 0)
            {
              Thread.Sleep(100);
            }
          }
        }
      }
      catch (Exception excep)
      {
        Console.WriteLine("Answer ended: " + excep.Message);
      }
    }

    private static void Send(Stream stream, string text)
    {
      byte[] bytes = Encoding.ASCII.GetBytes(text);
      stream.Write(bytes, 0, bytes.Length);
    }

    public void Dispose()
    {
      m_Listener.Stop();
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
