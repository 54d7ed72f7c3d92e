// Stand-in for the Android phone: starts the app and runs the commands read from standard input,
// one a line, printing the screen after each. Options: --data DIR (the phone's storage, default
// .phone-data) and --server URL (where the app's server hosts are sent, default
// http://127.0.0.1:5080).
string data = ".phone-data";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data") data = args[i + 1];
    else if (args[i] == "--server") Phone.Phone.Server = new Uri(args[i + 1]);
}
Phone.Device.Install(data);
var phone = new Phone.Phone();
phone.Start();
Console.WriteLine(phone.Screen());
while (Console.ReadLine() is string line)
{
    Console.WriteLine("> " + line);
    var screen = phone.Run(line);
    if (screen == null)
        break;
    Console.WriteLine(screen);
}
