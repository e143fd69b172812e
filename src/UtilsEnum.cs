/*
 * Wraps Enum.GetValues and picks a random member of an enum, creating the shared System.Random on
 * first use.
 */
using System;

public static class UtilsEnum
{
	private static System.Random _random;
	
	public static Array GetEnumValues(Type t)
	{
		return Enum.GetValues(t);
	}
	
	public static Array GetEnumValues<T>()
	{
		return Enum.GetValues(typeof(T));
	}
	
	public static T GetRandomEnumValue<T>()
	{
		var values = GetEnumValues<T>();
		if(_random == null) _random = new Random();
		return (T)values.GetValue(_random.Next(values.Length));
	}
}
