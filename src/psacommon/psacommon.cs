using System;
using System.Text.RegularExpressions;

namespace psacommon
{
	public enum LogType
	{
		Error
	}

	public static class Log
	{
		public static void Write(LogType type, Exception e)
		{
			Console.Error.WriteLine(type + ": " + e.Message);
		}
	}

	/// <summary>
	/// The command line: arguments by position, and an option's value as the argument after its name.
	/// </summary>
	public class CmdArgsParser
	{
		String[] m_args;

		public CmdArgsParser(String[] args)
		{
			m_args = args;
		}

		public String this[int index]
		{
			get { return m_args[index]; }
		}

		public String this[String name]
		{
			get
			{
				int i = Array.IndexOf(m_args, name);
				return i < 0 || i + 1 == m_args.Length ? null : m_args[i + 1];
			}
		}

		public bool Contains(String name)
		{
			return Array.IndexOf(m_args, name) >= 0;
		}
	}

	public static class ExecUtils
	{
		/// <summary>
		/// Quotes one argument so that the started program gets it back unchanged: each double quote
		/// is escaped, and backslashes that stand before a quote (or the closing quote) are doubled.
		/// </summary>
		public static String escapeCmdArgument(String arg)
		{
			arg = Regex.Replace(arg, "(\\\\*)\"", "$1$1\\\"");
			return "\"" + Regex.Replace(arg, "(\\\\+)$", "$1$1") + "\"";
		}
	}
}
