/*
 * Every getter goes through Value, which unwraps Json.NET JValue wrappers and treats a missing
 * key, a null response and a JSON null alike. Scalars are then converted with the invariant
 * culture. Nested objects and arrays are converted through ToObject when they arrive as JObject or
 * JArray, and cast otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads the values of a server response: each getter converts the value of the key to the type asked for, and
/// answers the default when the key is missing or null (a list: an empty one).
/// </summary>
public class ResponseHelper
{
	private readonly IDictionary<string, object> m_response;

	public ResponseHelper(IDictionary<string, object> response)
	{
		m_response = response;
	}

	public bool ContainsKey(string key)
	{
		return m_response != null && m_response.ContainsKey(key);
	}

	public int GetInt(string key, int def = 0)
	{
		object value = Value(key);
		// A fractional number is rounded, not cut off (2.5 gives 2, 3.5 gives 4), and a
		// non-numeric string throws rather than falling back to def.
		return value == null ? def : Convert.ToInt32(value, CultureInfo.InvariantCulture);
	}

	public float GetFloat(string key, float def = 0f)
	{
		object value = Value(key);
		return value == null ? def : Convert.ToSingle(value, CultureInfo.InvariantCulture);
	}

	public string GetString(string key, string def = null)
	{
		object value = Value(key);
		return value == null ? def : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public IDictionary<string, object> GetDictionary(string key)
	{
		object value = Value(key);
		JObject json = value as JObject;
		if (json != null)
		{
			return json.ToObject<Dictionary<string, object>>();
		}
		// Anything else, such as a number or string, gives null, not an empty dictionary.
		return value as IDictionary<string, object>;
	}

	public List<T> GetList<T>(string key)
	{
		object value = Value(key);
		JArray json = value as JArray;
		if (json != null)
		{
			return json.ToObject<List<T>>();
		}
		IEnumerable list = value as IEnumerable;
		// A string is itself IEnumerable of chars, so it is excluded here and yields an empty
		// list.
		if (list == null || value is string)
		{
			return new List<T>();
		}
		// An item that cannot be converted to T throws.
		return list.Cast<object>().Select(item => (T)Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture)).ToList();
	}

	private object Value(string key)
	{
		object value;
		// A JSON null arrives as a JValue whose Value is null, so it counts as missing and the
		// getters answer their default.
		if (m_response == null || !m_response.TryGetValue(key, out value) || value is JValue && ((JValue)value).Value == null)
		{
			return null;
		}
		JValue json = value as JValue;
		return json != null ? json.Value : value;
	}
}
