/*
 * Reads values from one INI file through the Win32 private-profile functions, passing the file
 * name fixed at construction to each call. Integers come straight from GetPrivateProfileInt;
 * strings are read into a buffer that grows until the value fits.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace DLATest
{
    public class IniFile
    {
        private readonly string _iniFileName;

        public IniFile( string iniFileName )
        {
            _iniFileName = iniFileName;
        }

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileInt( string sectionName, string keyName, int defaultVal, string fileName);
        /// <summary>
        /// A missing file, section or key yields defaultValue.
        /// </summary>
        public int IniReadIntegerValue(string section, string key, int defaultValue)
        {
            return GetPrivateProfileInt(section, key, defaultValue, this._iniFileName);
        }

        [DllImport( "kernel32.dll" )]
        private static extern int GetPrivateProfileString(string sectionName, string keyName, string defaultVal, StringBuilder returnedString, int nSize, string fileName);

        public string IniReadStringValue(string section, string key, string defaultValue )
        {
            int bufferSize = 256;
            StringBuilder tmp = new StringBuilder(bufferSize);
            int charsCopied = GetPrivateProfileString(section, key, defaultValue, tmp, bufferSize, this._iniFileName);

            // GetPrivateProfileString returns nSize minus one when it truncates, so that count
            // means retry; e.g. a 300-character value fills 255 of 256, then fits in 512.
            while (charsCopied + 1 == bufferSize)
            {
                //The StringBuilder buffer size is too small, double it, try again.
                bufferSize *= 2;
                tmp = new StringBuilder(bufferSize);
                charsCopied = GetPrivateProfileString(section, key, defaultValue, tmp, bufferSize, this._iniFileName);
            }

            return tmp.ToString();
        }
    }
}
