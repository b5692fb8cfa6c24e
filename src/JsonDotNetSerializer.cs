/*
 * Lets RestSharp read and write JSON with Json.NET. Responses are read from the request's
 * RootElement (the "data" object of the server's envelope) when one is set; as an object
 * dictionary, nested arrays stay JArray, integers long and booleans bool.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serializers;

public class JsonDotNetSerializer : IDeserializer, ISerializer
{
	public static readonly JsonDotNetSerializer Default = new JsonDotNetSerializer();

	public string ContentType { get; set; } = "application/json";

	public T Deserialize<T>(IRestResponse response) {
		JToken json = JToken.Parse(response.Content);
		string root = response.Request == null ? null : response.Request.RootElement;
		if (!string.IsNullOrEmpty(root)) {
			json = json[root];
		}
		return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json.ToString());
	}

	public string Serialize(object obj) {
		return JsonConvert.SerializeObject(obj);
	}
}
