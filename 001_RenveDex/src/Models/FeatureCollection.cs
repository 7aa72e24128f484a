/*
 * Feature list fetched from "/features" on the FEATURE endpoint; the "Features" key deserializes
 * into Feature items, each with its own enabled flag.
 */
using System.Collections.Generic;
using RenveDex.Models.Attributes;
using RenveDex.Managers;
using RenveDex.Models.Serialization;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace RenveDex.Models
{
    [ResourceInfo("/features", ServiceEndpoint = Endpoint.FEATURE)]
    public class FeatureCollection : EvmevoModel
    {
        [DeserializeFrom("Features")]
        public List<Feature> Features { get; set; }
    }
}
