using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Gui;

namespace PeldaRia.Logging
{
	/// <summary>
	/// Creates <see cref="NLogger"/> objects.
	/// </summary>
	public static class SydenorLogger
	{
		/// <summary>
		/// Creates a logger with given name.
		/// </summary>
		/// <param name="name">A name for logger.</param>
		/// <returns>An instance of a logger object.</returns>
		public static NLogger GetLogger(string name)
		{
			return Singleton<NLogManager>.Instance.GetLogger(name);
		}

		/// <summary>
		/// Creates a logger named after the given type.
		/// </summary>
		/// <param name="type">The type whose name to use for the logger.</param>
		/// <returns>An instance of a logger object.</returns>
		public static NLogger GetLogger(Type type)
		{
			// Full name with generic arguments in short form, e.g.
			// System.Collections.Generic.List<Int32>.
			return GetLogger(GetNiceTypeName(type, true));
		}

		public static NLogger GetLogger(MethodBase method)
		{
			// Named after the declaring type, not the method itself.
			return GetLogger(method.DeclaringType);
		}

		public static NLogger GetLogger(object obj)
		{
			// Uses the runtime type, so each subclass gets its own logger name.
			return GetLogger(obj.GetType());
		}
		/// <summary>
		/// Creates a logger named after the class that calls this method.
		/// </summary>
		/// <returns>An instance of a logger object.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static NLogger GetLogger()
		{
			return GetLogger(new StackFrame(1).GetMethod().DeclaringType);
		}

		private static string GetNiceTypeName(Type type, bool full = false) {
			string niceName = full ? type.FullName : type.Name;

			if (type.IsGenericType) {
				// Cuts off the backtick arity suffix before appending the argument names.
				niceName = niceName.Substring(0, niceName.IndexOf('`'));
				niceName += "<" + string.Join(",", type.GetGenericArguments().Select(arg => GetNiceTypeName(arg))) + ">";
			}

			return niceName;
		}
	}

}
