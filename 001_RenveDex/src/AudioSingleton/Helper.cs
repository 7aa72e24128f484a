using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RenveDex.Managers;

namespace RenveDex.AudioSingleton
{
    /// <summary>
    /// Interop helpers of the singleton audio client.
    /// </summary>
    public static class Helper
    {
        private const string AudioClientDll = "AudioClient.dll";
        private static bool? _audioClientLoaded;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Loads the audio client library once; later calls report the first result.
        /// </summary>
        public static bool CheckLoadAudioClientDLL()
        {
            if (_audioClientLoaded == null)
            {
                bool loaded;
                try
                {
                    loaded = LoadLibrary(AudioClientDll) != IntPtr.Zero;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.LogError("CheckLoadAudioClientDLL:: ", ex.Message);
                    loaded = false;
                }
                if (!loaded)
                {
                    LogManager.Instance.LogError("CheckLoadAudioClientDLL:: unable to load ", AudioClientDll);
                }
                _audioClientLoaded = loaded;
            }
            return _audioClientLoaded.Value;
        }

        /// <summary>
        /// The caller keeps the delegate alive for as long as native code holds the pointer.
        /// </summary>
        public static IntPtr getFunctionPointerForDelegate(Delegate callback)
        {
            return callback == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(callback);
        }

        public static List<T> nativeArrayToList<T>(IntPtr array, int count)
        {
            var list = new List<T>(count);
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < count; i++)
            {
                list.Add((T)Marshal.PtrToStructure(IntPtr.Add(array, i * size), typeof(T)));
            }
            return list;
        }
    }
}
