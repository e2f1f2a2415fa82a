using System;
using System.Runtime.Serialization;

namespace EVTARA.FIT.FiberChek
{
    /// <summary>
    /// Thrown when stored data (serialized results, images, profiles, criteria) carries a newer
    /// format version than the type reading it supports.
    /// </summary>
    [Serializable]
    public class IncompatibleFormatVersionException : Exception
    {
        public IncompatibleFormatVersionException(Type type, Version supportedVersion, Version foundVersion)
            : base(string.Format("{0} reads format versions up to {1}; the data has version {2}.", type.Name, supportedVersion, foundVersion))
        {
            Type = type;
            SupportedVersion = supportedVersion;
            FoundVersion = foundVersion;
        }

        protected IncompatibleFormatVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public Type Type { get; private set; }

        public Version SupportedVersion { get; private set; }

        public Version FoundVersion { get; private set; }
    }
}
