// Stand-in for the host library's parameter proxies: typed values of one data source and path on
// an IParameterServer, changed here and written to the server on AcceptChanges.
using System;
using System.Collections;
using System.Globalization;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
	public abstract class ParameterProxy
	{
		public enum ChangeType { POLL, REMOTE }

		public class ValueChangeEventArgs : EventArgs
		{
			public ChangeType changeType;
			public object parameterValue;
		}

		public delegate void ValueChangeEventHandler(object sender, ValueChangeEventArgs args);
		public event ValueChangeEventHandler ValueChangeEvent;

		public string DataSource;
		public object Server;
		internal ParameterProxySet set;

		string path;
		// The value here, and the one last read from or written to the server; null where none is known.
		protected object current;
		object serverValue;
		bool changed;
		internal bool valid;
		Action<string> observer;

		public string Path
		{
			get { return path; }
			set
			{
				path = value;
				current = serverValue = null;
				valid = false;
				Mark(false);
			}
		}

		public ParameterProxy Initialize(string path)
		{
			Path = path;
			return this;
		}

		public void PollValue(string path)
		{
			Path = path;
			PollValue();
		}

		public void PollValue()
		{
			Read(ParameterServer().GetValue(DataSource, path), ChangeType.POLL);
		}

		public void SetChanged()
		{
			Mark(true);
		}

		public bool HasChanged()
		{
			return changed;
		}

		public void AcceptChanges()
		{
			if (!changed)
				return;
			serverValue = current;
			Mark(false);
			ParameterServer().SetValue(DataSource, path, Convert.ToString(current, CultureInfo.InvariantCulture));
		}

		public void RejectChanges()
		{
			current = serverValue;
			Mark(false);
		}

		protected void Set(object value)
		{
			bool differs = !object.Equals(value, current);
			current = value;
			Mark(changed || differs);
		}

		protected abstract object Parse(string value);

		internal void Subscribe()
		{
			observer = delegate(string value) { Read(value, ChangeType.REMOTE); };
			ParameterServer().Subscribe(DataSource, path, observer);
		}

		internal void Unsubscribe()
		{
			if (null != observer)
				ParameterServer().Unsubscribe(DataSource, path, observer);
			observer = null;
		}

		void Read(string value, ChangeType changeType)
		{
			current = serverValue = null == value ? null : Parse(value);
			valid = null != value;
			Mark(false);
			if (null != ValueChangeEvent)
			{
				ValueChangeEventArgs args = new ValueChangeEventArgs();
				args.changeType = changeType;
				args.parameterValue = current;
				ValueChangeEvent(this, args);
			}
		}

		void Mark(bool mark)
		{
			changed = mark;
			if (null != set)
				set.OnStateChanged();
		}

		Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterServer ParameterServer()
		{
			return (Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterServer) Server;
		}
	}

	/// <summary>
	/// A proxy whose value is a T, default(T) where none is known.
	/// </summary>
	public class TypedParameterProxy<T> : ParameterProxy
	{
		public void SetValue(T value)
		{
			Set(value);
		}

		public T GetValue()
		{
			return null == current ? default(T) : (T) current;
		}

		protected override object Parse(string value)
		{
			return Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}
	}

	public class StringParameterProxy : TypedParameterProxy<string>
	{
	}

	/// <summary>
	/// Behaves as StringParameterProxy here: every call is answered on the caller's thread.
	/// </summary>
	public class GUIStringParameter : StringParameterProxy
	{
	}

	public class IntParameterProxy : TypedParameterProxy<int>
	{
	}

	public class DoubleParameterProxy : TypedParameterProxy<double>
	{
	}

	public class ParameterProxySet
	{
		public class ParameterChangeEventArgs : EventArgs
		{
		}

		public delegate void ParameterChangeEventHandler(object sender, ParameterChangeEventArgs args);
		public delegate void StateChangeEventHandler(object sender, EventArgs e);
		public event ParameterChangeEventHandler ParameterChanged;
		public event StateChangeEventHandler StateChanged;

		object server;
		string dataSource;
		ArrayList parameters = new ArrayList();

		public ParameterProxySet(object srv)
		{
			server = srv;
		}

		/// <summary>
		/// The proxies in the order added.
		/// </summary>
		public IList Parameters
		{
			get { return parameters; }
		}

		public void Add(ParameterProxy p)
		{
			p.Server = server;
			p.set = this;
			parameters.Add(p);
		}

		public void Subscribe(string source)
		{
			dataSource = source;
			foreach (ParameterProxy p in parameters)
			{
				p.DataSource = source;
				p.PollValue();
				p.Subscribe();
			}
		}

		public void PollValues(string source)
		{
			dataSource = source;
			foreach (ParameterProxy p in parameters)
			{
				p.DataSource = source;
				p.PollValue();
			}
			if (null != ParameterChanged)
				ParameterChanged(this, new ParameterChangeEventArgs());
		}

		public bool HasChanges()
		{
			foreach (ParameterProxy p in parameters)
			{
				if (p.HasChanged())
					return true;
			}
			return false;
		}

		public void AcceptChanges()
		{
			foreach (ParameterProxy p in parameters)
				p.AcceptChanges();
		}

		public bool IsValid()
		{
			foreach (ParameterProxy p in parameters)
			{
				if (!p.valid)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Sets the proxy with that path; where the set has none, adds a string proxy for it.
		/// </summary>
		public void SetStr(string path, string value)
		{
			foreach (ParameterProxy p in parameters)
			{
				if (p.Path == path)
				{
					((StringParameterProxy) p).SetValue(value);
					return;
				}
			}
			StringParameterProxy added = new StringParameterProxy();
			Add(added.Initialize(path));
			added.DataSource = dataSource;
			added.SetValue(value);
		}

		public void Terminate()
		{
			foreach (ParameterProxy p in parameters)
				p.Unsubscribe();
		}

		internal void OnStateChanged()
		{
			if (null != StateChanged)
				StateChanged(this, EventArgs.Empty);
		}
	}
}
