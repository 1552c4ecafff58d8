using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PWBO.UpdateManager.Serializer.Classes.General
{
  /// <summary>The answer to one HTTP request: its headers and body, or the exception that ended it.</summary>
  public class clsHttpRequestResult
  {
    public Exception Exception { get; internal set; }

    public WebHeaderCollection HeaderCol { get; internal set; }

    public byte[] Data { get; internal set; }
  }

  /// <summary>The certificate that the update server must present.</summary>
  public class clsCertificate
  {
    private readonly X509Certificate2 m_Certificate;

    public clsCertificate(string text)
    {
      m_Certificate = new X509Certificate2(Encoding.ASCII.GetBytes(text));
    }

    internal bool IsPresentedBy(X509Certificate certificate)
    {
      return certificate != null && m_Certificate.Equals(new X509Certificate2(certificate));
    }
  }

  /// <summary>HTTP requests of the update manager and the optional log of them.</summary>
  public static class clsHttpHelper
  {
    private static readonly object s_LogLock = new object();
    private static StreamWriter s_LogWriter;

    /// <summary>Logs every request into the file at path from now on; an empty path ends the log.</summary>
    public static void SetLogWriter(string path)
    {
      lock (s_LogLock)
      {
        if (s_LogWriter != null)
        {
          s_LogWriter.Dispose();
          s_LogWriter = null;
        }
        if (!string.IsNullOrEmpty(path))
        {
          s_LogWriter = new StreamWriter(path, true) { AutoFlush = true };
        }
      }
    }

    public static void WriteLog(string text)
    {
      lock (s_LogLock)
      {
        if (s_LogWriter != null)
        {
          s_LogWriter.WriteLine(text);
        }
      }
    }

    /// <summary>
    /// Sends one request and reads the whole answer. With a certificate, the answer is only accepted
    /// from a server that presented it.
    /// </summary>
    public static clsHttpRequestResult Request(Uri uri, string method, string contenttype, byte[] data, clsCertificate certificate, WebHeaderCollection headers)
    {
      clsHttpRequestResult result = new clsHttpRequestResult();
      bool verified = false;
      WriteLog("## START     : " + DateTime.Now.ToString("yyyy-dd-MM HH:mm:ss.ffffzzz") + "\n" +
               "## URL       : " + uri + " Method: " + method);
      try
      {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
        request.Method = method;
        if (headers != null)
        {
          request.Headers.Add(headers);
        }
        if (certificate != null)
        {
          request.ServerCertificateValidationCallback = (sender, cert, chain, errors) => verified = certificate.IsPresentedBy(cert);
        }
        if (data != null)
        {
          request.ContentType = contenttype;
          using (Stream stream = request.GetRequestStream())
          {
            stream.Write(data, 0, data.Length);
          }
        }
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        using (Stream stream = response.GetResponseStream())
        using (MemoryStream ms = new MemoryStream())
        {
          if (certificate != null && !verified)
          {
            throw new WebException("The server did not present the update server certificate.");
          }
          stream.CopyTo(ms);
          result.HeaderCol = response.Headers;
          result.Data = ms.ToArray();
        }
        WriteLog("## RESPONSE  : " + result.Data.Length + " bytes");
      }
      catch (Exception excep)
      {
        result.Exception = excep;
        WriteLog("## Exception : " + excep.Message);
      }
      WriteLog("## END       : " + DateTime.Now.ToString("yyyy-dd-MM HH:mm:ss.ffffzzz"));
      return result;
    }
  }
}
