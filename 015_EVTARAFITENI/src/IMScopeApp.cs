using System.Collections.Generic;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines image types that can be retrieved from MScope.
    /// </summary>
    public enum MScopeImageType
    {
        /// <summary>
        /// High resolution image without overlays.
        /// </summary>
        High,
        /// <summary>
        /// High resolution image with overlays.
        /// </summary>
        HighWithOverlays,
        /// <summary>
        /// Low resolution image without overlays.
        /// </summary>
        Low,
        /// <summary>
        /// Low resolution image with overlays.
        /// </summary>
        LowWithOverlays
    }

    /// <summary>
    /// Defines message types for the MScope app.
    /// </summary>
    public static class MScopeMessageTypes
    {
        /// <summary>
        /// Get image info
        /// </summary>
        public const string GetImageInfo = "GetImageInfo";
        /// <summary>
        /// Get image bytes
        /// </summary>
        public const string GetImageBytes = "GetImageBytes";
        /// <summary>
        /// Get feature map
        /// </summary>
        public const string GetFeatureMap = "GetFeatureMap";
        /// <summary>
        /// Get inspection xml
        /// </summary>
        public const string GetInspectionXml = "GetInspectionXml";
        /// <summary>
        /// Get profile names
        /// </summary>
        public const string GetProfileNames = "GetProfileNames";
        /// <summary>
        /// Get profile bytes
        /// </summary>
        public const string GetProfileBytes = "GetProfileBytes";
        /// <summary>
        /// Write profile
        /// </summary>
        public const string WriteProfile = "WriteProfile";
        /// <summary>
        /// Delete profile
        /// </summary>
        public const string DeleteProfile = "DeleteProfile";
    }

    /// <summary>
    /// Defines API to communicate with the MScope app on Tier 2 ENI devices.
    /// </summary>    
    public interface IMScopeApp : IStorageApp
    {
        /// <summary>
        /// Gets the image metadata.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        MScopeImageInfo GetImageInfo( StorageName name );

        /// <summary>
        /// Gets the image metadata in the specified project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <returns></returns>
        IList<MScopeImageInfo> GetImageInfos( string projectName );

        /// <summary>
        /// Gets the image bytes of the specified type.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="imageType">Type of the image.</param>
        /// <returns></returns>
        byte[] GetImageBytes( StorageName name, MScopeImageType imageType );

        /// <summary>
        /// Gets the feature map for the specified image metadata.
        /// </summary>
        /// <param name="imageInfo">The image info.</param>
        /// <returns></returns>
        PGMFile GetFeatureMap( MScopeImageInfo imageInfo );

        /// <summary>
        /// Gets the inspection xml for the specified image metadata.
        /// </summary>
        /// <param name="imageInfo">The image info.</param>
        /// <returns></returns>
        string GetInspectionXml( MScopeImageInfo imageInfo );

        /// <summary>
        /// Gets the image data for the specified metadata.
        /// </summary>
        /// <param name="imageInfo">The image info.</param>
        /// <returns></returns>
        MScopeImageData GetImageData( MScopeImageInfo imageInfo );

        /// <summary>
        /// Gets the image data for all metadata in the specified project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <returns></returns>
        IList<MScopeImageData> GetImageDatas( string projectName );

        /// <summary>
        /// Gets the profile names.
        /// </summary>
        /// <returns></returns>
        IList<string> GetProfileNames();

        /// <summary>
        /// Gets the profile bytes of the specified profile.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        byte[] GetProfileBytes( string name );

        /// <summary>
        /// Writes the specified profile.
        /// </summary>
        /// <param name="fileName">Name of the profile.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        bool WriteProfile( string fileName, byte[] data );

        /// <summary>
        /// Deletes the specified profile.
        /// </summary>
        /// <param name="fileName">Name of the profile.</param>
        /// <returns></returns>
        bool DeleteProfile( string fileName );
    }
}
