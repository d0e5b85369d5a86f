/*
 * A modal dialog, exposed to COM, chooses which trawl or purse sensor system feeds the equipment
 * manager, the hardware port that sensor reads from, and whether trawl opening and distance come
 * from the sensor or from manual values. The host calls Initialize, which fetches the help manager
 * and parameter server and builds and subscribes the parameter proxies, and then Activate, which
 * restores the window position, shows the dialog and afterwards terminates the proxy sets. Proxy
 * change events are marshalled to the UI thread and copied into the controls, while control edits
 * are written back to the proxies and committed by Apply or OK through AcceptChanges. The server's
 * port and sensor lists are mirrored into two extra proxy sets, which are used to detect a port
 * protocol conflict before a new trawl port is committed. Window position is kept through
 * IPersistState.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using Parameter = Lornevia.CommonAndInterfaces.Utility.Parameter;
using ParamStg = Lornevia.CommonAndInterfaces.Utility.ParamStg;

namespace Lornevia.EquipmentManagement.Trawl
{
	[ComVisible(true),
	 ProgId("Lornevia.Installation.TrawlForm"),
	 Guid("0D2274B5-3103-4e28-A934-81F3DB17A329")]
	public class TrawlForm : System.Windows.Forms.Form,
							 Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement.IDataSourceObserver,
							 Lornevia.CommonAndInterfaces.Interop.MmiManagement.IFormControl,
							 Lornevia.CommonAndInterfaces.Interop.PersistState.IPersistState
	{
		#region Controls
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Label labelTrawlSystem;
		private System.Windows.Forms.Button buttonTrawlSetup;
		private System.Windows.Forms.ComboBox comboBoxTrawlPort;
		private System.Windows.Forms.Label labelTrawlPort;
		private System.Windows.Forms.ComboBox comboBoxTrawlSystem;
		private System.Windows.Forms.GroupBox groupBoxManualParameters;
		private System.Windows.Forms.CheckBox checkBoxOpening;
		private System.Windows.Forms.CheckBox checkBoxDistanceToTrawl;
		private System.Windows.Forms.NumericUpDown numericUpDownOpening;
		private System.Windows.Forms.NumericUpDown numericUpDownDistanceToTrawl;
		private System.Windows.Forms.GroupBox groupBoxTrawl;
		#endregion
		
		#region  Private variables
	  
		Lornevia.CommonAndInterfaces.Interop.HelpManagement.IHelpMgr helpManager = null;
		Lornevia.CommonAndInterfaces.Interop.ComponentManagement.IComponentIntegrator integrator = null;
		Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterServer ParameterServer = null;
		Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage.IStructuredParameterStorage2 stateStorage = null;
		
		/// <summary>
		/// Data source name passed to Subscribe and to every PollValues and PollValue call.
		/// NotifyActiveSourceChanged replaces it, but proxies already given a DataSource in
		/// InitializeParameters keep the value they received then.
		/// </summary>
		string serverApplicationPrefix = "Local";
		const string TrawlITISensor = "ITI";
		const string TrawlIfremerSensor = "Ifremer";
		const string TrawlPI30Sensor = "PI30";
		const string SensorPortNoString = "PortNo";
		const string ProtocolString = "Protocol";
		const string AvailablePortsString = "AvailablePorts";
		/// <summary>
		/// Last trawl sensor type reported through trawlSystem; SelectedEquipmentChanged uses it to
		/// pick the sensor when the equipment becomes "Trawl1".
		/// </summary>
		TrawlSensorType trawlSensorType = TrawlSensorType.ITI;
		
		const string SensorPath = "SensorIOControl/Sensors/";
		const string PortProviderString = "SensorIOControl/HWPortManager/";
		
		/// <summary>
		/// Sensor name used to build sensor paths, e.g. TrawlPI30Sensor gives
		/// "SensorIOControl/Sensors/PI30/PortNo" for the port and ".../PI30/PreferedTalkerID" for
		/// the talker ID.
		/// </summary>
		string TrawlSensorString = TrawlITISensor;
		
		/// <summary>
		/// Subscribed set holding the seven proxies added in InitializeParameters; its HasChanges
		/// drives most updates of the Apply button.
		/// </summary>
		Parameter.User.ParameterProxySet paramSet = null;
		/// <summary>
		/// Rebuilt on each available-ports update, with one SerialPortProtocolParameter per port;
		/// read by isPortChangeOK.
		/// </summary>
		Parameter.User.ParameterProxySet paramSetPortProtocols = null;
		/// <summary>
		/// Rebuilt on each available-sensors update, with one SensorPortParameter per sensor, whose
		/// value is the port that sensor uses.
		/// </summary>
		Parameter.User.ParameterProxySet paramSetSensorPorts = null;				
		
		string[] availablePortsList = null;

		// Parameter members
		Parameter.User.StringParameterProxy	trawlSystem		= new Parameter.User.StringParameterProxy();
		Parameter.User.StringParameterProxy	trawlProtocol	= new Parameter.User.StringParameterProxy();
		/// <summary>
		/// Created as a GUIStringParameter but handled through the base proxy type; it is not in
		/// paramSet, so its changes are tracked and committed on their own.
		/// </summary>
		Parameter.User.StringParameterProxy	trawlPort		= new Parameter.User.GUIStringParameter();
		Parameter.User.StringParameterProxy	talkerID			= new Parameter.User.StringParameterProxy();
		Parameter.User.StringParameterProxy	selectedEquipment	= new Parameter.User.StringParameterProxy();

		/// <summary>
		/// 0 means the manual value is used (checkbox checked), 1 means automatic; see
		/// checkBoxOpening_CheckedChanged.
		/// </summary>
		Parameter.User.IntParameterProxy	trawlOpeningAuto	= new Parameter.User.IntParameterProxy();
		Parameter.User.IntParameterProxy	distanceToTrawlAuto	= new Parameter.User.IntParameterProxy();
		Parameter.User.DoubleParameterProxy	trawlOpening		= new Parameter.User.DoubleParameterProxy();
		Parameter.User.DoubleParameterProxy	distanceToTrawl		= new Parameter.User.DoubleParameterProxy();

		Parameter.User.StringParameterProxy availablePorts		= new Parameter.User.StringParameterProxy();
		Parameter.User.IntParameterProxy	operationMode		= new Parameter.User.IntParameterProxy();
		Parameter.User.StringParameterProxy availableSensors	= new Parameter.User.StringParameterProxy();

		/// <summary>
		/// Holds the five proxies kept outside paramSet; they get their server and data source from
		/// AddServer/AddDataSource and their paths later from PollValue or Path, and are committed
		/// one by one in ApplyPolledParameters.
		/// </summary>
		ArrayList polledParameters = new ArrayList(3);			
		#endregion
		#region Constructor and destructor
		public TrawlForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( TrawlForm ) );
			this.buttonHelp = new System.Windows.Forms.Button();
			this.buttonApply = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.OK = new System.Windows.Forms.Button();
			this.groupBoxTrawl = new System.Windows.Forms.GroupBox();
			this.labelTrawlSystem = new System.Windows.Forms.Label();
			this.buttonTrawlSetup = new System.Windows.Forms.Button();
			this.comboBoxTrawlPort = new System.Windows.Forms.ComboBox();
			this.labelTrawlPort = new System.Windows.Forms.Label();
			this.comboBoxTrawlSystem = new System.Windows.Forms.ComboBox();
			this.groupBoxManualParameters = new System.Windows.Forms.GroupBox();
			this.numericUpDownDistanceToTrawl = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownOpening = new System.Windows.Forms.NumericUpDown();
			this.checkBoxDistanceToTrawl = new System.Windows.Forms.CheckBox();
			this.checkBoxOpening = new System.Windows.Forms.CheckBox();
			this.groupBoxTrawl.SuspendLayout();
			this.groupBoxManualParameters.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownDistanceToTrawl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownOpening)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonHelp
			// 
			this.buttonHelp.AccessibleDescription = null;
			this.buttonHelp.AccessibleName = null;
			resources.ApplyResources( this.buttonHelp, "buttonHelp" );
			this.buttonHelp.BackgroundImage = null;
			this.buttonHelp.Font = null;
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Click += new System.EventHandler( this.buttonHelp_Click );
			// 
			// buttonApply
			// 
			this.buttonApply.AccessibleDescription = null;
			this.buttonApply.AccessibleName = null;
			resources.ApplyResources( this.buttonApply, "buttonApply" );
			this.buttonApply.BackgroundImage = null;
			this.buttonApply.Font = null;
			this.buttonApply.Name = "buttonApply";
			this.buttonApply.Click += new System.EventHandler( this.buttonApply_Click );
			// 
			// Cancel
			// 
			this.Cancel.AccessibleDescription = null;
			this.Cancel.AccessibleName = null;
			resources.ApplyResources( this.Cancel, "Cancel" );
			this.Cancel.BackgroundImage = null;
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Font = null;
			this.Cancel.Name = "Cancel";
			// 
			// OK
			// 
			this.OK.AccessibleDescription = null;
			this.OK.AccessibleName = null;
			resources.ApplyResources( this.OK, "OK" );
			this.OK.BackgroundImage = null;
			this.OK.Font = null;
			this.OK.Name = "OK";
			this.OK.Click += new System.EventHandler( this.OK_Click );
			// 
			// groupBoxTrawl
			// 
			this.groupBoxTrawl.AccessibleDescription = null;
			this.groupBoxTrawl.AccessibleName = null;
			resources.ApplyResources( this.groupBoxTrawl, "groupBoxTrawl" );
			this.groupBoxTrawl.BackgroundImage = null;
			this.groupBoxTrawl.Controls.Add( this.labelTrawlSystem );
			this.groupBoxTrawl.Controls.Add( this.buttonTrawlSetup );
			this.groupBoxTrawl.Controls.Add( this.comboBoxTrawlPort );
			this.groupBoxTrawl.Controls.Add( this.labelTrawlPort );
			this.groupBoxTrawl.Controls.Add( this.comboBoxTrawlSystem );
			this.groupBoxTrawl.Font = null;
			this.groupBoxTrawl.Name = "groupBoxTrawl";
			this.groupBoxTrawl.TabStop = false;
			// 
			// labelTrawlSystem
			// 
			this.labelTrawlSystem.AccessibleDescription = null;
			this.labelTrawlSystem.AccessibleName = null;
			resources.ApplyResources( this.labelTrawlSystem, "labelTrawlSystem" );
			this.labelTrawlSystem.Font = null;
			this.labelTrawlSystem.Name = "labelTrawlSystem";
			// 
			// buttonTrawlSetup
			// 
			this.buttonTrawlSetup.AccessibleDescription = null;
			this.buttonTrawlSetup.AccessibleName = null;
			resources.ApplyResources( this.buttonTrawlSetup, "buttonTrawlSetup" );
			this.buttonTrawlSetup.BackgroundImage = null;
			this.buttonTrawlSetup.Font = null;
			this.buttonTrawlSetup.Name = "buttonTrawlSetup";
			this.buttonTrawlSetup.Click += new System.EventHandler( this.buttonTrawlSetup_Click );
			// 
			// comboBoxTrawlPort
			// 
			this.comboBoxTrawlPort.AccessibleDescription = null;
			this.comboBoxTrawlPort.AccessibleName = null;
			resources.ApplyResources( this.comboBoxTrawlPort, "comboBoxTrawlPort" );
			this.comboBoxTrawlPort.BackgroundImage = null;
			this.comboBoxTrawlPort.Font = null;
			this.comboBoxTrawlPort.Items.AddRange( new object[] {
															resources.GetString( "comboBoxTrawlPort.Items" )} );
			this.comboBoxTrawlPort.Name = "comboBoxTrawlPort";
			this.comboBoxTrawlPort.SelectedIndexChanged += new System.EventHandler( this.comboBoxTrawlPort_SelectedIndexChanged );
			// 
			// labelTrawlPort
			// 
			this.labelTrawlPort.AccessibleDescription = null;
			this.labelTrawlPort.AccessibleName = null;
			resources.ApplyResources( this.labelTrawlPort, "labelTrawlPort" );
			this.labelTrawlPort.Font = null;
			this.labelTrawlPort.Name = "labelTrawlPort";
			// 
			// comboBoxTrawlSystem
			// 
			this.comboBoxTrawlSystem.AccessibleDescription = null;
			this.comboBoxTrawlSystem.AccessibleName = null;
			resources.ApplyResources( this.comboBoxTrawlSystem, "comboBoxTrawlSystem" );
			this.comboBoxTrawlSystem.BackgroundImage = null;
			this.comboBoxTrawlSystem.Font = null;
			this.comboBoxTrawlSystem.Items.AddRange( new object[] {
															  resources.GetString( "comboBoxTrawlSystem.Items" ),
															  resources.GetString( "comboBoxTrawlSystem.Items1" ),
															  resources.GetString( "comboBoxTrawlSystem.Items2" )} );
			this.comboBoxTrawlSystem.Name = "comboBoxTrawlSystem";
			this.comboBoxTrawlSystem.SelectedIndexChanged += new System.EventHandler( this.comboBoxTrawlSystem_SelectedIndexChanged );
			// 
			// groupBoxManualParameters
			// 
			this.groupBoxManualParameters.AccessibleDescription = null;
			this.groupBoxManualParameters.AccessibleName = null;
			resources.ApplyResources( this.groupBoxManualParameters, "groupBoxManualParameters" );
			this.groupBoxManualParameters.BackgroundImage = null;
			this.groupBoxManualParameters.Controls.Add( this.numericUpDownDistanceToTrawl );
			this.groupBoxManualParameters.Controls.Add( this.numericUpDownOpening );
			this.groupBoxManualParameters.Controls.Add( this.checkBoxDistanceToTrawl );
			this.groupBoxManualParameters.Controls.Add( this.checkBoxOpening );
			this.groupBoxManualParameters.Font = null;
			this.groupBoxManualParameters.Name = "groupBoxManualParameters";
			this.groupBoxManualParameters.TabStop = false;
			// 
			// numericUpDownDistanceToTrawl
			// 
			this.numericUpDownDistanceToTrawl.AccessibleDescription = null;
			this.numericUpDownDistanceToTrawl.AccessibleName = null;
			resources.ApplyResources( this.numericUpDownDistanceToTrawl, "numericUpDownDistanceToTrawl" );
			this.numericUpDownDistanceToTrawl.Font = null;
			this.numericUpDownDistanceToTrawl.Increment = new System.Decimal( new int[] {
																				   10,
																				   0,
																				   0,
																				   0} );
			this.numericUpDownDistanceToTrawl.Maximum = new System.Decimal( new int[] {
																				 10000,
																				 0,
																				 0,
																				 0} );
			this.numericUpDownDistanceToTrawl.Name = "numericUpDownDistanceToTrawl";
			this.numericUpDownDistanceToTrawl.ValueChanged += new System.EventHandler( this.numericUpDownDistanceToTrawl_ValueChanged );
			// 
			// numericUpDownOpening
			// 
			this.numericUpDownOpening.AccessibleDescription = null;
			this.numericUpDownOpening.AccessibleName = null;
			resources.ApplyResources( this.numericUpDownOpening, "numericUpDownOpening" );
			this.numericUpDownOpening.Font = null;
			this.numericUpDownOpening.Maximum = new System.Decimal( new int[] {
																		 500,
																		 0,
																		 0,
																		 0} );
			this.numericUpDownOpening.Name = "numericUpDownOpening";
			this.numericUpDownOpening.ValueChanged += new System.EventHandler( this.numericUpDownOpening_ValueChanged );
			// 
			// checkBoxDistanceToTrawl
			// 
			this.checkBoxDistanceToTrawl.AccessibleDescription = null;
			this.checkBoxDistanceToTrawl.AccessibleName = null;
			resources.ApplyResources( this.checkBoxDistanceToTrawl, "checkBoxDistanceToTrawl" );
			this.checkBoxDistanceToTrawl.BackgroundImage = null;
			this.checkBoxDistanceToTrawl.Font = null;
			this.checkBoxDistanceToTrawl.Name = "checkBoxDistanceToTrawl";
			this.checkBoxDistanceToTrawl.CheckedChanged += new System.EventHandler( this.checkBoxDistanceToTrawl_CheckedChanged );
			// 
			// checkBoxOpening
			// 
			this.checkBoxOpening.AccessibleDescription = null;
			this.checkBoxOpening.AccessibleName = null;
			resources.ApplyResources( this.checkBoxOpening, "checkBoxOpening" );
			this.checkBoxOpening.BackgroundImage = null;
			this.checkBoxOpening.Font = null;
			this.checkBoxOpening.Name = "checkBoxOpening";
			this.checkBoxOpening.CheckedChanged += new System.EventHandler( this.checkBoxOpening_CheckedChanged );
			// 
			// TrawlForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources( this, "$this" );
			this.BackgroundImage = null;
			this.Controls.Add( this.groupBoxManualParameters );
			this.Controls.Add( this.groupBoxTrawl );
			this.Controls.Add( this.buttonHelp );
			this.Controls.Add( this.buttonApply );
			this.Controls.Add( this.Cancel );
			this.Controls.Add( this.OK );
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TrawlForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Closing += new System.ComponentModel.CancelEventHandler( this.TrawlForm_Closing );
			this.groupBoxTrawl.ResumeLayout( false );
			this.groupBoxManualParameters.ResumeLayout( false );
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownDistanceToTrawl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownOpening)).EndInit();
			this.ResumeLayout( false );
		}
		#endregion
		#region External interfaces
		/// <summary>
		/// Only stores the new source name; nothing is re-subscribed here.
		/// </summary>
		public void NotifyActiveSourceChanged(string bstrServerApplication)
		{
			this.serverApplicationPrefix = bstrServerApplication;
		}

		//
		// Implementation IFormControl
		//
		public void Initialize(Lornevia.CommonAndInterfaces.Interop.ComponentManagement.IComponentIntegrator pIntegrator)
		{
			// Called by the host before Activate.
			integrator = pIntegrator;
			helpManager = integrator.GetHelpManager();
			ParameterServer = integrator.GetParameterServer();
			// Must run after ParameterServer is set, because the proxy sets are created on that
			// server.
			InitializeParameters(ParameterServer);
		}

		/// <summary>
		/// Blocks for the whole dialog session and always returns 0; any exception is swallowed.
		/// </summary>
		public uint Activate(int lModeless)
		{
			try
			{
				// stateStorage is set only by an earlier LoadState or SaveState from the host, so
				// without one the designer position is kept.
				if (null != stateStorage)
					this.LoadState(stateStorage, false, null);
                
				// TrawlForm_Closing has already run ReleaseServices when ShowDialog returns, so
				// the terminate step below uses only the proxy sets.
				this.ShowDialog();
                
				TerminateParameters();
				integrator = null;
				ParameterServer = null;
			}
				// Fail silently
			catch (System.Exception )
			{
			}
			return 0;
		}
		#endregion
		#region GUI
		/// <summary>
		/// Switches every child of the manual group, checkboxes and numeric fields alike,
		/// regardless of their checked state.
		/// </summary>
		void EnableManualValues(bool enable)
		{
			foreach (Control c in groupBoxManualParameters.Controls)
			{
				c.Enabled = enable;
			}
		}

		/// <summary>
		/// The port name prefix chooses the setup dialog: "Serial2" opens the serial form and
		/// "Lan1" opens the LAN form; any other name, including "None", only shows a message box.
		/// </summary>
		void PortSetupForm(string sPort)
		{
			if (sPort.StartsWith("Serial"))
			{
				Lornevia.SensorIoManagement.PortSetup.SerialPortSetupForm portForm  = new Lornevia.SensorIoManagement.PortSetup.SerialPortSetupForm(sPort, this.serverApplicationPrefix, integrator);
				portForm.ShowDialog();
				portForm.Dispose();
			}
			else if (sPort.StartsWith("Lan"))
			{
				Lornevia.SensorIoManagement.PortSetup.LanPortSetupForm portForm  = new Lornevia.SensorIoManagement.PortSetup.LanPortSetupForm(sPort, this.serverApplicationPrefix, integrator,true,false,null);
				portForm.ShowDialog();
				portForm.Dispose();
			}
			else
			{
				MessageBox.Show("Invalid Port",sPort);
			}
		}
		#endregion
		#region Initialize
		/// <summary>
		/// Registers the seven subscribed proxies in paramSet, hooks a handler to each of the
		/// eleven proxies, prepares the five polled ones and subscribes last, so any value the
		/// subscription delivers already finds its handler attached.
		/// </summary>
		void InitializeParameters(object srv)
		{
			string EquipmentManagerPath = "EquipmentMgr/Trawl1/";
			paramSet = new Parameter.User.ParameterProxySet(srv);

			// E.g. "SensorIOControl/HWPortManager/AvailablePorts".
			paramSet.Add(availablePorts.Initialize(													PortProviderString + AvailablePortsString));
			paramSet.Add(trawlSystem.Initialize(													"SensorDataSubscriptionManager/TrawlSystem"));
			paramSet.Add(selectedEquipment.Initialize(												"EquipmentMgr/SelectedEquipment"));
			paramSet.Add(trawlOpeningAuto.Initialize(												EquipmentManagerPath + "OpeningAuto"));
			paramSet.Add(distanceToTrawlAuto.Initialize(											EquipmentManagerPath + "DistanceAuto"));
			paramSet.Add(operationMode.Initialize(													"OperationControl/OperationMode"));
			paramSet.Add(availableSensors.Initialize(												"SensorIOControl/AvailableSensors"));

			selectedEquipment.ValueChangeEvent +=			new Parameter.User.ParameterProxy.ValueChangeEventHandler(SelectedEquipmentChanged);
			trawlSystem.ValueChangeEvent +=					new Parameter.User.ParameterProxy.ValueChangeEventHandler(trawlSystem_ValueChangeEvent);
			trawlPort.ValueChangeEvent +=					new Parameter.User.ParameterProxy.ValueChangeEventHandler(this.TrawlPortChanged);
			trawlProtocol.ValueChangeEvent +=				new Parameter.User.ParameterProxy.ValueChangeEventHandler(this.TrawlProtocolChanged);
			trawlOpeningAuto.ValueChangeEvent +=			new Parameter.User.ParameterProxy.ValueChangeEventHandler(TrawlOpeningAutoChanged);
			distanceToTrawlAuto.ValueChangeEvent +=			new Parameter.User.ParameterProxy.ValueChangeEventHandler(DistanceToTrawlAutoChanged);
			trawlOpening.ValueChangeEvent +=				new Parameter.User.ParameterProxy.ValueChangeEventHandler(TrawlOpeningChanged);
			distanceToTrawl.ValueChangeEvent +=				new Parameter.User.ParameterProxy.ValueChangeEventHandler(DistanceToTrawlChanged);
			operationMode.ValueChangeEvent +=				new Parameter.User.ParameterProxy.ValueChangeEventHandler(this.OperationModeChanged);
			availablePorts.ValueChangeEvent +=				new Parameter.User.ParameterProxy.ValueChangeEventHandler(this.AvailablePortsChanged);
			availableSensors.ValueChangeEvent +=			new Parameter.User.ParameterProxy.ValueChangeEventHandler(this.AvailableSensorsChanged);
			// Fires when the set's pending-change state moves, keeping the Apply button in step.
			paramSet.StateChanged +=						new Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxySet.StateChangeEventHandler(this.ParameterSetStateChanged);

			polledParameters.Add(this.trawlOpening);
			polledParameters.Add(this.distanceToTrawl);
			polledParameters.Add(this.trawlPort);
			polledParameters.Add(this.talkerID);
			polledParameters.Add(this.trawlProtocol);

			// Both calls are needed because these proxies are outside paramSet, so
			// paramSet.Subscribe does not reach them.
			AddDataSource(polledParameters, serverApplicationPrefix);
			AddServer(polledParameters, srv);

			paramSet.Subscribe(serverApplicationPrefix);
		}

		void AddDataSource(ArrayList parameters, string source)
		{
			foreach(Parameter.User.ParameterProxy p in parameters)
			{
				p.DataSource = source;
			}
		}

		void AddServer(ArrayList parameters, object server)
		{
			foreach(Parameter.User.ParameterProxy p in parameters)
			{
				p.Server = server;
			}
		}
		#endregion
		#region Terminate
		/// <summary>
		/// Unhooks the state handler first so Terminate raises no Apply button update; the two
		/// dynamic sets are null if no port or sensor list ever arrived.
		/// </summary>
		void TerminateParameters()
		{
			paramSet.StateChanged -= new Parameter.User.ParameterProxySet.StateChangeEventHandler(ParameterSetStateChanged);
			paramSet.Terminate();

			if (null != this.paramSetPortProtocols)
				paramSetPortProtocols.Terminate();

			if (null != this.paramSetSensorPorts)
				paramSetSensorPorts.Terminate();
		}
		#endregion
		#region Help methods
		/// <summary>
		/// Commits only the proxies that report a pending change and leaves the rest as they are.
		/// </summary>
		void ApplyPolledParameters(ArrayList parameters)
		{
			foreach(Parameter.User.ParameterProxy p in parameters)
			{
				if (p.HasChanged())
					p.AcceptChanges();
			}
		}

		/// <summary>
		/// Drops the host services when the dialog closes; helpManager is kept.
		/// </summary>
		void ReleaseServices()
		{
			integrator = null;
			ParameterServer = null;
			stateStorage = null;
		}

		/// <summary>
		/// When bit 0x20 of the operation mode is set, the system, port and setup controls are
		/// locked: mode 0x21 disables the group, mode 0x01 enables it.
		/// </summary>
		void UpdateControlState()
		{
			bool operational = (operationMode.GetValue() & 0x00000020) != 0;
			this.groupBoxTrawl.Enabled = !operational;
		}

		/// <summary>
		/// Decides whether the port can switch to the given protocol. It returns true when the port
		/// has no protocol entry, when its protocol is "None" or already equal, or when no sensor
		/// uses the port. Otherwise it asks the user and, on OK, sets each conflicting sensor's
		/// PortNo to "None". It relies on AvailablePortsChanged and AvailableSensorsChanged having
		/// built both dynamic sets.
		/// </summary>
		bool isPortChangeOK(string port, string protocol)
		{
			foreach(SerialPortProtocolParameter p in paramSetPortProtocols.Parameters)
			{
				if (p.serialPort == port)
				{
					if ("None" == p.GetValue())
						return true;

					if (p.GetValue() == protocol)
						return true;

					// Collects the names of sensors whose PortNo equals the port, e.g. two sensors
					// A and B give "A,B", which is split again below on OK.
					string sensors = null;
					foreach(SensorPortParameter sp in paramSetSensorPorts.Parameters)
					{
						if (sp.GetValue() == port)
						{
							if (sensors == null)
								sensors = sp.sensor;
							else
							{
								sensors+=",";
								sensors+=sp.sensor;
							}
						}
					}

					if (null == sensors)
						return true;

					string msg = port + " is already used by the following sensor(s):\r\n\r\n" + sensors + "\r\n\r\n";
					msg += "Continue will release the port from the conflicting sensors(s)";

					if (DialogResult.OK == MessageBox.Show(this,msg,"Port protocol conflict",MessageBoxButtons.OKCancel,MessageBoxIcon.Warning))
					{
						string[] ss = sensors.Split(new char[] {','});
						foreach(string s in ss)
						{
							string param = SensorPath + s + "/" + SensorPortNoString;
							// Written through paramSet, e.g. "SensorIOControl/Sensors/A/PortNo"
							// set to "None".
							paramSet.SetStr(param,"None");
						}
						return true;
					}
					else
						return false;
				}
			}
		
			return true;
		}
		#endregion
		#region IPersistState interface implementation
		//
		// Implementation IPersistState
		//
		public void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum)
		{
			try
			{
				// Kept so the dialog can save its position on close and reload it on the next
				// Activate.
				stateStorage = pUnkStateContext as Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage.IStructuredParameterStorage2;

				ParamStg state = new ParamStg(pUnkStateContext);
				// The current edge is the fallback when no value is stored.
				int top = state.GetLongValue("Top", this.Bounds.Top);
				int left = state.GetLongValue("Left", this.Bounds.Left);
				// Only the position is restored; size stays as laid out by the designer even
				// though SaveState writes it.
				int height = this.Bounds.Height;
				int width = this.Bounds.Width;
				this.SetBounds(left, top, width, height);
			}
			// Fail silently
			catch (System.Exception )
			{
			}
		}

		public void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum)
		{
			//
			// Save the dialog settings
			//
			try
			{
				// Also remembers the storage, so a later Activate can reload from it.
				stateStorage = pUnkStateContext as Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage.IStructuredParameterStorage2;
				ParamStg state = new ParamStg(pUnkStateContext);
				state.SetLongValue("Top", this.Bounds.Top);
				state.SetLongValue("Left", this.Bounds.Left);
				state.SetLongValue("Height", this.Bounds.Height);
				state.SetLongValue("Width", this.Bounds.Width);
			}
			// Fail silently
			catch (System.Exception )
			{
			}
		}
		#endregion
		#region Parameter server usage
		//
		// Handle changes in available ports
		// 
		public void AvailablePortsChanged(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			// Server events can arrive on another thread; the call is re-queued on the UI thread
			// with the same arguments and this invocation returns. Every handler below repeats
			// this step.
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(AvailablePortsChanged), new object[]{sender,args});
				return;
			}

			if(null == args.parameterValue)
				return;

			// E.g. "Serial1,Serial2,Lan1" gives three entries; an empty string still gives one
			// empty entry, so the Length check below passes.
			this.availablePortsList = args.parameterValue.ToString().Split( ',' );

			if (null != this.availablePortsList)
			{
				// The list is rebuilt; the designer's first entry, "None", stays, and the selected
				// port stays selected while it is still listed. The user picked nothing, so the
				// selection handler is detached meanwhile.
				this.comboBoxTrawlPort.SelectedIndexChanged -= new System.EventHandler( this.comboBoxTrawlPort_SelectedIndexChanged );
				string selectedPort = this.comboBoxTrawlPort.Text;
				// Counts down to index 1, so entry 0 survives while the rest are removed.
				for (int i = this.comboBoxTrawlPort.Items.Count - 1; i > 0; i--)
					this.comboBoxTrawlPort.Items.RemoveAt(i);

				foreach (string s in this.availablePortsList)
				{
					// Port names containing "eplay" are not offered in the combo, though they
					// still get a protocol proxy below.
					if (!s.Contains("eplay"))
						this.comboBoxTrawlPort.Items.Add(s);
				}
				// FindStringExact returns -1 when the old port is gone, which leaves nothing
				// selected.
				this.comboBoxTrawlPort.SelectedIndex = this.comboBoxTrawlPort.FindStringExact(selectedPort);
				this.comboBoxTrawlPort.SelectedIndexChanged += new System.EventHandler( this.comboBoxTrawlPort_SelectedIndexChanged );
			}

			if (null != this.availablePortsList &&
				this.availablePortsList.Length > 0)
			{
				// A previous set is terminated before the new one replaces it, so only proxies for
				// the current port list stay active.
				if (null == paramSetPortProtocols)
				{
					paramSetPortProtocols = new Parameter.User.ParameterProxySet(ParameterServer);
				}
				else
				{
					paramSetPortProtocols.Terminate();
					paramSetPortProtocols = null;
					paramSetPortProtocols = new Parameter.User.ParameterProxySet(ParameterServer);
				}

				foreach (string s in this.availablePortsList)
				{
					SerialPortProtocolParameter p = new SerialPortProtocolParameter();
					p.serialPort = s;
					// E.g. port "Serial1" gives "SensorIOControl/HWPortManager/Serial1/Protocol".
					paramSetPortProtocols.Add(p.Initialize(PortProviderString + s + "/" + ProtocolString));
				}

				paramSetPortProtocols.ParameterChanged += new Parameter.User.ParameterProxySet.ParameterChangeEventHandler(SerialPortProtocolChanged);
				// The values are polled once rather than subscribed to; later changes arrive
				// through ParameterChanged.
				paramSetPortProtocols.PollValues(serverApplicationPrefix);
			}
		}

		public void AvailableSensorsChanged(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(AvailableSensorsChanged), new object[]{sender,args});
				return;
			}

			if(null == args.parameterValue)
				return;

			// Same list handling as the port list: one SensorPortParameter per name, each pointing
			// at that sensor's PortNo path.
			string[] sensors = args.parameterValue.ToString().Split( ',' );

			if (null != sensors && sensors.Length > 0)
			{
				if (null == paramSetSensorPorts)
				{
					paramSetSensorPorts = new Parameter.User.ParameterProxySet(ParameterServer);
				}
				else
				{
					paramSetSensorPorts.Terminate();
					paramSetSensorPorts = null;
					paramSetSensorPorts = new Parameter.User.ParameterProxySet(ParameterServer);
				}

				foreach (string s in sensors)
				{
					SensorPortParameter p = new SensorPortParameter();
					p.sensor = s;
					paramSetSensorPorts.Add(p.Initialize(SensorPath + s + "/" + SensorPortNoString));
				}

				paramSetSensorPorts.ParameterChanged += new Parameter.User.ParameterProxySet.ParameterChangeEventHandler(SensorPortsChanged);
				paramSetSensorPorts.PollValues(serverApplicationPrefix);
			}
		}

		/// <summary>
		/// Changes of type REMOTE are ignored. Otherwise the matching combo entry is selected,
		/// which raises comboBoxTrawlPort_SelectedIndexChanged when the index actually changes, and
		/// the protocol proxy is pointed at the new port and set to "Nmea".
		/// </summary>
		public void TrawlPortChanged(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(TrawlPortChanged), new object[]{sender,args});
				return;
			}

			if (args.changeType == Parameter.User.ParameterProxy.ChangeType.REMOTE)
				return;

			if(null == args.parameterValue)
				return;

			comboBoxTrawlPort.SelectedIndex = comboBoxTrawlPort.FindStringExact(args.parameterValue.ToString());
			trawlProtocol.Path = PortProviderString + args.parameterValue.ToString() + "/" + ProtocolString;
			trawlProtocol.SetValue("Nmea");
		}

		/// <summary>
		/// Only marshals to the UI thread and checks the protocol set.
		/// </summary>
		public void SerialPortProtocolChanged(object sender, Parameter.User.ParameterProxySet.ParameterChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxySet.ParameterChangeEventHandler(SerialPortProtocolChanged), new object[]{sender,args});
				return;
			}

			this.paramSetPortProtocols.IsValid();
		}

		public void SensorPortsChanged(object sender, Parameter.User.ParameterProxySet.ParameterChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxySet.ParameterChangeEventHandler(SensorPortsChanged), new object[]{sender,args});
				return;
			}

			this.paramSetSensorPorts.IsValid();
		}

		public void TrawlProtocolChanged(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(TrawlProtocolChanged), new object[]{sender,args});
				return;
			}

			if (args.changeType == Parameter.User.ParameterProxy.ChangeType.REMOTE)
				return;
		}

		/// <summary>
		/// A REMOTE change only re-polls the port of the current sensor. Otherwise "Purse1" selects
		/// the PI30 sensor and the "PI" entry, and "Trawl1" writes the remembered trawl sensor type
		/// to trawlSystem. Selecting an entry raises comboBoxTrawlSystem_SelectedIndexChanged,
		/// which sets the equipment and polls again.
		/// </summary>
		public void SelectedEquipmentChanged(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(SelectedEquipmentChanged), new object[]{sender,args});
				return;
			}

			try
			{
				if (args.changeType == Parameter.User.ParameterProxy.ChangeType.REMOTE)
				{
					trawlPort.PollValue(SensorPath + TrawlSensorString + "/" + SensorPortNoString);
					return;
				}

				if (null == args.parameterValue)
					return;
                
				switch (args.parameterValue.ToString())
				{
					case "Purse1":
						TrawlSensorString = TrawlPI30Sensor;
						this.comboBoxTrawlSystem.SelectedIndex = this.comboBoxTrawlSystem.FindStringExact("PI");
						break;
					case "Trawl1":
						switch (trawlSensorType)
						{
							case TrawlSensorType.ITI:
								this.trawlSystem.SetValue(TrawlITISensor);
								TrawlSensorString = TrawlITISensor;
								break;
							case TrawlSensorType.Ifremer:
								this.trawlSystem.SetValue(TrawlIfremerSensor);
								TrawlSensorString = TrawlIfremerSensor;
								break;
						}
						this.comboBoxTrawlSystem.SelectedIndex = this.comboBoxTrawlSystem.FindStringExact(TrawlSensorString);
						break;
				}
				// Runs after the combo handler, so values it marked as changed do not leave Apply
				// enabled; any other equipment value only reaches this line.
				this.buttonApply.Enabled = false;
			}
				// Fail silently
			catch (System.Exception )
			{
			}
		}

		/// <summary>
		/// Same pattern for the sensor system: each of the two trawl constants updates
		/// trawlSensorType, the sensor string and the combo, while any other value leaves them
		/// unchanged.
		/// </summary>
		private void trawlSystem_ValueChangeEvent(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(trawlSystem_ValueChangeEvent), new object[]{sender,args});
				return;
			}

			try
			{
				if (args.changeType == Parameter.User.ParameterProxy.ChangeType.REMOTE)
				{
					trawlPort.PollValue(SensorPath + TrawlSensorString + "/" + SensorPortNoString);
					return;
				}

				if (null == args.parameterValue)
					return;
                
				switch (args.parameterValue.ToString())
				{
					case TrawlIfremerSensor:
						this.trawlSensorType = TrawlSensorType.Ifremer;
						TrawlSensorString = TrawlIfremerSensor;
						this.comboBoxTrawlSystem.SelectedIndex = this.comboBoxTrawlSystem.FindStringExact(TrawlIfremerSensor);
						break;
					case TrawlITISensor:
						this.trawlSensorType = TrawlSensorType.ITI;
						TrawlSensorString = TrawlITISensor;
						this.comboBoxTrawlSystem.SelectedIndex = this.comboBoxTrawlSystem.FindStringExact(TrawlITISensor);
						break;
				}
				this.buttonApply.Enabled = false;
			}
				// Fail silently
			catch (System.Exception )
			{
			}
		}

		/// <summary>
		/// Not marshalled, unlike the proxy handlers; only paramSet changes count here, not those
		/// of the polled proxies.
		/// </summary>
		void ParameterSetStateChanged(object sender, EventArgs e)
		{
			this.buttonApply.Enabled = this.paramSet.HasChanges();
		}

		//
		// Handle remote changes to parameters
		//
		public void TrawlOpeningAutoChanged(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(TrawlOpeningAutoChanged), new object[]{sender,args});
				return;
			}

			if (args.changeType == Parameter.User.ParameterProxy.ChangeType.REMOTE)
				return;

			if(null == args.parameterValue)
				return;

			if ("0" == args.parameterValue.ToString())
			{
				checkBoxOpening.Checked = true;
				numericUpDownOpening.Enabled = true;
			}
			else
			{
				checkBoxOpening.Checked = false;
				numericUpDownOpening.Enabled = false;
			}
		}

		public void DistanceToTrawlAutoChanged(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(DistanceToTrawlAutoChanged), new object[]{sender,args});
				return;
			}

			if (args.changeType == Parameter.User.ParameterProxy.ChangeType.REMOTE)
				return;

			if(null == args.parameterValue)
				return;

			if ("0" == args.parameterValue.ToString())
			{
				checkBoxDistanceToTrawl.Checked = true;
				numericUpDownDistanceToTrawl.Enabled = true;
			}
			else
			{
				checkBoxDistanceToTrawl.Checked = false;
				numericUpDownDistanceToTrawl.Enabled = false;
			}
		}

		/// <summary>
		/// A value outside the control's Minimum..Maximum range (Maximum 500 as designed) makes the
		/// Value setter throw. A changed Value raises numericUpDownOpening_ValueChanged, which
		/// writes it back and enables Apply.
		/// </summary>
		public void TrawlOpeningChanged(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(TrawlOpeningChanged), new object[]{sender,args});
				return;
			}

			if (args.changeType == Parameter.User.ParameterProxy.ChangeType.REMOTE)
				return;

			if(null == args.parameterValue)
				return;

			numericUpDownOpening.Value = System.Convert.ToDecimal(args.parameterValue.ToString());
		}

		/// <summary>
		/// Same as TrawlOpeningChanged, with a designed Maximum of 10000.
		/// </summary>
		public void DistanceToTrawlChanged(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(DistanceToTrawlChanged), new object[]{sender,args});
				return;
			}

			if (args.changeType == Parameter.User.ParameterProxy.ChangeType.REMOTE)
				return;

			if(null == args.parameterValue)
				return;

			numericUpDownDistanceToTrawl.Value = System.Convert.ToDecimal(args.parameterValue.ToString());
		}

		public void OperationModeChanged(object sender, Parameter.User.ParameterProxy.ValueChangeEventArgs args)
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Parameter.User.ParameterProxy.ValueChangeEventHandler(OperationModeChanged), new object[]{sender,args});
				return;
			}

			if (args.changeType == Parameter.User.ParameterProxy.ChangeType.REMOTE)
				return;

			UpdateControlState();
		}

		#endregion
		#region GUI event handlers
		/// <summary>
		/// Runs for OK, Cancel and the window close box before ShowDialog returns in Activate;
		/// Cancel closes without applying anything.
		/// </summary>
		private void TrawlForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (null != stateStorage)
				this.SaveState(stateStorage,false, null);

			ReleaseServices();
		}

		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			if (null != helpManager)
				helpManager.ShowHelp(this, "ek6_para_trawl.html");
		}

		private void buttonApply_Click(object sender, System.EventArgs e)
		{
			this.ApplyChanges();
		}

		/// <summary>
		/// A change to a real port goes through the conflict check for protocol "Nmea". If
		/// accepted, the polled proxies and then paramSet are committed; if refused, the port edit
		/// is discarded and re-polled from its current path. Otherwise only trawlPort, trawlOpening
		/// and distanceToTrawl among the polled proxies are committed, together with paramSet.
		/// </summary>
		void ApplyChanges()
		{
			if (trawlPort.HasChanged() && (trawlPort.GetValue().CompareTo("None") != 0))
			{
				if (isPortChangeOK(trawlPort.GetValue(), "Nmea"))
				{
					ApplyPolledParameters(polledParameters);
					paramSet.AcceptChanges();
					buttonApply.Enabled = paramSet.HasChanges();
				}
				else
				{
					trawlPort.RejectChanges();
					this.trawlPort.PollValue();
				}
			}
			else
			{
				trawlPort.AcceptChanges();
				trawlOpening.AcceptChanges();
				distanceToTrawl.AcceptChanges();
				paramSet.AcceptChanges();
				buttonApply.Enabled = paramSet.HasChanges();
			}
		}

		private void OK_Click(object sender, System.EventArgs e)
		{
			// The dialog closes even when the port change was refused.
			ApplyChanges();

			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonTrawlSetup_Click(object sender, System.EventArgs e)
		{
			PortSetupForm(comboBoxTrawlPort.Text);
		}

		/// <summary>
		/// Maps the chosen system to an equipment name, sensor string and talker ID: the
		/// TrawlITISensor entry uses "Trawl1" and talker "II", the TrawlIfremerSensor entry uses
		/// "Trawl1" and "None", and "PI" uses "Purse1" and "None", with its manual fields disabled.
		/// Opening and distance are then polled from the matching equipment keys.
		/// </summary>
		private void comboBoxTrawlSystem_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			#region  Select correct equipment, port and protocol parameters
			string TrawlTalkerId = "None";
			string TrawlEquipmentName = "Trawl1";

			switch (comboBoxTrawlSystem.SelectedItem.ToString())
			{
				case TrawlITISensor:
					this.selectedEquipment.SetValue(TrawlEquipmentName);
					TrawlSensorString = TrawlITISensor;
					trawlSystem.SetValue(TrawlITISensor);

					TrawlTalkerId = "II";

					PollOpeningAndDistance(TrawlEquipmentName,"OpeningValManual","DistanceValManual");

					this.EnableManualValues(true);
					break;

				case TrawlIfremerSensor:
					this.selectedEquipment.SetValue(TrawlEquipmentName);
					TrawlSensorString = TrawlIfremerSensor;
					trawlSystem.SetValue(TrawlIfremerSensor);
					this.EnableManualValues(true);

					PollOpeningAndDistance(TrawlEquipmentName,"OpeningValManual","DistanceValManual");

					break;

				case "PI":
					TrawlEquipmentName = "Purse1";
					this.selectedEquipment.SetValue(TrawlEquipmentName);
					TrawlSensorString = TrawlPI30Sensor;
					this.EnableManualValues(false);

					PollOpeningAndDistance(TrawlEquipmentName,"Opening","Distance");
					break;
			}

			// Update instance selected in sensor system
			this.trawlPort.PollValue(SensorPath + TrawlSensorString + "/" + SensorPortNoString);
			// Marking the port as changed sends the next Apply through the conflict check, even
			// when the polled value is unchanged, unless it is "None".
			this.trawlPort.SetChanged();

			// E.g. "SensorIOControl/Sensors/PI30/PreferedTalkerID"; marked as changed so
			// ApplyPolledParameters commits it.
			this.talkerID.Path = SensorPath + TrawlSensorString + "/PreferedTalkerID";
			this.talkerID.SetValue(TrawlTalkerId);
			this.talkerID.SetChanged();
			this.buttonApply.Enabled = paramSet.HasChanges();
			#endregion
		}

		/// <summary>
		/// E.g. ("Trawl1", "OpeningValManual", "DistanceValManual") polls
		/// "EquipmentMgr/Trawl1/OpeningValManual" and ".../DistanceValManual"; both are marked as
		/// changed so the next Apply writes them back.
		/// </summary>
		void PollOpeningAndDistance(string equipmentName, string opening, string distance)
		{
			this.trawlOpening.PollValue("EquipmentMgr/" + equipmentName + "/" + opening);
			this.trawlOpening.SetChanged();

			this.distanceToTrawl.PollValue("EquipmentMgr/" + equipmentName + "/" + distance);
			this.distanceToTrawl.SetChanged();
		}

		/// <summary>
		/// Fires on user choices and on programmatic selection; it is detached while
		/// AvailablePortsChanged rebuilds the list, and a cleared selection leaves everything as it
		/// is.
		/// </summary>
		private void comboBoxTrawlPort_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (null == comboBoxTrawlPort.SelectedItem)
				return;

			this.trawlPort.SetValue(comboBoxTrawlPort.SelectedItem.ToString());
			// Each selected port forces its protocol to "Nmea", e.g.
			// "SensorIOControl/HWPortManager/Serial2/Protocol".
			trawlProtocol.Path = PortProviderString + comboBoxTrawlPort.SelectedItem.ToString() + "/" + ProtocolString;
			trawlProtocol.SetValue("Nmea");

			string port = comboBoxTrawlPort.SelectedItem.ToString();
			if ("None" == port)
			{
				buttonTrawlSetup.Enabled = false;
			}
			else
			{
				buttonTrawlSetup.Enabled = true;
			}

			// trawlPort is outside paramSet, so its own mark is counted too.
			this.buttonApply.Enabled = paramSet.HasChanges() || trawlPort.HasChanged();
		}

		/// <summary>
		/// Checked enables the manual field and stores 0; unchecked disables it and stores 1.
		/// </summary>
		private void checkBoxOpening_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxOpening.Checked == true)
			{
				this.numericUpDownOpening.Enabled = true;
			}
			else
			{
				this.numericUpDownOpening.Enabled = false;
			}

			int opening = this.numericUpDownOpening.Enabled ? 0 : 1;
			this.trawlOpeningAuto.SetValue(opening);
			this.buttonApply.Enabled = paramSet.HasChanges();
		}

		private void checkBoxDistanceToTrawl_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxDistanceToTrawl.Checked == true)
			{
				this.numericUpDownDistanceToTrawl.Enabled = true;
			}
			else
			{
				this.numericUpDownDistanceToTrawl.Enabled = false;
			}

			int dist = this.numericUpDownDistanceToTrawl.Enabled ? 0 : 1 ;
			this.distanceToTrawlAuto.SetValue(dist);
			this.buttonApply.Enabled = paramSet.HasChanges();
		}

		/// <summary>
		/// Any change, including one pushed from TrawlOpeningChanged, enables Apply because
		/// trawlOpening is outside paramSet.
		/// </summary>
		private void numericUpDownOpening_ValueChanged(object sender, System.EventArgs e)
		{
			this.trawlOpening.SetValue((double) this.numericUpDownOpening.Value);
			this.buttonApply.Enabled = true;
		}

		private void numericUpDownDistanceToTrawl_ValueChanged(object sender, System.EventArgs e)
		{
			this.distanceToTrawl.SetValue((double) this.numericUpDownDistanceToTrawl.Value);
			this.buttonApply.Enabled = true;
		}
		#endregion
		#region Private properties
		delegate void AttributDelegate();
		enum TrawlSensorType {ITI , Ifremer}

		/// <summary>
		/// Carries the port name so isPortChangeOK can find the protocol entry for a port.
		/// </summary>
		class SerialPortProtocolParameter : Parameter.User.StringParameterProxy
		{
			public string serialPort;
		}

		/// <summary>
		/// Carries the sensor name so isPortChangeOK can list and release the sensors that use a
		/// port.
		/// </summary>
		class SensorPortParameter : Parameter.User.StringParameterProxy
		{
			public string sensor;
		}
		#endregion
	}
}
