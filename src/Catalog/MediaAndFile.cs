using EPiServer.Core;
using System;

namespace Prinerio.Storefront.Connector.Catalog
{
    /// <summary>
    /// Used to store Media content and information about its uploaded file
    /// </summary>
    public class MediaAndFile<TMedia> where TMedia : MediaData
    {

        /// <summary>
        /// Media and file information are required. In the constructor, a null asset type or group
        /// name becomes an empty string.
        /// </summary>
        public MediaAndFile(TMedia media, FileInformation fileInformation, string assetType, string groupName)
        {
            if (media == null)
                throw new ArgumentNullException("media");

            Media = media;
            FileInformation = fileInformation ?? throw new ArgumentNullException("fileInformation");
            AssetType = assetType ?? string.Empty;
            GroupName = groupName ?? string.Empty;
        }

        /// <summary>
        /// The Media Data
        /// </summary>
        public TMedia Media { get; }
        /// <summary>
        /// Information about the created file
        /// </summary>
        public FileInformation FileInformation { get; }

        /// <summary>
        /// Name of the asset group
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// type of the asset
        /// </summary>
        public string AssetType { get; set; }
    }
}
