using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using Timer = System.Timers.Timer;

namespace EVTARA.FIT.Analytics
{
  /// <summary>
  /// Owns a single worker queue that posts hits one at a time; each hit is written to StorageFolder
  /// on enqueue and its file is deleted only after a successful send.
  /// </summary>
  public class HttpRequestManager
  {
    private static readonly ProductInfoHeaderValue _ClientUserAgent;
    private static readonly ProductInfoHeaderValue _SystemUserAgent;
    private static readonly Random _Random;

    private static ILogger Logger;

    [DllImport("kernel32.dll")]
    private static extern void GetNativeSystemInfo(ref SystemInfo systemInfo);

    [DllImport("wininet.dll")]
    private static extern bool InternetGetConnectedState(out int connDescription, int reservedValue);

    private int _failedRetryMaxCount = 10;
    private int _failedRetryIntervalMS = 5000;
    private int _checkInternetIntervalMS = 5000;

    private ThreadProcQueue<ActivityInfo> _queue;

    private Timer _checkInternetTimer;

    private DateTime _lastSendTime = DateTime.MinValue;

    private bool _isSendEnabled = true;

    static HttpRequestManager()
    {
      Logger = LoggingService.GetLogger(typeof(HttpRequestManager));

      string productName, productVersion;
      GetClientUserAgentInfo(out productName, out productVersion);
      _ClientUserAgent = new ProductInfoHeaderValue(productName, productVersion);
      _SystemUserAgent = new ProductInfoHeaderValue(GetSystemUserAgentString());
      _Random = new Random();
    }

    public HttpRequestManager()
    {
      _queue = new ThreadProcQueue<ActivityInfo>(MessageProc);
      _queue.ExceptionThrown += (o, e) =>
      {
        e.Handled = true;
        Logger.Error("ThreadProcQueue<ActivityInfo> threw an exception.", e.Exception);
      };
    }

    /// <summary>
    /// Retrieves the backlog of ActivityInfo objects in queue. The unprocessed items are returned only while the worker
    /// thread is not running.
    /// </summary>
    /// <returns>ActivityInfo objects in queue. Empty array if the worker thread is running.</returns>
    public ActivityInfo[] GetBacklog()
    {
      if (_queue.State != PauseableThreadState.Running)
      {
        return _queue.GetUnprocessedItems();
      }

      return new ActivityInfo[0];
    }

    /// <summary>
    /// The number of times a message is to be retried before discarding. Default is 10 times.
    /// </summary>
    public int FailedSendRetryMaxCount
    {
      get { return _failedRetryMaxCount; }
      set { _failedRetryMaxCount = value; }
    }

    /// <summary>
    /// The inteval in millisecond between http requests retries. Default is 5000 ms.
    /// </summary>
    public int FailedSendRetryInterval
    {
      get { return _failedRetryIntervalMS; }
      set { _failedRetryIntervalMS = value; }
    }

    /// <summary>
    /// Interval between internet connection checking while there is no internet connection. Default is 5000 ms.
    /// </summary>
    public int CheckInternetInterval
    {
      get { return _checkInternetIntervalMS; }
      set { _checkInternetIntervalMS = value; }
    }

    /// <summary>
    /// The maximum number of ActivityInfo objects stored in queue.
    /// </summary>
    public int QueueLengthLimit
    {
      get { return _queue.LengthLimit; }
      set { _queue.LengthLimit = value; }
    }

    /// <summary>
    /// Whether or not to send hit.
    /// </summary>
    public bool IsSendEnabled
    {
      get { return _isSendEnabled; }
      set
      {
        _isSendEnabled = value;
      }
    }

    public string UserAgent { get; set; }

    public string StorageFolder { get; set; }

    /// <summary>
    /// Adds an ActivityInfo object to queue to be processed on a different thread.
    /// </summary>
    /// <param name="info">The ActivityInfo object to be queued.</param>
    /// <param name="writeToFile">Whether to persist the object to a file in StorageFolder.</param>
    public void Enqueue(ActivityInfo info, bool writeToFile = true)
    {
      // The file is skipped once the queue is at its limit, so a hit that the queue may refuse
      // leaves no file behind.
      if (writeToFile && _queue.Count < _queue.LengthLimit)
      {
        string historyItemText = info.ToPersistentString();

        // The file name comes only from the timestamp, so two hits with the same timestamp share
        // one file and the later write replaces the earlier one. MessageProc rebuilds this same
        // name to delete the file.
        var historyFileName = info.Timestamp.ToBinary().ToString("X16") + ".txt";

        File.WriteAllText(Path.Combine(StorageFolder ?? "", historyFileName), historyItemText);
      }

      // The worker starts lazily on the first enqueue while sending is enabled; if it is paused it
      // is not started again here.
      if (_isSendEnabled && _queue.State == PauseableThreadState.NotRunning)
      {
        _queue.Start();
      }

      _queue.Enqueue(info);
    }

    /// <summary>
    /// Shuts down the worker thread.
    /// </summary>
    /// <param name="waitForEmptyTimeout">Milliseconds to wait for queue to empty before terminating. -1 to wait forever.
    /// </param>
    /// <returns>True if queue is empty already or was successfully cleared within wait time. False otherwise.</returns>
    public bool Shutdown(int waitForEmptyTimeout)
    {
      if (_checkInternetTimer != null)
      {
        _checkInternetTimer.Stop();
      }

      bool flag = true;

      // Waiting only makes sense while the worker runs; if it is paused or stopped, the result
      // stays true and the queue is terminated right away.
      if (_queue.State == PauseableThreadState.Running)
      {
        flag = _queue.WaitForQueueEmpty(waitForEmptyTimeout);
      }

      _queue.Terminate();

      return flag;
    }

    public ThreadProcQueue<ActivityInfo> ThreadProcQueue
    {
      get { return _queue; }
    }

    /// <summary>
    /// Returning true marks the hit as finished: either it was sent, or it got a 400 and is
    /// discarded. False is returned when the queue is being paused for lack of connection or shut
    /// down after retries.
    /// </summary>
    private bool MessageProc(ActivityInfo req)
    {
      using (var webClient = new HttpClient())
      {
        HttpResponseMessage respMsg = null;
        int retryCount = 0;

        while (true) // keep trying until no more failed retries
        {
          // check if internet connected
          if (!CheckInternetBeforeSend())
          {
            return false;
          }

          try
          {
            HttpRequestMessage reqMsg = CreateRequestMessage(req);
            respMsg = webClient.SendAsync(reqMsg).Result;
          }
          catch (Exception ex)
          {
            Exception logEx = ex;
            // Unwrapping to the innermost exception logs the real network error instead of the
            // wrapper that .Result throws.
            if (ex is AggregateException) // can be thrown if inner exception has inner exception
            {
              while (logEx.InnerException != null)
              {
                logEx = logEx.InnerException;
              }
            }

            Logger.Trace("Error sending request. {0}: \"{1}\"", logEx.GetType().FullName, logEx.Message);
          }


          // respMsg is not reset between attempts, so after an exception it still holds the
          // previous attempt's response, and that response is checked again.
          if (respMsg != null)
          {
            if (respMsg.IsSuccessStatusCode)
            {
              _lastSendTime = DateTime.Now;

              var historyFileName = req.Timestamp.ToBinary().ToString("X16") + ".txt";
              var historyFilePath = Path.Combine(StorageFolder ?? "", historyFileName);
              if (File.Exists(historyFilePath))
              {
                try
                {
                  File.Delete(historyFilePath);
                }
                catch (Exception ex)
                {
                  Logger.Warn($"Failed to delete ActivityInfo file \"{historyFilePath}\"", ex);
                }
              }

              return true;
            }
            else
            {
              Logger.Trace("Http request failed: {0} \"{1}\"", respMsg.StatusCode, respMsg.ReasonPhrase);
              // 400 Bad Request: Bad request. Do not keep trying to tx this message
              if (respMsg.StatusCode == HttpStatusCode.BadRequest)
              {
                Logger.Warn("\"400 Bad Request\" response from server. Discarding this hit.");
                return true;
              }
            }
          }


          // The check comes before the increment, so the total number of attempts is the max count
          // plus one; with the default of 10 that is 11 attempts, 10 sleeps of 5000 ms, about 50
          // s.
          if (retryCount >= _failedRetryMaxCount) // all retries failed, probably not internet connection
          {
            break;
          }

          retryCount++;

          Thread.Sleep(_failedRetryIntervalMS);
        }
      }

      // fail, all tries unsuccessful and exceeded max retry. Disable hit sending for this session.
      Logger.Debug(
        "Failed to send http requests. Probably no internet connection or blocked by firewal. " +
        "Retried and failed {0} times. Shutting down http request thread.",
        _failedRetryMaxCount);

      // Terminate runs on a pool thread because the worker cannot terminate its own queue from
      // inside this callback.
      ThreadPool.QueueUserWorkItem(o => _queue.Terminate()); // cannot shutdown queue on self in proc func
      return false;
    }

    /// <summary>
    /// Checks internet connection before sending. If there is no internet connection, queue is paused and processing of
    /// requests is blocked. Internet checking process is also spawned. 
    /// </summary>
    /// <returns>True if it has internet connection and can proceed with sending. False otherwise.</returns>
    private bool CheckInternetBeforeSend()
    {
      if (!IsInternetConnected())
      {
        Logger.Debug("No internet connection. Pausing queue...");

        _queue.Pause();

        // One timer is created and reused; each loss of connection only restarts it.
        if (_checkInternetTimer == null)
        {
          _checkInternetTimer = new Timer(_checkInternetIntervalMS);
          _checkInternetTimer.Elapsed += timer_Tick;
        }

        _checkInternetTimer.Start();
        return false;
      }

      return true;
    }

    private void timer_Tick(object sender, EventArgs e)
    {
      // The timer keeps ticking until a check succeeds, and only then stops itself and resumes the
      // queue.
      if (IsInternetConnected())
      {
        Logger.Debug("Internet connection restored. Resuming queue...");

        _checkInternetTimer.Stop();
        _queue.Resume();
      }

    }

    private HttpRequestMessage CreateRequestMessage(ActivityInfo info)
    {
      // configure security protocol
      if (info.Endpoint.Scheme == Uri.UriSchemeHttps)
      {
        // This sets a process-wide setting and replaces every other protocol with TLS 1.2, for all
        // ServicePointManager clients in the process.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
      }

      IDictionary<string, string> parameters = info.Parameters;

      // fix the "alarms" gap in time measurement.
      var qtParam = ((long) (DateTime.Now.ToUniversalTime() - info.Timestamp).TotalMilliseconds).ToString(CultureInfo.InvariantCulture);

      var qtPair = new KeyValuePair<string, string>("qt", qtParam);
      var content = CreateQueryString(parameters.Concat(new[] { qtPair }));

      
      var msg = new HttpRequestMessage(HttpMethod.Post, info.Endpoint);
      msg.Content = new StringContent(content);

      // A custom UserAgent is added without validation; otherwise the header is built from the
      // assembly name and version plus the OS and architecture.
      if (!String.IsNullOrWhiteSpace(this.UserAgent))
      {
        msg.Headers.Add("User-Agent", this.UserAgent);
      }
      else
      {
        msg.Headers.UserAgent.Add(_ClientUserAgent);
        msg.Headers.UserAgent.Add(_SystemUserAgent);
      }

      msg.Headers.Add("x-jdsufit-timestamp-binhex", info.Timestamp.ToBinary().ToString("X16", CultureInfo.InvariantCulture));
      if (info.IsInternalMachine)
      {
        msg.Headers.Add("x-jdsufit-isinternalmachine", "true");
      }


      return msg;
    }

    private static string CreateQueryString(IEnumerable<KeyValuePair<string, string>> parameters)
    {
      // Duplicate keys are merged by joining their values with no separator, so a=1 and a=2 become
      // a=12. Keys are not escaped; only values are.
      var groups = parameters
        .GroupBy(p => p.Key) // group identical keys have to dedup
        .Select(p => new { Key = p.Key, Value = String.Join("", p.Select(r => r.Value)) })
        .ToArray();

      return String.Join("&", groups.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
    }

    public static bool CheckInternetConnection(IList<Uri> checkUrls, int urlTimeout)
    {
      // Returns true on the first URL that answers 200; an empty list gives false.
      foreach (Uri url in checkUrls)
      {
        if (CheckUrlConnection(url, urlTimeout))
        {
          return true;
        }
      }

      return false;
    }

    public static bool CheckUrlConnection(Uri url, int timeout)
    {
      try
      {
        // Creating the HttpWebRequest
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        // Setting the Request method HEAD, you can also use GET too.
        request.Method = WebRequestMethods.Http.Head;
        // Setting the timeout
        request.Timeout = timeout;
        // Getting the Web Response.
        var response = request.GetResponse() as HttpWebResponse;

        // If response is 200 OK, it's reachable
        return response != null && response.StatusCode == HttpStatusCode.OK;
      }
      catch
      {
        // request error
      }

      return false;
    }

    private static void GetClientUserAgentInfo(out string productName, out string productVersion)
    {
      var assembly = typeof(HttpRequestManager).Assembly;
      productName = assembly.GetName().Name;
      // ToString(2) keeps only major.minor, for example 3.7.
      productVersion = assembly.GetName().Version.ToString(2);
    }

    /// <summary>
    /// The field order and sizes follow the native SYSTEM_INFO layout and must not be reordered.
    /// </summary>
    private struct SystemInfo
    {
      public ushort ProcessorArchitecture;
      public ushort Reserved;
      public uint PageSize;
      public IntPtr MinimumApplicationAddress;
      public IntPtr MaximumApplicationAddress;
      public UIntPtr ActiveProcessorMask;
      public uint NumberOfProcessors;
      public uint ProcessorType;
      public uint AllocationGranularity;
      public ushort ProcessorLevel;
      public ushort ProcessorRevision;
    };

    private static string GetSystemUserAgentString()
    {
      string arch = GetSystemArchitecture();
      if (!String.IsNullOrWhiteSpace(arch))
      {
        // The separator is added only when the architecture is known, so an unknown one gives
        // "(OSVersion)" with no trailing "; ".
        arch = "; " + arch;
      }

      return String.Format("({0}{1})", Environment.OSVersion.VersionString, arch);
    }

    private static string GetSystemArchitecture()
    {
      try
      {
        SystemInfo systemInfo = new SystemInfo();
        GetNativeSystemInfo(ref systemInfo);

        // These are the native PROCESSOR_ARCHITECTURE values; any other value, such as ARM, gives
        // an empty string.
        switch (systemInfo.ProcessorArchitecture)
        {
          case 0:
            return "x86";
          case 6:
            return "IA64";
          case 9:
            return "x64";
          default:
            break;
        }
      }
      catch
      {
      }

      return "";
    }

    private static bool IsInternetConnected()
    {
      int description;
      return InternetGetConnectedState(out description, 0);
    }
  }
}
