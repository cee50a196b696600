/*
 * VideoInfo maps the service's snake_case JSON keys to its properties through JsonProperty. It
 * also serves as a SQLite row whose Id is an auto-increment primary key. VideoResponseModel wraps
 * a list of these with a code, message and versionNumber. VideoDataDownloadService reads that
 * wrapper and passes the list and version on to its listener.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace NorlaTia.Models
{
    public class VideoInfo
    {
        [PrimaryKey, AutoIncrement]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "category_code")]
        public string CategoryCode { get; set; }
        [JsonProperty(PropertyName = "type_code")]
        public string TypeCode { get; set; }
        [JsonProperty(PropertyName = "video_name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "factor")]
        public string Factor { get; set; }
        [JsonProperty(PropertyName = "youtube_url")]
        public string URL { get; set; }
        [JsonProperty(PropertyName = "youtube_code")]
        public string YoutubeCode { get; set; }
    }


    public class VideoResponseModel
    {
        public int code { get; set; }
        /// <summary>
        /// The server's data version; VideoDataDownloadService forwards it to the listener in every
        /// branch where a response was parsed.
        /// </summary>
        public int versionNumber { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public string error { get; set; }
        public List<VideoInfo> videosList { get; set; }
    }
}
