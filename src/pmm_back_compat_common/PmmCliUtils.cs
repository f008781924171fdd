using System;
using System.Diagnostics;

namespace pmm_back_compat_common
{
	public static class PmmCliUtils
	{
		/// <summary>
		/// Runs pmmcli, the program at the path that the environment variable PMMCLI holds, and
		/// returns its answer; an answer that reports an error is thrown as a PmmCliException.
		/// </summary>
		public static PmmCliResponseParser RunPmmCli(String args, String input)
		{
			ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("PMMCLI"), args);
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			using (Process pmmcli = Process.Start(info))
			{
				if (input != null)
					pmmcli.StandardInput.Write(input);
				pmmcli.StandardInput.Close();
				PmmCliResponseParser result = new PmmCliResponseParser(pmmcli.StandardOutput.ReadToEnd());
				pmmcli.WaitForExit();
				String errCode = result.Get("errcode");
				if (errCode != null && errCode != "0")
					throw new PmmCliException(int.Parse(errCode), result.Get("errmsg"));
				return result;
			}
		}
	}
}
