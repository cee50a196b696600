/*
 * Describes one background choice that Json.NET reads and writes by explicit opt-in: only members
 * marked JsonProperty are serialized, under the listed names. BGImage is typed object, so its JSON
 * form depends on whatever value it holds.
 */
using Newtonsoft.Json;

namespace NorlaTia
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AppBackground
    {
        [JsonProperty(PropertyName = "BGName")]
        public string BGName
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "ResourceId")]
        public int ResourceId
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "IsSelected")]
        public bool IsSelected
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "BGImage")]
        public object BGImage
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "CameraImgPath")]
        public string CameraImgPath
        {
            get;
            set;
        }
    }
}
