using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using PRINOZO.Fitting.Services.VentRecommendation.Implementation;

namespace ProFitCalculation
{
    class Program
    {
        /// <summary>
        /// Main entry point to the application
        /// </summary>
        /// <param name="args">Contains three elements: the path to the file with input data,
        /// the path to the file to store the output data to, and the path to the file to store info about
        /// an exception thrown (if any) while processing the data</param>
        static void Main(string[] args)
        {
            // The log is opened in append mode, so successive runs accumulate in one file. The
            // Logs folder must already exist, or the constructor throws outside the try block.
            using (StreamWriter verboseLog = new StreamWriter(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenrovio", "ProFit", "Logs", "ProFitCalculation.log"), true))
            {
                verboseLog.WriteLine(string.Format("Starting {0} at {1}", Assembly.GetExecutingAssembly().CodeBase, DateTime.Now));
                verboseLog.Write("Command line arguments: ");
                foreach (string arg in args)
                {
                    verboseLog.Write(arg + " ");
                }
                verboseLog.WriteLine();
                try
                {
                    // With the wrong argument count or a missing input file, the program logs its
                    // arguments and exits without an error file or output file.
                    if (args.Length == 3 && File.Exists(args[0]))
                    {
                        verboseLog.WriteLine("Reading input data from " + args[0]);
                        IReadOnlyList<double> result;
                        FileStream inputFileStream = null;
                        // Opening is tried up to five times, one second apart, so a writer still
                        // holding the input file has about four seconds to release it. The fifth
                        // failure is rethrown to the error-log handler.
                        for (int retryCount = 0; retryCount < 5; retryCount++)
                        {
                            try
                            {
                                inputFileStream = new FileStream(args[0], FileMode.Open, FileAccess.Read);
                                break;
                            }
                            catch (Exception ex)
                            {
                                if (retryCount == 4)
                                {
                                    throw;
                                }
                                else
                                {
                                    verboseLog.WriteLine("Failed to open " + args[0] + ": " + ex.Message);
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                        // The two arrays must be read in this order, stimulus then response. Each
                        // is an Int32 count followed by that many little-endian 8-byte doubles, so
                        // the second read starts right after the first array's bytes.
                        using (BinaryReader arrayReader = new BinaryReader(inputFileStream))
                        {
                            List<double> playbackStimulus = ReadDoublesFromStream(arrayReader);
                            WriteDataArrayToLog("playbackStimulus", playbackStimulus, verboseLog.Write);
                            verboseLog.WriteLine();
                            List<double> microphoneResponse = ReadDoublesFromStream(arrayReader);
                            WriteDataArrayToLog("microphoneResponse", microphoneResponse, verboseLog.Write);
                            verboseLog.WriteLine();
                            result = VentAlgorithmCandidateService.CoherenceCalculation(playbackStimulus, microphoneResponse);
                        }
                        // The BinaryReader has already disposed this stream, and a second Dispose
                        // does nothing.
                        inputFileStream.Dispose();
                        verboseLog.WriteLine("Writing results to " + args[1]);
                        WriteDataArrayToLog("calculation", result, verboseLog.Write);
                        verboseLog.WriteLine();
                        // FileMode.Create truncates any existing output. The output format matches
                        // the input format: an Int32 count, then the doubles.
                        using (FileStream targetFileStream = new FileStream(args[1], FileMode.Create))
                        {
                            WriteDoublesToStream(targetFileStream, result);
                        }
                        verboseLog.WriteLine(string.Format("Calculation tasks completed at {0}", DateTime.Now));
                    }
                }
                catch (Exception ex)
                {
                    verboseLog.WriteLine(string.Format("Caught an exception: {0}", ex));
                    // This needs args[2]. If fewer than three arguments were given, nothing throws
                    // before here, so any exception from this line is unhandled.
                    using (StreamWriter errorLog = new StreamWriter(args[2]))
                    {
                        errorLog.WriteLine(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Adds the specified list of doubles to the string builder for use with a log file
        /// </summary>
        /// <param name="arrayName">The name to use for the array in the log file</param>
        /// <param name="doubles">A list of double data to write to the log</param>
        /// <param name="writeToLog">A delegate to write text to the log file</param>
        static void WriteDataArrayToLog(string arrayName, IReadOnlyList<double> doubles, Action<string> writeToLog)
        {
            writeToLog(string.Format("{0}.Count = {1}", arrayName, doubles.Count));
            StringBuilder outString = new StringBuilder();
            foreach (double value in doubles)
            {
                if (outString.Length > 0)
                {
                    outString.Append(", ");
                }
                // Values use the current culture's formatting, so the decimal separator may be a
                // comma, which is ambiguous next to the ", " separators.
                outString.Append(value);
            }
            writeToLog(outString.ToString());
        }

        /// <summary>
        /// Create a list of doubles from the contents of the BinaryReader
        /// </summary>
        /// <param name="arrayReader">The reader to use for initializing the doubles</param>
        /// <returns>A new list of doubles</returns>
        static List<double> ReadDoublesFromStream(BinaryReader arrayReader)
        {
            List<double> returnValue = new List<double>();
            int arraySize = arrayReader.ReadInt32();
            byte[] bytes = new byte[arraySize * sizeof(double)];
            // The byte count is trusted from the leading Int32: if the stream ends before that many
            // bytes arrive, an EndOfStreamException is thrown. A negative count
            // throws OverflowException or ArgumentException before any read, and a count above
            // about 268 million overflows the int multiplication.
            int offset = 0;
            while (offset < bytes.Length)
            {
                int bytesRead = arrayReader.Read(bytes, offset, bytes.Length - offset);
                if (bytesRead == 0)
                {
                    throw new EndOfStreamException(string.Format("Expected {0} bytes of array data but read {1}", bytes.Length, offset));
                }
                offset += bytesRead;
            }
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            using (BinaryReader arrayStreamReader = new BinaryReader(memoryStream))
            {
                for (int i = 0; i < arraySize; i++)
                {
                    returnValue.Add(arrayStreamReader.ReadDouble());
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Write the contents of doubles to the targetFileStream
        /// </summary>
        /// <param name="targetFileStream">The output file stream to write to</param>
        /// <param name="doubles">A list of doubles to write to the file</param>
        static void WriteDoublesToStream(FileStream targetFileStream, IReadOnlyList<double> doubles)
        {
            // Buffering in memory first means the target file receives the data in a single CopyTo
            // call. Position is reset to zero so the copy starts at the count.
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter arrayWriter = new BinaryWriter(memoryStream))
            {
                arrayWriter.Write(doubles.Count);
                for (int i = 0; i < doubles.Count; i++)
                {
                    arrayWriter.Write(doubles[i]);
                }
                memoryStream.Flush();
                memoryStream.Position = 0;
                memoryStream.CopyTo(targetFileStream);
            }
        }
    }
}
