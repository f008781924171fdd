using System;
using System.Xml;

namespace pmm_back_compat_common
{
	// The XML that pmmcli is given and answers; an absent or empty attribute is not given.
	// Task, on its standard input: <backup-task>, <restore-task>, <dump-specification> or
	// <storage-credentials>, with a <domain name=""/> for each domain and the attributes file (dump
	// file name), dir, host, login, password (FTP), ignore-conflicts="true" and session-id.
	// Answer: <response> with errcode and errmsg (an error, code not 0), task-id, status ("finished",
	// "stopped", else running), message (of a finished task), conflicts="true" and session-id, overview.
	public class PmmCliResponseParser
	{
		XmlElement m_response;

		public PmmCliResponseParser(String xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			m_response = doc.DocumentElement;
		}

		internal String Get(String name)
		{
			String value = m_response.GetAttribute(name);
			return value == "" ? null : value;
		}

		public String GetTaskId()
		{
			return Get("task-id");
		}

		public bool IsFinished()
		{
			return Get("status") == "finished";
		}

		public bool IsStopped()
		{
			return Get("status") == "stopped";
		}

		public String GetFinishedMessage()
		{
			return Get("message");
		}

		public bool HasRestoringConflicts()
		{
			return Get("conflicts") == "true";
		}

		public String GetSessionId()
		{
			return Get("session-id");
		}

		public String GetDumpOverview()
		{
			return Get("overview");
		}
	}
}
