/*
 * These tests drive the shared Log singleton and read its output from a redirected Console.Out or
 * from a temporary log file. Because the instance outlives each test, the constructor puts every
 * setting back to a known state, and Dispose restores the real console and deletes the file. The
 * tests cover where lines go, how headers are built and padded, exception reports, and Trace.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Core;
using Xunit;

namespace Tests
{
	public class LogTests : IDisposable
	{
		/// <summary>
		/// Every test gets this same Log.Instance, so any setting a test changes must be reset by
		/// the constructor.
		/// </summary>
		private readonly Log Log = Log.Instance;
		private readonly StringWriter ConsoleOut = new StringWriter();
		private readonly TextWriter SavedOut = Console.Out;
		private readonly string FileName = Path.GetTempFileName();

		public LogTests()
		{
			// A failed Open closes any file, so each test starts on the console.
			Log.UseConsole = false;
			// The path runs through the temporary file as if it were a directory, so it cannot be
			// opened.
			Assert.False(Log.Open(Path.Combine(FileName, "missing", "log.txt")));
			Log.ShowDate = Log.ShowThreadID = Log.ShowFile = Log.ShowMethod = Log.ShowLine = false;
			Log.AutoPadding = false;
			Log.Padding = 0;
			Log.UseConsole = true;
			Console.SetOut(ConsoleOut);
		}

		public void Dispose()
		{
			Console.SetOut(SavedOut);
			File.Delete(FileName);
		}

		/// <summary>
		/// The compiler fills Line with the caller's line number, so a call on the same line as
		/// Log.WriteLine gives the line the header should show.
		/// </summary>
		private static int LineHere([CallerLineNumber] int Line = 0)
		{
			return Line;
		}

		private string ReadLogFile()
		{
			// FileShare.ReadWrite lets this read open the file even if Log still holds it open.
			using (FileStream stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return new StreamReader(stream).ReadToEnd();
			}
		}

		[Fact]
		public void OpenedFileTakesTheLines()
		{
			Assert.True(Log.Open(FileName));
			Log.WriteLine("first");
			Log.WriteLine("second");
			Log.Close();
			Assert.Equal("first" + Environment.NewLine + "second" + Environment.NewLine, ReadLogFile());
			// While a file is open, nothing reaches the console.
			Assert.Equal("", ConsoleOut.ToString());
		}

		[Fact]
		public void ConsoleTakesTheLinesWithoutAFile()
		{
			Log.Close();
			Log.WriteLine("hello");
			Assert.Equal("hello" + Environment.NewLine, ConsoleOut.ToString());
			Log.UseConsole = false;
			// With no file and UseConsole off, the line is dropped.
			Log.WriteLine("dropped");
			Assert.Equal("hello" + Environment.NewLine, ConsoleOut.ToString());
		}

		[Fact]
		public void HeadersNameDateThreadFileMethodAndLine()
		{
			Log.ShowDate = Log.ShowThreadID = Log.ShowFile = Log.ShowMethod = Log.ShowLine = true;
			Log.WriteLine("message"); int line = LineHere();
			// The header fields are the date with milliseconds, "thread(id)", the bare file name,
			// the method with "()", and the line, joined by ':' and followed by two spaces before
			// the message.
			string expected = @"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3}:thread\(\d+\):LogTests\.cs:"
				+ "HeadersNameDateThreadFileMethodAndLine\\(\\):" + line + ":  message\r?\n$";
			Assert.Matches(expected, ConsoleOut.ToString());
		}

		[Fact]
		public void PaddingAlignsTheMessages()
		{
			Log.ShowLine = true;
			Log.Padding = 30;
			Log.WriteLine("fixed");
			Log.ShowMethod = true;
			Log.Padding = 0;
			Log.AutoPadding = true;
			Log.WriteLine("long");
			Log.ShowMethod = false;
			Log.WriteLine("short");
			// Fixed Padding puts the message at column 30. AutoPadding keeps the column of the
			// wider "line:method():" header, so "short" aligns with "long" and is padded with
			// spaces.
			string[] lines = ConsoleOut.ToString().Split('\n');
			Assert.Equal(30, lines[0].IndexOf("fixed"));
			Assert.Equal(lines[1].IndexOf("long"), lines[2].IndexOf("short"));
			Assert.Matches(@"^\d+: +short", lines[2]);
		}

		private void ReportWithArguments(int Count, string Name)
		{
			try
			{
				throw new InvalidOperationException("broken " + Name + Count);
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
		}

		private void ReportWithoutArguments()
		{
			try
			{
				throw new ArgumentException("bad");
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
		}

		[Fact]
		public void WriteExceptionNamesTheReportingMethod()
		{
			ReportWithArguments(3, "x");
			string report = ConsoleOut.ToString();
			// The report fields end in "\n", not Environment.NewLine. They name the method that
			// threw and caught, and its parameters as "[Type] Name".
			Assert.Contains("ClassName: LogTests\n", report);
			Assert.Contains("MethodName: ReportWithArguments\n", report);
			Assert.Contains("MethodArguments: [Int32] Count, [String] Name\n", report);
			Assert.Contains("Type: System.InvalidOperationException\n", report);
			Assert.Contains("Message: broken x3\n", report);
			Assert.Matches(@"StackTrace:\n.*ReportWithArguments", report);

			ReportWithoutArguments();
			report = ConsoleOut.ToString();
			Assert.Contains("MethodName: ReportWithoutArguments\n", report);
			Assert.Contains("MethodArguments: No Arguments\n", report);
		}

		[Fact]
		public void TraceNamesItsCaller()
		{
			Log.ShowMethod = true;
			Log.Trace();
			// Trace writes a fixed "### trace ###" marker under a header naming the calling
			// method.
			Assert.Equal("TraceNamesItsCaller():  ### trace ###" + Environment.NewLine, ConsoleOut.ToString());
		}
	}
}
