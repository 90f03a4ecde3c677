/*
 * Thin P/Invoke bindings into the native fmod library. Factory.System_Create has the native call
 * write its handle straight into the handle field of the System value passed out. Debug.Initialize
 * converts the filename to a UTF-8 byte array before calling the native debug initializer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace FMOD
{
	public class VERSION
    {
        public const int    number          = 0x00011010;
		public const string dll			= "fmod"; 
    }

    public struct Factory
    {
		[DllImport(VERSION.dll)]
		static extern RESULT FMOD5_System_Create                   (out IntPtr system);        
        public static RESULT System_Create(out System system)
        {
            return FMOD5_System_Create(out system.handle);
        }
    }
    public struct Debug
    {
		[DllImport(VERSION.dll)]
		static extern RESULT FMOD5_Debug_Initialize(DEBUG_FLAGS flags, DEBUG_MODE mode, DEBUG_CALLBACK callback, byte[] filename);
        public static RESULT Initialize(DEBUG_FLAGS flags, DEBUG_MODE mode, DEBUG_CALLBACK callback, string filename)
        {

            // The helper comes from a shared pool and is disposed when the native call returns,
            // after the byte array has already been handed over.
            using (StringHelper.ThreadSafeEncoding encoding = StringHelper.GetFreeHelper())
            {
                return FMOD5_Debug_Initialize(flags, mode, callback, encoding.byteFromStringUTF8(filename));
            }
        }
    }
}
