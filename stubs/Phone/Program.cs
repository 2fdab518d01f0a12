// Stand-in for the phone: reads one command a line from standard input and writes the screen as
// text. Options: --gps <lat>,<lon> (the first fix), --deny location|notifications.
using System.Globalization;
using Microsoft.Maui.Devices.Sensors;
using QuaroVio.Phone;

var screen = Console.Out;
// The app's own log lines go to standard error, the phone's screen to standard output.
Console.SetOut(Console.Error);
using var phone = new Phone(screen);
for (int i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--gps")
    {
        var coords = args[i + 1].Split(',');
        phone.Device.Position = new Location(double.Parse(coords[0], CultureInfo.InvariantCulture), double.Parse(coords[1], CultureInfo.InvariantCulture));
    }
    else if (args[i] == "--deny")
    {
        phone.Allow(args[i + 1], false);
    }
}
phone.Start();
string line;
while ((line = Console.ReadLine()) != null && phone.Run(line))
{
}
