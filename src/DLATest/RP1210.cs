/*
 * Loads one adapter vendor's RP1210 library at run time, binds six of its exports to stdcall
 * delegates, and forwards each public method to one of them. The constructor must succeed first;
 * after that Connect stores the client id that Disconnect, ReadMessage, the filter and speed
 * commands and ReadDetailedVersion all pass back to the library. GetErrorMessage is the one call
 * that does not use the client id. Dispose only frees the module handle, and the delegates point
 * into that module, so no method may be called after it.
 */
namespace DLATest
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Wraps one adapter vendor's RP1210 DLL (&lt;adapterName&gt;.dll in the Windows folder) and
    /// one client connection to it.
    /// </summary>
    public class RP1210 : IDisposable
    {
        /// <summary>
        /// Command numbers passed as the first argument of RP1210_SendCommand; each wrapper below
        /// sends one of them for the stored client with its own payload.
        /// </summary>
        private const short SetAllFiltersStatesToPass = 3;
        private const short SetAllFiltersStatesToDiscard = 17;
        private const short GetProtocolConnectionSpeed = 45;

        /// <summary>
        /// Bound once in the constructor and read-only afterwards; each delegate is valid only
        /// while _library is still loaded.
        /// </summary>
        private readonly ClientConnectDelegate _clientConnect;
        private readonly ClientDisconnectDelegate _clientDisconnect;
        private readonly ReadMessageDelegate _readMessage;
        private readonly SendCommandDelegate _sendCommand;
        private readonly ReadDetailedVersionDelegate _readDetailedVersion;
        private readonly GetErrorMsgDelegate _getErrorMsg;
        /// <summary>
        /// Set back to Zero by Dispose, so a second Dispose skips FreeLibrary instead of freeing
        /// the handle twice.
        /// </summary>
        private IntPtr _library;
        /// <summary>
        /// Stays -1 until Connect runs, so methods called before Connect pass -1 to the library.
        /// </summary>
        private short _clientId = -1;

        /// <summary>
        /// Each signature and calling convention must match the export exactly, since the runtime
        /// cannot check them against the native function.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short ClientConnectDelegate(IntPtr hwnd, short deviceId, string protocol, int txBufferSize, int rxBufferSize, short isAppPacketizing);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short ClientDisconnectDelegate(short clientId);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short ReadMessageDelegate(short clientId, byte[] buffer, short bufferSize, short blockOnRead);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short SendCommandDelegate(short command, short clientId, byte[] data, short dataSize);

        /// <summary>
        /// The StringBuilder arguments are marshaled as writable character buffers sized by their
        /// capacity, and the library writes null-terminated text into them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short ReadDetailedVersionDelegate(short clientId, StringBuilder apiVersion, StringBuilder dllVersion, StringBuilder firmwareVersion);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate short GetErrorMsgDelegate(short errorCode, StringBuilder text);

        /// <summary>
        /// Throws when the DLL or one of its exports is missing.
        /// </summary>
        public RP1210(string adapterName)
        {
            // A bare file name leaves the search to the Windows loader; Zero means the file was
            // not found or could not be loaded.
            this._library = LoadLibrary(adapterName + ".dll");
            if (this._library == IntPtr.Zero)
            {
                throw new DllNotFoundException(adapterName + ".dll");
            }

            // The object is never returned if an export is missing, so the caller could not
            // dispose it; Dispose frees the library here before the exception is rethrown.
            try
            {
                this._clientConnect = this.GetExport<ClientConnectDelegate>("RP1210_ClientConnect");
                this._clientDisconnect = this.GetExport<ClientDisconnectDelegate>("RP1210_ClientDisconnect");
                this._readMessage = this.GetExport<ReadMessageDelegate>("RP1210_ReadMessage");
                this._sendCommand = this.GetExport<SendCommandDelegate>("RP1210_SendCommand");
                this._readDetailedVersion = this.GetExport<ReadDetailedVersionDelegate>("RP1210_ReadDetailedVersion");
                this._getErrorMsg = this.GetExport<GetErrorMsgDelegate>("RP1210_GetErrorMsg");
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr module);

        /// <summary>
        /// Returns the client id (0 to 127), or an RP1210 error code (128 and up).
        /// </summary>
        public short Connect(short deviceId, string protocol)
        {
            // The return value is stored whatever it is, so after a failed connect _clientId holds
            // the returned error code rather than a client id.
            this._clientId = this._clientConnect(IntPtr.Zero, deviceId, protocol, 0, 0, 0);
            return this._clientId;
        }

        public short Disconnect()
        {
            // The library handle stays loaded after this call; Dispose frees it separately.
            return this._clientDisconnect(this._clientId);
        }

        public short ReadDetailedVersion(ref string apiVersion, ref string dllVersion, ref string firmwareVersion)
        {
            // Capacity 17 sets the size of the buffer that the library writes each version string
            // into.
            var api = new StringBuilder(17);
            var dll = new StringBuilder(17);
            var firmware = new StringBuilder(17);
            // The strings are copied out whatever the return code is, so after a failure they hold
            // whatever the library left in the buffers, possibly nothing.
            var result = this._readDetailedVersion(this._clientId, api, dll, firmware);
            apiVersion = api.ToString();
            dllVersion = dll.ToString();
            firmwareVersion = firmware.ToString();
            return result;
        }

        /// <summary>
        /// The speed as the adapter reports it, such as "500000".
        /// </summary>
        public string GetConnectionSpeed()
        {
            var speed = new byte[17];
            // The return code is discarded; the speed arrives as zero-padded ASCII, so "500000"
            // followed by eleven zero bytes trims to "500000", and a failed call leaves all zeros
            // and returns "".
            this._sendCommand(GetProtocolConnectionSpeed, this._clientId, speed, (short)speed.Length);
            return Encoding.ASCII.GetString(speed).TrimEnd('\0');
        }

        public short SetAllFilterStatesToPass()
        {
            // Null data with size 0, because this command carries no payload.
            return this._sendCommand(SetAllFiltersStatesToPass, this._clientId, null, 0);
        }

        public short SetAllFilterStatesToDiscard()
        {
            return this._sendCommand(SetAllFiltersStatesToDiscard, this._clientId, null, 0);
        }

        /// <summary>
        /// Returns the bytes read, 0 when nothing waits, or a negative error code.
        /// </summary>
        public short ReadMessage(ref byte[] buffer, short bufferSize, short blockOnRead)
        {
            // The array is pinned and passed directly, so the bytes the library writes land in
            // buffer; bufferSize is not checked against buffer.Length.
            return this._readMessage(this._clientId, buffer, bufferSize, blockOnRead);
        }

        public string GetErrorMessage(short errorCode)
        {
            // The return code is ignored, so an unknown code yields whatever text the library
            // wrote, possibly empty.
            var text = new StringBuilder(80);
            this._getErrorMsg(errorCode, text);
            return text.ToString();
        }

        public void Dispose()
        {
            // Dispose does not call Disconnect; disconnect first, while the library is still
            // loaded.
            if (this._library != IntPtr.Zero)
            {
                FreeLibrary(this._library);
                this._library = IntPtr.Zero;
            }
        }

        private T GetExport<T>(string name) where T : class
        {
            // Zero means the library does not export that name.
            var address = GetProcAddress(this._library, name);
            if (address == IntPtr.Zero)
            {
                throw new EntryPointNotFoundException(name);
            }

            // T is the delegate type passed to GetDelegateForFunctionPointer, so the cast yields
            // the delegate and not null.
            return Marshal.GetDelegateForFunctionPointer(address, typeof(T)) as T;
        }
    }
}
