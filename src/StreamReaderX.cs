/*
 * Reads a file one character at a time and returns each line without its newline and any carriage
 * returns, tabs or spaces before it, keeping those stripped characters in EndingString so they can
 * be written back.
 */
using System.IO;
using System.Text;

namespace ConvRegToInf
{
	/// <summary>
	/// To be able to keep and restore original char endings.
	/// </summary>
	public class StreamReaderX
	{
		/// <summary>
		/// Set by each ReadLine that finds a newline; left unchanged when the file ends without
		/// one.
		/// </summary>
		public string EndingString;
		StreamReader sr;
		StringBuilder sb;
		char[] c;

		public StreamReaderX(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks) {
			sr = new StreamReader(path, encoding, detectEncodingFromByteOrderMarks);
			sb = new StringBuilder();
			sb.Capacity = 1024;
			sb.Length = 0;
			c = new char[1];
		}

		public void Close() {
			sr.Close();
		}

		public string ReadLine() {
			sb.Length = 0;
			int i;
			int j;
			char ch;
			do {
				j = sr.Read(c, 0, 1);
				if (j==0) {
					if (sb.Length>0) return sb.ToString();
					return null;
				}
				sb.Append(c[0]);
			}
			while (c[0]!='\n');

			//
			// searching real end of line...
			//
			
			i = sb.Length-2;
			if (i<0) {
				EndingString = "\n";
				return "";
			}
			// For "abc \r\n", i starts on '\r', steps past the space and stops on 'c' at 2, so
			// EndingString becomes " \r\n".
			while (i>0) {
				ch = sb[i];
				if (ch=='\r') {
					i--;
				}
				else if (ch=='\t') {
					i--;
				}
				else if (ch==' ') {
					i--;
				}
				else break;
			}

			//
			// keeping end of line chars (\r\n or \r\n\t or...)
			// 
			
			ch = sb[i];
			// Only true when the scan reached position zero, so the whole line is ending
			// characters.
			if ((ch=='\r') || (ch=='\t') || (ch==' ')) {
				int l = sb.Length-i;
				EndingString = sb.ToString(i, l);
				sb.Remove(i, l);
			}
			else if (i+1!=sb.Length) {
				int l = sb.Length-i-1;
				EndingString = sb.ToString(i+1, l);
				sb.Remove(i+1, l);
			}
			else EndingString = "\n";

			return sb.ToString();
		}
	}
}
