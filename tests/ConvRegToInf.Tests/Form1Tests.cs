/*
 * Tests drive Form1 through its controls as a user would: they set text boxes, click buttons or
 * raise drag events, then check the .inf text written next to the input file. The constructor
 * gives each test a new temporary directory and a shown form, and Dispose removes both. Modal
 * message boxes and file dialogs are handled by Respond, which polls the open forms on a timer
 * while the action runs. Answer builds on Respond to record each message in shown and press Enter
 * or Escape, and Generate combines these to run one conversion and return the output, or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ConvRegToInf.Tests
{
	/// <summary>
	/// Drives Form1 as a user would. One class, so the tests run one at a time: they share the
	/// display and the registry key that keeps the paths.
	/// </summary>
	public class Form1Tests : IDisposable
	{
		/// <summary>
		/// Expected start of every generated inf, where {0} is the description; a reg file holding
		/// only "REGEDIT4" yields exactly this text and nothing more.
		/// </summary>
		const string Header = "[Version]\nSignature= \"$Windows NT$\"\n\n[PEBuilder]\nName=\"{0}\"\nEnable=1\n";
		/// <summary>
		/// A random name under the temp path keeps runs apart; Dispose deletes it recursively.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		/// <summary>
		/// Messages recorded by Answer, in order, across every Answer call in a test until cleared.
		/// </summary>
		readonly List<string> shown = new List<string>();
		/// <summary>
		/// Not readonly because ExitClosesAndKeepsPaths replaces it with a fresh Form1.
		/// </summary>
		Form1 form;

		public Form1Tests()
		{
			Directory.CreateDirectory(dir);
			form = new Form1();
			form.Show();
		}

		public void Dispose()
		{
			form.Dispose();
			Directory.Delete(dir, true);
		}

		Control Ctl(string name)
		{
			// The indexer searches only the form's direct children and returns null for an unknown
			// name.
			return form.Controls[name];
		}

		string Write(string name, string text, Encoding enc)
		{
			string path = Path.Combine(dir, name);
			// Test texts use \n, and this turns them into \r\n, so a newline inside a quoted value
			// reaches the form as \r\n.
			File.WriteAllText(path, text.Replace("\n", "\r\n"), enc);
			return path;
		}

		/// <summary>
		/// Runs act while a timer hands each modal window that it opens to respond.
		/// </summary>
		void Respond(Action act, Action<Form> respond)
		{
			// A Windows Forms timer ticks on the UI thread, so it still fires inside the modal
			// loop that act enters.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// The array is a snapshot because respond closes forms, which changes OpenForms
				// during the loop.
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				{
					// Skips the form under test and forms that are not yet visible.
					if (f != form && f.Visible)
					{
						respond(f);
					}
				}
			};
			timer.Start();
			act();
			timer.Dispose();
		}

		/// <summary>
		/// Runs act while each message shown is answered, in turn, with Enter (true) or Escape
		/// (false); Enter once the answers run out. Each message is kept as "caption: text".
		/// </summary>
		void Answer(Action act, params bool[] enter)
		{
			Respond(act, f =>
			{
				// The caption comes from the window title and the message from its first Label.
				shown.Add(f.Text + ": " + f.Controls.OfType<Label>().First().Text);
				// shown.Count is the 1-based number of this message since the last Clear, not
				// since this call; with enter = {false}, the first message gets Escape and any
				// later one gets Enter.
				bool accept = shown.Count > enter.Length || enter[shown.Count - 1];
				((Button)(accept ? f.AcceptButton : f.CancelButton)).PerformClick();
			});
		}

		string Generate(string reg, string description)
		{
			// Setting the reg path first lets the form derive txtInfFile from it, so a.reg turns
			// into a.inf.
			Ctl("txtRegFile").Text = reg;
			Ctl("txtDescription").Text = description;
			Answer(((Button)Ctl("btnGenerate")).PerformClick);
			string inf = Ctl("txtInfFile").Text;
			// Null when no inf was written, for example when the reg file is missing or empty.
			return File.Exists(inf) ? File.ReadAllText(inf) : null;
		}

		static DragEventArgs Raise(Control c, string method, string path)
		{
			// The data holds one path as a file drop, with Copy allowed and the effect starting at
			// None.
			DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
			// Reflection calls the protected OnDragOver or OnDragDrop, which raises the event so
			// the form's handler runs.
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
			return e;
		}

		[Fact]
		public void GeneratesInfFromRegedit4()
		{
			string reg = Write("a.reg", "REGEDIT4\n\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\Acme\\App]\n\"Name\"=\"Hello \\\"World\\\"\"\n"
				+ "\"Path\"=\"%SystemRoot%\\\\system32\"\n\"Count\"=dword:0000001f\n@=\"default\"\n\"Bin\"=hex:01,02,03,ff\n"
				+ "\"Exp\"=hex(2):25,53,79,73,74,65,6d,52,6f,6f,74,25,00\n\"Multi\"=hex(7):61,62,00,63,00,00\n\n"
				+ "[HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\Foo]\n\"Start\"=dword:00000002\n\n"
				+ "[HKEY_CURRENT_USER\\Software\\Acme]\n\n[HKEY_CURRENT_USER\\Software\\Acme2]\n\"X\"=\"y\"\n", Encoding.ASCII);
			// HKLM\SOFTWARE goes to Software.AddReg without its prefix, CurrentControlSet becomes
			// ControlSet001 in SetupReg.AddReg, and HKCU goes to Default.AddReg. Quotes are
			// doubled, escaped backslashes are unescaped, hex(2) is decoded to a string, and
			// hex(7) becomes a list of strings.
			Assert.Equal(string.Format(Header, "Acme") + "\n[Software.AddReg]\n0x1, \"Acme\\App\",\"Name\",\"Hello \"\"World\"\"\"\n"
				+ "0x2, \"Acme\\App\",\"Path\",\"%SystemRoot%\\system32\"\n0x4, \"Acme\\App\",\"Count\", 0x0000001f\n"
				+ "0x1, \"Acme\\App\",\"\",\"default\"\n0x3, \"Acme\\App\",\"Bin\",\\\n  01,02,03,ff\n"
				+ "0x2, \"Acme\\App\",\"Exp\",\"%SystemRoot%\"\n0x7, \"Acme\\App\",\"Multi\",\"ab\",\"c\"\n\n"
				+ "[SetupReg.AddReg]\n0x4, \"ControlSet001\\Services\\Foo\",\"Start\", 0x00000002\n\n"
				+ "[Default.AddReg]\n0x0, \"Software\\Acme\"\n0x1, \"Software\\Acme2\",\"X\",\"y\"\n", Generate(reg, "Acme"));
			Assert.Equal(Path.Combine(dir, "a.inf"), Ctl("txtInfFile").Text);
			Assert.Equal(new[] { "Inf File Generator: Inf file " + Path.Combine(dir, "a.inf") + " generated" }, shown);
		}

		[Fact]
		public void GeneratesInfFromUnicodeVersion5()
		{
			// UTF-16 with a byte order mark; hex(2) and hex(7) hold UTF-16 data, and one value
			// continues on a second line after a trailing backslash.
			string reg = Write("b.reg", "Windows Registry Editor Version 5.00\n\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\Acme]\n\n"
				+ "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Acme\\Sub]\n"
				+ "\"Exp\"=hex(2):25,00,53,00,79,00,73,00,74,00,65,00,6d,00,44,00,72,00,69,00,76,00,\\\n  65,00,25,00,00,00\n"
				+ "\"Multi\"=hex(7):61,00,62,00,00,00,63,00,00,00,00,00\n\"Empty7\"=hex(7):00,00\n\"Res\"=hex(8):01,02\n"
				+ "\"Str\"=\"line1\nline2\"\n\n[HKEY_CLASSES_ROOT\\.foo]\n@=\"FooFile\"\n\n"
				+ "[HKEY_USERS\\.DEFAULT\\Control Panel\\Desktop]\n\"Wall\"=\"x\"\n\n"
				+ "[HKEY_LOCAL_MACHINE\\SYSTEM\\ControlSet002\\Services\\Bar]\n\"Type\"=dword:00000010\n", new UnicodeEncoding(false, true));
			// The empty Acme key gives no line because the next key lies beneath it. HKCR becomes
			// Classes\ in Software.AddReg, HKU\.DEFAULT goes to Default.AddReg, and ControlSet002
			// is mapped to ControlSet001.
			Assert.Equal(string.Format(Header, "V5") + "\n[Software.AddReg]\n0x2, \"Acme\\Sub\",\"Exp\",\"%SystemDrive%\"\n"
				+ "0x7, \"Acme\\Sub\",\"Multi\",\"ab\",\"c\"\n0x7, \"Acme\\Sub\",\"Empty7\"\n0x8, \"Acme\\Sub\",\"Res\",\\\n  01,02\n"
				+ "0x1, \"Acme\\Sub\",\"Str\",\"line1\r\nline2\"\n0x1, \"Classes\\.foo\",\"\",\"FooFile\"\n\n"
				+ "[Default.AddReg]\n0x1, \"Control Panel\\Desktop\",\"Wall\",\"x\"\n\n"
				+ "[SetupReg.AddReg]\n0x4, \"ControlSet001\\Services\\Bar\",\"Type\", 0x00000010\n", Generate(reg, "V5"));
		}

		[Fact]
		public void GeneratesInfFromRegshotReport()
		{
			// Only keys after the REGEDIT4 line and before the next dashed line are converted, so
			// the After key must not appear.
			string reg = Write("c.txt", "Regshot 1.7\nComments: test\n----------------------------------\nKeys added: 1\nREGEDIT4\n"
				+ "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Shot]\n\"A\"=\"b\"\n----------------------------------\n"
				+ "[HKEY_LOCAL_MACHINE\\SOFTWARE\\After]\n\"C\"=\"d\"\n", Encoding.ASCII);
			Assert.Equal(string.Format(Header, "Shot") + "\n[Software.AddReg]\n0x1, \"Shot\",\"A\",\"b\"\n", Generate(reg, "Shot"));
		}

		[Fact]
		public void GenerateReportsErrorsAndAsksBeforeOverwriting()
		{
			// A missing file and an empty file each show an error and write nothing.
			Assert.Null(Generate(Path.Combine(dir, "x.reg"), ""));
			Assert.Null(Generate(Write("x.reg", "", Encoding.ASCII), ""));
			Assert.Equal(new[] { "File Open Error: Registry file does not exist.", "File Open Error: Input reg file is empty." }, shown);

			Write("x.reg", "REGEDIT4\n", Encoding.ASCII);
			string inf = Path.Combine(dir, "x.inf");
			// An existing inf makes Generate ask before it overwrites; Escape leaves "old" in
			// place.
			File.WriteAllText(inf, "old");
			shown.Clear();
			Answer(((Button)Ctl("btnGenerate")).PerformClick, false);
			Assert.Equal("old", File.ReadAllText(inf));
			Answer(((Button)Ctl("btnGenerate")).PerformClick, true);
			Assert.Equal(string.Format(Header, ""), File.ReadAllText(inf));
			Assert.Equal(new[] { "File Exists: Inf file already exists. Overwrite?.", "File Exists: Inf file already exists. Overwrite?.",
				"Inf File Generator: Inf file " + inf + " generated" }, shown);
		}

		[Fact]
		public void RegPathFillsInfPathAndEnablesGenerate()
		{
			// Only the last extension is replaced, so the dot in the a.b directory stays, and a
			// path with no extension gets .inf appended.
			Ctl("txtRegFile").Text = "/x/a.b/c.reg";
			Assert.Equal("/x/a.b/c.inf", Ctl("txtInfFile").Text);
			Ctl("txtRegFile").Text = "noext";
			Assert.Equal("noext.inf", Ctl("txtInfFile").Text);
			// Generate is enabled only while both path boxes hold text.
			Assert.True(Ctl("btnGenerate").Enabled);
			Ctl("txtInfFile").Text = "";
			Assert.False(Ctl("btnGenerate").Enabled);
			Ctl("txtRegFile").Text = "";
			Ctl("txtInfFile").Text = "y.inf";
			Assert.False(Ctl("btnGenerate").Enabled);
		}

		[Fact]
		public void SelectRegFileOpensDialogOnMatchingFilter()
		{
			// The dialog's filter follows the current reg path's extension: .txt opens on the
			// regshot filter, and after s.dat is picked the next run opens on All files.
			string[] paths = { Write("s.txt", "", Encoding.ASCII), Write("s.dat", "", Encoding.ASCII) };
			Ctl("txtRegFile").Text = paths[0];
			for (int i = 0; i < 2; i++)
			{
				string filter = null;
				Respond(((Button)Ctl("btnSelectRegFile")).PerformClick, f =>
				{
					filter = Beside(f, "Files of type:").Text;
					Beside(f, "File name:").Text = Path.GetFileName(paths[1 - i]);
					Find<Button>(f).First(b => b.Text == "Open").PerformClick();
				});
				Assert.Equal(i == 0 ? "regshot files(*.txt)" : "All files (*.*)", filter);
				Assert.Equal(paths[1 - i], Ctl("txtRegFile").Text);
			}
		}

		/// <summary>The ComboBox on the same row as the label in Mono's file dialog.</summary>
		static ComboBox Beside(Form f, string label)
		{
			// Matches the ComboBox by equal Top, so it depends on the dialog's layout.
			int top = Find<Label>(f).First(l => l.Text == label).Top;
			return Find<ComboBox>(f).First(c => c.Top == top);
		}

		static IEnumerable<T> Find<T>(Control c) where T : Control
		{
			// Searches depth first and yields descendants before the control itself.
			return c.Controls.Cast<Control>().SelectMany(x => Find<T>(x).Concat(x is T ? new[] { (T)x } : new T[0]));
		}

		[Fact]
		public void DroppedFileSetsPathsOrConverts()
		{
			string reg = Write("d.reg", "REGEDIT4\n", Encoding.ASCII);
			string inf = Path.Combine(dir, "d.inf");
			// Dropping on the text box only fills both paths and converts nothing, while a drop on
			// the Generate button converts even with an empty reg path.
			Assert.Equal(DragDropEffects.Copy, Raise(Ctl("txtRegFile"), "OnDragOver", reg).Effect);
			Raise(Ctl("txtRegFile"), "OnDragDrop", reg);
			Assert.Equal(reg, Ctl("txtRegFile").Text);
			Assert.Equal(inf, Ctl("txtInfFile").Text);
			Assert.False(File.Exists(inf));

			Ctl("txtRegFile").Text = "";
			Assert.Equal(DragDropEffects.Copy, Raise(Ctl("btnGenerate"), "OnDragOver", reg).Effect);
			Answer(() => Raise(Ctl("btnGenerate"), "OnDragDrop", reg));
			Assert.Equal(string.Format(Header, ""), File.ReadAllText(inf));
			Assert.Equal(new[] { "Inf File Generator: Inf file " + inf + " generated" }, shown);
		}

		[Fact]
		public void ExitClosesAndKeepsPaths()
		{
			string reg = Path.Combine(dir, "kept.reg"), inf = Path.Combine(dir, "other.inf");
			Ctl("txtRegFile").Text = reg;
			Ctl("txtInfFile").Text = inf;
			((Button)Ctl("btnExit")).PerformClick();
			Assert.False(form.Visible);
			form.Dispose();
			form = new Form1();
			Assert.Equal(reg, form.Controls["txtRegFile"].Text);
			Assert.Equal(inf, form.Controls["txtInfFile"].Text);
		}

		[Fact]
		public void ConversionRules()
		{
			// 52 bytes give 155 characters, "00,01,...,33", which the expected output breaks at 75
			// and 150: two lines of 25 bytes that end in a comma, then "32,33".
			string hex = string.Join(",", Enumerable.Range(0, 52).Select(i => i.ToString("x2")));
			string reg = Write("r.reg", "REGEDIT4\n\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\Empty]\n\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\A\\B]\n\n"
				+ "[HKEY_LOCAL_MACHINE\\SOFTWARE\\A\\BC]\n\"Multi\"=\"line1\nline2\"\n\"Ctl\"=\"x\x1ay\"\n\"Long\"=hex:" + hex + "\n"
				+ "\"None\"=hex(0):\n\"Res\"=hex(a):01,02\n\"Qw\"=hex(b):01,00,00,00,00,00,00,00\n\n"
				+ "[HKEY_LOCAL_MACHINE\\SOFTWARE\\ControlSet001]\n\n[HKEY_LOCAL_MACHINE\\SYSTEM\\ControlSet003\\Services\\S]\n\"Start\"=dword:00000003\n\n"
				+ "[HKEY_USERS\\S-1-5-18\\Control Panel]\n\"X\"=\"1\"\n\n[HKEY_CLASSES_ROOT\\.abc]\n@=\"abcfile\"\n\n"
				+ "[HKEY_LOCAL_MACHINE\\HARDWARE\\Skip]\n\"Gone\"=\"yes\"\n", Encoding.ASCII);
			// Empty keys stay unless the next key lies beneath them; A\B stays because A\BC is not
			// its child. A control character turns a string into type 0x1 hex bytes, and hex(0)
			// and hex(a) keep their type numbers. Qw and the HARDWARE key have no lines.
			// Software.AddReg appears twice because HKCR comes after other sections.
			Assert.Equal(string.Format(Header, "Rules") + "\n[Software.AddReg]\n0x0, \"Empty\"\n0x0, \"A\\B\"\n"
				+ "0x1, \"A\\BC\",\"Multi\",\"line1\r\nline2\"\n0x1, \"A\\BC\",\"Ctl\",\\\n  78, 1A, 79\n0x3, \"A\\BC\",\"Long\",\\\n"
				+ "  " + hex.Substring(0, 75) + "\\\n  " + hex.Substring(75, 75) + "\\\n  " + hex.Substring(150) + "\n"
				+ "0x0, \"A\\BC\",\"None\"\n0xA, \"A\\BC\",\"Res\",\\\n  01,02\n0x0, \"ControlSet001\"\n\n"
				+ "[SetupReg.AddReg]\n0x4, \"ControlSet001\\Services\\S\",\"Start\", 0x00000003\n\n"
				+ "[Default.AddReg]\n0x1, \"Control Panel\",\"X\",\"1\"\n\n"
				+ "[Software.AddReg]\n0x1, \"Classes\\.abc\",\"\",\"abcfile\"\n", Generate(reg, "Rules"));
		}

		[Fact]
		public void StreamReaderXKeepsLineEndings()
		{
			string path = Path.Combine(dir, "e.txt");
			File.WriteAllText(path, "ab \r\n\r\nlast");
			// ReadLine drops trailing blanks and the line break, and EndingString keeps them, so
			// "ab \r\n" yields "ab" and " \r\n".
			StreamReaderX sr = new StreamReaderX(path, Encoding.ASCII, true);
			Assert.Equal("ab", sr.ReadLine());
			Assert.Equal(" \r\n", sr.EndingString);
			Assert.Equal("", sr.ReadLine());
			Assert.Equal("\r\n", sr.EndingString);
			Assert.Equal("last", sr.ReadLine());
			Assert.Null(sr.ReadLine());
			sr.Close();
		}
	}
}
