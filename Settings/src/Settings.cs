/*
 * Lets the user pick a location by typing an eight-character ID, checks it against a weather RSS
 * feed, then saves the ID and a temperature unit to city.xml beside the executable and starts
 * iWeather.exe. Typing the eighth character runs GetLocation, which fills City and keeps LocID
 * only when the lookup succeeds. Done compares the box text with LocID to decide whether to write
 * the file and delete cache.xml. A top strip shows the time, operator name, signal and battery,
 * re-read from the registry by two timers that swap in bitmaps from the gfx folder.
 */
using System;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using Microsoft.WindowsCE.Forms;
using Microsoft.Win32;
using System.Globalization;

namespace Settings
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [MTAThread]
    static void Main() {
      Application.Run(new Settings());
    }
  }
  public class Settings : Form   
   {
     private TextBox textBox1;
     private Label City;
     private PictureBox BGImage;
     private Label TypeLocID;
     private Label AddLocID;
     private PictureBox Clear;
     private InputPanel SIP;
     private Label Zeit;
     private PictureBox TaskBar;
     private Label OpName;
     private PictureBox Battery;
     private PictureBox Signal;
     private Timer tmrMin;
     private Timer tmrTopBar;
     private PictureBox BattIns;
     private MainMenu mainMenu1;
     private PictureBox Degree;
     private PictureBox Banner;
     private PictureBox Done;
     private Label Copyright;
     /// <summary>
     /// ID confirmed by the last successful lookup, or null after a failed one; Done_Click compares
     /// it with the box text.
     /// </summary>
     private string LocID;
     /// <summary>
     /// Either "c" or "f": set in the constructor, flipped by Degree_Click and written as the unit
     /// attribute.
     /// </summary>
     private string Unit;
     private System.ComponentModel.IContainer components = null;
   
     public Settings()
     {      
      InitializeComponent();
      string FPath = (Assembly.GetExecutingAssembly().Location);
      FPath = Path.GetDirectoryName(FPath);
      BGImage.Image = new Bitmap(FPath + "/gfx/searchbox.png");
      Clear.Image = new Bitmap(FPath + "/gfx/x.png");
      Done.Image = new Bitmap(FPath + "/gfx/done.png");
      Banner.Image = new Bitmap(FPath + "/gfx/banner.png");
      BGImage.Paint += new PaintEventHandler(BGImage_Paint); 
      textBox1.KeyUp += new KeyEventHandler(textBox1_KeyUp);
      // Fills the top strip once so it is not blank until the first timer tick.
      GetTime();
      GetOpName();
      GetSignal();
      GetBattery();
      Degree.Image = new Bitmap(FPath + "/gfx/celsius.png");
      Unit = "c";
     }
     
     private void textBox1_KeyUp(object sender, KeyEventArgs e)
     {
      // Capping input at 8 characters makes the lookup below fire when the eighth character
      // arrives.
      textBox1.MaxLength = 8;

      // Any key released while the box holds 8 characters, including cursor keys, repeats the
      // lookup.
      if (textBox1.TextLength == 8)
      {
	  TypeLocID.Text = "Validating ...";
	  // GetLocation blocks the UI thread on the network read, so BGImage is repainted now to show
	  // the new text. The label itself is hidden and is drawn by BGImage_Paint, so refreshing
	  // BGImage is what makes it visible.
	  BGImage.Refresh();
	  LocID = textBox1.Text;   
	  GetLocation();
	  TypeLocID.Text = "Type the LocationID:";
	  BGImage.Refresh();
      }
    }

    
     public void GetLocation()
     {
      try
      {
      XmlDocument xml = new XmlDocument();
      XmlReaderSettings settings = new XmlReaderSettings();
      // With DTDs prohibited, a response that contains one fails the load and ends in the catch
      // below.
      settings.DtdProcessing = DtdProcessing.Prohibit;
      using (XmlReader reader = XmlReader.Create("http://weather.yahooapis.com/forecastrss?p=" + LocID, settings))
      {
       xml.Load(reader);
      }
      XmlNamespaceManager nsManager = new XmlNamespaceManager(xml.NameTable);
      nsManager.AddNamespace("yweather", "http://xml.weather.yahoo.com/ns/rss/1.0");
      // If the feed has no location element, Loc is null and the next line throws, which shows the
      // error text.
      XmlNode Loc = xml.SelectSingleNode("//rss/channel/yweather:location", nsManager);
      City.Text = Loc.Attributes["city"].InnerText;
      }

      catch (Exception)
      {
      City.Text = "ERROR! Try again!";
      // LocID holds only an ID that was found, so Done never saves a failed lookup.
      LocID = null;
      }
     }

     #region Draw labels
      /// <summary>
      /// Hides the real label and paints its text onto target, shifting the label bounds from form
      /// coordinates into target coordinates. For example, TypeLocID at (63,23) over BGImage at
      /// (0,18) is drawn at (63,5). Only the three top alignments are drawn; other alignments draw
      /// nothing.
      /// </summary>
      private void DrawLabel(Label label, PictureBox target, Graphics grx)
      {
       label.Visible = false;
       Rectangle targetBounds = label.Bounds;
       targetBounds.X -= target.Location.X;
       targetBounds.Y -= target.Location.Y;
       SolidBrush TextBrush = new SolidBrush(label.ForeColor);
       if (label.TextAlign == ContentAlignment.TopLeft)
       {
	grx.DrawString(label.Text, label.Font, 
	   TextBrush, targetBounds);
       }
       else if (label.TextAlign == ContentAlignment.TopCenter) 
       {
	SizeF Dimensions = grx.MeasureString(label.Text, label.Font);
	// Centers the measured text inside the label's width. For example, the 116-wide TypeLocID with
	// text measuring 100 gives 63 + 58 - 50 = 71.
	int LeftX = targetBounds.X + (label.Width / 2) - (int)Dimensions.Width / 2;
        Rectangle CenteredRect = new Rectangle(LeftX, targetBounds.Top,
	   (int)Dimensions.Width, (int)Dimensions.Height);
	grx.DrawString(label.Text, label.Font, 
	   TextBrush, CenteredRect);
       }
       else if (label.TextAlign == ContentAlignment.TopRight)
       {
	SizeF Dimensions = grx.MeasureString(label.Text, label.Font);
	// Right-aligns the text by placing its measured right edge on the label's right edge.
	int LeftX = targetBounds.Right - (int)Dimensions.Width; 
	Rectangle RightRect = new Rectangle(LeftX, targetBounds.Top,
	   (int)Dimensions.Width, (int)Dimensions.Height);
	grx.DrawString(label.Text, label.Font, 
	   TextBrush, RightRect);
       }
       TextBrush.Dispose();
      }

      /// <summary>
      /// Both labels are drawn on every repaint, so a change to their Text shows only once BGImage
      /// repaints.
      /// </summary>
      private void BGImage_Paint(object sender, PaintEventArgs e)
      {
       DrawLabel(TypeLocID, BGImage, e.Graphics);
       DrawLabel(AddLocID, BGImage, e.Graphics);
      }
      #endregion

     private void Clear_Click(object sender, EventArgs e)
     {
      textBox1.Text = "";     //clear textbox1
     }

     private void WriteXML()
     {
      string FPath = (Assembly.GetExecutingAssembly().Location);
      FPath = Path.GetDirectoryName(FPath);
      // Overwrites city.xml with a single city element that has locid and unit attributes.
      XmlTextWriter writer = new XmlTextWriter(FPath + "/city.xml", System.Text.Encoding.UTF8);
      writer.Formatting = Formatting.Indented;
      writer.WriteStartDocument(false);
      writer.WriteStartElement("city");
      writer.WriteAttributeString("locid", LocID);
      writer.WriteAttributeString("unit", Unit);
      writer.WriteEndElement();
      writer.Flush();
      writer.Close(); 
     }

    private void OpeniWeather()
    {
      Process OpenApp = new Process();
      string FPath = (Assembly.GetExecutingAssembly().Location);
      FPath = Path.GetDirectoryName(FPath);
      // Started without waiting; Done_Click closes this form right after.
      OpenApp.StartInfo.FileName = FPath + "/iWeather.exe";
      OpenApp.Start();
    }

    private void GetOpName()
    {
      RegistryKey HKLM = Registry.LocalMachine;
      string OpName; 
      HKLM = HKLM.OpenSubKey("SYSTEM\\State\\Phone");
      if (HKLM != null)
      {
	 // Uses "No Service" when the value is absent. If the key is missing, the label keeps its
	 // previous text.
	 OpName = HKLM.GetValue("Current Operator Name", "No Service").ToString();
	 HKLM.Close();
	 this.OpName.Text = OpName;
      }  
    }

    private void GetBattery()
      {
       RegistryKey HKCU = Registry.CurrentUser;
       string Charging;
       string FPath = (Assembly.GetExecutingAssembly().Location);
       FPath = Path.GetDirectoryName(FPath);
       HKCU = HKCU.OpenSubKey("ControlPanel\\Backlight");
       if (HKCU != null)
       { 
	 // "1" shows the charging image and hides the fuel bar; "0" shows the empty shell plus the
	 // fuel bar; any other value leaves both images as they were.
	 Charging = HKCU.GetValue("ACPowerOn", "0").ToString();
	 Image OldBattery = Battery.Image;
	 Image OldInside = BattIns.Image;
	 if (Charging == "1")
	 {
	  Battery.Image = new Bitmap(FPath + "/gfx/batteryCharge.png");
	  BattIns.Visible = false;
	  Battery.Refresh();
	 }
	 if (Charging == "0")
	 {
	  Battery.Image = new Bitmap(FPath + "/gfx/batteryBG.png");   
	  BattIns.Image = new Bitmap(FPath + "/gfx/batteryInside.png");
	  BattIns.Visible = true;
	  GetBatteryFuel();
	 }
	 // The images replaced on this tick are released.
	 if (OldBattery != null && OldBattery != Battery.Image) OldBattery.Dispose();
	 if (OldInside != null && OldInside != BattIns.Image) OldInside.Dispose();
	 HKCU.Close();
       }
      }

    private void GetBatteryFuel()
     {
       RegistryKey HKLM = Registry.LocalMachine;
       HKLM = HKLM.OpenSubKey("System\\State\\Battery");
       if (HKLM != null)
       {
	 string BatteryFuel = HKLM.GetValue("Main", "5308416").ToString();
	 int BFuel = Int32.Parse(BatteryFuel); 
	 // Scales the reading against 5308416 as full, giving a bar of 0 to 15 pixels. The default
	 // value gives 15, and 2654208 gives 39813120 / 5308416 = 7 after integer division.
	 BattIns.Width = (BFuel * 15) / 5308416;
	 BattIns.Refresh();
	 HKLM.Close();
       }
     }
     
    private void GetSignal()
    {
      RegistryKey HKLM = Registry.LocalMachine;
      string Signal;
      int Strength;
      string FPath = (Assembly.GetExecutingAssembly().Location);
      FPath = Path.GetDirectoryName(FPath);
      HKLM = HKLM.OpenSubKey("SYSTEM\\State\\Phone");
      if (HKLM != null)
      { 
	Signal = HKLM.GetValue("Signal Strength", "0").ToString();
        HKLM.Close();
        Strength = Int32.Parse(Signal);
	Image OldSignal = this.Signal.Image;
	// Buckets: 0 gives signal0, 1–20 gives signal1, then steps of 20 up to 81 and above for
	// signal5. For example, 55 gives signal3; a negative value matches none and keeps the old
	// image.
	if (Strength == 0) this.Signal.Image = new Bitmap(FPath + "/gfx/signal0.png");
	if (Strength > 0 && Strength < 21) this.Signal.Image = new Bitmap(FPath + "/gfx/signal1.png");
	if (Strength > 20 && Strength < 41) this.Signal.Image = new Bitmap(FPath + "/gfx/signal2.png");
	if (Strength > 40 && Strength < 61) this.Signal.Image = new Bitmap(FPath + "/gfx/signal3.png");
	if (Strength > 60 && Strength < 81) this.Signal.Image = new Bitmap(FPath + "/gfx/signal4.png");
	if (Strength > 80) this.Signal.Image = new Bitmap(FPath + "/gfx/signal5.png");
	if (OldSignal != null && OldSignal != this.Signal.Image) OldSignal.Dispose();
	this.Signal.Refresh();
      }
    }

    private void GetTime()
     {
     DateTime date = DateTime.Now;
     // Invariant 24-hour format, for example "14:05".
     String time = date.ToString("HH:mm", CultureInfo.InvariantCulture);
     Zeit.Text = time;
     }

     private void tmrMin_Tick(object sender, EventArgs e)
      {
	GetTime();
      }

      private void tmrTopBar_Tick(object sender, EventArgs e)
      {
	// Paints any pending invalid regions before the registry reads below change the images.
	Signal.Update();
	Battery.Update();
	BattIns.Update();
	GetOpName();
	GetSignal();
	GetBattery();
      }

      private void Battery_Click(object sender, EventArgs e)
      {
	// Timers are stopped before closing so no tick runs against the closing form; this path
	// launches nothing.
	tmrMin.Enabled = false;
	tmrTopBar.Enabled = false;
	this.Close(); 
      }

      private void Degree_Click(object sender, EventArgs e)
      {
       string FPath = (Assembly.GetExecutingAssembly().Location);
       FPath = Path.GetDirectoryName(FPath);
       // Any value other than "c" switches back to Celsius.
       if (Unit == "c")
       {
	Degree.Image = new Bitmap(FPath + "/gfx/fahrenheit.png");
	Degree.Refresh();
	Unit = "f";
       }
       else
       {
	Degree.Image = new Bitmap(FPath + "/gfx/celsius.png");
	Degree.Refresh();
	Unit = "c";
       } 
      }

      private void Done_Click(object sender, EventArgs e)
      {
	string FPath = (Assembly.GetExecutingAssembly().Location);
        FPath = Path.GetDirectoryName(FPath);
	// With an empty box, or a text that is not the ID last found by a lookup, the stored settings
	// and cache are left untouched and the main app is just reopened.
	if (textBox1.Text != LocID)
	{
	  OpeniWeather();
	  tmrMin.Enabled = false;
	  tmrTopBar.Enabled = false;
	  this.Close();
	}
	else
	{
	  WriteXML();
	  // File.Delete does not throw when cache.xml is absent, so a first save works too.
	  File.Delete(FPath + "/cache.xml");
	  OpeniWeather();
	  tmrMin.Enabled = false;
	  tmrTopBar.Enabled = false;
	  this.Close();
	}
      }

   #region Designer Code
    protected override void Dispose(bool disposing)
    {
     // components holds the input panel, so disposing it releases the panel.
     if (disposing && (components != null)) components.Dispose();
     base.Dispose(disposing);
    }
   
     /// <summary>
     /// Controls sit at fixed pixel positions in a 240x294 client. TypeLocID and AddLocID must stay
     /// inside BGImage's area, because DrawLabel paints them relative to BGImage's location.
     /// </summary>
     private void InitializeComponent()
    {
     components = new System.ComponentModel.Container();
     this.textBox1 = new System.Windows.Forms.TextBox();
     this.City = new System.Windows.Forms.Label();
     this.BGImage = new System.Windows.Forms.PictureBox();
     this.TypeLocID = new System.Windows.Forms.Label();
     this.AddLocID = new System.Windows.Forms.Label();
     this.Clear = new System.Windows.Forms.PictureBox();
     this.SIP = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
     this.Zeit = new System.Windows.Forms.Label();
     this.TaskBar = new System.Windows.Forms.PictureBox();
     this.OpName = new System.Windows.Forms.Label();
     this.Battery = new System.Windows.Forms.PictureBox();
     this.Signal = new System.Windows.Forms.PictureBox();
     this.tmrMin = new System.Windows.Forms.Timer();
     this.tmrTopBar = new System.Windows.Forms.Timer();
     this.BattIns = new System.Windows.Forms.PictureBox();
    this.mainMenu1 = new System.Windows.Forms.MainMenu();
    this.Degree = new System.Windows.Forms.PictureBox();
    this.Banner = new System.Windows.Forms.PictureBox();
    this.Done = new System.Windows.Forms.PictureBox();
    this.Copyright = new System.Windows.Forms.Label();
    this.SuspendLayout();
    // 
    // textBox1
    // 
    this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
    this.textBox1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
    this.textBox1.Location = new System.Drawing.Point(12, 88);
    this.textBox1.Name = "textBox1";
    this.textBox1.Size = new System.Drawing.Size(195, 21);
    this.textBox1.TabIndex = 0;
    // 
    // City
    // 
    this.City.BackColor = System.Drawing.Color.White;
    this.City.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
    this.City.Location = new System.Drawing.Point(0, 123);
    this.City.Name = "City";
    this.City.Size = new System.Drawing.Size(240, 20);
    // 
    // BGImage
    // 
    this.BGImage.Location = new System.Drawing.Point(0, 18);
    this.BGImage.Name = "BGImage";
    this.BGImage.Size = new System.Drawing.Size(240, 102);
    this.BGImage.Paint += new System.Windows.Forms.PaintEventHandler(this.BGImage_Paint);
    // 
    // TypeLocID
    // 
    this.TypeLocID.BackColor = System.Drawing.Color.Black;
    this.TypeLocID.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
    this.TypeLocID.ForeColor = System.Drawing.Color.Gray;
    this.TypeLocID.Location = new System.Drawing.Point(63, 23);
    this.TypeLocID.Name = "TypeLocID";
    this.TypeLocID.Size = new System.Drawing.Size(116, 18);
    this.TypeLocID.Text = "Type the LocationID:";
    this.TypeLocID.TextAlign = System.Drawing.ContentAlignment.TopCenter;
    // 
    // AddLocID
    // 
    this.AddLocID.BackColor = System.Drawing.Color.Black;
    this.AddLocID.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
    this.AddLocID.ForeColor = System.Drawing.Color.White;
    this.AddLocID.Location = new System.Drawing.Point(67, 50);
    this.AddLocID.Name = "AddLocID";
    this.AddLocID.Size = new System.Drawing.Size(108, 20);
    this.AddLocID.Text = "Add Location";
    this.AddLocID.TextAlign = System.Drawing.ContentAlignment.TopCenter;
    // 
    // Clear
    // 
    this.Clear.Location = new System.Drawing.Point(213, 90);
    this.Clear.Name = "Clear";
    this.Clear.Size = new System.Drawing.Size(15, 15);
    this.Clear.Click += new System.EventHandler(this.Clear_Click);
    // 
    // Zeit
    // 
    this.Zeit.BackColor = System.Drawing.Color.Black;
    this.Zeit.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
    this.Zeit.ForeColor = System.Drawing.Color.White;
    this.Zeit.Location = new System.Drawing.Point(101, 3);
    this.Zeit.Name = "Zeit";
    this.Zeit.Size = new System.Drawing.Size(39, 14);
    this.Zeit.Text = "00:00";
    this.Zeit.TextAlign = System.Drawing.ContentAlignment.TopCenter;
    // 
    // TaskBar
    // 
    this.TaskBar.BackColor = System.Drawing.Color.Black;
    this.TaskBar.Location = new System.Drawing.Point(0, 0);
    this.TaskBar.Name = "TaskBar";
    this.TaskBar.Size = new System.Drawing.Size(240, 18);
    // 
    // OpName
    // 
    this.OpName.BackColor = System.Drawing.Color.Black;
    this.OpName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
    this.OpName.ForeColor = System.Drawing.Color.White;
    this.OpName.Location = new System.Drawing.Point(22, 3);
    this.OpName.Name = "OpName";
    this.OpName.Size = new System.Drawing.Size(83, 14);
    this.OpName.Text = "Service";
    // 
    // Battery
    // 
    this.Battery.BackColor = System.Drawing.Color.Black;
    this.Battery.Location = new System.Drawing.Point(218, 0);
    this.Battery.Name = "Battery";
    this.Battery.Size = new System.Drawing.Size(22, 17);
    this.Battery.Click += new System.EventHandler(this.Battery_Click);
    // 
    // Signal
    // 
    this.Signal.BackColor = System.Drawing.Color.Black;
    this.Signal.Location = new System.Drawing.Point(0, 0);
    this.Signal.Name = "Signal";
    this.Signal.Size = new System.Drawing.Size(21, 17);
    // 
    // tmrMin
    // 
    this.tmrMin.Enabled = true;
    this.tmrMin.Interval = 6000;
    this.tmrMin.Tick += new System.EventHandler(this.tmrMin_Tick);
    // 
    // tmrTopBar
    // 
    this.tmrTopBar.Enabled = true;
    this.tmrTopBar.Tick += new System.EventHandler(this.tmrTopBar_Tick);
    // 
    // BattIns
    // 
    this.BattIns.BackColor = System.Drawing.Color.Black;
    this.BattIns.Location = new System.Drawing.Point(220, 6);
    this.BattIns.Name = "BattIns";
    this.BattIns.Size = new System.Drawing.Size(3, 6);
    this.BattIns.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
    this.BattIns.Click += new System.EventHandler(this.Battery_Click);
    // 
    // Degree
    // 
    this.Degree.Location = new System.Drawing.Point(8, 220);
    this.Degree.Name = "Degree";
    this.Degree.Size = new System.Drawing.Size(224, 31);
    this.Degree.Click += new System.EventHandler(this.Degree_Click);
    // 
    // Banner
    // 
    this.Banner.Location = new System.Drawing.Point(60, 254);
    this.Banner.Name = "Banner";
    this.Banner.Size = new System.Drawing.Size(120, 37);
    // 
    // Done
    // 
    this.Done.Location = new System.Drawing.Point(198, 45);
    this.Done.Name = "Done";
    this.Done.Size = new System.Drawing.Size(38, 23);
    this.Done.Click += new System.EventHandler(this.Done_Click);
    // 
    // Copyright
    // 
    this.Copyright.Font = new System.Drawing.Font("Tahoma", 5F, System.Drawing.FontStyle.Regular);
    this.Copyright.ForeColor = System.Drawing.Color.DimGray;
    this.Copyright.Location = new System.Drawing.Point(180, 283);
    this.Copyright.Name = "Copyright";
    this.Copyright.Size = new System.Drawing.Size(60, 11);
    this.Copyright.Text = "©2008 GalneRel";
    this.Copyright.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
    // 
    // Settings
    // 
    this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
    this.AutoScroll = true;
    this.BackColor = System.Drawing.Color.Black;
    this.ClientSize = new System.Drawing.Size(240, 294);
    this.Controls.Add(this.Copyright);
    this.Controls.Add(this.Done);
    this.Controls.Add(this.Banner);
    this.Controls.Add(this.Degree);
    this.Controls.Add(this.BattIns);
    this.Controls.Add(this.Signal);
    this.Controls.Add(this.Battery);
    this.Controls.Add(this.OpName);
    this.Controls.Add(this.Zeit);
    this.Controls.Add(this.Clear);
    this.Controls.Add(this.AddLocID);
    this.Controls.Add(this.TypeLocID);
    this.Controls.Add(this.City);
    this.Controls.Add(this.textBox1);
    this.Controls.Add(this.BGImage);
    this.Controls.Add(this.TaskBar);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
    this.Location = new System.Drawing.Point(0, 0);
    this.Menu = this.mainMenu1;
    this.Name = "Settings";
    this.Text = "Settings";
    this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
    this.ResumeLayout(false);
      }
   #endregion
   }
}
