/*
 * Runs one pass over the library. A CSVTableCreator declares three fields, writes three rows and
 * saves a temp file. A CSVTable then reopens the same path, prints each row by field name, and the
 * file is deleted. After that the program prints DateTimeExtend.Now, loads libc.so.6 through
 * DllInvoker to call getpid as a Cdecl delegate, and asks DllHelper whether the native helper next
 * to the executable is 64-bit. The steps share only the temp path, and the creator is saved and
 * disposed before the reader opens it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using JalviRel;
using JalviRel.Data;
using JalviRel.IO;

namespace JalviRel.Example
{
    /// <summary>
    /// A short caller of JalviRel: a CSV written and read back, the uptime clock, a libc call and
    /// the native helper's architecture.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// GetProc&lt;getpid&gt;() is called below without a name, so the delegate type's own name
        /// is the export looked up in libc.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int getpid();

        private static void Main()
        {
            string path = Path.Combine(Path.GetTempPath(), "jalvirel-example.csv");
            var creator = new CSVTableCreator(path);
            // Fields are declared between BeginAddField and EndAddField, before any row values are
            // added.
            creator.BeginAddField();
            creator.AddField("Code", TableFieldType.String, 6, 0, 0);
            creator.AddField("Name", TableFieldType.String, 20, 0, 0);
            creator.AddField("Price", TableFieldType.Float, 10, 10, 2);
            creator.EndAddField();
            string[] names = { "苹果", "Pear", "Plum" };
            for (int i = 0; i < names.Length; i++)
            {
                creator.AddValue(0, "A00" + i);
                creator.AddValue(1, names[i]);
                // For i = 0, 1, 2 the prices are 1.125, 3.625 and 6.125.
                creator.AddValue(2, 1.125 + i * 2.5);
                creator.Post();
                creator.Next();
            }
            creator.Save();
            creator.Dispose();

            // The file is read with EncodingExtend.Default, the encoding the creator is left to
            // write with here.
            using (var table = new CSVTable(path, EncodingExtend.Default))
            {
                table.Open();
                for (table.First(); !table.Eof; table.Next())
                {
                    Console.WriteLine("{0} {1} {2}", table.GetFieldValue("Code").AsString,
                        table.GetFieldValue("Name").AsString, table.GetFieldValue("Price").AsDouble);
                }
            }
            File.Delete(path);

            Console.WriteLine("DateTimeExtend.Now: " + DateTimeExtend.Now);

            using (DllInvoker libc = DllInvoker.GetDllInvoker("libc.so.6"))
            {
                Console.WriteLine("getpid() through libc.so.6: " + libc.GetProc<getpid>()());
            }

            string helper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libJalviRel.Core.Native.so");
            Console.WriteLine("libJalviRel.Core.Native.so is 64-bit: " + DllHelper.Is64Bit(helper));
        }
    }
}
