// Part of the SDK stand-ins (see README): the native memory that their callbacks carry. Bytes, ints and
// floats lie packed; strings are an array of pointers to zero-terminated UTF-16 strings.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Cmedia
{
    internal static class NativeArray
    {
        /// <summary>
        /// Copies data into native memory, hands it to call, and frees it when call returns.
        /// </summary>
        public static void Send(Array data, Action<IntPtr> call)
        {
            int size = data is string[] ? IntPtr.Size : Marshal.SizeOf(data.GetType().GetElementType());
            IntPtr mem = Marshal.AllocHGlobal(size * data.Length);
            switch (data)
            {
                case byte[] bytes: Marshal.Copy(bytes, 0, mem, bytes.Length); break;
                case int[] ints: Marshal.Copy(ints, 0, mem, ints.Length); break;
                case float[] floats: Marshal.Copy(floats, 0, mem, floats.Length); break;
                case string[] strings:
                    for (int i = 0; i < strings.Length; i++)
                        Marshal.WriteIntPtr(mem, i * IntPtr.Size, Marshal.StringToHGlobalUni(strings[i]));
                    break;
            }
            try
            {
                call(mem);
            }
            finally
            {
                if (data is string[])
                    for (int i = 0; i < data.Length; i++)
                        Marshal.FreeHGlobal(Marshal.ReadIntPtr(mem, i * IntPtr.Size));
                Marshal.FreeHGlobal(mem);
            }
        }

        public static int[] ReadInts(IntPtr mem, int length)
        {
            int[] result = new int[length];
            Marshal.Copy(mem, result, 0, length);
            return result;
        }

        public static float[] ReadFloats(IntPtr mem, int length)
        {
            float[] result = new float[length];
            Marshal.Copy(mem, result, 0, length);
            return result;
        }

        public static string[] ReadStrings(IntPtr mem, int length)
        {
            return Enumerable.Range(0, length).Select(i => Marshal.PtrToStringUni(Marshal.ReadIntPtr(mem, i * IntPtr.Size))).ToArray();
        }
    }
}
