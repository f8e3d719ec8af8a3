using Xilium.CefGlue;

namespace MailClient.Common.UI.Controls.CefWebBrowserEx
{
	/// <summary>
	/// The renderer side of CefWebBrowserEx: evaluates the scripts of each request and replies with
	/// their values, and binds on each page the native function that page functions call.
	/// </summary>
	public class CefWebBrowserExApp : CefApp
	{
		/// <summary>
		/// The native function on the page's global object. Its arguments, converted, become the
		/// arguments of a "FunctionCallback" message.
		/// </summary>
		public const string CallbackFunctionName = "cefWebBrowserExCallback";
		// A request carries its id, then the scripts. The reply's name carries the id.
		internal const string EvaluateMessage = "EvaluateJavaScript";
		internal const string ResultMessage = EvaluateMessage + "Result:";
		internal const string FailedMessage = EvaluateMessage + "Failed:";

		private readonly RenderProcessHandler renderProcessHandler = new RenderProcessHandler();

		protected override CefRenderProcessHandler GetRenderProcessHandler()
		{
			return renderProcessHandler;
		}

		/// <summary>
		/// A bool, int, double, string or null; an array as a list and an object as a dictionary,
		/// with their items converted.
		/// </summary>
		private static object convert(CefV8Value value)
		{
			if (value.IsBool)
				return value.GetBoolValue();
			if (value.IsInt)
				return value.GetIntValue();
			if (value.IsDouble)
				return value.GetDoubleValue();
			if (value.IsString)
				return value.GetStringValue();
			if (value.IsArray)
			{
				CefListValue list = CefListValue.Create();
				for (int i = 0; i < value.GetArrayLength(); i++)
					setValue(list, i, convert(value.GetValue(i)));
				return list;
			}
			if (value.IsObject)
			{
				CefDictionaryValue dictionary = CefDictionaryValue.Create();
				value.GetKeys(out string[] keys);
				foreach (string key in keys)
					setValue(dictionary, key, convert(value.GetValue(key)));
				return dictionary;
			}
			return null;
		}

		private static void setValue(CefListValue list, int index, object value)
		{
			switch (value)
			{
				case bool b: list.SetBool(index, b); break;
				case int n: list.SetInt(index, n); break;
				case double d: list.SetDouble(index, d); break;
				case string s: list.SetString(index, s); break;
				case CefListValue l: list.SetList(index, l); break;
				case CefDictionaryValue d: list.SetDictionary(index, d); break;
				default: list.SetNull(index); break;
			}
		}

		private static void setValue(CefDictionaryValue dictionary, string key, object value)
		{
			switch (value)
			{
				case bool b: dictionary.SetBool(key, b); break;
				case int n: dictionary.SetInt(key, n); break;
				case double d: dictionary.SetDouble(key, d); break;
				case string s: dictionary.SetString(key, s); break;
				case CefListValue l: dictionary.SetList(key, l); break;
				case CefDictionaryValue d: dictionary.SetDictionary(key, d); break;
				default: dictionary.SetNull(key); break;
			}
		}

		private class RenderProcessHandler : CefRenderProcessHandler
		{
			protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
			{
				context.GetGlobal().SetValue(CallbackFunctionName, CefV8Value.CreateFunction(CallbackFunctionName, new FunctionCallbackHandler(frame)));
			}

			protected override bool OnProcessMessageReceived(CefBrowser browser, CefFrame frame, CefProcessId sourceProcess, CefProcessMessage message)
			{
				if (message.Name != EvaluateMessage)
					return false;

				CefListValue scripts = message.Arguments;
				int id = scripts.GetInt(0);
				CefProcessMessage reply = CefProcessMessage.Create(ResultMessage + id);
				CefV8Context context = frame.V8Context;
				context.Enter();
				try
				{
					for (int i = 1; i < scripts.Count; i++)
					{
						if (!context.TryEval(scripts.GetString(i), out CefV8Value value, out _))
						{
							reply = CefProcessMessage.Create(FailedMessage + id);
							break;
						}
						setValue(reply.Arguments, i - 1, convert(value));
					}
				}
				finally
				{
					context.Exit();
				}
				frame.SendProcessMessage(CefProcessId.Browser, reply);
				return true;
			}
		}

		private class FunctionCallbackHandler : CefV8Handler
		{
			private readonly CefFrame frame;

			public FunctionCallbackHandler(CefFrame frame)
			{
				this.frame = frame;
			}

			protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
			{
				CefProcessMessage message = CefProcessMessage.Create("FunctionCallback");
				for (int i = 0; i < arguments.Length; i++)
					setValue(message.Arguments, i, convert(arguments[i]));
				frame.SendProcessMessage(CefProcessId.Browser, message);
				returnValue = null;
				exception = null;
				return true;
			}
		}
	}
}
