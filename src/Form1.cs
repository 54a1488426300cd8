/*
 * Converts a registry export text file into an INF-style listing of AddReg entries, driven from a
 * single Windows Forms window. The form keeps the input and output paths in a per-user registry
 * key between runs: the constructor loads them and OnClosing saves them. btnGenerate_Click reads
 * the input line by line and sorts each key header into a software, system or default section. It
 * then writes one entry per value, tagged with a numeric type flag, and gives a key with no values
 * a bare "0x0" entry. ProcessHex, ProcessBinary and ConvertBinaryToString share the hex fields
 * below, so a hex value can carry on across continuation lines.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.Globalization;

namespace ConvRegToInf
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnSelectRegFile;
		private System.Windows.Forms.Button btnGenerate;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		/// <summary>
		/// Type number taken from "hex(n)" in the current value, or 3 for a plain "hex:" value;
		/// ProcessHex uses it to choose between decoding bytes into text and copying hex text.
		/// </summary>
		int hextype;
		/// <summary>
		/// Opened anew on each generate run and used by every writing method, so WriteHeader and
		/// the hex methods only work while btnGenerate_Click has it open.
		/// </summary>
		StreamWriter OutInfFile;
		/// <summary>
		/// Set from the input's first line; when true, hex string data is read as two bytes per
		/// character, low byte first.
		/// </summary>
		bool HexIsUnicode;
		/// <summary>
		/// Characters decoded from hex string data and not yet written; ProcessBinary grows it by
		/// 4096 when full, and arrHexUsed counts the valid entries.
		/// </summary>
		char[] arrHex;
		int arrHexUsed;
		/// <summary>
		/// Two-byte character being built, low byte first, while HexIsUnicode is set.
		/// </summary>
		int CurrentHexCode;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtRegFile;
		private System.Windows.Forms.TextBox txtInfFile;

		// components
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// True when the next byte starts a new two-byte pair; it is kept across continuation
		/// lines, so a pair can be split over two lines.
		/// </summary>
		bool FirstInHexPair;

		/// <summary>
		/// Output section for a key; Idle means the key and its values are ignored.
		/// </summary>
		private enum State {Idle, InSoftware, InSystem, InDefault};
		State	eState;
		string	strCurrentKey = "";
		/// <summary>
		/// True while the last hex line ended with a backslash, so the next input line is treated
		/// as more of that value.
		/// </summary>
		bool	InHex = false;
		/// <summary>
		/// Records whether the current key has produced any entry; when false, the key gets a bare
		/// "0x0" line.
		/// </summary>
		bool	ValueWritten = false;
		/// <summary>
		/// Section whose header was written last, so WriteHeader writes a header only when the
		/// section changes.
		/// </summary>
		State	eHeader;
		MessageBoxDlg mbox = new MessageBoxDlg();
		private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// True when the input is the report format recognised in btnGenerate_Click; conversion
		/// then stops at the report's dashed separator line.
		/// </summary>
		bool RegshotReport = false;

		public Form1()
		{
			//
			// Required for Win32 Form Windows Designer support
			//
			InitializeComponent();

			// Get prefered settings from registry
			RegistryKey SoftwareKey = Registry.CurrentUser.CreateSubKey("Software");
			// CreateSubKey opens each key, or creates it if missing, so the chain exists before
			// GetValue and before OnClosing saves to it.
			RegistryKey AppVELVIMEXKey = SoftwareKey.CreateSubKey("VELVIMEX Applications");
			RegistryKey ConvRegToInfKey = AppVELVIMEXKey.CreateSubKey("ConvRegToInf");

			// Setting the reg path fires txtRegFile_TextChanged, which fills the inf box with a
			// derived name; the next line runs after it, so a saved inf name replaces that derived
			// one.
			txtRegFile.Text = (string)ConvRegToInfKey.GetValue("RegFileName");
			txtInfFile.Text = (string)ConvRegToInfKey.GetValue("InfFileName");
			ConvRegToInfKey.Close();
			AppVELVIMEXKey.Close();
			SoftwareKey.Close();
			// Small starting buffer; ProcessBinary enlarges it as needed.
			arrHex = new char[64];
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtRegFile = new System.Windows.Forms.TextBox();
			this.btnSelectRegFile = new System.Windows.Forms.Button();
			this.btnGenerate = new System.Windows.Forms.Button();
			this.btnExit = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.txtInfFile = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Reg File:";
			// 
			// txtRegFile
			// 
			this.txtRegFile.AllowDrop = true;
			this.txtRegFile.Location = new System.Drawing.Point(88, 24);
			this.txtRegFile.Name = "txtRegFile";
			this.txtRegFile.Size = new System.Drawing.Size(352, 20);
			this.txtRegFile.TabIndex = 1;
			this.txtRegFile.Text = "";
			this.txtRegFile.DragOver += new System.Windows.Forms.DragEventHandler(this.txtRegFile_DragOver);
			this.txtRegFile.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtRegFile_DragDrop);
			this.txtRegFile.TextChanged += new System.EventHandler(this.txtRegFile_TextChanged);
			// 
			// btnSelectRegFile
			// 
			this.btnSelectRegFile.Location = new System.Drawing.Point(64, 120);
			this.btnSelectRegFile.Name = "btnSelectRegFile";
			this.btnSelectRegFile.Size = new System.Drawing.Size(75, 32);
			this.btnSelectRegFile.TabIndex = 3;
			this.btnSelectRegFile.Text = "Select Reg File";
			this.btnSelectRegFile.Click += new System.EventHandler(this.btnSelectRegFile_Click);
			// 
			// btnGenerate
			// 
			this.btnGenerate.AllowDrop = true;
			this.btnGenerate.Location = new System.Drawing.Point(200, 120);
			this.btnGenerate.Name = "btnGenerate";
			this.btnGenerate.Size = new System.Drawing.Size(75, 32);
			this.btnGenerate.TabIndex = 4;
			this.btnGenerate.Text = "Generate Inf File";
			this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
			this.btnGenerate.DragDrop += new System.Windows.Forms.DragEventHandler(this.btnGenerate_DragDrop);
			this.btnGenerate.DragOver += new System.Windows.Forms.DragEventHandler(this.btnGenerate_DragOver);
			// 
			// btnExit
			// 
			this.btnExit.Location = new System.Drawing.Point(336, 120);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(75, 32);
			this.btnExit.TabIndex = 5;
			this.btnExit.Text = "Exit";
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// txtInfFile
			// 
			this.txtInfFile.Location = new System.Drawing.Point(88, 56);
			this.txtInfFile.Name = "txtInfFile";
			this.txtInfFile.Size = new System.Drawing.Size(352, 20);
			this.txtInfFile.TabIndex = 2;
			this.txtInfFile.Text = "";
			this.txtInfFile.TextChanged += new System.EventHandler(this.txtInfFile_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 60);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 23);
			this.label2.TabIndex = 6;
			this.label2.Text = "Inf File:";
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(88, 88);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(352, 20);
			this.txtDescription.TabIndex = 7;
			this.txtDescription.Text = "";
			this.txtDescription.TextChanged += new System.EventHandler(this.txtDescription_TextChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 88);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 23);
			this.label3.TabIndex = 8;
			this.label3.Text = "Description:";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 174);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtInfFile);
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.btnGenerate);
			this.Controls.Add(this.btnSelectRegFile);
			this.Controls.Add(this.txtRegFile);
			this.Controls.Add(this.label1);
			this.Name = "Form1";
			this.Text = "Convert Reg File to PEBuilder 3 Inf File";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}


		private void btnExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Stores both current paths in the key that the constructor made sure exists.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Save paths
			RegistryKey ConvRegToInfKey = Registry.CurrentUser.OpenSubKey(@"Software\VELVIMEX Applications\ConvRegToInf", true);
			ConvRegToInfKey.SetValue("RegFileName", txtRegFile.Text);
			ConvRegToInfKey.SetValue("InfFileName", txtInfFile.Text);
			ConvRegToInfKey.Close();
		}

		private void btnSelectRegFile_Click(object sender, System.EventArgs e)
		{
			// Picks the filter that matches the current extension: "txt" selects 2, "reg" or no
			// extension keeps 1, and anything else selects 3.
			openFileDialog1.FilterIndex = 1;
			if (txtRegFile.Text.Length != 0)
			{
				openFileDialog1.FileName = txtRegFile.Text;
				int iDotPos = txtRegFile.Text.LastIndexOf(".");
				// if there's an extension handle it.
				if (iDotPos != -1)
				{
					string strExt = txtRegFile.Text.Substring(iDotPos+1).ToLower();
					if (strExt == "txt")
					{
						openFileDialog1.FilterIndex = 2;
					}
					// anything other than .reg or .txt set the filter on Any File. (1 is the default)
					else if (strExt != "reg")
					{
						openFileDialog1.FilterIndex = 3;
					}
				}
			}
			else
			{
				// An empty box starts browsing at the drive root; otherwise the current path
				// preselects the file.
				openFileDialog1.InitialDirectory = @"c:\";
			}
			openFileDialog1.Filter = "reg files (*.reg)|*.reg|regshot files(*.txt)|*.txt|All files (*.*)|*.*" ;
			openFileDialog1.RestoreDirectory = true ;

			DialogResult result = openFileDialog1.ShowDialog();
			if (result == DialogResult.OK)
			{
				txtRegFile.Text = openFileDialog1.FileName;
			}
		}

		/// <summary>
		/// Writes the buffered characters as one quoted field with a leading comma, doubling any
		/// embedded quotes. For example, the buffer A"B becomes ,"A""B" and an empty buffer becomes
		/// ,"".
		/// </summary>
		private void ConvertBinaryToString()
		{
			if (arrHexUsed == 0)
			{
				OutInfFile.Write(",\"\"");
				return;
			}
			string strHex = new string(arrHex, 0, arrHexUsed);
			strHex = strHex.Replace("\"", "\"\"");
			OutInfFile.Write(",\"" + strHex + "\"");
			arrHexUsed = 0;
		}

		/// <summary>
		/// Adds one character code to the buffer. For type 7, a zero code instead closes the
		/// current string as its own field, so the codes 41,0,42 give ,"A" and leave B buffered.
		/// </summary>
		private void ProcessBinary(int num)
		{
			if (arrHex.GetLength(0) == arrHexUsed)
			{
				char[] arrTemp = new char[arrHex.GetLength(0) + 4096];
				arrHex.CopyTo(arrTemp, 0);
				arrHex = arrTemp;
			}
			// The growth check comes first, so a zero code that flushes the buffer still leaves it
			// with spare room.
			if (hextype == 7 && num == 0)
			{
				ConvertBinaryToString();
				return;
			}
			arrHex[arrHexUsed] = Convert.ToChar(num);
			arrHexUsed++;
		}

		/// <summary>
		/// Handles one line of hex data starting at ptr: just after the colon on the value's own
		/// line, or at 0 on a continuation line. Types 2 and 7 are decoded into quoted text fields
		/// on the entry's line; any other type has its hex text copied onto indented lines.
		/// </summary>
		private void ProcessHex(string input, int ptr)
		{
			string strTest = input.Substring(ptr);
			InHex = strTest.EndsWith(@"\");

			int iLen = input.Length;
			if (hextype == 2 || hextype == 7)
			{
				// On the value's final line, a trailing comma is dropped so the last byte is seen
				// as the end of the line.
				if (!InHex && iLen > 0 && input[iLen-1] == ',')
				{
					iLen--;
				}
				while (ptr < iLen && char.IsWhiteSpace(input[ptr]))
				{
					ptr++;
				}
				while (ptr != iLen && '\\' != input[ptr])
				{
					int result = 0;
					int i;
					// Reads two hex digits and expects upper case, which the callers that reach
					// this path supply by passing the upper-cased line. For example, "4A" gives
					// 4*16+10 = 74.
					for (i=0; i<2; i++)
					{
						int nTemp;
						char c = input[ptr];
						if (c >= '0' && c <= '9')
						{
							nTemp = c - '0';
						}
						else
						{
							nTemp = c - 'A' + 10;
						}
						result *= 16;
						result += nTemp;
						ptr++;
					}
					// skip spaces
					bool EndOfLast = false;
					while ((ptr < iLen) && char.IsWhiteSpace(input[ptr]))
					{
						ptr++;
					}
					// No comma after this byte means it is the last one on the line, whether a
					// backslash or the line end follows.
					if ((ptr == iLen) || (input[ptr] != ','))
					{
						EndOfLast = true;
					}

					// Pairs bytes low byte first, so "41,00" becomes code 0x41.
					if (HexIsUnicode)
					{
						if (FirstInHexPair)
						{
							CurrentHexCode = result;
							FirstInHexPair = false;
						}
						else
						{
							CurrentHexCode += 256 * result;
							FirstInHexPair = true;
							// The final zero code of a type 7 value ends the whole list, so it is
							// dropped rather than emitting an empty string.
							if (!InHex && EndOfLast && hextype == 7 && CurrentHexCode == 0)
							{
								break;
							}
							ProcessBinary(CurrentHexCode);
						}
					}
					else
					{
						// For single-byte data, a final zero that follows an already flushed
						// string is the list terminator and is skipped.
						if (!InHex && EndOfLast && hextype == 7 && result == 0 && arrHexUsed == 0)
						{
							break;
						}
						ProcessBinary(result);
					}

					if (EndOfLast)
					{
						break;
					}

					// skip to next byte
					ptr++;
					// skip spaces between bytes
					while (ptr < iLen && char.IsWhiteSpace(input[ptr]))
					{
						ptr++;
					}
				}

				// At the end of the value, type 2 drops one trailing zero and always writes its
				// field, even when empty. Type 7 writes only leftover characters. The newline then
				// ends the entry.
				if (!InHex)
				{
					if (hextype == 2)
					{
						if (arrHexUsed > 0 && arrHex[arrHexUsed-1] == 0)
						{
							arrHexUsed--;
						}
						ConvertBinaryToString();
					}
					else if (arrHexUsed > 0)
					{
						ConvertBinaryToString();
					}
					OutInfFile.WriteLine("");
					ValueWritten = true;
				}
			}
			else
			{
				// Other types copy the hex text itself. Middle lines keep their trailing
				// backslash; the final line is cut into 75-character pieces ending in a backslash,
				// so 160 characters become 75, 75 and 10.
				strTest = strTest.Trim();
				if (strTest.EndsWith(","))
				{
					strTest = strTest.Substring(0, strTest.Length-1);
				}
				if (!InHex)
				{
					while (strTest.Length > 75)
					{
						OutInfFile.WriteLine("  " + strTest.Substring(0, 75) + "\\");
						strTest = strTest.Substring(75);
					}
					ValueWritten = true;
				}
				OutInfFile.WriteLine("  " + strTest);
			}
		}

		/// <summary>
		/// Writes a blank line and the section name, but only when eSection differs from the last
		/// written section. Calls with the same section in a row write nothing.
		/// </summary>
		private void WriteHeader(State eSection)
		{
			if (eSection != eHeader)
			{
				OutInfFile.WriteLine("");
				switch (eSection)
				{
					case State.InSystem:
						OutInfFile.WriteLine("[SetupReg.AddReg]");
						break;
					case State.InSoftware:
						OutInfFile.WriteLine("[Software.AddReg]");
						break;
					case State.InDefault:
						OutInfFile.WriteLine("[Default.AddReg]");
						break;
				}
				eHeader = eSection;
			}
		}

		private void btnGenerate_Click(object sender, System.EventArgs e)
		{
			if (!File.Exists(txtRegFile.Text))
			{
				mbox.Show(this, "Registry file does not exist.", "File Open Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (File.Exists(txtInfFile.Text))
			{
				DialogResult result = mbox.Show(this, "Inf file already exists. Overwrite?.", "File Exists", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (result == DialogResult.No)
				{
					return;
				}
				mbox.Hide();
				Refresh();
			}
			// open input file
			Encoding enc = Encoding.GetEncoding(0);
			StreamReaderX InRegFile;
			try
			{
				InRegFile = new StreamReaderX(txtRegFile.Text, enc, true);
			}
			catch
			{
				InRegFile = null;
			}
			if (null == InRegFile)
			{
				mbox.Show(this, "Registry file could not be opened.", "File Open Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			CompareInfo comp = CultureInfo.InvariantCulture.CompareInfo;
			string line = InRegFile.ReadLine();
			if (null == line)
			{
				mbox.Show(this, "Input reg file is empty.", "File Open Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				InRegFile.Close();
				return;
			}
			RegshotReport = false;
			// The first line decides how hex text is read. The report format is scanned forward to
			// its embedded version-4 header, and key parsing starts after it.
			if (line == "REGEDIT4")
			{
				HexIsUnicode = false;
			}
			else if (line == "Windows Registry Editor Version 5.00")
			{
				HexIsUnicode = true;
			}
			else if (line == "Regshot 1.7")
			{
				RegshotReport = true;
				HexIsUnicode = false;
				// find REGEDIT4
				while ((line = InRegFile.ReadLine()) != null)
				{
					if (line == "REGEDIT4")
					{
						break;
					}
				}
			}
			// open output file
			try
			{
				OutInfFile = new StreamWriter(txtInfFile.Text, false, enc);
			}
			catch
			{
				OutInfFile = null;
			}
			if (null == OutInfFile)
			{
				mbox.Show(this, "Inf output file could not be opened.", "File Open Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				InRegFile.Close();
				return;
			}
			// Disabled for the run and enabled again only after a full conversion.
			btnGenerate.Enabled = false;
			// These prefixes are upper case because they are matched against the upper-cased copy
			// of each line.
			string strLocalMachine = @"[HKEY_LOCAL_MACHINE\";
			string strSystem = @"[HKEY_LOCAL_MACHINE\SYSTEM\CURRENTCONTROLSET\";
			string strSystem2 = @"[HKEY_LOCAL_MACHINE\SYSTEM\CONTROLSET002\";
			string strSystem3 = @"[HKEY_LOCAL_MACHINE\SYSTEM\CONTROLSET003\";
			string strDefault = @"[HKEY_CURRENT_USER\";
			string strClasses = @"[HKEY_CLASSES_ROOT\";
			string strUsers = @"[HKEY_USERS\";
			string strItem = "";
			// The section of the key named by strCurrentKey.
			State eKeyState = State.Idle;
			// These fields outlive a run, so each run resets them before parsing.
			eState = State.Idle;
			eHeader = State.Idle;
			InHex = false;
			strCurrentKey = "";
			ValueWritten = false;
			OutInfFile.WriteLine("[Version]");
			OutInfFile.WriteLine("Signature= \"$Windows NT$\"");
			OutInfFile.WriteLine("");
			OutInfFile.WriteLine("[PEBuilder]");
			OutInfFile.WriteLine("Name=\"" + txtDescription.Text + "\"");
			OutInfFile.WriteLine("Enable=1");
			while ((line = InRegFile.ReadLine()) != null)
			{
				// Blank and ';' lines are dropped before the continuation check, so they are
				// skipped even in the middle of a hex value.
				line = line.TrimStart();
				if (line.Length == 0)
				{
					continue;
				}
				if (RegshotReport && line == "----------------------------------")
				{
					break;
				}
				// Matching uses this upper-cased copy, while key names and values are taken from
				// the original line so they keep their case.
				string strLine = line.ToUpper();
				if (';' == line[0])
				{
					continue;
				}
				if (InHex)
				{
					ProcessHex(strLine, 0);
					continue;
				}
				// KeyName
				if ('[' == line[0])
				{
					string strPrevKeyName = strCurrentKey;
					eState = State.Idle;
					// Keys under the local machine hive are sorted by their first subkey: SOFTWARE
					// goes to the software section, SYSTEM to the system section, and anything
					// else stays Idle and its values are skipped.
					if (strLine.StartsWith(strLocalMachine))
					{
						int nLPos = strLine.IndexOf('\\', strLocalMachine.Length);
						if (nLPos == -1)
						{
							continue;
						}
						String strTemp = strLine.Substring(strLocalMachine.Length, nLPos-strLocalMachine.Length);
						if (strTemp == "SOFTWARE")
						{
							eState = State.InSoftware;
							strCurrentKey = line.Substring(nLPos+1).TrimEnd(']');
						}
						else if (strTemp == "SYSTEM")
						{
							eState = State.InSystem;
							// The current control set and sets 002 and 003 are all written as
							// ControlSet001. For example,
							// [HKEY_LOCAL_MACHINE\SYSTEM\CONTROLSET002\Services\X] becomes
							// ControlSet001\Services\X; the "-1" removes the closing bracket, and
							// sets 002 and 003 have prefixes of equal length.
							if (strLine.StartsWith(strSystem))
							{
								strCurrentKey = @"ControlSet001\" + line.Substring(strSystem.Length, line.Length-strSystem.Length-1);
							}
							else if (strLine.StartsWith(strSystem2) || strLine.StartsWith(strSystem3))
							{
								strCurrentKey = @"ControlSet001\" + line.Substring(strSystem2.Length, line.Length-strSystem2.Length-1);
							}
							else
							{
								strCurrentKey = line.Substring(nLPos+1).TrimEnd(']');
							}
						}
					}
					else if (strLine.StartsWith(strDefault))
					{
						// Current-user keys go to the default section with the hive prefix
						// removed.
						strCurrentKey = line.Substring(strDefault.Length).TrimEnd(']');
						eState = State.InDefault;
					}
					else if (strLine.StartsWith(strClasses))
					{
						// Class keys go to the software section under "Classes\".
						strCurrentKey = @"Classes\" + line.Substring(strClasses.Length).TrimEnd(']');
						eState = State.InSoftware;
					}
					else if (strLine.StartsWith(strUsers))
					{
						// Under the users hive, the first component (the user's subkey) is
						// dropped. For example, [HKEY_USERS\.DEFAULT\Control Panel] becomes
						// "Control Panel" in the default section.
						int nLPos = strLine.IndexOf('\\', strUsers.Length);
						if (nLPos == -1)
						{
							continue;
						}
						strCurrentKey = line.Substring(nLPos+1).TrimEnd(']');
						eState = State.InDefault;
					}

					// A key that got no values is still written as a "0x0" line, unless the new
					// key lies under it. The trailing backslash keeps "A\B" from matching "A\BC".
					// For example, "A\B" followed by "A\B\C" writes nothing.
					// The line goes under the empty key's own section, and a key in another
					// section never lies under it.
					if (eState != State.Idle && strPrevKeyName.Length > 0 && !ValueWritten)
					{
						String strTestPrev = strPrevKeyName + "\\";
						String strTestCur = strCurrentKey + "\\";
						if (strTestCur.Length > strTestPrev.Length)
						{
							strTestCur = strCurrentKey.Substring(0, strTestPrev.Length);
						}
						if (strTestPrev != strTestCur || eKeyState != eState)
						{
							WriteHeader(eKeyState);
							OutInfFile.WriteLine("0x0, \"" + strPrevKeyName + "\"");
						}
					}
					// Ignored keys change neither strCurrentKey nor eKeyState, so both keep
					// describing the last accepted key.
					if (eState != State.Idle)
					{
						eKeyState = eState;
					}
					ValueWritten = false;
				}
				else if (eState != State.Idle)
				{
					// The section header is written just before the first line that belongs to it.
					WriteHeader(eState);
					int nPos = 1;
					int nLen = line.Length;
					// "@" names the default value, written as an empty name. A quoted name is
					// scanned to its closing quote, stepping over each backslash escape pair.
					if ('@' == line[0])
					{
						strItem = "";
					}
					else if ('"' == line[0])
					{
						while (nPos < nLen)
						{
							if ('\\' == line[nPos])
							{
								nPos += 2;
							}
							else if ('"' == line[nPos])
							{
								strItem = line.Substring(1, nPos-1);
								nPos++;
								break;
							}
							else
							{
								nPos++;
							}
						}
					}
					// A name with no closing quote ends up at the line end, and the line is
					// skipped.
					if (nPos == nLen)
					{
						continue;
					}
					while (nPos < nLen && line[nPos] != '=')
					{
						nPos++;
					}
					if (nPos == nLen)
					{
						continue;
					}
					nPos++;
					while (nPos < nLen && char.IsWhiteSpace(line[nPos]))
					{
						nPos++;
					}
					if (nPos == nLen)
					{
						continue;
					}
					// now we are at the value
					// process string
					strItem = strItem.Replace(@"\\", @"\");
					strItem = strItem.Replace(@"\""", "\"\"");
					// A quoted value ends on this line if its last character is a quote. Otherwise
					// the following lines, joined by the reader's line ending, are collected up to
					// the first unescaped quote.
					if ('"' == line[nPos])
					{
						int nFirstPos = ++nPos;
						nPos = nLen-1;
						string strTemp;
						// if not terminated, look for next line
						if (nFirstPos == nLen || line[nPos] != '"')
						{
							if (nFirstPos != nLen)
							{
								strTemp = line.Substring(nFirstPos) + InRegFile.EndingString;
							}
							else
							{
								strTemp = InRegFile.EndingString;
							}
							while ((line = InRegFile.ReadLine()) != null)
							{
								nPos = 0;
								nLen = line.Length;
								if (nLen == 0)
								{
									strTemp += InRegFile.EndingString;
									continue;
								}
								// A backslash steps over the next character, so an escaped quote
								// does not end the value.
								while (nPos < nLen)
								{
									if (line[nPos] == '\\')
									{
										nPos++;
									}
									else if (line[nPos] == '"')
									{
										break;
									}
									nPos++;
								}
								if (nPos != nLen)
								{
									strTemp += line.Substring(0, nPos);
									break;
								}
								else
								{
									strTemp += line;
									strTemp += InRegFile.EndingString;
								}
							}
						}
						else
						{
							strTemp = line.Substring(nFirstPos, nPos-nFirstPos);
						}
						strTemp = strTemp.Replace(@"\\", @"\");
						strTemp = strTemp.Replace(@"\""", "\"\"");
						// A value that names %systemdrive% or %systemroot%, matched without regard
						// to case, gets type flag 0x2 instead of 0x1.
						int nPosSrc = comp.IndexOf(strTemp, "%systemdrive%", CompareOptions.IgnoreCase);
						if (nPosSrc < 0)
						{
							nPosSrc = comp.IndexOf(strTemp, "%systemroot%", CompareOptions.IgnoreCase);
						}
						// A value holding character code 26 is written as comma-separated hex
						// codes, one per character. For example, "A" followed by code 26 gives
						// "41, 1A".
						if (strTemp.IndexOf(Convert.ToChar(26)) >= 0)
						{
							// The codes are of the value itself, so its quotes are not doubled.
							strTemp = strTemp.Replace("\"\"", "\"");
							if (nPosSrc < 0)
							{
								OutInfFile.WriteLine("0x1, \"" + strCurrentKey + "\",\"" + strItem + "\",\\");
							}
							else
							{
								OutInfFile.WriteLine("0x2, \"" + strCurrentKey + "\",\"" + strItem + "\",\\");
							}
							OutInfFile.Write("  ");
							for (int i=0; i<strTemp.Length; i++)
							{
								if (i != 0)
								{
									OutInfFile.Write(", ");
								}
								int num = Convert.ToInt32(strTemp[i]);
								OutInfFile.Write(num.ToString("X2"));
							}
							OutInfFile.WriteLine("");
						}
						else
						{
							if (nPosSrc < 0)
							{
								OutInfFile.WriteLine("0x1, \"" + strCurrentKey + "\",\"" + strItem + "\",\"" + strTemp + "\"");
							}
							else
							{
								OutInfFile.WriteLine("0x2, \"" + strCurrentKey + "\",\"" + strItem + "\",\"" + strTemp + "\"");
							}
						}

						ValueWritten = true;
					}
					else
					{
						// An unquoted value must be a dword, a plain hex value or a typed hex
						// value; anything else writes nothing.
						string strTest = strLine.Substring(nPos);
						if (strTest.StartsWith("DWORD"))
						{
							nPos += 5;
							while (nPos < nLen && line[nPos] != ':')
							{
								nPos++;
							}
							if (nPos == nLen)
							{
								continue;
							}
							nPos++;
							while (nPos < nLen && char.IsWhiteSpace(line[nPos]))
							{
								nPos++;
							}
							if (nPos == nLen)
							{
								continue;
							}
							strTest = line.Substring(nPos);
							// The text after the colon is copied unchanged after "0x".
							OutInfFile.WriteLine("0x4, \"" + strCurrentKey + "\",\"" + strItem + "\", 0x" + strTest);
							ValueWritten = true;
						}
						else if (strTest.StartsWith("HEX"))
						{
							nPos += 3;
							while (nPos < nLen && char.IsWhiteSpace(line[nPos]))
							{
								nPos++;
							}
							if (nPos == nLen)
							{
								continue;
							}
							// A plain "hex:" value uses flag 0x3. With no data, the entry has no
							// data field; otherwise its text is copied through ProcessHex.
							if (line[nPos] == ':')
							{
								if (nPos+1 == nLen)
								{
									OutInfFile.WriteLine("0x3, \"" + strCurrentKey + "\",\"" + strItem + "\"");
									ValueWritten = true;
								}
								else
								{
									OutInfFile.WriteLine("0x3, \"" + strCurrentKey + "\",\"" + strItem + "\",\\");
									hextype = 3;
									ProcessHex(line, nPos+1);
								}
							}
							else if (line[nPos] == '(')
							{
								// hex data type
								nPos++;
								int nFirstPos = nPos;
								while (nPos < nLen && line[nPos] != ')')
								{
									nPos++;
								}
								if (nPos == nLen)
								{
									continue;
								}
								string strType = line.Substring(nFirstPos, nPos-nFirstPos);
								// hex(a) is the only non-decimal type accepted. Any other
								// non-numeric type skips the line, as does a decimal type with no
								// entry form below.
								if (strType == "a" || strType == "A")
								{
									hextype = 10;
								}
								else
								{
									try
									{
										hextype = Convert.ToInt32(strType);
									}
									catch
									{
										continue;
									}
								}
								// Type 0 writes a bare entry and ignores any data.
								if (hextype == 0)
								{
									OutInfFile.WriteLine("0x0, \"" + strCurrentKey + "\",\"" + strItem + "\"");
									ValueWritten = true;
								}
								else
								{
									nPos++;
									while (nPos < nLen && line[nPos] != ':')
									{
										nPos++;
									}
									if (nPos == nLen)
									{
										continue;
									}
									nPos++;
									while (nPos < nLen && char.IsWhiteSpace(line[nPos]))
									{
										nPos++;
									}
									if (nPos == nLen)
									{
										continue;
									}
									// Decoding state is reset before each typed hex value.
									arrHexUsed = 0;
									CurrentHexCode = 0;
									FirstInHexPair = true;
									// Types 2 and 7 end without a newline because ProcessHex
									// appends their quoted fields to the same line. The other
									// accepted types end with a backslash and take their data on
									// the next lines. Any type not listed skips the line.
									if (hextype == 2)
									{
										OutInfFile.Write("0x2, \"" + strCurrentKey + "\",\"" + strItem + "\"");
									}
									else if (hextype == 3)
									{
										OutInfFile.WriteLine("0x3, \"" + strCurrentKey + "\",\"" + strItem + "\",\\");
									}
									else if (hextype == 7)
									{
										OutInfFile.Write("0x7, \"" + strCurrentKey + "\",\"" + strItem + "\"");
									}
									else if (hextype == 8)
									{
										OutInfFile.WriteLine("0x8, \"" + strCurrentKey + "\",\"" + strItem + "\",\\");
									}
									else if (hextype == 9)
									{
										OutInfFile.WriteLine("0x9, \"" + strCurrentKey + "\",\"" + strItem + "\",\\");
									}
									else if (hextype == 10)
									{
										OutInfFile.WriteLine("0xA, \"" + strCurrentKey + "\",\"" + strItem + "\",\\");
									}
									else
									{
										continue;
									}
									ProcessHex(strLine, nPos);
								}
							}
						}
					}
				}
			}
			// The last key has no next key to write its 0x0 line.
			if (eState != State.Idle && strCurrentKey.Length > 0 && !ValueWritten)
			{
				WriteHeader(eState);
				OutInfFile.WriteLine("0x0, \"" + strCurrentKey + "\"");
			}
			// cleanup
			InRegFile.Close();
			OutInfFile.Close();
			btnGenerate.Enabled = true;
			mbox.Show(this, "Inf file " + txtInfFile.Text + " generated", "Inf File Generator");
		}

		/// <summary>
		/// Needs both paths; the description is not required, though changing it also runs this
		/// check.
		/// </summary>
		private void EnableGenerate()
		{
			if (txtRegFile.Text.Length != 0 && txtInfFile.Text.Length != 0)
			{
				btnGenerate.Enabled = true;
			}
			else
			{
				btnGenerate.Enabled = false;
			}
		}
		/// <summary>
		/// Replaces everything after the last dot with ".inf", or appends ".inf" when there is no
		/// dot, so C:\x\a.reg becomes C:\x\a.inf. This replaces any inf path the user typed.
		/// </summary>
		private void txtRegFile_TextChanged(object sender, System.EventArgs e)
		{
			string strInf = txtRegFile.Text;
			// set inf file name
			int iDotPos = strInf.LastIndexOf(".");
			if (iDotPos != -1)
			{
				strInf = strInf.Substring(0, iDotPos) + ".inf";
			}
			else
			{
				strInf += ".inf";
			}
			txtInfFile.Text = strInf;
			EnableGenerate();
		}

		private void txtInfFile_TextChanged(object sender, System.EventArgs e)
		{
			EnableGenerate();
		}

		private void txtDescription_TextChanged(object sender, System.EventArgs e)
		{
			EnableGenerate();
		}

		private void txtRegFile_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Accepts a file drop when the source allows copy or move, and always shows the copy
			// cursor.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				if ((e.AllowedEffect & DragDropEffects.Copy) != 0 || (e.AllowedEffect & DragDropEffects.Move) != 0)
					e.Effect = DragDropEffects.Copy;
		}

		private void txtRegFile_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				string[] fileList = (string[]) e.Data.GetData(DataFormats.FileDrop);

				// Only the first dropped file is used.
				txtRegFile.Text = fileList[0];
			}
		}

		private void btnGenerate_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				if ((e.AllowedEffect & DragDropEffects.Copy) != 0 || (e.AllowedEffect & DragDropEffects.Move) != 0)
					e.Effect = DragDropEffects.Copy;
		}

		private void btnGenerate_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				string[] fileList = (string[]) e.Data.GetData(DataFormats.FileDrop);

				txtRegFile.Text = fileList[0];
				// Setting the path fires txtRegFile_TextChanged, which also sets the inf name, and
				// the conversion then runs at once. The null event arguments are not read by
				// btnGenerate_Click.
				btnGenerate_Click(sender, null);
			}
		}
	}
}
