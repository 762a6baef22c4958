/*
 * These tests run the built program as a child process under Mono. Each test gets a fresh
 * temporary root holding a fake user profile and a working folder, and the root is deleted on
 * dispose. Run passes dropped file paths as arguments and typed answers on standard input, then
 * returns everything printed. Tests check the backup folder, the two save files or the printed
 * message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace trcmbkup.Tests
{
	// Runs the built trcmbkup.exe under Mono as a user does, with a profile and a working folder of its own.
	public class ProgramTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own root, so tests share no files.
		/// </summary>
		readonly string root = Directory.CreateTempSubdirectory("trcmbkup").FullName;
		string Profile => Path.Combine(root, "home");
		string Work => Path.Combine(root, "work");
		string Backup => Path.Combine(Work, "backup");
		string SaveFolder => Path.Combine(Profile, "AppData/Roaming/Macromedia/Flash Player/#SharedObjects/X1Y2");
		string WebSave => Path.Combine(SaveFolder, "ixvevo.net/tracom_v1.sol");
		string LocalSave => Path.Combine(SaveFolder, "localhost/tracom_v1.sol");

		public ProgramTests()
		{
			Directory.CreateDirectory(SaveFolder);
			Directory.CreateDirectory(Work);
		}

		public void Dispose() => Directory.Delete(root, true);

		static void Write(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		void WriteBothSaves()
		{
			Write(WebSave, "tracom_v1 web");
			Write(LocalSave, "tracom_v1 local");
		}

		string Run(string input, params string[] files)
		{
			// The folder above the test output folder names the build configuration, so the
			// program built in the same configuration is the one run.
			string config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
			var start = new ProcessStartInfo("mono")
			{
				WorkingDirectory = Work,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				StandardOutputEncoding = Encoding.UTF8,
			};
			start.ArgumentList.Add(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin", config, "net48/trcmbkup.exe")));
			foreach (string file in files)
				start.ArgumentList.Add(file);
			// The save folder is built under this profile, so the program does not touch the real
			// user's files.
			start.Environment["USERPROFILE"] = Profile;
			// This makes Mono ignore differences in path case and separators.
			start.Environment["MONO_IOMAP"] = "all";
			// A UTF-8 locale together with UTF-8 decoding keeps the Japanese messages comparable.
			start.Environment["LANG"] = "C.UTF-8";
			using var process = Process.Start(start);
			// Standard input is closed before reading, so a prompt waiting for input sees end of
			// stream instead of hanging.
			process.StandardInput.Write(input);
			process.StandardInput.Close();
			// Output is read to the end before WaitForExit, so a full pipe cannot stall the child.
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}

		[Fact]
		public void BackupCopiesTheOnlySave()
		{
			Write(WebSave, "tracom_v1 web");
			Run("");
			string copy = Assert.Single(Directory.GetFiles(Backup));
			// A backup name is a 14-digit timestamp, then the site folder name with its domain
			// suffix dropped, then the save's file name.
			Assert.Matches(@"^\d{14}ixvevo\.tracom_v1\.sol$", Path.GetFileName(copy));
			Assert.Equal("tracom_v1 web", File.ReadAllText(copy));
		}

		[Fact]
		public void RestoreOverwritesTheSaveThatTheFileNameNames()
		{
			WriteBothSaves();
			// The part after the timestamp names the site folder whose save is replaced.
			string dropped = Path.Combine(Work, "20260101000000localhost.tracom_v1.sol");
			Write(dropped, "tracom_v1 older local");
			Run("", dropped);
			Assert.Equal("tracom_v1 older local", File.ReadAllText(LocalSave));
			Assert.Equal("tracom_v1 web", File.ReadAllText(WebSave));
		}

		[Fact]
		public void RestoreWithNoCurrentSaveOfThatSiteSaysSo()
		{
			Write(LocalSave, "tracom_v1 local");
			string dropped = Path.Combine(Work, "20260101000000ixvevo.tracom_v1.sol");
			Write(dropped, "tracom_v1 older web");
			Assert.Contains("セーブデータが見つかりません。", Run("", dropped));
			Assert.Equal("tracom_v1 local", File.ReadAllText(LocalSave));
		}

		[Fact]
		public void BackupOfBothSavesTakesTheTypedChoice()
		{
			WriteBothSaves();
			// Answer 1 picks the localhost save, as the assertions below show.
			Run("1\n");
			string copy = Assert.Single(Directory.GetFiles(Backup));
			Assert.EndsWith("localhost.tracom_v1.sol", copy);
			Assert.Equal("tracom_v1 local", File.ReadAllText(copy));
		}

		[Fact]
		public void BackupWithNoSaveSaysSo()
		{
			// A .sol file of another game, whose contents lack tracom_v1, is no save.
			Write(Path.Combine(SaveFolder, "ixvevo.net/other.sol"), "another game");
			Assert.Contains("セーブデータが見つかりません。", Run(""));
			Assert.False(Directory.Exists(Backup));
		}

		[Theory]
		[InlineData("セーブデータではない形式のファイルが検出されました。", new[] { "ixvevo.tracom_v1.txt" })]
		[InlineData("2個以上のファイルがドロップされました。", new[] { "ixvevo.tracom_v1.sol", "localhost.tracom_v1.sol" })]
		[InlineData("ファイル名が不正です。", new[] { "other.tracom_v1.sol" })]
		public void RestoreRejectsWhatItCannotRestore(string message, string[] names)
		{
			WriteBothSaves();
			string[] dropped = Array.ConvertAll(names, name => Path.Combine(Work, name));
			foreach (string file in dropped)
				Write(file, "tracom_v1 dropped");
			Assert.Contains(message, Run("", dropped));
			// Neither save may change when the restore is refused.
			Assert.Equal("tracom_v1 web", File.ReadAllText(WebSave));
			Assert.Equal("tracom_v1 local", File.ReadAllText(LocalSave));
		}
	}
}
