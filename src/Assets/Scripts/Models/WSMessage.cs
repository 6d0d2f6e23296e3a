/*
 * Json.NET models for socket messages: WSCommand carries a name and a data object and serializes
 * itself, while WSMessage is read back and sorted by its reply and error fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Models
{
	public class WSCommand
	{
		public WSCommand(string name, JObject data)
		{
			this.Name = name;
			this.Data = data;
		}

		/// <summary>
		/// Starts with an empty object instead of null, so a command built this way serializes its
		/// data field as {}.
		/// </summary>
		public WSCommand(string name)
		{
			this.Name = name;
			this.Data = new JObject();
		}

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("data")]
		public JObject Data { get; set; }

		/// <summary>
		/// Compact one-line JSON, e.g. {"name":"ping","data":{}} for new WSCommand("ping").
		/// </summary>
		public string ToJSON() {
			return JsonConvert.SerializeObject(this, Formatting.None);
		}
	}

	public class WSMessage
	{
		[JsonProperty("reply")]
		public string Reply { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("error")]
		public string Error { get; set; }

		[JsonProperty("data")]
		public JToken Data { get; set; }

		public bool HasError()
		{
			return (string.IsNullOrEmpty(this.Error) == false);
		}

		/// <summary>
		/// A null or empty reply marks an event rather than an answer; HasError treats an empty
		/// error string as no error in the same way.
		/// </summary>
		public bool IsEvent() {
			return string.IsNullOrEmpty (this.Reply);
		}
	}
}
