// Stand-in for the phone: reads one command a line from standard input and writes the screen as
// text. Options: --gps <lat>,<lon> (the first fix), --deny location|notifications.
using QuaroVio.Phone;

var screen = Console.Out;
// The app's own log lines go to standard error, the phone's screen to standard output.
Console.SetOut(Console.Error);
using var phone = new Phone(screen);
// Each option is the phone command of the same name, given before the app starts.
for (int i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--gps" || args[i] == "--deny")
        phone.Run($"{args[i][2..]} {args[i + 1]}");
}
phone.Start();
string line;
while ((line = Console.ReadLine()) != null && phone.Run(line))
{
}
