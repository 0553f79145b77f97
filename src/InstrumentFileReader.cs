/*
 * Opens an N67xx driver, prints the driver's identity strings, initializes it against a fixed GPIB
 * resource using the option string, and then prints the instrument's identity. When the driver
 * reports that it is not simulating, it reads the instrument file default.dlog in blocks of up to
 * 1024 bytes with ReadFirst and ReadNext. It gathers those blocks into one array sized by GetSize
 * and writes the array to a local file with the same name. It then drains the instrument error
 * queue and waits for Enter. Whether or not an exception occurs, it closes the driver if the
 * driver was initialized.
 */
using System;

namespace N67xxReadFileExample
{
    class InstrumentFileReader
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Declared outside the try so the finally block can reach it, and null so Close is
            // skipped when construction itself throws.
            Agilent.AgilentN67xx.Interop.AgilentN67xx agDrvr = null;
            try
            {
                /****************************************************************
                 *                       Open Driver                            *
                 ****************************************************************/
                agDrvr = new Agilent.AgilentN67xx.Interop.AgilentN67xxClass();

                //  Read back some IVI identity parameters from this instrument driver
                string identifier = agDrvr.Identity.Identifier;
                Console.WriteLine("Identifier: {0}", identifier);
                string revision = agDrvr.Identity.Revision;
                Console.WriteLine("Revision: {0}", revision);
                string vendor = agDrvr.Identity.Vendor;
                Console.WriteLine("Vendor: {0}", vendor);

                //  Init the instrument
                //
                //  Initialize parameters:
                //     Resource   
                //     IDQuery
                //     Reset
                //     Option string

                string resource = "GPIB0::20::INSTR";

                // Simulate=true here is the setting the Simulate check further down reads back, so
                // while it stays true the file transfer is skipped.
                string optionString1 = "Cache=true, InterchangeCheck=false, QueryInstrStatus=true, "
                                       + "RangeCheck=true, RecordCoercions=false, Simulate=true";
                string optionString2 = "DriverSetup= Model=N6700A, Trace=false";

                // The two false arguments are IDQuery and Reset, in the order listed above; both
                // option strings are joined with a comma into one.
                agDrvr.Initialize(resource, false, false,
                                     optionString1 + "," + optionString2);

                //  Read back some instrument specific identity parameters
                //  This information can only be read from an initialized
                //  instrument.
                string instrumentModel = agDrvr.Identity.InstrumentModel;
                Console.WriteLine("InstrumentModel: {0}", instrumentModel);
                string instrumentFirmwareRevision = agDrvr.Identity.InstrumentFirmwareRevision;
                Console.WriteLine("InstrumentFirmwareRevision: {0}", instrumentFirmwareRevision);
                string instrumentManufacturer = agDrvr.Identity.InstrumentManufacturer;
                Console.WriteLine("InstrumentManufacturer: {0}", instrumentManufacturer);

                int blockSize = 1024;
                bool SimulationCheck = agDrvr.DriverOperation.Simulate;
                if (SimulationCheck == false)
                {
                    /* Read the datalog file default.dlog */
                    string fileName = "default.dlog";
                    int ret = 0;
                    int k;
                    // GetSize gives the total byte count, so buffer holds the whole file; temp is
                    // passed by ref so each read call can hand back the block it read.
                    int length = agDrvr.Files.GetSize(fileName);
                    byte[] buffer = new byte[length];
                    byte[] temp = new byte[1];
                    length = agDrvr.Files.ReadFirst(fileName, ref temp, blockSize);
                    // ret is the next free position in buffer and carries over into the ReadNext
                    // loop.
                    for (k = 0; k < length; k++)
                    {
                        buffer[ret] = temp[k];
                        ret++;
                    }
                    do
                    {
                        // A block shorter than blockSize ends the loop; for a 2500-byte file the
                        // reads return 1024, 1024 and 452, and the loop stops after copying the
                        // 452.
                        length = agDrvr.Files.ReadNext(ref temp, blockSize);
                        // A file that is an exact multiple of blockSize ends with a read that
                        // returns 0, so there is nothing to copy.
                        if (length > 0)
                        {
                            for (k = 0; k < length; k++)
                            {
                                buffer[ret] = temp[k];
                                ret++;
                            }
                        }
                    } while (length == blockSize);

                    // FileMode.Create overwrites any local file named default.dlog in the working
                    // directory.
                    System.IO.BinaryWriter bw = new System.IO.BinaryWriter(
                        System.IO.File.Open(fileName, System.IO.FileMode.Create));
                    bw.Write(buffer);
                    bw.Close();
                }
                ReadInstrumentError(agDrvr);
                Console.WriteLine();
                Console.Write("Press Enter to Exit ");
                Console.ReadLine();
            }
            catch (Exception ex)
            {
                // Any exception from the driver calls lands here; the program still waits for
                // Enter before the finally block runs.
                Console.WriteLine();
                Console.WriteLine("Exception Error:");
                Console.WriteLine("  " + ex.Message);
                Console.WriteLine();
                Console.Write("Press Enter to Exit ");
                Console.ReadLine();
            }
            finally
            {
                if (agDrvr != null)
                {
                    // Close is called only after Initialize succeeded; if Initialize threw,
                    // Initialized stays false and nothing is closed.
                    if (agDrvr.Initialized)
                    {
                        /****************************************************************
                         *                          Close Driver                        *
                         *             After any initialize or open call                *
                         *        you must have a call to close the driver later.       *
                         ****************************************************************/
                        agDrvr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Prints every queued instrument error, one ErrorQuery call per entry.
        /// </summary>
        private static void ReadInstrumentError(Agilent.AgilentN67xx.Interop.AgilentN67xx agDrvr)
        {
            // Read Error Queue.  This check is used to help debug the program.
            int errNumb = 999;
            string errStr = "";

            // errNumb starts at 999 so the loop runs at least once; the final entry, with number
            // 0, is printed too before the loop exits.
            while (errNumb != 0)
            {
                agDrvr.Utility.ErrorQuery(ref errNumb, ref errStr);
                Console.WriteLine("\nErrorQuery: " + errNumb + ", " + errStr);
            }
        }
    }
}
