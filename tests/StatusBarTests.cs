/*
 * Each theory opens one program's form, writes the phone's registry values and runs the timer
 * handler directly, then checks the operator label, the signal icon and the battery images,
 * including that replaced images are disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static Tests.Forms;

namespace Tests
{
  /// <summary>
  /// Both programs fill their status bar from the phone's registry values on every tick, each with
  /// its own code, so each rule is tested once for each program.
  /// </summary>
  public class StatusBarTests
  {
    public static readonly object[][] Programs = { new object[] { "iWeather" }, new object[] { "Settings" } };

    [Theory, MemberData(nameof(Programs))]
    public void OperatorNameShowsAndStaysWithoutTheKey(string program)
    {
      Form form = Open(program);
      Phone("Testnet", 50, 0, 5308416);
      Tick(form);
      Assert.Equal("Testnet", Text(form, "OpName"));
      // With the key gone the label keeps the last name read.
      Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\State\Phone");
      Tick(form);
      Assert.Equal("Testnet", Text(form, "OpName"));
    }

    [Theory, MemberData(nameof(Programs))]
    public void EachSignalRangePicksItsIcon(string program)
    {
      Form form = Open(program);
      int[] strengths = { 0, 1, 20, 21, 40, 41, 60, 61, 80, 81 };
      // Pairs at each boundary: 0 shows signal0, 1 to 20 signal1, 21 to 40 signal2, 41 to 60
      // signal3, 61 to 80 signal4 and 81 up signal5.
      int[] icons = { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5 };
      for (int i = 0; i < strengths.Length; i++)
      {
        Phone("Testnet", strengths[i], 0, 5308416);
        Tick(form);
        Assert.Equal("signal" + icons[i], Shown(form, "Signal", "signal0", "signal1", "signal2", "signal3", "signal4", "signal5"));
      }
      // The icon that a tick replaces is released.
      Image replaced = ((PictureBox)Get(form, "Signal")).Image;
      // Same strength 81 as the last step, so even an unchanged value replaces the icon.
      Tick(form);
      // A disposed GDI+ image throws ArgumentException when its size is read.
      Assert.Throws<ArgumentException>(() => replaced.Width);
    }

    [Theory, MemberData(nameof(Programs))]
    public void OnPowerShowsChargingOnBatteryShowsTheFillByCharge(string program)
    {
      Form form = Open(program);
      // Visible reports true only while the form itself is shown, so the fill check below needs
      // it.
      form.Show();
      PictureBox fill = (PictureBox)Get(form, "BattIns");
      Phone("Testnet", 50, 1, 5308416);
      Tick(form);
      Assert.Equal("batteryCharge", Shown(form, "Battery", "batteryCharge", "batteryBG"));
      Assert.False(fill.Visible);
      // Half of the full charge 5308416 gives a fill 7 pixels wide; the full charge below gives
      // 15.
      Phone("Testnet", 50, 0, 2654208);
      Tick(form);
      Assert.Equal("batteryBG", Shown(form, "Battery", "batteryCharge", "batteryBG"));
      Assert.True(fill.Visible);
      Assert.Equal(7, fill.Width);
      Image battery = ((PictureBox)Get(form, "Battery")).Image;
      Image inside = fill.Image;
      Phone("Testnet", 50, 0, 5308416);
      Tick(form);
      Assert.Equal(15, fill.Width);
      Assert.Throws<ArgumentException>(() => battery.Width);
      Assert.Throws<ArgumentException>(() => inside.Width);
      form.Close();
    }

    static Form Open(string program)
    {
      if (program == "Settings") return new global::Settings.Settings();
      // The weather form needs a saved city and a complete cache so it starts without fetching.
      WriteCity("GMXX0007", "c");
      WriteCache();
      return new iWeather.MainForm();
    }

    /// <summary>
    /// Writes the same keys and value names the phone keeps, creating or overwriting each.
    /// </summary>
    static void Phone(string operatorName, int signal, int onPower, int charge)
    {
      using (RegistryKey phone = Registry.LocalMachine.CreateSubKey(@"SYSTEM\State\Phone"))
      {
        phone.SetValue("Current Operator Name", operatorName);
        phone.SetValue("Signal Strength", signal);
      }
      using (RegistryKey backlight = Registry.CurrentUser.CreateSubKey(@"ControlPanel\Backlight"))
      {
        backlight.SetValue("ACPowerOn", onPower);
      }
      using (RegistryKey battery = Registry.LocalMachine.CreateSubKey(@"System\State\Battery"))
      {
        battery.SetValue("Main", charge);
      }
    }

    static void Tick(Form form)
    {
      // Calls the handler directly, so no timer has to run.
      Call(form, "tmrTopBar_Tick", null, EventArgs.Empty);
    }
  }
}
