/*
 * Builds the XML task element that is written to pmmcli's standard input. Each subclass passes its
 * root element name to the protected constructor. The shared setters add domain children or set
 * attributes on that one element, in any order; setting an attribute again overwrites it. The Get
 * methods return the element's OuterXml, the text to send. The import parameters also keep a
 * destination file name that stays outside the XML.
 */
using System;
using System.Xml;

namespace pmm_back_compat_common
{
	/// <summary>
	/// The options of one command as the task element that goes to pmmcli on standard input; its
	/// format is at the top of PmmCliResponseParser.cs.
	/// </summary>
	public class PmmCliParams
	{
		protected XmlElement m_task;

		protected PmmCliParams(String name)
		{
			// Each instance gets its own document, and the element is never appended to it, so
			// OuterXml serializes just this element and its children.
			m_task = new XmlDocument().CreateElement(name);
		}

		/// <summary>
		/// Each call appends another child and duplicates are kept, so AddDomain("a.test") twice
		/// lists a.test twice.
		/// </summary>
		public void AddDomain(String name)
		{
			XmlElement domain = m_task.OwnerDocument.CreateElement("domain");
			domain.SetAttribute("name", name);
			m_task.AppendChild(domain);
		}

		public void SetXmlInfoFile(String file)
		{
			m_task.SetAttribute("file", file);
		}

		public void SetDumpDir(String dir)
		{
			m_task.SetAttribute("dir", dir);
		}

		public void SetDumpFtpHost(String host)
		{
			m_task.SetAttribute("host", host);
		}

		public void SetDumpFtpLogin(String login)
		{
			m_task.SetAttribute("login", login);
		}

		public void SetDumpFtpPassword(String password)
		{
			m_task.SetAttribute("password", password);
		}
	}

	public class PmmCliBackupParams : PmmCliParams
	{
		public PmmCliBackupParams() : base("backup-task")
		{
		}

		public String GetBackupTaskDescription()
		{
			// After AddDomain("a.test") and SetXmlInfoFile("a.xml") this gives <backup-task
			// file="a.xml"><domain name="a.test" /></backup-task>.
			return m_task.OuterXml;
		}
	}

	public class PmmCliRestoreParams : PmmCliParams
	{
		public PmmCliRestoreParams() : base("restore-task")
		{
		}

		public void IgnoreRestoringConflicts()
		{
			// The stub pmmcli compares this value with exactly "true". It overwrites an existing
			// domain only when the session-id also names one of its recorded tasks.
			m_task.SetAttribute("ignore-conflicts", "true");
		}

		public void SetSessionId(String id)
		{
			m_task.SetAttribute("session-id", id);
		}

		public String GetRestoreTaskDescription()
		{
			return m_task.OuterXml;
		}
	}

	public class PmmCliOverviewParams : PmmCliParams
	{
		public PmmCliOverviewParams() : base("dump-specification")
		{
		}

		public String GetDumpSpecification()
		{
			return m_task.OuterXml;
		}
	}

	public class PmmCliImportParams : PmmCliParams
	{
		/// <summary>
		/// This name is not written into m_task, so GetDumpStorageCredentials never contains it. It
		/// stays null until SetFileDestination is called.
		/// </summary>
		String m_destination;

		public PmmCliImportParams() : base("storage-credentials")
		{
		}

		public void SetFileDestination(String file)
		{
			m_destination = file;
		}

		public String GetDestinationFileSpecification()
		{
			return m_destination;
		}

		public String GetDumpStorageCredentials()
		{
			return m_task.OuterXml;
		}
	}
}
