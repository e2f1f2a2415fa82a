// Stand-in for System.Device.Location of System.Device (tests under Mono only): a watcher with no location
// sensor, so its status is Disabled and its position unknown. Only the members WindowsLocationService calls.
namespace System.Device.Location
{
    public enum GeoPositionStatus
    {
        Ready,
        Initializing,
        NoData,
        Disabled
    }

    /// <summary>
    /// All coordinates start as NaN, so a new GeoCoordinate, Unknown included, reports IsUnknown.
    /// </summary>
    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;
        public double Altitude { get; set; } = double.NaN;
        public double HorizontalAccuracy { get; set; } = double.NaN;

        /// <summary>
        /// Only latitude and longitude decide this; altitude and accuracy may stay NaN on a known
        /// position.
        /// </summary>
        public bool IsUnknown
        {
            get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); }
        }
    }

    public class GeoPosition<T>
    {
        public DateTimeOffset Timestamp { get; set; }
        public T Location { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }

    /// <summary>
    /// A watcher with no sensor. Nothing here raises PositionChanged, Status is always Disabled,
    /// and Position always carries the Unknown coordinate.
    /// </summary>
    public class GeoCoordinateWatcher
    {
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public GeoPositionStatus Status
        {
            get { return GeoPositionStatus.Disabled; }
        }

        public GeoPosition<GeoCoordinate> Position
        {
            // Returns a new GeoPosition on each read, with a default Timestamp and the shared
            // Unknown coordinate.
            get { return new GeoPosition<GeoCoordinate> { Location = GeoCoordinate.Unknown }; }
        }

        /// <summary>
        /// Start and Stop do nothing, so callers can keep their usual start/stop order.
        /// </summary>
        public void Start(bool suppressPermissionPrompt)
        {
        }

        public void Stop()
        {
        }
    }
}
