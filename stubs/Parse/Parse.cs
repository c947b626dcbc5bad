// Replacement for the Parse .NET SDK, which no registry serves here: the members that src/ calls,
// speaking parse-server's REST API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Parse
{
	public static class ParseClient
	{
		static readonly HttpClient http = new HttpClient();
		static string applicationId, server;

		/// <summary>
		/// The second argument is taken as the server's URL, with one trailing slash ensured so
		/// paths can be appended. The Parse .NET SDK's Initialize(string, string) instead takes the
		/// application's .NET key as its second argument.
		/// </summary>
		public static void Initialize(string applicationId, string server)
		{
			ParseClient.applicationId = applicationId;
			ParseClient.server = server.TrimEnd('/') + "/";
		}

		/// <summary>
		/// Sends one request as the current user; a server error faults the task.
		/// </summary>
		internal static async Task<JsonElement> Request(HttpMethod method, string path, object body = null)
		{
			var request = new HttpRequestMessage(method, server + path);
			request.Headers.Add("X-Parse-Application-Id", applicationId);
			if (ParseUser.CurrentUser?.sessionToken != null)
				request.Headers.Add("X-Parse-Session-Token", ParseUser.CurrentUser.sessionToken);
			if (body != null)
				request.Content = new StringContent(body as string ?? JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
			var response = await http.SendAsync(request);
			var json = JsonSerializer.Deserialize<JsonElement>(await response.Content.ReadAsStringAsync());
			// A failing reply faults the task with an HttpRequestException that carries the
			// reply's JSON. The Parse SDK instead raises a ParseException that holds the server's
			// error code.
			if (!response.IsSuccessStatusCode)
				throw new HttpRequestException(method + " " + path + ": " + json);
			return json;
		}
	}

	public class ParseObject
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
		readonly string className;
		internal readonly Dictionary<string, object> data = new Dictionary<string, object>();
		Task saving = Task.CompletedTask;

		public ParseObject(string className) => this.className = className;

		internal ParseObject(string className, JsonElement json) : this(className)
		{
			foreach (var p in json.EnumerateObject())
				data[p.Name] = p.Value;
			ObjectId = json.GetProperty("objectId").GetString();
		}

		public string ObjectId { get; internal set; }

		public object this[string key] { get => data[key]; set => data[key] = value; }

		// Fields read from the server are JSON, converted to the asked type.
		public T Get<T>(string key) => data[key] is JsonElement json ? json.Deserialize<T>(options) : (T)data[key];

		public bool TryGetValue<T>(string key, out T value)
		{
			try
			{
				value = Get<T>(key);
				return true;
			}
			catch (Exception)
			{
				value = default;
				return false;
			}
		}

		/// <summary>
		/// Saves run one after another: the first creates the object and later ones update it.
		/// </summary>
		public Task SaveAsync()
		{
			var body = JsonSerializer.Serialize(data);
			return saving = saving.ContinueWith(async _ =>
			{
				var json = await ParseClient.Request(ObjectId == null ? HttpMethod.Post : HttpMethod.Put, "classes/" + className + "/" + ObjectId, body);
				ObjectId ??= json.GetProperty("objectId").GetString();
			}).Unwrap();
		}

		public static ParseQuery<ParseObject> GetQuery(string className) => new ParseQuery<ParseObject>(className);
	}

	public class ParseFile
	{
		public Uri Url { get; set; }
	}

	public class ParseQuery<T> where T : ParseObject
	{
		internal readonly string className;
		internal readonly Dictionary<string, object> where = new Dictionary<string, object>();
		int limit = 100;

		internal ParseQuery(string className) => this.className = className;

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			where[key] = value;
			return this;
		}

		public ParseQuery<T> Limit(int count)
		{
			limit = count;
			return this;
		}

		public ParseQuery<T> WhereDoesNotMatchesKeyInQuery<TOther>(string key, string keyInQuery, ParseQuery<TOther> query) where TOther : ParseObject
		{
			where[key] = new Dictionary<string, object> { ["$dontSelect"] = new { query = new { query.className, query.where }, key = keyInQuery } };
			return this;
		}

		public async Task<IEnumerable<T>> FindAsync()
		{
			var json = await ParseClient.Request(HttpMethod.Get, "classes/" + className + "?limit=" + limit + "&where=" + Uri.EscapeDataString(JsonSerializer.Serialize(where)));
			return json.GetProperty("results").EnumerateArray().Select(o => (T)new ParseObject(className, o)).ToList();
		}

		// Faulted when nothing matches.
		public async Task<T> FirstAsync() => (await Limit(1).FindAsync()).First();
	}

	public class ParseUser : ParseObject
	{
		internal string sessionToken;

		public ParseUser() : base("_User") { }

		ParseUser(JsonElement json) : base("_User", json) => sessionToken = json.GetProperty("sessionToken").GetString();

		public static ParseUser CurrentUser { get; private set; }

		public string Username { get => Get<string>("username"); set => this["username"] = value; }
		public string Password { set => this["password"] = value; }
		public string Email { set => this["email"] = value; }

		public async Task SignUpAsync()
		{
			var json = await ParseClient.Request(HttpMethod.Post, "users", data);
			ObjectId = json.GetProperty("objectId").GetString();
			sessionToken = json.GetProperty("sessionToken").GetString();
			CurrentUser = this;
		}

		public static async Task<ParseUser> LogInAsync(string username, string password) => CurrentUser = new ParseUser(await ParseClient.Request(HttpMethod.Post, "login", new { username, password }));

		public static Task RequestPasswordResetAsync(string email) => ParseClient.Request(HttpMethod.Post, "requestPasswordReset", new { email });
	}
}
