/*
 * Runs the micro SD signing test, then waits for console input.
 */
using System;

namespace LanneTro
{
    class Program
    {
        static void Main(string[] args)
        {
            // Waits for one character so the console output stays visible.
            TestCase testCase = new TestCase();

            testCase.RsaSignedDataMicroSD();
            Console.Read();
        }
    }
}
