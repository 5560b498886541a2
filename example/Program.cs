using System;
using System.IO;
using Belnelia.SupplyChain.PIMS.ManagedXLP;

// Builds the library's sample model and prints the summary that it wrote.
new XLPDotNetTester().BuildTest1();
Console.Write(File.ReadAllText("XLPBuildTest1.log"));
