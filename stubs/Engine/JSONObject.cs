// Stand-in for the JSONObject plug-in: a JSON value over Newtonsoft.Json.Linq with the members the
// scripts call. GetInt / GetFloat / GetString take numbers or numeric text; a missing or null field
// gives 0 or "". An empty value (no text, or empty text) is an empty array.
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonConverter(typeof(JSONObject.Converter))]
public class JSONObject
{
    JToken token;

    public JSONObject() { token = new JArray(); }
    public JSONObject(string text) { token = string.IsNullOrWhiteSpace(text) ? new JArray() : JToken.Parse(text); }
    JSONObject(JToken token) { this.token = token ?? JValue.CreateNull(); }

    public int Count => token is JContainer c ? c.Count : 0;
    public JSONObject this[int index] => new JSONObject(token[index]);
    public JSONObject GetField(string name) => new JSONObject(token is JObject o ? o[name] : null);

    JValue Value(string name) => token is JObject o ? o[name] as JValue : null;
    public float GetFloat(string name)
    {
        var v = Value(name);
        return v?.Value == null ? 0 : float.TryParse(Convert.ToString(v.Value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0;
    }
    public int GetInt(string name) => (int)GetFloat(name);
    public string GetString(string name)
    {
        var v = Value(name);
        return v?.Value == null ? "" : Convert.ToString(v.Value, CultureInfo.InvariantCulture);
    }

    JArray Array() => token as JArray ?? (JArray)(token = new JArray());
    public void Add(int value) => Array().Add(value);
    public void Add(JSONObject value) => Array().Add(value.token);

    public override string ToString() => token.ToString(Formatting.None);

    internal class Converter : JsonConverter<JSONObject>
    {
        public override void WriteJson(JsonWriter writer, JSONObject value, JsonSerializer serializer) => value.token.WriteTo(writer);
        public override JSONObject ReadJson(JsonReader reader, Type type, JSONObject existing, bool hasExisting, JsonSerializer serializer) => new JSONObject(JToken.Load(reader));
    }
}
