// Replacement for the Parse REST client, written from the game's calls: ParseClass, ParseInstance and ParseInstanceCollection talk HTTP to the parse-server at PARSE_SERVER_URL with PARSE_APP_ID and PARSE_REST_KEY (defaults: the loopback server of .ci/parse-server.sh).
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ParseClass {
	static readonly HttpClient http = new HttpClient();
	readonly string path;

	public ParseClass(string path) { this.path = path; }

	public ParseInstance New() { return new ParseInstance(this, new JObject()); }

	public ParseInstanceCollection List() {
		ParseInstanceCollection list = new ParseInstanceCollection();
		list.Start(Send(HttpMethod.Get, null), body => list.items = JObject.Parse(body)["results"].Select(r => new ParseInstance(this, (JObject)r)).ToArray());
		return list;
	}

	internal async Task<string> Send(HttpMethod method, string json) {
		HttpRequestMessage request = new HttpRequestMessage(method, Setting("PARSE_SERVER_URL", "http://127.0.0.1:1337/parse") + path);
		request.Headers.Add("X-Parse-Application-Id", Setting("PARSE_APP_ID", "game-analytics"));
		request.Headers.Add("X-Parse-REST-API-Key", Setting("PARSE_REST_KEY", "game-rest-key"));
		if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
		using (HttpResponseMessage response = await http.SendAsync(request)) {
			string body = await response.Content.ReadAsStringAsync();
			if (!response.IsSuccessStatusCode) throw new Exception((int)response.StatusCode + " " + body);
			return body;
		}
	}

	static string Setting(string name, string fallback) {
		string value = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(value) ? fallback : value;
	}
}

// A request in flight: isDone turns true once it has finished, error then holds the failure text or null.
public abstract class ParseRequest {
	volatile bool done;
	public bool isDone { get { return done; } }
	public string error { get; private set; }

	internal void Start(Task<string> request, Action<string> onBody, Action then = null) {
		request.ContinueWith(t => {
			try { onBody(t.Result); } catch (Exception e) { error = e.GetBaseException().Message; }
			done = true;
			then?.Invoke();
		});
	}
}

public class ParseInstance : ParseRequest {
	readonly ParseClass parseClass;
	readonly JObject fields;

	internal ParseInstance(ParseClass parseClass, JObject fields) {
		this.parseClass = parseClass;
		this.fields = fields;
	}

	public void Set(string key, object value) { fields[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value); }

	public T Get<T>(string key) {
		JToken value = fields[key];
		return value == null ? default(T) : value.ToObject<T>();
	}

	// Starts the POST; the server's objectId and createdAt join the fields, and callback (if any) runs when it has finished.
	public void Create(Action<ParseInstance> callback) {
		Start(parseClass.Send(HttpMethod.Post, fields.ToString(Formatting.None)), body => fields.Merge(JObject.Parse(body)), () => callback?.Invoke(this));
	}
}

public class ParseInstanceCollection : ParseRequest {
	public ParseInstance[] items;
}
