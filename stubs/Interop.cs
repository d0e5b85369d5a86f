// Stand-in for the host's interop interfaces: only the members that TrawlForm and the
// stand-ins in this folder call.
using System;

namespace Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement
{
	public interface IDataSourceObserver
	{
		void NotifyActiveSourceChanged(string bstrServerApplication);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.MmiManagement
{
	public interface IFormControl
	{
		// Called by the host before Activate, to hand the form its services.
		void Initialize(Lornevia.CommonAndInterfaces.Interop.ComponentManagement.IComponentIntegrator pIntegrator);
		uint Activate(int lModeless);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.PersistState
{
	public interface IPersistState
	{
		void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum);
		void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.HelpManagement
{
	public interface IHelpMgr
	{
		void ShowHelp(object pOwner, string bstrTopic);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.ComponentManagement
{
	public interface IComponentIntegrator
	{
		Lornevia.CommonAndInterfaces.Interop.HelpManagement.IHelpMgr GetHelpManager();
		Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterServer GetParameterServer();
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
	/// <summary>
	/// Values pass as strings, numbers in the invariant culture; null where the server holds none.
	/// </summary>
	public interface IParameterServer
	{
		string GetValue(string bstrDataSource, string bstrPath);
		void SetValue(string bstrDataSource, string bstrPath, string bstrValue);
		// The observer gets each later write of the parameter, with the value written.
		void Subscribe(string bstrDataSource, string bstrPath, Action<string> observer);
		void Unsubscribe(string bstrDataSource, string bstrPath, Action<string> observer);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage
{
	public interface IStructuredParameterStorage2
	{
		// Null where no value of that name is stored.
		string GetValue(string bstrName);
		void SetValue(string bstrName, string bstrValue);
	}
}
