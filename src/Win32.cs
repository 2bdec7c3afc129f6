/*
 * Exposes the kernel32 routine that reads one named value from an INI-format file into a
 * caller-sized buffer.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SaveScriptState
{
	static class Win32
	{
		[DllImport("kernel32.dll")]
		public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
	}
}
