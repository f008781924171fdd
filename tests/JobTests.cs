/*
 * Runs the built domain_bu end to end as a child process, with PMMCLI pointing at the built pmmcli
 * stub, and checks exit codes and output. Each test gets its own temp folder as the working
 * folder, and pmmcli inherits it. Dumps, tasks and restored domains written by one run are
 * therefore seen by that test's later runs only.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each test runs the built domain_bu in a fresh folder, with PMMCLI set to the built pmmcli stand-in.
public class JobTests
{
	/// <summary>
	/// AppContext.BaseDirectory is tests/bin/Debug/net10.0/, so going up four levels reaches the
	/// repository root.
	/// </summary>
	static String Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
	/// <summary>
	/// The field initializer runs for each test instance, so every test starts in a new, empty
	/// folder.
	/// </summary>
	String m_dir = Directory.CreateTempSubdirectory().FullName;

	(int exitCode, String output, String error) Run(params String[] args)
	{
		ProcessStartInfo info = new ProcessStartInfo(Root + "/src/bin/Debug/net10.0/domain_bu", args);
		info.WorkingDirectory = m_dir;
		info.Environment["PMMCLI"] = Root + "/stubs/pmmcli/bin/Debug/net10.0/pmmcli";
		info.RedirectStandardOutput = info.RedirectStandardError = true;
		Process process = Process.Start(info);
		String output = process.StandardOutput.ReadToEnd();
		String error = process.StandardError.ReadToEnd();
		process.WaitForExit();
		return (process.ExitCode, output, error);
	}

	[Fact]
	public void NoArgumentsAndHelpExitWithZero()
	{
		Assert.Equal(0, Run().exitCode);
		Assert.Equal(0, Run("--help").exitCode);
	}

	[Fact]
	public void VersionPrintsTheBuild()
	{
		// The newlines on both sides require the version to stand on a line of its own.
		Assert.Matches(@"\n9\.0-win\.build\(\d+\.\d+\.\d+\.\d+\)\n", Run("--version").output);
	}

	[Fact]
	public void OldCommandsDoNothing()
	{
		foreach (String command in new[] { "--bu-test", "--check-dump", "--get-domain-name", "--remove-dump", "--gen-server-keys", "--remove-domain", "--get-dump-desc" })
			Assert.Equal(0, Run(command).exitCode);
	}

	[Fact]
	public void GetDumpCtimePrintsSecondsSince1970()
	{
		String file = m_dir + "/dump.xml";
		File.WriteAllText(file, "");
		// The cast drops the fractional seconds. The output must end with that whole number
		// followed by a newline.
		Int64 seconds = (Int64)(File.GetCreationTimeUtc(file) - DateTime.UnixEpoch).TotalSeconds;
		Assert.EndsWith("\n" + seconds + "\n", Run("--get-dump-ctime", "--dump-file", file).output);
		// A relative name resolves against m_dir, where no such file exists.
		var missing = Run("--get-dump-ctime", "--dump-file", "missing.xml");
		Assert.Equal(1, missing.exitCode);
		Assert.Contains("File 'missing.xml' not found", missing.error);
	}

	[Fact]
	public void UnknownCommandFails()
	{
		var run = Run("--frobnicate");
		Assert.Equal(1, run.exitCode);
		Assert.Contains("Unexpected command --frobnicate", run.error);
	}

	[Fact]
	public void BackupThenDumpInfoListsTheDomain()
	{
		Run("--backup", "--domain-name", "a.test");
		Run("--innerbackup", "--domain-name", "b.test");
		Assert.Contains("holds a.test", Run("--get-dump-info", "--dump-file", "a.test.xml").output);
		Assert.Contains("holds b.test", Run("--get-dump-info", "--dump-file", "b.test.xml").output);
		// The stub fails to load missing.xml and answers with errcode 2, which domain_bu is
		// expected to return as its exit code.
		Assert.Equal(2, Run("--get-dump-info", "--dump-file", "missing.xml").exitCode);
	}

	[Fact]
	public void FtpBackupThenDownloadWithLogin()
	{
		String[] ftp = { "--ftp-server", "ftp.test", "--ftp-path", "/dumps/a.xml", "--ftp-login", "bob", "--ftp-password", "pw" };
		// The stub writes the dump under ftp/ftp.test/ in m_dir and reports the login, the host
		// and the path as its location.
		Assert.Contains("written to bob@ftp.test/dumps/a.xml", Run(["--ftp-backup", "--domain-name", "a.test", .. ftp]).output);
		// The name holds a space, double quotes and a trailing backslash. The stub copies the FTP
		// dump to exactly its args[1], so the file exists only if the name passes through pmmcli's
		// command line unchanged.
		String local = m_dir + "/my \"dump\\\" 1\\";
		Run(["--ftp-download", "--dump-file", local, .. ftp]);
		Assert.True(File.Exists(local));
	}

	[Fact]
	public void RestoreRetriesConflictsInTheSameSession()
	{
		Run("--backup", "--domain-name", "a.test");
		Assert.Contains("a.test restored", Run("--restore", "--dump-file", "a.test.xml", "--domain-name", "a.test").output);
		// domains/a.test now exists, so the stub first answers with conflicts and a session-id.
		// The text appears only if domain_bu retries with ignore-conflicts and that id.
		Assert.Contains("a.test restored", Run("--restore", "--dump-file", "a.test.xml", "--domain-name", "a.test").output);
		// The dump holds only a.test, so the stub reports the restore task as stopped, and
		// domain_bu is expected to exit with 5.
		Assert.Equal(5, Run("--restore", "--dump-file", "a.test.xml", "--domain-name", "b.test").exitCode);
	}
}
