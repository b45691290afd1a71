/*
 * These tests drive ConfigFile through the paths a caller uses: parsing text with ReadString or
 * ReadFile, editing with Set and Unset, saving with WriteFile and reading the result back, plus
 * Dump and ConvertTextualValues. Each test builds its own ConfigFile and checks it only through
 * Get and Sections. xUnit creates a new class instance per test, so every test gets its own
 * temporary file, which Dispose deletes.
 */
using System;
using System.IO;
using System.Text;
using Core;
using Xunit;

// Log is one shared instance, and ConfigFile logs its errors through it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class ConfigFileTests : IDisposable
	{
		/// <summary>
		/// Path.GetTempFileName creates an empty file on disk, so tests that write to it overwrite
		/// an existing file.
		/// </summary>
		private readonly string FileName = Path.GetTempFileName();

		public void Dispose()
		{
			File.Delete(FileName);
		}

		[Fact]
		public void ReadStringParsesSectionsQuotesAndComments()
		{
			ConfigFile config = new ConfigFile();
			// "# comment" is skipped, "name" comes before any header and lands in the unnamed
			// section "", "[ net ]" is trimmed to "net", and the quotes keep the inner spaces,
			// giving three sections: "", net and db.
			string text = "# comment\r\nname = main\r\n\r\n[ net ]\r\nhost = \"  a b \"\r\n[db]\r\nuser = root\r\n";
			Assert.True(config.ReadString(text));
			Assert.Equal("main", config.Get("", "name"));
			Assert.Equal("  a b ", config.Get("net", "host"));
			Assert.Equal("root", config.Get("db", "user"));
			Assert.Equal(3, config.Sections.Count);
		}

		[Fact]
		public void ReadFileUsesCodePage1252OrTheGivenEncoding()
		{
			ConfigFile config = new ConfigFile();
			// The file is written in code page 1252 and read with no encoding argument, so "café"
			// only comes back if the default read uses 1252.
			File.WriteAllText(FileName, "name = café\n", Encoding.GetEncoding(1252));
			Assert.True(config.ReadFile(FileName));
			Assert.Equal("café", config.Get("", "name"));

			File.WriteAllText(FileName, "[s]\nname = 日本\n", Encoding.UTF8);
			// The same object reads a second file, and the new section "s" must be found
			// afterwards.
			Assert.True(config.ReadFile(FileName, Encoding.UTF8));
			Assert.Equal("日本", config.Get("s", "name"));

			Assert.False(config.ReadFile(FileName + ".missing"));
		}

		[Fact]
		public void WriteFileReadsBack()
		{
			ConfigFile config = new ConfigFile();
			// The quoted " a " must survive WriteFile with its spaces, since the read-back expects
			// them.
			config.ReadString("name = main\n[net]\nhost = café\npad = \" a \"\n");
			Assert.True(config.WriteFile(FileName));

			ConfigFile back = new ConfigFile();
			Assert.True(back.ReadFile(FileName));
			Assert.Equal("main", back.Get("", "name"));
			Assert.Equal("café", back.Get("net", "host"));
			Assert.Equal(" a ", back.Get("net", "pad"));

			// After Unset(null, null) the unnamed section is set after a named one.
			config.Unset(null, null);
			config.Set("net", "host", "b");
			config.Set("", "name", "c");
			Assert.True(config.WriteFile(FileName));
			Assert.True(back.ReadFile(FileName));
			Assert.Equal("c", back.Get("", "name"));
			// "net" was created before "" here, so WriteFile must still keep "name" in the unnamed
			// section and out of [net].
			Assert.Null(back.Get("net", "name"));
		}

		[Fact]
		public void SetGetAndUnset()
		{
			ConfigFile config = new ConfigFile();
			config.ReadString("[a]\nx = 1\ny = 2\n[b]\nz = 3\n");
			config.Set("a", "x", "10");
			config.Set("new", "w", "4");
			Assert.Equal("10", config.Get("a", "x"));
			Assert.Equal("4", config.Get("new", "w"));
			Assert.Null(config.Get("a", "missing"));
			Assert.Null(config.Get("missing", "x"));

			config.Unset("a", "x");
			Assert.Null(config.Get("a", "x"));
			Assert.Equal("2", config.Get("a", "y"));
			// A null key removes the whole section "a", while "b" stays intact.
			config.Unset("a", null);
			Assert.Null(config.Get("a", "y"));
			Assert.Equal("3", config.Get("b", "z"));
			config.Unset(null, null);
			Assert.Equal(0, config.Sections.Count);
		}

		[Fact]
		public void DumpHoldsEverySectionAndAttribute()
		{
			ConfigFile config = new ConfigFile();
			config.ReadString("name = main\n[net]\nhost = a\nport = 1\n");
			// Dump gives "[name]" per section, with "[]" for the unnamed one, followed by "  key =
			// value" per attribute, with no separators.
			Assert.Equal("[]  name = main[net]  host = a  port = 1", config.Dump());
		}

		[Fact]
		public void ConvertTextualValuesExpandsNewLines()
		{
			ConfigFile config = new ConfigFile();
			// The text holds a backslash followed by n, which ConvertTextualValues turns into
			// Environment.NewLine, while backslash-t stays unchanged.
			config.ReadString("text = one\\ntwo\\t\n");
			config.ConvertTextualValues();
			Assert.Equal("one" + Environment.NewLine + "two\\t", config.Get("", "text"));
		}

		[Theory]
		[InlineData("[net\nhost = a")]
		[InlineData("[net]\nhost")]
		[InlineData("host = \"")]
		[InlineData("host = \"a")]
		[InlineData("ho st = a")]
		public void ParseErrorsGiveFalseAndNoSections(string text)
		{
			// Cases in order: an unclosed header, a key with no "=", a lone quote, an unclosed
			// quote, and a key with a space.
			ConfigFile config = new ConfigFile();
			Assert.False(config.ReadString(text));
			Assert.Equal(0, config.Sections.Count);

			File.WriteAllText(FileName, text);
			// This section is set before the failed read, so the zero count shows that a failed
			// ReadFile also drops sections that existed before.
			config.Set("s", "a", "b");
			Assert.False(config.ReadFile(FileName));
			Assert.Equal(0, config.Sections.Count);
		}

		[Fact]
		public void FileCanBeWrittenAfterAFailedRead()
		{
			// A failed read must still leave the file writable, and the sections set afterwards
			// must save and reload normally.
			File.WriteAllText(FileName, "[net\nhost = a\n");
			ConfigFile config = new ConfigFile();
			Assert.False(config.ReadFile(FileName));
			config.Set("net", "host", "b");
			Assert.True(config.WriteFile(FileName));
			Assert.True(config.ReadFile(FileName));
			Assert.Equal("b", config.Get("net", "host"));
		}
	}
}
