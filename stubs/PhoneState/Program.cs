// Stand-in for the phone, which keeps its status values in the registry where both programs read
// them for their status bars. It sets the four values from its command line:
//   PhoneState.exe <operator name> <signal strength 0 to 100> <on power: 1, on battery: 0> <charge, 5308416 full>
using System;
using Microsoft.Win32;

namespace PhoneState
{
  static class Program
  {
    static void Main(string[] args)
    {
      using (RegistryKey phone = Registry.LocalMachine.CreateSubKey(@"SYSTEM\State\Phone"))
      {
        phone.SetValue("Current Operator Name", args[0]);
        phone.SetValue("Signal Strength", Int32.Parse(args[1]));
      }
      using (RegistryKey backlight = Registry.CurrentUser.CreateSubKey(@"ControlPanel\Backlight"))
      {
        backlight.SetValue("ACPowerOn", Int32.Parse(args[2]));
      }
      using (RegistryKey battery = Registry.LocalMachine.CreateSubKey(@"System\State\Battery"))
      {
        battery.SetValue("Main", Int32.Parse(args[3]));
      }
    }
  }
}
