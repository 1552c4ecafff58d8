// Replacement for the frame's utility library (PWUtil5): the asynchronous action pattern.
using System;
using System.Threading;

namespace PWUtil5
{
  /// <summary>Async result of an action without a value; completes once, with or without an error.</summary>
  public class AsyncResultNoResult : IAsyncResult
  {
    private readonly AsyncCallback m_Callback;
    private readonly ManualResetEvent m_Event = new ManualResetEvent(false);
    private Exception m_Exception;
    private int m_Completed;

    public AsyncResultNoResult(AsyncCallback callback, object state)
    {
      m_Callback = callback;
      AsyncState = state;
    }

    public object AsyncState { get; private set; }

    public WaitHandle AsyncWaitHandle { get { return m_Event; } }

    public bool CompletedSynchronously { get; private set; }

    public bool IsCompleted { get { return m_Completed != 0; } }

    public void SetAsCompleted(Exception exception, bool completedSynchronously = false)
    {
      if (Interlocked.Exchange(ref m_Completed, 1) != 0)
      {
        throw new InvalidOperationException("The action has already completed.");
      }
      m_Exception = exception;
      CompletedSynchronously = completedSynchronously;
      m_Event.Set();
      if (m_Callback != null)
      {
        m_Callback(this);
      }
    }

    /// <summary>Waits for the end of the action and rethrows its exception.</summary>
    public void EndInvoke()
    {
      m_Event.WaitOne();
      if (m_Exception != null)
      {
        throw m_Exception;
      }
    }
  }

  /// <summary>Async result of an action with a value of type T.</summary>
  public class AsyncResult<T> : AsyncResultNoResult
  {
    private T m_Result;

    public AsyncResult(AsyncCallback callback, object state) : base(callback, state) { }

    /// <summary>
    /// Completes with a result. Being declared here, this overload is chosen before the base class's
    /// exception overload, so an exception passed as the value of an AsyncResult&lt;object&gt; is
    /// still completed as an error.
    /// </summary>
    public void SetAsCompleted(T result, bool completedSynchronously = false)
    {
      Exception exception = (object)result as Exception;
      if (exception == null)
      {
        m_Result = result;
      }
      base.SetAsCompleted(exception, completedSynchronously);
    }

    public new T EndInvoke()
    {
      base.EndInvoke();
      return m_Result;
    }
  }

  /// <summary>Parameter of a started action: its async result and the invoke id.</summary>
  public class ActionParameter
  {
    public ActionParameter(AsyncResultNoResult asyncresult, string invokeid)
    {
      AsyncResult = asyncresult;
      InvokeId = invokeid;
    }

    public AsyncResultNoResult AsyncResult { get; private set; }

    public string InvokeId { get; private set; }
  }

  public class ActionParameterResult1<T1> : ActionParameter
  {
    public ActionParameterResult1(AsyncResultNoResult asyncresult, string invokeid, T1 result1) : base(asyncresult, invokeid)
    {
      Result1 = result1;
    }

    public T1 Result1 { get; private set; }
  }

  public class ActionParameterResult2<T1, T2> : ActionParameterResult1<T1>
  {
    public ActionParameterResult2(AsyncResultNoResult asyncresult, string invokeid, T1 result1, T2 result2) : base(asyncresult, invokeid, result1)
    {
      Result2 = result2;
    }

    public T2 Result2 { get; private set; }
  }

  public class ActionParameterResult3<T1, T2, T3> : ActionParameterResult2<T1, T2>
  {
    public ActionParameterResult3(AsyncResultNoResult asyncresult, string invokeid, T1 result1, T2 result2, T3 result3) : base(asyncresult, invokeid, result1, result2)
    {
      Result3 = result3;
    }

    public T3 Result3 { get; private set; }
  }

  public static class AsyncResultFactory
  {
    /// <summary>Runs the action on the thread pool with no result to wait for.</summary>
    public static void StartAction(Action<object> action)
    {
      ThreadPool.QueueUserWorkItem(state => action(state));
    }

    /// <summary>Runs the action on the thread pool and returns the parameter's async result.</summary>
    public static IAsyncResult StartAction(ActionParameter param, Action<object> action)
    {
      ThreadPool.QueueUserWorkItem(state => action(state), param);
      return param.AsyncResult;
    }

    public static void EndAction(IAsyncResult asyncResult)
    {
      ((AsyncResultNoResult)asyncResult).EndInvoke();
    }

    public static T EndAction<T>(IAsyncResult asyncResult)
    {
      return ((AsyncResult<T>)asyncResult).EndInvoke();
    }

    public static bool EndActionBool(IAsyncResult asyncResult)
    {
      return EndAction<bool>(asyncResult);
    }
  }
}
