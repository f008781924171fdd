/*
 * Command-line front end that turns legacy options into calls to pmmcli. ParseOptions must run
 * first: it picks one action and fills only the options object for that action. Run then sends
 * that action to its Do method. Backup and restore go through ExecPmmCli, which starts a task and
 * polls its status. Main returns 0 after a run or an early stop (help, version, unsupported
 * commands), the error code of a PmmCliException, or 1 for any other exception.
 */
using System;
using System.IO;
using pmm_back_compat_common;

namespace domain_bu
{
	class Program
	{
		enum Action {
			None,
			Backup,
			Restore,
			Import,
			Info
		};
		/// <summary>
		/// Stays None until ParseOptions sets it, and Run throws for None. Only the options field
		/// matching this action is ever set; the other three stay null.
		/// </summary>
		Action			 				m_action;
		PmmCliBackupParams  			m_backupOptions;
		PmmCliRestoreParams 			m_restoreOptions;
		PmmCliOverviewParams 			m_overviewOptions;
		PmmCliImportParams 				m_importOptions;

		static int Main(string[] args)
		{
			Console.WriteLine("Utility domain_bu.exe is deprecated");
			try
			{	
				Program prog = new Program();
				// A false result means there is nothing to run, so the process exits with 0 and no
				// error.
				if (!prog.ParseOptions(args))
					return 0;
				prog.Run();
				return 0;
			}
			catch (PmmCliException e)
			{
				psacommon.Log.Write(psacommon.LogType.Error, e);
				return e.ErrCode;
			}
			catch (Exception e)
			{
				psacommon.Log.Write(psacommon.LogType.Error, e);
				return 1;
			}
		}

		public bool ParseOptions(string[] args)
		{
			psacommon.CmdArgsParser parser = new psacommon.CmdArgsParser(args);

			// Checking args.Length first means parser[0] is never read when there are no
			// arguments.
			if(args.Length == 0 || parser[0] == "-h" || parser[0] == "--help")
				return false;

			// Commands that end in return false are either not supported or finish entirely here.
			// Only the commands that reach the final return true go on to Run.
			switch(parser[0])
			{
				case "--bu-test":
					return false;
				case "--version":
					PrintVersion();
					return false;
				case "--check-dump":
					return false;
				case "--get-dump-desc":
					Console.WriteLine("--get-dump-desc is not supported any more");
					return false;
				case "--get-domain-name":
					return false;
				case "--remove-dump":
					return false;
				case "--gen-server-keys":
					return false;
				case "--remove-domain":
					return false;
				case "--get-dump-ctime":
					PrintCtime(parser["--dump-file"]);
					return false;
				case "--get-dump-info":
					m_action = Action.Info;
					m_overviewOptions = new PmmCliOverviewParams();
					m_overviewOptions.SetXmlInfoFile(parser["--dump-file"]);
					break;
				case "--innerbackup":
				case "--backup":
					m_action = Action.Backup;
					m_backupOptions = new PmmCliBackupParams();
					m_backupOptions.AddDomain(parser["--domain-name"]);
					break;
				case "--ftp-backup":
				{
					m_action = Action.Backup;
					m_backupOptions = new PmmCliBackupParams();
					m_backupOptions.AddDomain(parser["--domain-name"]);
					m_backupOptions.SetXmlInfoFile(parser["--dump-file"]); // looks like a bug, but behavour on this option was the same
					m_backupOptions.SetDumpFtpHost(parser["--ftp-server"]);
					String ftpPath = parser["--ftp-path"];
					// The FTP path is split into directory and file name, so a path such as
					// a/b.xml gives directory a and file name b.xml.
					m_backupOptions.SetDumpDir(Path.GetDirectoryName(ftpPath));
					m_backupOptions.SetXmlInfoFile(Path.GetFileName(ftpPath));
					if(parser.Contains("--ftp-login"))
						m_backupOptions.SetDumpFtpLogin(parser["--ftp-login"]);
					if(parser.Contains("--ftp-password"))
						m_backupOptions.SetDumpFtpPassword(parser["--ftp-password"]);
					break;
				}
				case "--ftp-download":
				{
					m_action = Action.Import;
					m_importOptions = new PmmCliImportParams();
					m_importOptions.SetDumpFtpHost(parser["--ftp-server"]);
					String ftpPath = parser["--ftp-path"];
					m_importOptions.SetDumpDir(Path.GetDirectoryName(ftpPath));
					m_importOptions.SetXmlInfoFile(Path.GetFileName(ftpPath));
					if(parser.Contains("--ftp-login"))
						m_importOptions.SetDumpFtpLogin(parser["--ftp-login"]);
					if(parser.Contains("--ftp-password"))
						m_importOptions.SetDumpFtpPassword(parser["--ftp-password"]);

					m_importOptions.SetFileDestination(parser["--dump-file"]);
					break;
				}
				case "--restore":
					m_action = Action.Restore;
					m_restoreOptions = new PmmCliRestoreParams();
					m_restoreOptions.SetXmlInfoFile(parser["--dump-file"]);
					m_restoreOptions.AddDomain(parser["--domain-name"]);
					break;
				default:
					throw new ApplicationException("Unexpected command " + parser[0]);
			}
			return true;
		}

		void PrintCtime(string path)
		{
			FileInfo info = new FileInfo(path);
			if(!info.Exists)
				throw new PmmCliException(1, "File '" + path + "' not found");
			DateTime ct = info.CreationTime;
			ct = ct.ToUniversalTime();
			// The tick difference from the Unix epoch, divided by ticks per second, gives whole
			// seconds. Integer division drops the fraction, so a creation time of 1970-01-01
			// 00:01:30.7 UTC prints 90.
			Int64 unixtime = (ct.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
			Console.WriteLine(unixtime.ToString());
		}

		void PrintVersion()
		{
			System.Reflection.Assembly asm = typeof(Program).Assembly;
			String version = String.Format("{1}-win.build({0})", asm.GetName().Version.ToString(), "9.0");
			Console.WriteLine(version);
		}

		public void Run()
		{
			switch(m_action) {
			case Action.Backup:
				DoBackup();
				break;
			case Action.Restore:
				DoRestore();
				break;
			case Action.Import:
				DoImport();
				break;
			case Action.Info:
				DoInfo();
				break;
			default:
				throw new PmmCliException(1, "Unknown command");
			}
		}

		private void DoInfo()
		{
			String args = psacommon.ExecUtils.escapeCmdArgument("--get-dump-overview");
			String input = m_overviewOptions.GetDumpSpecification();
			var result = PmmCliUtils.RunPmmCli(args, input);
			var info = result.GetDumpOverview();
			if(info == null)
				throw new PmmCliException(1, "Empty dump overview result");
			Console.WriteLine(info);
		}

		void DoImport()
		{
			if(m_importOptions == null)
				throw new PmmCliException(1, "No options for restore");
			// The destination specification is passed as a command-line argument. The storage
			// credentials are passed as input instead.
			String args = psacommon.ExecUtils.escapeCmdArgument("--import-file-as-dump") + " " + psacommon.ExecUtils.escapeCmdArgument(m_importOptions.GetDestinationFileSpecification());
			String input = m_importOptions.GetDumpStorageCredentials();
			PmmCliUtils.RunPmmCli(args, input);
		}

		private void DoRestore()
		{
			if(m_restoreOptions == null)
				throw new PmmCliException(1, "No options for restore");

			String args = psacommon.ExecUtils.escapeCmdArgument("--restore");
			String input = m_restoreOptions.GetRestoreTaskDescription();

			PmmCliResponseParser result = ExecPmmCli(args, input);

			// A conflict response skips polling in ExecPmmCli, so nothing has run yet. The restore
			// is sent again once, with conflicts ignored and the response's session id. This
			// second call is polled normally.
			if (result.HasRestoringConflicts())
			{
				m_restoreOptions.IgnoreRestoringConflicts();
				String sid = result.GetSessionId();
				if(sid == null)
					throw new PmmCliException(1, "Empty session id in responce");
				m_restoreOptions.SetSessionId(sid);
				input = m_restoreOptions.GetRestoreTaskDescription();
				ExecPmmCli(args, input);
			}
		}

		private void DoBackup()
		{
			if(m_backupOptions == null)
				throw new PmmCliException(1, "No options for backup");

			String args = psacommon.ExecUtils.escapeCmdArgument("--make-dump");
			String input = m_backupOptions.GetBackupTaskDescription();

			ExecPmmCli(args, input);
		}

		private PmmCliResponseParser ExecPmmCli(string args, string input)
		{
			var result = PmmCliUtils.RunPmmCli(args, input);

			// Conflict responses are returned before the task-id check, so DoRestore can inspect
			// them. Task-id checking and polling apply only to responses without conflicts.
			if (result.HasRestoringConflicts())
			{
				return result;
			}

			var taskId = result.GetTaskId();
			if(taskId == null)
				throw new PmmCliException(3, "Empty task id returned");

			var statArgs = psacommon.ExecUtils.escapeCmdArgument("--get-task-status") + " " + psacommon.ExecUtils.escapeCmdArgument(taskId);

			// The loop ends only when the task is finished or stopped, or when a pmmcli call
			// throws. Status is checked about once per second.
			while (true)
			{
				// The status query sends no input; the task id travels in the arguments.
				result = PmmCliUtils.RunPmmCli(statArgs, null);
				Console.WriteLine("Checking status...");

				if(result.IsFinished())
				{
					Console.WriteLine(result.GetFinishedMessage());
					return result;
				}

				// A stopped task becomes error code 5. A missing task id gives code 3, and other
				// failures give code 1.
				if(result.IsStopped())
					throw new PmmCliException(5, "Stopped");

				System.Threading.Thread.Sleep(1000);
			}
		}
	}
}
