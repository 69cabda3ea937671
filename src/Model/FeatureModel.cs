/*
 * JSON shapes for a named feature holding a list of name/value property pairs, mapped by
 * JsonProperty to the lowercase keys name, props, propname and propvalue.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuaveVan.Model
{
    public class FeatureModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("props")]
        public List<FeatureModelChild> Props { get; set; }
    }

    public class FeatureModelChild
    {
        [JsonProperty("propname")]
        public string PropName { get; set; }

        [JsonProperty("propvalue")]
        public string PropValue { get; set; }
    }
}
