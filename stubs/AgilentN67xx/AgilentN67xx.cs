// Stand-in for the interop of the Agilent N67xx IVI-COM driver and for the DC power supply behind it,
// which can't be had here. It is not the vendor's driver: it holds only the members that
// src/InstrumentFileReader.cs calls. The stand-in supply's files are those in the folder that the
// environment variable N67XX_FILES names; it reports its faults by throwing.
using System;
using System.IO;

namespace Agilent.AgilentN67xx.Interop
{
    public interface AgilentN67xx
    {
        Identity Identity { get; }
        DriverOperation DriverOperation { get; }
        Files Files { get; }
        Utility Utility { get; }
        bool Initialized { get; }
        void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString);
        void Close();
    }

    public class AgilentN67xxClass : AgilentN67xx
    {
        public Identity Identity { get; } = new Identity();
        public DriverOperation DriverOperation { get; } = new DriverOperation();
        public Files Files { get; } = new Files();
        public Utility Utility { get; } = new Utility();
        public bool Initialized { get; private set; }

        public void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString)
        {
            // DriverSetup runs to the end of the option string; the options before it are Name=Value pairs.
            int setup = OptionString.IndexOf("DriverSetup=", StringComparison.OrdinalIgnoreCase);
            string options = setup < 0 ? OptionString : OptionString.Substring(0, setup);
            string driverSetup = setup < 0 ? "" : OptionString.Substring(setup + "DriverSetup=".Length);
            string simulate = Option(options, "Simulate");
            DriverOperation.Simulate = simulate != null && bool.Parse(simulate);
            Identity.InstrumentModel = Option(driverSetup, "Model");
            if (!DriverOperation.Simulate)
            {
                string folder = Environment.GetEnvironmentVariable("N67XX_FILES");
                if (!Directory.Exists(folder))
                {
                    throw new IOException("No supply answers at " + ResourceName + ": N67XX_FILES names no folder");
                }
                Files.Folder = folder;
            }
            Initialized = true;
        }

        public void Close()
        {
            Initialized = false;
        }

        private static string Option(string options, string name)
        {
            foreach (string pair in options.Split(','))
            {
                string[] parts = pair.Split('=', 2);
                if (parts.Length == 2 && parts[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return parts[1].Trim();
                }
            }
            return null;
        }
    }

    public class Identity
    {
        public string Identifier { get; } = "AgilentN67xx stand-in driver";
        public string Revision { get; } = "stand-in";
        public string Vendor { get; } = "stand-in";
        public string InstrumentModel { get; internal set; }
        public string InstrumentFirmwareRevision { get; } = "stand-in supply";
        public string InstrumentManufacturer { get; } = "stand-in supply";
    }

    public class DriverOperation
    {
        public bool Simulate { get; internal set; }
    }

    public class Utility
    {
        // The stand-in supply throws its faults, so its error queue is always empty.
        public void ErrorQuery(ref int ErrorCode, ref string ErrorMessage)
        {
            ErrorCode = 0;
            ErrorMessage = "No error";
        }
    }

    public class Files
    {
        internal string Folder;
        private string path;
        private long offset;

        public int GetSize(string FileName)
        {
            return (int)new FileInfo(Path.Combine(Folder, FileName)).Length;
        }

        public int ReadFirst(string FileName, ref byte[] Data, int Size)
        {
            path = Path.Combine(Folder, FileName);
            offset = 0;
            return ReadNext(ref Data, Size);
        }

        // Hands back the next block of at most Size bytes, with Data sized to it; 0 at the end.
        public int ReadNext(ref byte[] Data, int Size)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                stream.Position = offset;
                Data = new byte[Size];
                int length = stream.ReadAtLeast(Data, Size, false);
                Array.Resize(ref Data, length);
                offset += length;
                return length;
            }
        }
    }
}
