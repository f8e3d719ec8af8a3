// Stand-in for the Chromium Embedded Framework .NET binding; it renders nothing and runs no JavaScript.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xilium.CefGlue
{
	public sealed class CefV8Context
	{
		private readonly CefV8Value global = CefV8Value.CreateObject();

		/// <summary>
		/// Plays the page for TryEval: script in, value out. Only tests set it.
		/// </summary>
		public static Func<string, CefV8Value> Evaluator { get; set; }

		public bool Enter() => true;

		public bool Exit() => true;

		public CefV8Value GetGlobal()
		{
			return global;
		}

		/// <summary>
		/// Runs the Evaluator; an exception it throws, or a missing Evaluator, fails with its message.
		/// </summary>
		public bool TryEval(string code, out CefV8Value returnValue, out CefV8Exception exception)
		{
			returnValue = null;
			exception = null;
			try
			{
				if (Evaluator == null)
					throw new InvalidOperationException("no JavaScript engine");
				returnValue = Evaluator(code);
			}
			catch (Exception e)
			{
				exception = new CefV8Exception(e.Message);
			}
			return exception == null;
		}
	}

	/// <summary>
	/// A value: null, bool, int, double (ints count as doubles, as in V8), string, array, object or
	/// function. Reading a value of another type gives the default.
	/// </summary>
	public sealed class CefV8Value
	{
		private object value;
		private CefV8Value[] items;
		private Dictionary<string, CefV8Value> properties;
		private string name;
		private CefV8Handler handler;

		private CefV8Value()
		{
		}

		public static CefV8Value CreateNull() => new CefV8Value();

		public static CefV8Value CreateBool(bool value) => new CefV8Value { value = value };

		public static CefV8Value CreateInt(int value) => new CefV8Value { value = value };

		public static CefV8Value CreateDouble(double value) => new CefV8Value { value = value };

		public static CefV8Value CreateString(string value) => new CefV8Value { value = value };

		public static CefV8Value CreateArray(int length) => new CefV8Value { items = new CefV8Value[length] };

		public static CefV8Value CreateObject() => new CefV8Value { properties = new Dictionary<string, CefV8Value>() };

		public static CefV8Value CreateFunction(string name, CefV8Handler handler)
		{
			return new CefV8Value { properties = new Dictionary<string, CefV8Value>(), name = name, handler = handler };
		}

		public bool IsBool => value is bool;

		public bool IsInt => value is int;

		public bool IsDouble => value is int || value is double;

		public bool IsString => value is string;

		public bool IsArray => items != null;

		public bool IsObject => items != null || properties != null;

		public bool GetBoolValue() => value is bool b && b;

		public int GetIntValue() => value is int n ? n : 0;

		public double GetDoubleValue() => IsDouble ? Convert.ToDouble(value) : 0;

		public string GetStringValue() => value as string;

		public int GetArrayLength() => items.Length;

		public CefV8Value GetValue(int index) => items[index];

		public bool SetValue(int index, CefV8Value value)
		{
			items[index] = value;
			return true;
		}

		public CefV8Value GetValue(string key) => properties.TryGetValue(key, out CefV8Value value) ? value : null;

		public bool SetValue(string key, CefV8Value value)
		{
			properties[key] = value;
			return true;
		}

		public bool GetKeys(out string[] keys)
		{
			keys = properties.Keys.ToArray();
			return true;
		}

		/// <summary>
		/// Calls the function's handler; its return value, or null when it reports an exception.
		/// </summary>
		public CefV8Value ExecuteFunction(CefV8Value obj, CefV8Value[] arguments)
		{
			handler.Execute(name, obj, arguments, out CefV8Value returnValue, out string exception);
			return exception == null ? returnValue : null;
		}
	}

	public abstract class CefV8Handler
	{
		protected internal abstract bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception);
	}

	public sealed class CefV8Exception
	{
		internal CefV8Exception(string message)
		{
			Message = message;
		}

		public string Message { get; }
	}
}
