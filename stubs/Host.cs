// Stand-ins for the host application's services: the parameter server, the component
// integrator, the help manager and the state storage.
using System;
using System.Collections.Generic;
using System.IO;

namespace HostStandIns
{
	/// <summary>
	/// Values by data source and path, loaded from lines "source/path=value". Each write is stored,
	/// printed as such a line and told to the parameter's subscribers.
	/// </summary>
	public class ParameterServer : Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterServer
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		Dictionary<string, Action<string>> subscribers = new Dictionary<string, Action<string>>();

		public ParameterServer(string fileName)
		{
			ReadValues(fileName, values);
		}

		// Reads lines "name=value" into values.
		internal static void ReadValues(string fileName, Dictionary<string, string> values)
		{
			foreach (string line in File.ReadAllLines(fileName))
			{
				int equals = line.IndexOf('=');
				if (equals > 0)
					values[line.Substring(0, equals)] = line.Substring(equals + 1);
			}
		}

		public string GetValue(string bstrDataSource, string bstrPath)
		{
			string value;
			return values.TryGetValue(bstrDataSource + "/" + bstrPath, out value) ? value : null;
		}

		public void SetValue(string bstrDataSource, string bstrPath, string bstrValue)
		{
			string key = bstrDataSource + "/" + bstrPath;
			values[key] = bstrValue;
			Console.WriteLine(key + "=" + bstrValue);
			Action<string> observers;
			if (subscribers.TryGetValue(key, out observers) && null != observers)
				observers(bstrValue);
		}

		public void Subscribe(string bstrDataSource, string bstrPath, Action<string> observer)
		{
			string key = bstrDataSource + "/" + bstrPath;
			Action<string> observers;
			subscribers.TryGetValue(key, out observers);
			subscribers[key] = observers + observer;
		}

		public void Unsubscribe(string bstrDataSource, string bstrPath, Action<string> observer)
		{
			string key = bstrDataSource + "/" + bstrPath;
			Action<string> observers;
			if (subscribers.TryGetValue(key, out observers))
				subscribers[key] = observers - observer;
		}
	}

	public class ComponentIntegrator : Lornevia.CommonAndInterfaces.Interop.ComponentManagement.IComponentIntegrator
	{
		Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterServer parameterServer;
		Lornevia.CommonAndInterfaces.Interop.HelpManagement.IHelpMgr helpManager;

		public ComponentIntegrator(Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterServer parameterServer, Lornevia.CommonAndInterfaces.Interop.HelpManagement.IHelpMgr helpManager)
		{
			this.parameterServer = parameterServer;
			this.helpManager = helpManager;
		}

		public Lornevia.CommonAndInterfaces.Interop.HelpManagement.IHelpMgr GetHelpManager()
		{
			return helpManager;
		}

		public Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterServer GetParameterServer()
		{
			return parameterServer;
		}
	}

	public class HelpMgr : Lornevia.CommonAndInterfaces.Interop.HelpManagement.IHelpMgr
	{
		public void ShowHelp(object pOwner, string bstrTopic)
		{
			Console.WriteLine("Help: " + bstrTopic);
		}
	}

	/// <summary>
	/// Named values in a file of "name=value" lines, read when created and rewritten on each write.
	/// </summary>
	public class StateStorage : Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage.IStructuredParameterStorage2
	{
		string fileName;
		Dictionary<string, string> values = new Dictionary<string, string>();

		public StateStorage(string fileName)
		{
			this.fileName = fileName;
			if (File.Exists(fileName))
				ParameterServer.ReadValues(fileName, values);
		}

		public string GetValue(string bstrName)
		{
			string value;
			return values.TryGetValue(bstrName, out value) ? value : null;
		}

		public void SetValue(string bstrName, string bstrValue)
		{
			values[bstrName] = bstrValue;
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in values)
				lines.Add(pair.Key + "=" + pair.Value);
			File.WriteAllLines(fileName, lines.ToArray());
		}
	}
}
