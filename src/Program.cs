/*
 * Runs a new Launcher from a single-threaded-apartment entry point.
 */
namespace Ralbenex.Winfic.Starter
{
    using System;

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            new Launcher().Launch();
        }
    }
}
