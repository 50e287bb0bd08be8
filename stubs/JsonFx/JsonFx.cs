// Stand-in for JsonFx (Pathfinding.Serialization.JsonFx): JsonReader.Deserialize and
// JsonWriter.Serialize hand on to Newtonsoft.Json with the members' names as declared. Reading
// ignores unknown members and lets numbers and booleans arrive as strings (or numbers as booleans);
// a null or empty value leaves a number or boolean at its default.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
	public static class JsonReader
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			MissingMemberHandling = MissingMemberHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			DateParseHandling = DateParseHandling.None,
			Converters = { new LenientPrimitiveConverter() },
		};

		public static T Deserialize<T>(string value) { return JsonConvert.DeserializeObject<T>(value, Settings); }
	}

	public static class JsonWriter
	{
		public static string Serialize(object value) { return JsonConvert.SerializeObject(value); }
	}

	/// <summary>Reads int, long, float, double and bool (and their nullables) from numbers, booleans or strings.</summary>
	sealed class LenientPrimitiveConverter : JsonConverter
	{
		public override bool CanWrite { get { return false; } }

		public override bool CanConvert(Type objectType)
		{
			Type t = Nullable.GetUnderlyingType(objectType) ?? objectType;
			return t == typeof(int) || t == typeof(long) || t == typeof(float) || t == typeof(double) || t == typeof(bool);
		}

		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			Type t = Nullable.GetUnderlyingType(objectType) ?? objectType;
			object v = reader.Value;
			string s = v as string;
			if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined || (s != null && s.Trim().Length == 0))
				return t == objectType ? Activator.CreateInstance(t) : null;
			if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
				throw new JsonSerializationException("Expected a " + t.Name + " at " + reader.Path + ", found " + reader.TokenType + ".");
			if (s != null)
			{
				s = s.Trim();
				if (t == typeof(bool) && bool.TryParse(s, out bool b)) return b;
				if ((t == typeof(int) || t == typeof(long)) && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) v = l;
				else if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) v = d;
				else throw new JsonSerializationException("Could not convert \"" + s + "\" to " + t.Name + " at " + reader.Path + ".");
			}
			if (t == typeof(bool)) return Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}

		public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
	}
}
