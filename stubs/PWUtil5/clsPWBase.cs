// Replacement for the frame's utility library (PWUtil5): base classes of the module's objects.
using System;
using System.Threading;
using PWID.Enumerations;
using PWID.Interfaces;

namespace PWUtil5
{
  /// <summary>Disposable base with the protected Dispose(bool) that derived classes override.</summary>
  public class clsBase : IDisposable
  {
    private bool m_Disposed;

    public void Dispose()
    {
      if (!m_Disposed)
      {
        m_Disposed = Dispose(true);
      }
      GC.SuppressFinalize(this);
    }

    /// <summary>Returns true once the object is disposed.</summary>
    protected virtual bool Dispose(bool disposing)
    {
      return true;
    }
  }

  /// <summary>Base of the module's descriptors: an id unique to the instance and an object type.</summary>
  public class clsPWBase : clsBase, IQuaneVelDescriptor
  {
    private static int s_LastId;
    private readonly string m_Id = NewId();

    private static string NewId()
    {
      return Interlocked.Increment(ref s_LastId).ToString();
    }

    public string Id
    {
      get { return m_Id; }
    }

    QuaneVelEnumObjectTyp IQuaneVelDescriptor.ObjectTyp
    {
      get { return IQuaneVelDescriptor_ObjectTyp; }
    }

    protected virtual QuaneVelEnumObjectTyp IQuaneVelDescriptor_ObjectTyp
    {
      get { return QuaneVelEnumObjectTyp.Undefined; }
    }
  }
}
