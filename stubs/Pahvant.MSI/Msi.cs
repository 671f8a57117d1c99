// Stands in for the Pahvant.MSI wrapper of the Windows Installer API, which no
// package registry serves. Only the members Launcher calls are here; each hands
// on to msi.dll, so every value comes from the MSI file itself.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Pahvant.MSI
{
    static class NativeMethods
    {
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiOpenDatabaseW(string szDatabasePath, IntPtr szPersist, out IntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiDatabaseOpenViewW(IntPtr hDatabase, string szQuery, out IntPtr phView);

        [DllImport("msi.dll")]
        public static extern uint MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport("msi.dll")]
        public static extern uint MsiViewFetch(IntPtr hView, out IntPtr phRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiRecordGetStringW(IntPtr hRecord, uint iField, StringBuilder szValueBuf, ref uint pcchValueBuf);

        public static void Check(uint result, string call)
        {
            if (result != 0)
                throw new InvalidOperationException(call + " failed with " + result);
        }
    }

    public class Database
    {
        public enum OpenMode { ReadOnly = 0 }

        internal readonly IntPtr Handle;

        public Database(string path, OpenMode mode)
        {
            NativeMethods.Check(NativeMethods.MsiOpenDatabaseW(path, (IntPtr)(int)mode, out Handle), "MsiOpenDatabase " + path);
        }
    }

    public class View
    {
        readonly IntPtr handle;

        public View(Database db, string query)
        {
            NativeMethods.Check(NativeMethods.MsiDatabaseOpenViewW(db.Handle, query, out handle), "MsiDatabaseOpenView");
        }

        public void Execute()
        {
            NativeMethods.Check(NativeMethods.MsiViewExecute(handle, IntPtr.Zero), "MsiViewExecute");
        }

        // Returns null once no row is left
        public Record Fetch()
        {
            IntPtr record;
            uint result = NativeMethods.MsiViewFetch(handle, out record);
            if (result == 259) // ERROR_NO_MORE_ITEMS
                return null;
            NativeMethods.Check(result, "MsiViewFetch");
            return new Record(record);
        }
    }

    public class Record
    {
        readonly IntPtr handle;

        internal Record(IntPtr handle)
        {
            this.handle = handle;
        }

        public string GetString(int field)
        {
            uint size = 256;
            StringBuilder value = new StringBuilder((int)size);
            uint result = NativeMethods.MsiRecordGetStringW(handle, (uint)field, value, ref size);
            if (result == 234) // ERROR_MORE_DATA: size now holds the length without the terminator
            {
                size++;
                value = new StringBuilder((int)size);
                result = NativeMethods.MsiRecordGetStringW(handle, (uint)field, value, ref size);
            }
            NativeMethods.Check(result, "MsiRecordGetString");
            return value.ToString();
        }
    }
}
