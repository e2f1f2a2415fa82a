/*
 * Integration tests that run the shared ActivityMonitor.Instance against a LoopbackCollector
 * listening on a free local port, with stored hits kept as .txt files in a temporary folder made
 * for each test. Each test starts the monitor with a config built by Config, tracks hits, shuts it
 * down and then reads what the collector received and what files are left. Dispose shuts the
 * monitor down once more and deletes the folder. The three tests cover the fields of a sent event
 * hit, the sending of hits stored while no collector listened, and the sending of lines from a
 * legacy backlog file alongside the folder's hits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AnalyticsCollector;
using EVTARA.FIT.Analytics;
using Xunit;

namespace EVTARA.FIT.Analytics.Tests
{
  public class ActivityMonitorTests : IDisposable
  {
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "analytics-" + Guid.NewGuid().ToString("N"));
    private readonly int _port;

    public ActivityMonitorTests()
    {
      Directory.CreateDirectory(_folder);
      // Port 0 lets the system pick a free port; the probe is stopped at once so that the
      // collector of a test can bind that port later.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      _port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
    }

    public void Dispose()
    {
      // The monitor is one instance shared by all tests, so it is shut down here even when a test
      // fails before its own Shutdown, and before the folder it writes to is deleted.
      ActivityMonitor.Instance.Shutdown(0);
      Directory.Delete(_folder, true);
    }

    private AnalyticsConfig Config()
    {
      return new AnalyticsConfig
      {
        Destination = new Uri("http://127.0.0.1:" + _port + "/collect"),
        TrackingID = "UA-TEST-1",
        ClientID = Guid.NewGuid(),
        ApplicationName = "Tests",
        ApplicationVersion = "1.2.3.4",
        StorageFolder = _folder,
        FailedSendRetryMaxCount = 0,
        FailedSendRetryInterval = 10,
      };
    }

    private LoopbackCollector Collector()
    {
      var collector = new LoopbackCollector("http://127.0.0.1:" + _port + "/");
      collector.Start();
      return collector;
    }

    [Fact]
    public void TrackedEventArrivesAtCollectorWithItsFields()
    {
      var config = Config();
      // The key holds an underscore and the value a tilde and a backslash, so the later comparison
      // checks that these survive being packed into the el label and read back by
      // ParseKVPLabelString.
      var props = new Dictionary<string, string> { { "a_b", "x~y\\z" }, { "n", "1" } };

      using (var collector = Collector())
      {
        ActivityMonitor.Instance.Startup(config);
        ActivityMonitor.Instance.TrackEvent("Inspection", "Done", props);
        // WaitForHits waits up to 10000 ms for one hit; the monitor is shut down before the hit's
        // fields and the folder are checked.
        Assert.True(collector.WaitForHits(1, 10000));
        ActivityMonitor.Instance.Shutdown(5000);

        Hit hit = collector.Hits[0];
        Assert.Equal("/collect", hit.Path);
        Assert.Equal("1", hit.Parameters["v"]);
        Assert.Equal("UA-TEST-1", hit.Parameters["tid"]);
        Assert.Equal(config.ClientID.ToString("D"), hit.Parameters["cid"]);
        Assert.Equal("1", hit.Parameters["aip"]);
        Assert.Equal("Tests", hit.Parameters["an"]);
        Assert.Equal("1.2.3.4", hit.Parameters["av"]);
        Assert.Equal("event", hit.Parameters["t"]);
        Assert.Equal("Inspection", hit.Parameters["ec"]);
        Assert.Equal("Done", hit.Parameters["ea"]);
        Assert.Equal(props, ActivityMonitor.ParseKVPLabelString(hit.Parameters["el"]));
        Assert.True(long.Parse(hit.Parameters["qt"]) >= 0);
        // The timestamp header must be exactly 16 hexadecimal digits in upper case.
        Assert.Matches("^[0-9A-F]{16}$", hit.Headers["x-jdsufit-timestamp-binhex"]);
        Assert.StartsWith("EVTARA.FIT.Analytics/", hit.Headers["User-Agent"]);
        // The hit's file is deleted once the collector took it.
        Assert.Empty(Directory.GetFiles(_folder, "*.txt"));
      }
    }

    [Fact]
    public void HitsKeptWhileCollectorIsDownAreSentOnNextStartup()
    {
      // No collector listens yet, so the page view cannot be sent and stays behind as the single
      // .txt file checked below.
      ActivityMonitor.Instance.Startup(Config());
      ActivityMonitor.Instance.TrackPageView("Home");
      ActivityMonitor.Instance.Shutdown(500);

      Assert.Single(Directory.GetFiles(_folder, "*.txt"));

      using (var collector = Collector())
      {
        ActivityMonitor.Instance.Startup(Config());
        Assert.True(collector.WaitForHits(1, 10000));
        ActivityMonitor.Instance.Shutdown(5000);

        Assert.Equal("appview", collector.Hits[0].Parameters["t"]);
        Assert.Equal("Home", collector.Hits[0].Parameters["cd"]);
        Assert.Empty(Directory.GetFiles(_folder, "*.txt"));
      }
    }

    [Fact]
    public void LegacyBacklogFileHitsAreSentAlongWithStorageFolderHits()
    {
      // An older version kept its hits as lines of one backlog file.
      string backlog = Path.Combine(_folder, "ActivityBacklog.json");
      ActivityMonitor.Instance.Startup(Config());
      ActivityMonitor.Instance.TrackPageView("Legacy");
      ActivityMonitor.Instance.Shutdown(500);
      // The stored hit's text becomes the only line of the backlog file, and its .txt file is
      // deleted, so this hit can reach the collector only through BacklogStorageFile.
      string legacyHit = Directory.GetFiles(_folder, "*.txt").Single();
      File.WriteAllLines(backlog, new[] { File.ReadAllText(legacyHit) });
      File.Delete(legacyHit);

      ActivityMonitor.Instance.Startup(Config());
      ActivityMonitor.Instance.TrackPageView("Home");
      ActivityMonitor.Instance.Shutdown(500);

      var config = Config();
      config.BacklogStorageFile = backlog;
      using (var collector = Collector())
      {
        ActivityMonitor.Instance.Startup(config);
        Assert.True(collector.WaitForHits(2, 10000));
        ActivityMonitor.Instance.Shutdown(5000);

        // The two hits may arrive in either order, so their cd values are sorted before comparing.
        Assert.Equal(new[] { "Home", "Legacy" }, collector.Hits.Select(h => h.Parameters["cd"]).OrderBy(n => n));
      }
    }
  }
}
