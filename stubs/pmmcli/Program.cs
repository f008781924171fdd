// A stand-in for pmmcli, the host product's backup manager. It reads and answers the XML written down
// in src/pmm_back_compat_common/PmmCliResponseParser.cs. Its server is its working folder: dumps there,
// domains in domains/, tasks in tasks/, FTP hosts in ftp/HOST/. Every error has code 2.
using System;
using System.IO;
using System.Linq;
using System.Xml;

class Pmmcli
{
	static void Main(string[] args)
	{
		String answer;
		try
		{
			answer = Run(args);
		}
		catch (Exception e)
		{
			answer = Response("errcode", "2", "errmsg", e.Message);
		}
		Console.Write(answer);
	}

	static String Response(params String[] attributes)
	{
		XmlElement response = new XmlDocument().CreateElement("response");
		for (int i = 0; i < attributes.Length; i += 2)
			response.SetAttribute(attributes[i], attributes[i + 1]);
		return response.OuterXml;
	}

	// Records a task, done at once, and the answer to its status; returns its id.
	static String StartTask(params String[] status)
	{
		Directory.CreateDirectory("tasks");
		String id = (Directory.GetFiles("tasks").Length + 1).ToString();
		File.WriteAllText("tasks/" + id, Response(status));
		return id;
	}

	static String[] Domains(String dump)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(dump);
		return doc.GetElementsByTagName("domain").Cast<XmlElement>().Select(d => d.GetAttribute("name")).ToArray();
	}

	static String Run(string[] args)
	{
		if (args[0] == "--get-task-status")
			return File.ReadAllText("tasks/" + args[1]);
		XmlDocument input = new XmlDocument();
		input.Load(Console.In);
		XmlElement task = input.DocumentElement;
		String file = task.GetAttribute("file"), host = task.GetAttribute("host"), login = task.GetAttribute("login");
		String domain = task["domain"]?.GetAttribute("name") ?? "";
		String remote = host + task.GetAttribute("dir") + "/" + file;
		if (login != "" && task.GetAttribute("password") == "")
			throw new Exception("FTP login " + login + " has no password");
		switch (args[0])
		{
			case "--make-dump":
				if (domain == "")
					return Response("task-id", StartTask("status", "stopped"));
				String dump = domain + ".xml", where = dump;
				if (host != "")
				{
					dump = "ftp/" + remote;
					where = (login == "" ? "anonymous" : login) + "@" + remote;
					Directory.CreateDirectory(Path.GetDirectoryName(dump));
				}
				task.Attributes.RemoveAll();
				input.Save(dump);
				return Response("task-id", StartTask("status", "finished", "message", "Dump of " + domain + " written to " + where));
			case "--get-dump-overview":
				return Response("overview", "Dump " + file + " holds " + String.Join(", ", Domains(file)));
			case "--restore":
				if (!Domains(file).Contains(domain))
					return Response("task-id", StartTask("status", "stopped"));
				String restored = "domains/" + domain;
				bool overwrite = task.GetAttribute("ignore-conflicts") == "true" && File.Exists("tasks/" + task.GetAttribute("session-id"));
				if (File.Exists(restored) && !overwrite)
					return Response("conflicts", "true", "session-id", StartTask("status", "stopped"));
				Directory.CreateDirectory("domains");
				File.WriteAllText(restored, file);
				return Response("task-id", StartTask("status", "finished", "message", "Domain " + domain + " restored from " + file));
			case "--import-file-as-dump":
				File.Copy("ftp/" + remote, args[1]);
				return Response();
		}
		throw new Exception("Unknown command " + args[0]);
	}
}
