/*
 * Converts lists and dictionaries to comma-separated strings with invariant culture, writing
 * dictionary entries as key:value, and parses them back. Both serializers reuse one static
 * StringBuilder, cleared at the start of each call. The parsers skip any entry that fails to
 * convert.
 */
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

public static class UtilsPlayerPrefs
{
	private static StringBuilder _builder = new StringBuilder();
	
	public static string SerializeList<T>(IList<T> list)
	{
		_builder.Length = 0;
		foreach(var item in list)
		{
			_builder.AppendFormat(CultureInfo.InvariantCulture, "{0},", item);
		}
		
		if(_builder.Length == 0)
			return string.Empty;
			
		// Drops the trailing comma, so [1, 2] becomes "1,2".
		_builder.Length--;
		
		return _builder.ToString();
	}
	
	public static IList<T> DeserializeList<T>(string data)
	{
		var list = new List<T>();
		// Without this check, Split would return one empty entry, which would be added when T is
		// string.
		if(data.Length == 0)
			return list;
		
		var arr = data.Split(',');
		
		for(int i = 0, c = arr.Length; i < c; i++)
		{
			try
			{
				// Failed conversions are skipped, so "1,x,3" as int gives [1, 3].
				list.Add((T)System.Convert.ChangeType(arr[i], typeof(T), CultureInfo.InvariantCulture));
			}
			catch {}
		}
		
		return list;
	}
	
	public static string SerializeDictionary<K,V>(IDictionary<K,V> dict)
	{
		_builder.Length = 0;
		foreach(var kvp in dict)
		{
			_builder.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1},", kvp.Key, kvp.Value);
		}
		
		if(_builder.Length == 0)
			return string.Empty;
			
		_builder.Length--;
		return _builder.ToString();
	}
	
	public static IDictionary<K,V> DeserializeDictionary<K,V>(string data)
	{
		var dict = new Dictionary<K,V>();
		// An empty string yields one pair with no ':'; keyVal[1] then throws and is skipped,
		// leaving the dictionary empty.
		var pairs = data.Split(',');
		
		for(int i = 0, c = pairs.Length; i < c; i++)
		{
			var pair = pairs[i];
			var keyVal = pair.Split(':');
			try
			{
				var key = (K)System.Convert.ChangeType(keyVal[0], typeof(K), CultureInfo.InvariantCulture);
				var val = (V)System.Convert.ChangeType(keyVal[1], typeof(V), CultureInfo.InvariantCulture);
				
				// A repeated key throws here and is caught, so the first value for that key is
				// kept.
				dict.Add(key, val);
			}
			catch {}
		}
		
		return dict;
	}
}
