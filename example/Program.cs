/*
 * Reads and prints the board ID, opens a connection, programs two clock chips through the board's
 * register-access method, prints the resulting frequencies, disconnects, then prints the start of
 * a Gaussian filter that needs no board.
 */
using System;
using System.Linq;
using DSO.app_code.DSP.Filters;
using ML;

namespace Example
{
    /// <summary>
    /// Programs a board's clocks and prints a Gaussian filter: Example.exe board-address
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Anything but exactly one argument prints usage and exits with code 1.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example.exe board-address");
                return 1;
            }
            string address = args[0];
            ML_Wrapper board = FenlatoFrameVariables.TDA_Wrapper;

            // ReadBoardID connects and disconnects by itself
            Console.WriteLine("Board ID: " + board.ReadBoardID(address));
            // The connection must stay open until Disconnect, because both chip calls write
            // registers through it.
            if (!board.Connect(address, true))
            {
                Console.WriteLine("Cannot connect to " + address);
                return 1;
            }

            SI5346Class.CalculateAndWriteOutput(ref FenlatoFrameVariables.Fin_BERT, ref FenlatoFrameVariables.Fout_BERT,
                ref FenlatoFrameVariables.Fin_DSO, ref FenlatoFrameVariables.Fout_DSO, ClockMode.Normal, board.AccessBoardRegister, 25000);
            Console.WriteLine("Si5346: BERT " + FenlatoFrameVariables.Fout_BERT + " MHz, DSO " + FenlatoFrameVariables.Fout_DSO + " MHz");

            double fin = 100, fout = 1250;
            new LMX2582().CalculateOutput(ref fin, ref fout, LMX2582.Bandwith._1MHz, board.AccessBoardRegister);
            Console.WriteLine("LMX2582: " + fout + " MHz");
            board.Disconnect();

            var taps = GaussianFilter.GetGaussianFilter(25, 10, 64);
            // G6 prints each tap with up to six significant digits.
            Console.WriteLine("Gaussian filter, first taps: " + string.Join(" ", taps.Take(5).Select(t => t.ToString("G6"))));
            return 0;
        }
    }
}
