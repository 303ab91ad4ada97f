// Stand-in for the Seldedex plug-in setup: says that it ran, and from which path.
using System;
using System.Reflection;

namespace Setup
{
    internal class Program
    {
        private static void Main()
        {
            Console.WriteLine("Seldedex setup stand-in ran from " + Assembly.GetExecutingAssembly().Location);
        }
    }
}
