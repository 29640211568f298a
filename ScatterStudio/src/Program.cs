namespace ScatterStudio
{
    using LanraDex;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// The start: opens the device control named on the command line and shows the plug-ins found
    /// beside the program.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ScatterStudio host:port | serial port");
                return 2;
            }
            IMSBControl msb = OpenDevice(args[0]);
            if (!msb.isConnected())
            {
                Console.Error.WriteLine("could not connect to " + args[0]);
                return 1;
            }
            Application.Run(new ScatterStudioForm(msb, PlugInTypes(Path.GetDirectoryName(typeof(Program).Assembly.Location))));
            return 0;
        }

        /// <summary>
        /// "host:port" names a gateway reached over TCP; anything else is a serial port.
        /// </summary>
        public static IMSBControl OpenDevice(string name)
        {
            int colon = name.LastIndexOf(':');
            int port;
            if (colon > 0 && int.TryParse(name.Substring(colon + 1), out port))
            {
                return new MSBControl_REM(name.Substring(0, colon), port);
            }
            return new MSBControl_USB(name);
        }

        /// <summary>
        /// The public types of every assembly in the directory; assemblies that cannot be read are
        /// skipped.
        /// </summary>
        public static List<Type> PlugInTypes(string directory)
        {
            List<Type> types = new List<Type>();
            foreach (string file in Directory.GetFiles(directory, "*.dll"))
            {
                try
                {
                    types.AddRange(Assembly.LoadFrom(file).GetExportedTypes());
                }
                catch (Exception)
                {
                }
            }
            return types;
        }
    }
}
