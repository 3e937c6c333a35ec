/*
 * Starts the built DiscountPop.exe under Mono as a user does, on the test run's display, and
 * keeps its exit code and standard error.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiscountPop.Tests
{
	public class Tool
	{
		public int ExitCode;
		public string Error;

		public static Tool Run(string args)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiscountPop.exe") + "\" " + args);
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			info.RedirectStandardOutput = true;
			Process p = Process.Start(info);
			Tool t = new Tool();
			p.StandardOutput.ReadToEndAsync();
			t.Error = p.StandardError.ReadToEnd();
			p.WaitForExit();
			t.ExitCode = p.ExitCode;
			return t;
		}
	}
}
