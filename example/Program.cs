// Does the host application's part: creates the stand-in services, hands them to TrawlForm and
// activates it.
using System;

namespace Lornevia.EquipmentManagement.Trawl.Example
{
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			string parameterFile = args.Length > 0 ? args[0] : "stubs/parameters.txt";
			string source = args.Length > 1 ? args[1] : "Local";

			HostStandIns.ParameterServer server = new HostStandIns.ParameterServer(parameterFile);
			HostStandIns.StateStorage storage = new HostStandIns.StateStorage("TrawlForm.state");

			TrawlForm form = new TrawlForm();
			form.NotifyActiveSourceChanged(source);
			form.Initialize(new HostStandIns.ComponentIntegrator(server, new HostStandIns.HelpMgr()));
			form.LoadState(storage, false, null);
			form.Activate(0);
		}
	}
}
