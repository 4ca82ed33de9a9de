// Reads one weighing: dotnet run --project example/ReadWeight -- PORT BAUD ID
using System;
using Scales;

// Detects which mode, 0 to 2, the scale with the given id answers in on the named port and baud
// rate, then opens the port and prints one weighing read in that mode.
CAS_scale scale = new CAS_scale();
byte mode = scale.Detect_Scale(args[0], int.Parse(args[1]), byte.Parse(args[2]));
Console.WriteLine("mode: " + mode);
// A result of 3 means no mode answered, so no reading is attempted.
if (mode == 3)
{
    Console.WriteLine("no scale answered in mode 0, 1 or 2");
    return;
}

scale.OpenPort();
bool data_ok = scale.GetDataFromScale(mode, out DATA.out_data data, out string output);
scale.ClosePort();
Console.WriteLine("checked: " + data_ok);
Console.WriteLine("status: " + data.status + ", unit: " + data.unit + ", weight: " + data.weight);
Console.WriteLine("output: " + output);
