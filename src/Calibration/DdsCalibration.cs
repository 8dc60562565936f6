namespace Keysight.InstrumentServices.CiuDriverWrapper.Calibration
{
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using System.IO;

    /// <summary>
    /// DyanmicCalibration constructed from txtfile. Linear Interpolation is used to calculated RRH attenuation values which reuqire interpolation
    /// </summary>
    public class DdsCalibration
    {
        private static readonly string DdsConfigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Keysight\S9100A\";                                    
        private readonly Dictionary<double, List<double>> calibration;

        /// <summary>
        /// contructor
        /// </summary>
        private DdsCalibration()
        {
            this.calibration = new Dictionary<double, List<double>>();
        }

        /// <summary>
        /// Output DDS caldata Power, ATT1, ATT2, ATT3, ATT4 according to given center frequency 
        /// Use linear interpolation to get offset value for frequency drift
        /// </summary>
        /// <param name="loFreq"> Center frequency </param>
        /// <returns> CalibrationData which contains Power, ATT1, ATT2, ATT3, ATT4 </returns>
        public CalibrationData GetConfiguration(double loFreq)
        {
            List<double> result;
            // Exact matches return the stored values unrounded; only interpolated values are
            // rounded.
            if (this.calibration.ContainsKey(loFreq))
            {
                result = this.calibration[loFreq];
            }
            else
            {
                // Last and First throw InvalidOperationException when loFreq lies below the lowest
                // or above the highest stored frequency, so only frequencies inside the table
                // range can be interpolated.
                var fLow = this.calibration.Keys.Last(m => m <= loFreq);
                var fHigh = this.calibration.Keys.First(m => m >= loFreq);

                var temp = new List<double>();
                for (int i = 0; i < 5; i++)
                {
                    var item = LinearInterpolation(loFreq, fLow, fHigh, this.calibration[fLow][i], this.calibration[fHigh][i]);
                    // Rounded once to the nearest whole, e.g. 12.74 becomes 13.
                    temp.Add(Math.Round(item, 0));
                }

                result = temp;
            }

            return new CalibrationData(result[0], result[1], result[2], result[3], result[4]);
        }

        public static DdsCalibration Load(string userFile)
        {
            DdsCalibration instance = new DdsCalibration();
            // The file name is appended directly to the folder, which already ends with a
            // separator.
            string filename = DdsConfigFilePath + userFile;

            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("File " + filename + " cannot be found.");
            }

            // Read the file
            string[] lines = File.ReadAllLines(filename);
            foreach (string line in lines)
            {
                string[] columns = line.Split(',');
                if (double.TryParse(columns[0], out double frequency))
                {
                    if (columns.Length.Equals(6))
                    {
                        // Only lines with a numeric first column and exactly six fields are kept,
                        // so headers and malformed rows are skipped. A repeated frequency makes
                        // Add throw, and a non-numeric value column makes Parse throw.
                        instance.calibration.Add(frequency, columns.Skip(1).Select(t => double.Parse(t)).ToList());
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Use linear interpolation between two calibration points
        /// </summary>
        /// <param name="x"> x value </param>
        /// <param name="x0"> lower bound of x in calibration file </param>
        /// <param name="x1"> upper bound of x in calitbration file </param>
        /// <param name="y0"> lower bound of y in calibration file </param>
        /// <param name="y1"> upper bound of y in calibratino file </param>
        /// <returns>interpolated y value</returns>
        private static double LinearInterpolation(double x, double x0, double x1, double y0, double y1)
        {
            // Guards the division below; with keys unique this is reached only if the bounds
            // coincide.
            if (x1 - x0 == 0)
            {
                return (y0 + y1) / 2;
            }

            return y0 + ((x - x0) * (y1 - y0)) / (x1 - x0);
        }
    }
}
