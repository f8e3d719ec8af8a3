// Stand-in for the Chromium Embedded Framework .NET binding; it renders nothing and runs no JavaScript.
using System;
using System.Collections.Generic;

namespace Xilium.CefGlue
{
	public sealed class CefProcessMessage
	{
		private CefProcessMessage(string name)
		{
			Name = name;
		}

		public static CefProcessMessage Create(string name)
		{
			return new CefProcessMessage(name);
		}

		public string Name { get; }

		public CefListValue Arguments { get; } = CefListValue.Create();
	}

	/// <summary>
	/// A list in memory; setting past the end grows it, reading past the end or a value of another
	/// type gives the default. Dispose keeps the values.
	/// </summary>
	public sealed class CefListValue : IDisposable
	{
		private readonly List<object> values = new List<object>();

		public static CefListValue Create()
		{
			return new CefListValue();
		}

		public int Count => values.Count;

		public bool SetNull(int index) => set(index, null);

		public bool SetBool(int index, bool value) => set(index, value);

		public bool SetInt(int index, int value) => set(index, value);

		public bool SetDouble(int index, double value) => set(index, value);

		public bool SetString(int index, string value) => set(index, value);

		public bool SetList(int index, CefListValue value) => set(index, value);

		public bool SetDictionary(int index, CefDictionaryValue value) => set(index, value);

		public bool GetBool(int index) => get(index) is bool value && value;

		public int GetInt(int index) => get(index) is int value ? value : 0;

		// An int is promoted, as Chromium's values do.
		public double GetDouble(int index) => get(index) is int n ? n : get(index) is double value ? value : 0;

		public string GetString(int index) => get(index) as string;

		public CefListValue GetList(int index) => get(index) as CefListValue;

		public CefDictionaryValue GetDictionary(int index) => get(index) as CefDictionaryValue;

		public void Dispose()
		{
		}

		private bool set(int index, object value)
		{
			while (values.Count <= index)
				values.Add(null);
			values[index] = value;
			return true;
		}

		private object get(int index) => index < values.Count ? values[index] : null;
	}

	/// <summary>
	/// A dictionary in memory, read like CefListValue. Dispose keeps the values.
	/// </summary>
	public sealed class CefDictionaryValue : IDisposable
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static CefDictionaryValue Create()
		{
			return new CefDictionaryValue();
		}

		public bool SetNull(string key) => set(key, null);

		public bool SetBool(string key, bool value) => set(key, value);

		public bool SetInt(string key, int value) => set(key, value);

		public bool SetDouble(string key, double value) => set(key, value);

		public bool SetString(string key, string value) => set(key, value);

		public bool SetList(string key, CefListValue value) => set(key, value);

		public bool SetDictionary(string key, CefDictionaryValue value) => set(key, value);

		public double GetDouble(string key) => get(key) is int n ? n : get(key) is double value ? value : 0;

		public void Dispose()
		{
		}

		private bool set(string key, object value)
		{
			values[key] = value;
			return true;
		}

		private object get(string key) => values.TryGetValue(key, out object value) ? value : null;
	}
}
