using System;

namespace LanraDex
{
    /// <summary>
    /// Handler for lines that carry a direction prefix.
    /// </summary>
    public delegate void MSBControlLineHandler(object sender, MSBControlLineArgs e);

    /// <summary>
    /// Provides some output or input information from the serial port.
    /// </summary>
    public class MSBControlLineArgs : EventArgs
    {
        /// <summary>
        /// Stores the RAW data.
        /// </summary>
        public string line;

        /// <summary>
        /// Constructor for the output/input information the serial port interface provides.
        /// </summary>
        /// <param name="lineReceived">String containing raw input/output information.</param>
        public MSBControlLineArgs(string lineReceived)
        {
            // Holds the line exactly as it was passed in, prefix included.
            line = lineReceived;
        }
    }
}
