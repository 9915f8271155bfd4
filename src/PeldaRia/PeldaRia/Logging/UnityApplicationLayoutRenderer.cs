/*
 * Registers a "unityapp" NLog layout renderer that resolves a named Unity application value once
 * during initialization. Every later render appends that fixed text. It also defines a Warning
 * exception that carries a log event's message and a stack trace.
 */
using System;
using System.Text;
using AiUnity.Common.Attributes;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Layouts;
using AiUnity.NLog.Core.LayoutRenderers;
using UnityEngine;
using UnityEngine.Scripting;

namespace PeldaRia.Logging
{

	[LayoutRenderer("unityapp")]
	[Preserve]
	public class UnityApplicationLayoutRenderer : LayoutRenderer
	{
		Layout simpleLayout;

		[RequiredParameter][DefaultParameter]
		public string Variable { get; set; }

		protected override void InitializeLayoutRenderer()
		{
			base.InitializeLayoutRenderer();

			string value;
			// Only persistentDataPath is recognised, and any other name throws while the renderer
			// initializes.
			switch (Variable)
			{
				case "persistentDataPath":
					value = Application.persistentDataPath;
					break;
				default:
					throw new InvalidOperationException("Unknown variable name: " + Variable);
			}

			simpleLayout = new SimpleLayout(value);
		}

		protected override void Append(StringBuilder builder, LogEventInfo logEvent)
		{
			// Nothing is appended until initialization has built the layout.
			if (simpleLayout == null)
				return;

			builder.Append(simpleLayout.Render(logEvent));
		}
	}

	class Warning : Exception {
		public Warning(LogEventInfo logEvent) : base(logEvent.Message)
		{
			// Uses the attached exception's stack trace when there is one, otherwise the rendered
			// call site, including its file name.
			stack = string.IsNullOrEmpty(logEvent.Exception?.StackTrace) ? renderer.Render(logEvent) : logEvent.Exception.StackTrace;
		}
		public override string StackTrace { get { return stack; } }
		static readonly CallSiteLayoutRenderer renderer = new CallSiteLayoutRenderer { FileName = true };
		readonly string stack;
	}
}
