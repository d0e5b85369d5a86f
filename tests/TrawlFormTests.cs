// Each test builds TrawlForm as the example host does, on a stand-in parameter server holding the
// test's own values, and asserts on what the server then holds or what the form shows.
using System;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace Lornevia.EquipmentManagement.Trawl.Tests
{
	/// <summary>
	/// Every test writes the same two files in the temp folder. Open overwrites the parameter file
	/// each time, and TearDown deletes only the state file.
	/// </summary>
	[TestFixture]
	public class TrawlFormTests
	{
		/// <summary>
		/// Each line is written with the source and a slash in front, so
		/// "EquipmentMgr/SelectedEquipment=Trawl1" becomes
		/// "Local/EquipmentMgr/SelectedEquipment=Trawl1". ReadValues splits it at the first '=',
		/// giving the same key that GetValue builds from source and path. Serial4 has a protocol
		/// but no sensor on it, and Replay1 is listed as available.
		/// </summary>
		static readonly string[] Values = {
			"SensorIOControl/HWPortManager/AvailablePorts=Serial1,Serial2,Serial3,Serial4,Lan1,Replay1",
			"SensorIOControl/HWPortManager/Serial1/Protocol=Nmea",
			"SensorIOControl/HWPortManager/Serial2/Protocol=None",
			"SensorIOControl/HWPortManager/Serial3/Protocol=Gyro",
			"SensorIOControl/HWPortManager/Serial4/Protocol=Echo",
			"SensorIOControl/HWPortManager/Lan1/Protocol=Nmea",
			"SensorIOControl/AvailableSensors=ITI,Ifremer,PI30,Gyro",
			"SensorIOControl/Sensors/ITI/PortNo=Serial1",
			"SensorIOControl/Sensors/Ifremer/PortNo=Serial2",
			"SensorIOControl/Sensors/PI30/PortNo=Lan1",
			"SensorIOControl/Sensors/Gyro/PortNo=Serial3",
			"SensorDataSubscriptionManager/TrawlSystem=ITI",
			"EquipmentMgr/SelectedEquipment=Trawl1",
			"EquipmentMgr/Trawl1/OpeningAuto=0",
			"EquipmentMgr/Trawl1/DistanceAuto=1",
			"EquipmentMgr/Trawl1/OpeningValManual=25",
			"EquipmentMgr/Trawl1/DistanceValManual=800",
			"EquipmentMgr/Purse1/Opening=40",
			"EquipmentMgr/Purse1/Distance=300",
			"OperationControl/OperationMode=1" };

		string parameterFile = Path.Combine(Path.GetTempPath(), "TrawlFormTests.parameters");
		string stateFile = Path.Combine(Path.GetTempPath(), "TrawlFormTests.state");
		HostStandIns.ParameterServer server;
		TrawlForm form;

		/// <summary>
		/// The server holds Values and then extra, all under source.
		/// </summary>
		TrawlForm Open(string source, params string[] extra)
		{
			// The writer is closed before the server reads the file. The extra lines come after
			// Values, so ReadValues lets an extra path replace the same path in Values: an extra
			// "OperationControl/OperationMode=33" wins over the 1 above.
			using (StreamWriter writer = new StreamWriter(parameterFile))
			{
				foreach (string line in Values)
					writer.WriteLine(source + "/" + line);
				foreach (string line in extra)
					writer.WriteLine(source + "/" + line);
			}
			server = new HostStandIns.ParameterServer(parameterFile);
			form = new TrawlForm();
			form.NotifyActiveSourceChanged(source);
			form.Initialize(new HostStandIns.ComponentIntegrator(server, new HostStandIns.HelpMgr()));
			return form;
		}

		T Find<T>(string name) where T : Control
		{
			// Controls.Find with true searches nested controls, such as those inside group boxes.
			// A missing name throws on [0], and a control of another type throws on the cast.
			return (T) form.Controls.Find(name, true)[0];
		}

		string Server(string path)
		{
			// This always reads the "Local" source, so it sees nothing written by a form opened on
			// another source.
			return server.GetValue("Local", path);
		}

		void Select(string combo, string item)
		{
			ComboBox box = Find<ComboBox>(combo);
			// FindStringExact gives -1 for an item the combo lacks, and that clears the selection
			// rather than throwing.
			box.SelectedIndex = box.FindStringExact(item);
		}

		// A button takes a click only while the form is shown.
		void Click(string button)
		{
			// PerformClick also does nothing on a disabled button, so a disabled Apply goes
			// unnoticed here and only the later asserts on the server catch it.
			form.Show();
			Find<Button>(button).PerformClick();
		}

		[TearDown]
		public void Close()
		{
			// The form is null when Open was never reached, and may already be disposed by
			// closing. File.Delete does not throw when the state file is missing.
			if (null != form && !form.IsDisposed)
				form.Dispose();
			File.Delete(stateFile);
		}

		[Test]
		public void OpenShowsTheServersValues()
		{
			Open("Local");
			ComboBox ports = Find<ComboBox>("comboBoxTrawlPort");
			Assert.AreEqual("ITI", Find<ComboBox>("comboBoxTrawlSystem").Text);
			CollectionAssert.AreEqual(new string[] { "None", "Serial1", "Serial2", "Serial3", "Serial4", "Lan1" }, ports.Items);
			Assert.AreEqual("Serial1", ports.Text);
			server.SetValue("Local", "SensorIOControl/HWPortManager/AvailablePorts", "Serial1,Lan1");
			CollectionAssert.AreEqual(new string[] { "None", "Serial1", "Lan1" }, ports.Items);
			Assert.AreEqual("Serial1", ports.Text);
			Assert.AreEqual(25, Find<NumericUpDown>("numericUpDownOpening").Value);
			Assert.AreEqual(800, Find<NumericUpDown>("numericUpDownDistanceToTrawl").Value);
			Assert.IsTrue(Find<CheckBox>("checkBoxOpening").Checked);
			Assert.IsFalse(Find<CheckBox>("checkBoxDistanceToTrawl").Checked);
			Assert.IsFalse(Find<Button>("buttonApply").Enabled);
		}

		[Test]
		public void TrawlSystemIsWrittenOnApply()
		{
			// Values hold no PreferedTalkerID for Ifremer, so "None" appears on the server only
			// through Apply. The item "PI" then selects the equipment Purse1 and disables the
			// opening and distance controls.
			Open("Local");
			Select("comboBoxTrawlSystem", "Ifremer");
			Click("buttonApply");
			Assert.AreEqual("Ifremer", Server("SensorDataSubscriptionManager/TrawlSystem"));
			Assert.AreEqual("None", Server("SensorIOControl/Sensors/Ifremer/PreferedTalkerID"));

			Select("comboBoxTrawlSystem", "PI");
			Click("buttonApply");
			Assert.AreEqual("Purse1", Server("EquipmentMgr/SelectedEquipment"));
			Assert.IsFalse(Find<CheckBox>("checkBoxOpening").Enabled);
			Assert.IsFalse(Find<NumericUpDown>("numericUpDownDistanceToTrawl").Enabled);
		}

		[Test]
		public void PortIsWrittenOnApply()
		{
			// Serial2 starts with protocol None, and Apply sets it to Nmea. Choosing None is
			// checked without Apply: the setup button turns off at once.
			Open("Local");
			Select("comboBoxTrawlPort", "Serial2");
			Click("buttonApply");
			Assert.AreEqual("Serial2", Server("SensorIOControl/Sensors/ITI/PortNo"));
			Assert.AreEqual("Nmea", Server("SensorIOControl/HWPortManager/Serial2/Protocol"));

			Select("comboBoxTrawlPort", "None");
			Assert.IsFalse(Find<Button>("buttonTrawlSetup").Enabled);
		}

		[Test]
		public void ManualValuesAreWrittenOnApply()
		{
			// The check box is the reverse of the Auto value: unchecked writes "1", and checked
			// writes "0" together with the manual value, 30 written as "30".
			Open("Local");
			Find<CheckBox>("checkBoxOpening").Checked = false;
			Click("buttonApply");
			Assert.AreEqual("1", Server("EquipmentMgr/Trawl1/OpeningAuto"));

			Find<CheckBox>("checkBoxOpening").Checked = true;
			Find<NumericUpDown>("numericUpDownOpening").Value = 30;
			Click("buttonApply");
			Assert.AreEqual("0", Server("EquipmentMgr/Trawl1/OpeningAuto"));
			Assert.AreEqual("30", Server("EquipmentMgr/Trawl1/OpeningValManual"));
		}

		[TestCase("OK", "1")]
		[TestCase("Cancel", "0")]
		public void OkAppliesAndCancelDoesNot(string button, string openingAuto)
		{
			// Shown is raised once the form is on screen, so the click runs inside Activate(0).
			// The asserts expect the form already closed when Activate returns. With Cancel,
			// OpeningAuto stays at the "0" from Values.
			Open("Local");
			Find<CheckBox>("checkBoxOpening").Checked = false;
			form.Shown += delegate { Click(button); };
			form.Activate(0);
			Assert.IsFalse(form.Visible);
			Assert.AreEqual(openingAuto, Server("EquipmentMgr/Trawl1/OpeningAuto"));
		}

		[Test]
		public void HelpShowsTheFormsTopic()
		{
			Open("Local");
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				Click("buttonHelp");
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.AreEqual("Help: ek6_para_trawl.html", output.ToString().Trim());
		}

		[Test]
		public void PositionIsSavedAndLoaded()
		{
			// The state is written before Open and loaded before Show, so the position applies on
			// the first showing. Point(50, 60) is Left 50 and Top 60. StateStorage rewrites its
			// file on every SetValue, so a new instance created after Close reads all four values.
			File.WriteAllLines(stateFile, new string[] { "Top=120", "Left=80" });
			Open("Local").LoadState(new HostStandIns.StateStorage(stateFile), false, null);
			form.Show();
			Assert.AreEqual(120, form.Top);
			Assert.AreEqual(80, form.Left);

			form.Location = new System.Drawing.Point(50, 60);
			form.Close();
			HostStandIns.StateStorage state = new HostStandIns.StateStorage(stateFile);
			Assert.AreEqual("60", state.GetValue("Top"));
			Assert.AreEqual("50", state.GetValue("Left"));
			Assert.AreEqual(form.Height.ToString(), state.GetValue("Height"));
			Assert.AreEqual(form.Width.ToString(), state.GetValue("Width"));
		}

		[TestCase("33", false)]
		[TestCase("1", true)]
		public void OperationModeBit20LocksTheTrawlGroup(string operationMode, bool enabled)
		{
			// 33 is 32 + 1, and 1 lacks the 32 bit. Only the value with that bit locks the group.
			Open("Local", "OperationControl/OperationMode=" + operationMode);
			Assert.AreEqual(enabled, Find<GroupBox>("groupBoxTrawl").Enabled);
		}

		[Test]
		public void ValuesAreReadFromTheActiveSource()
		{
			// Only "Remote/" keys exist here, and the port shown is Ifremer's Serial2, so the port
			// follows the trawl system read from the active source.
			Open("Remote", "SensorDataSubscriptionManager/TrawlSystem=Ifremer");
			Assert.AreEqual("Ifremer", Find<ComboBox>("comboBoxTrawlSystem").Text);
			Assert.AreEqual("Serial2", Find<ComboBox>("comboBoxTrawlPort").Text);
		}

		// The conflict check lets the port change through without asking when the port's
		// protocol is the one asked for, or when no sensor holds the port.
		[TestCase("Lan1")]
		[TestCase("Serial4")]
		public void PortChangeNeedsNoAnswer(string port)
		{
			// The second assert checks that PI30, which also sits on Lan1, keeps its port after
			// the change.
			Open("Local");
			Select("comboBoxTrawlPort", port);
			Click("buttonApply");
			Assert.AreEqual(port, Server("SensorIOControl/Sensors/ITI/PortNo"));
			Assert.AreEqual("Lan1", Server("SensorIOControl/Sensors/PI30/PortNo"));
		}

		[Test]
		public void SelectedEquipmentSelectsPiOnOpenAndOnlyRereadsThePortLater()
		{
			// Purse1 selects "PI", and the port shown is PI30's. The later port write reaches the
			// combo at once, while the later equipment write leaves the system combo as it was.
			Open("Local", "EquipmentMgr/SelectedEquipment=Purse1");
			Assert.AreEqual("PI", Find<ComboBox>("comboBoxTrawlSystem").Text);
			Assert.AreEqual("Lan1", Find<ComboBox>("comboBoxTrawlPort").Text);

			server.SetValue("Local", "SensorIOControl/Sensors/PI30/PortNo", "Serial4");
			server.SetValue("Local", "EquipmentMgr/SelectedEquipment", "Trawl1");
			Assert.AreEqual("PI", Find<ComboBox>("comboBoxTrawlSystem").Text);
			Assert.AreEqual("Serial4", Find<ComboBox>("comboBoxTrawlPort").Text);
		}

		[Test]
		public void OtherTrawlSystemLeavesTheSelection()
		{
			// Neither value matches a combo item, so nothing is selected and Apply stays off.
			Open("Local", "SensorDataSubscriptionManager/TrawlSystem=Other", "EquipmentMgr/SelectedEquipment=Other");
			Assert.AreEqual(-1, Find<ComboBox>("comboBoxTrawlSystem").SelectedIndex);
			Assert.IsFalse(Find<Button>("buttonApply").Enabled);
		}
	}
}
