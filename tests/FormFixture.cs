using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cctalk_Config.Tests
{
	/// <summary>
	/// One frmMAIN for all tests (every loaded form subscribes to the static MessageReceived.DataRcvd),
	/// shown and pumped on one thread of its own, with two hopper stand-ins on ports that it lists.
	/// A timer answers frmTest with DispenseAnswer (null: Cancel) and closes each message box,
	/// keeping "caption: text" in Boxes.
	/// </summary>
	public sealed class FormFixture : IDisposable
	{
		public const string PortA = "/dev/ttyUSB90";
		public const string PortB = "/dev/ttyUSB91";
		public const string SavedPort = "C:\\Program Files\\Contoso Hoppers Ltd\\cctalk\\chlcct.dll";

		public readonly Dictionary<string, Hopper> Hoppers = new Dictionary<string, Hopper>();
		public readonly List<string> Boxes = new List<string>();
		public int? DispenseAnswer;
		public frmMAIN Form;
		private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

		public FormFixture()
		{
			Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cctalk_Config.Tests." + Process.GetCurrentProcess().Id)).FullName);
			this.Hoppers[PortA] = new Hopper(PortA, "");
			this.Hoppers[PortB] = new Hopper(PortB, "--address 7 --serial 123456 --product SH-400 --coin EU050A --manufacturer XYZ --revision V2.00 --category Hopper --build B2");
			Thread thread = new Thread(() => { foreach (Action action in this.work.GetConsumingEnumerable()) action(); });
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			this.OnUi(() =>
			{
				this.Form = new frmMAIN();
				this.Form.Show();
				System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
				closer.Tick += (sender, e) => this.CloseDialogs();
				closer.Start();
			});
		}

		private void CloseDialogs()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form != this.Form).ToList())
			{
				if (form is frmTest)
				{
					Field<NumericUpDown>(form, "nudCOINS").Value = this.DispenseAnswer ?? 0;
					Field<Button>(form, this.DispenseAnswer == null ? "btnCANCEL" : "btnOK").PerformClick();
					continue;
				}
				this.Boxes.Add(form.Text + ": " + Field<string>(form, "msgbox_text"));
				form.Close();
			}
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		public T Control<T>(string name)
		{
			return Field<T>(this.Form, name);
		}

		/// <summary>Runs the action on the form's thread and waits for it.</summary>
		public void OnUi(Action action)
		{
			ExceptionDispatchInfo error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				this.work.Add(() =>
				{
					try { action(); }
					catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
					done.Set();
				});
				done.Wait();
			}
			error?.Throw();
		}

		public string Text(string control)
		{
			string text = null;
			this.OnUi(() => text = this.Control<Control>(control).Text);
			return text;
		}

		/// <summary>Clears Boxes, clicks the button and pumps until the progress bar hides.</summary>
		public void Click(string button)
		{
			this.Boxes.Clear();
			this.OnUi(() =>
			{
				this.Control<Button>(button).PerformClick();
				Stopwatch clock = Stopwatch.StartNew();
				while (this.Control<ProgressBar>("progressBar1").Visible)
				{
					Assert.True(clock.Elapsed.TotalSeconds < 30, button + " did not finish");
					Application.DoEvents();
					Thread.Sleep(2);
				}
			});
		}

		/// <summary>Picks the port in cbCOMMS, as a person does, which opens it.</summary>
		public void Select(string port)
		{
			this.Boxes.Clear();
			this.OnUi(() => this.Control<ComboBox>("cbCOMMS").SelectedItem = port);
		}

		/// <summary>Starts port B's stand-in anew with these arguments and opens it.</summary>
		public Hopper Restart(string arguments)
		{
			this.Select(PortA);
			this.Hoppers[PortB].Dispose();
			this.Hoppers[PortB] = new Hopper(PortB, arguments);
			this.Select(PortB);
			return this.Hoppers[PortB];
		}

		public void Dispose()
		{
			this.OnUi(() => this.Form.Dispose());
			foreach (Hopper hopper in this.Hoppers.Values)
			{
				hopper.Dispose();
			}
			Directory.Delete(Directory.GetCurrentDirectory(), true);
		}
	}

	/// <summary>stubs/hopper.py on a port, with what it prints.</summary>
	public sealed class Hopper : IDisposable
	{
		private readonly Process process;
		private readonly List<string> lines = new List<string>();

		public Hopper(string port, string arguments)
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "stubs")))
			{
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			}
			ProcessStartInfo start = new ProcessStartInfo("python3", "-u " + Path.Combine(root, "stubs", "hopper.py") + " " + port + " " + arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			this.process = Process.Start(start);
			this.process.OutputDataReceived += (sender, e) => { lock (this.lines) { if (e.Data != null) this.lines.Add(e.Data); } };
			this.process.BeginOutputReadLine();
			Assert.True(SpinWait.SpinUntil(() => this.Lines.Any(line => line.StartsWith("ready")), 10000), "no stand-in on " + port);
		}

		public List<string> Lines
		{
			get { lock (this.lines) { return this.lines.ToList(); } }
		}

		public int Frames
		{
			get { return this.Lines.Count(line => line.StartsWith("rx ")); }
		}

		/// <summary>A value of the last state line, such as "serial".</summary>
		public string State(string key)
		{
			return this.Lines.Last(line => line.StartsWith("state")).Split('\t').Single(pair => pair.StartsWith(key + "=")).Substring(key.Length + 1);
		}

		public void Signal(string name)
		{
			Process.Start("kill", "-" + name + " " + this.process.Id).WaitForExit();
		}

		public void Dispose()
		{
			this.Signal("TERM");
			this.process.WaitForExit(5000);
		}
	}

	/// <summary>Runs a class's tests in the order of their names: they share one form.</summary>
	public class ByName : ITestCaseOrderer
	{
		public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
		{
			return testCases.OrderBy(test => test.TestMethod.Method.Name, StringComparer.Ordinal);
		}
	}
}
