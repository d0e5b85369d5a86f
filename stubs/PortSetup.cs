// Stand-in for the sensor I/O component's port setup dialogs: a plain dialog with the port's
// name in its caption and a Close button.
using System;
using System.Windows.Forms;

namespace Lornevia.SensorIoManagement.PortSetup
{
	public class SerialPortSetupForm : System.Windows.Forms.Form
	{
		public SerialPortSetupForm(string port, string serverApplication, Lornevia.CommonAndInterfaces.Interop.ComponentManagement.IComponentIntegrator integrator)
		{
			this.Text = port;
			Button close = new Button();
			close.Text = "Close";
			close.DialogResult = DialogResult.Cancel;
			close.Location = new System.Drawing.Point(8, 8);
			this.Controls.Add(close);
			this.CancelButton = close;
			this.ClientSize = new System.Drawing.Size(200, 40);
		}
	}

	public class LanPortSetupForm : SerialPortSetupForm
	{
		public LanPortSetupForm(string port, string serverApplication, Lornevia.CommonAndInterfaces.Interop.ComponentManagement.IComponentIntegrator integrator, bool a, bool b, object c)
			: base(port, serverApplication, integrator)
		{
		}
	}
}
