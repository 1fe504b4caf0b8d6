/*
 * Trace listener writing to a file whose path may contain %VARIABLE% references.
 */
using System;
using System.Diagnostics;

namespace ApplicationUpdate.Client
{
	public class EnvironmentTraceListener : TextWriterTraceListener
	{
		/// <summary>
		/// Expanded once at construction, so later environment changes don't affect the path.
		/// </summary>
		public EnvironmentTraceListener (string fileName) : base(Environment.ExpandEnvironmentVariables(fileName))
		{
		}
	}
}
