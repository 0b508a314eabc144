/*
 * Runs an eight-step sequencer window that sends each step to a synthesiser over a serial port, or
 * only logs it to an on-screen console when "Debug Port" is chosen. The constructor fills the
 * note, octave and waveform combo boxes from three ordered lists and records each entry's position
 * in a lookup table, so a selected string can later be turned back into a number. Connect opens
 * the chosen port and enables Play. Each Play click flips isPlaying and calls startPlaying. Its
 * loop reads one step's controls with getTone, packs them into two characters with
 * getTransmittString, logs them with uiPrint, writes them to the port and shades the current step
 * with disableGrid, waiting one beat between steps.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace synthesiser
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Static, so every instance of the window shares this one port; the constructor creates it
        /// unopened and only Connect opens it.
        /// </summary>
        static SerialPort SynthSerialPort;

        /// <summary>
        /// Each table maps a list entry to its position in that list; getTransmittString turns the
        /// selected strings back into those positions to build the codes it sends.
        /// </summary>
        Dictionary<string, int> NotesLookUpTable = new Dictionary<string, int>();
        Dictionary<string, int> OctavesLookUpTable = new Dictionary<string, int>();
        Dictionary<string, int> WavesLookUpTable = new Dictionary<string, int>();

        /// <summary>
        /// Order matters here: an entry's position becomes its code, so reordering or inserting
        /// entries changes the numbers the hardware receives.
        /// </summary>
        List<string> listOfAllNotes = new List<string>() // synchronised  with Hardware
        {
            "a","b","c"
        };
        List<string> listOfAllOctaves = new List<string>()   // synchronised  with Hardware
        {
            "1","2","3"
        };
        /// <summary>
        /// The waveform position fills the low two bits of the tone code, so this list can hold at
        /// most four entries before a waveform code would spill into the pitch bits.
        /// </summary>
        List<string> listOfAllWaveForms = new List<string>()   // synchronised  with Hardware
        {
            "sin","rect"
        };

        private bool isPlaying = false;  // set to false by a Stop click, or by a BPM that gives no tempo

        /// <summary>
        /// Counts the calls of startPlaying, so a loop can tell that a newer call has taken over.
        /// </summary>
        private int playRun = 0;

        public MainWindow()
        {
            InitializeComponent();
            // One counter serves all three loops and is reset before each, so every table numbers
            // its entries from 0.
            int index = 0;

            


            // The combo boxes get the same strings in the same order as the table, so any
            // SelectedItem is always a key of the matching table.
            foreach (var note in listOfAllNotes)
            {
                NotesLookUpTable.Add(note, index);
                index++;
                ComboBox_Tone_0.Items.Add(note);
                ComboBox_Tone_1.Items.Add(note);
                ComboBox_Tone_2.Items.Add(note);
                ComboBox_Tone_3.Items.Add(note);
                ComboBox_Tone_4.Items.Add(note);
                ComboBox_Tone_5.Items.Add(note);
                ComboBox_Tone_6.Items.Add(note);
                ComboBox_Tone_7.Items.Add(note);
            }

            index = 0;
            foreach (var oct in listOfAllOctaves)
            {
                OctavesLookUpTable.Add(oct, index);
                index++;
                ComboBox_Oct_0.Items.Add(oct);
                ComboBox_Oct_1.Items.Add(oct);
                ComboBox_Oct_2.Items.Add(oct);
                ComboBox_Oct_3.Items.Add(oct);
                ComboBox_Oct_4.Items.Add(oct);
                ComboBox_Oct_5.Items.Add(oct);
                ComboBox_Oct_6.Items.Add(oct);
                ComboBox_Oct_7.Items.Add(oct);
            }



            index = 0;
            foreach (var wave in listOfAllWaveForms)
            {
                WavesLookUpTable.Add(wave, index);
                index++;
                ComboBox_WaveForm_0.Items.Add(wave);
                ComboBox_WaveForm_1.Items.Add(wave);
                ComboBox_WaveForm_2.Items.Add(wave);
                ComboBox_WaveForm_3.Items.Add(wave);
                ComboBox_WaveForm_4.Items.Add(wave);
                ComboBox_WaveForm_5.Items.Add(wave);
                ComboBox_WaveForm_6.Items.Add(wave);
                ComboBox_WaveForm_7.Items.Add(wave);
            }


            
            // Setup ComboBox Indexs At StartUp
            ComboBox_Tone_0.SelectedIndex = 0;
            ComboBox_Tone_1.SelectedIndex = 0;
            ComboBox_Tone_2.SelectedIndex = 0;
            ComboBox_Tone_3.SelectedIndex = 0;
            ComboBox_Tone_4.SelectedIndex = 0;
            ComboBox_Tone_5.SelectedIndex = 0;
            ComboBox_Tone_6.SelectedIndex = 0;
            ComboBox_Tone_7.SelectedIndex = 0;
            ComboBox_Oct_0.SelectedIndex = 0;
            ComboBox_Oct_1.SelectedIndex = 0;
            ComboBox_Oct_2.SelectedIndex = 0;
            ComboBox_Oct_3.SelectedIndex = 0;
            ComboBox_Oct_4.SelectedIndex = 0;
            ComboBox_Oct_5.SelectedIndex = 0;
            ComboBox_Oct_6.SelectedIndex = 0;
            ComboBox_Oct_7.SelectedIndex = 0;
            ComboBox_WaveForm_0.SelectedIndex = 0;
            ComboBox_WaveForm_1.SelectedIndex = 0;
            ComboBox_WaveForm_2.SelectedIndex = 0;
            ComboBox_WaveForm_3.SelectedIndex = 0;
            ComboBox_WaveForm_4.SelectedIndex = 0;
            ComboBox_WaveForm_5.SelectedIndex = 0;
            ComboBox_WaveForm_6.SelectedIndex = 0;
            ComboBox_WaveForm_7.SelectedIndex = 0;

            Lbl_Volume_0.Content = "0%";
            Lbl_Volume_1.Content = "0%";
            Lbl_Volume_2.Content = "0%";
            Lbl_Volume_3.Content = "0%";
            Lbl_Volume_4.Content = "0%";
            Lbl_Volume_5.Content = "0%";
            Lbl_Volume_6.Content = "0%";
            Lbl_Volume_7.Content = "0%";

            // Every step starts at 50%, which getTransmittString sends as a volume of 127.
            Silder_Tone_Volume_0.Value = 50;
            Silder_Tone_Volume_1.Value = 50;
            Silder_Tone_Volume_2.Value = 50;
            Silder_Tone_Volume_3.Value = 50;
            Silder_Tone_Volume_4.Value = 50;
            Silder_Tone_Volume_5.Value = 50;
            Silder_Tone_Volume_6.Value = 50;
            Silder_Tone_Volume_7.Value = 50;

            SynthSerialPort = new SerialPort();

            // find and set Ports
            string[] ports = SerialPort.GetPortNames();

            foreach (var port in ports)
            {
                ComboBox_ComPortSelection.Items.Add(port);
            }
            // Added after the real ports, so index 0 picks the first real port when there is one
            // and "Debug Port" when there is none; the list is therefore never empty and
            // SelectedItem is set.
            ComboBox_ComPortSelection.Items.Add("Debug Port");
            ComboBox_ComPortSelection.SelectedIndex = 0;

            TextBox_ConsoleView.Text = "isReady";
            // The console and its label stay hidden until Connect is clicked with "Debug Port"
            // selected.
            TextBox_ConsoleView.Visibility = Visibility.Hidden;
            Lbl_Debug.Visibility = Visibility.Hidden;

        }


        private void Silder_Tone_Volume_0_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
           
            // Rounds to a whole percent, the same rounding getTone applies, so the label shows the
            // value that will be sent for this step.
            Lbl_Volume_0.Content = Math.Round(Silder_Tone_Volume_0.Value).ToString() + "%";
        }

        private void Silder_Tone_Volume_1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
            Lbl_Volume_1.Content = Math.Round(Silder_Tone_Volume_1.Value).ToString() + "%";
        }

        private void Silder_Tone_Volume_2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
           
            Lbl_Volume_2.Content = Math.Round(Silder_Tone_Volume_2.Value).ToString() + "%";
        }

        private void Silder_Tone_Volume_3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
            Lbl_Volume_3.Content = Math.Round(Silder_Tone_Volume_3.Value).ToString() + "%";
        }

        private void Silder_Tone_Volume_4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
           
            Lbl_Volume_4.Content = Math.Round(Silder_Tone_Volume_4.Value).ToString() + "%";
        }

        private void Silder_Tone_Volume_5_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
            Lbl_Volume_5.Content = Math.Round(Silder_Tone_Volume_5.Value).ToString() + "%";
        }

        private void Silder_Tone_Volume_6_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
            Lbl_Volume_6.Content = Math.Round(Silder_Tone_Volume_6.Value).ToString() + "%";
        }

        private void Silder_Tone_Volume_7_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
            Lbl_Volume_7.Content = Math.Round(Silder_Tone_Volume_7.Value).ToString() + "%";
        }
       

        private void Btn_Play_Click(object sender, RoutedEventArgs e)
        {
            
            // The same button starts and stops: each click flips isPlaying and then calls
            // startPlaying either way.
            isPlaying = !isPlaying;

            if (isPlaying)
            {
                Btn_Play.Content = "Stop";
                // The BPM box is locked while playing because startPlaying reads the tempo only
                // once, before its loop begins.
                TestBox_BPM.IsEnabled = false;
            }
            else 
            { 
                Btn_Play.Content = "Play";
                TestBox_BPM.IsEnabled = true;
            }
            
            // On a stopping click this call finds isPlaying false, skips its loop and clears the
            // step shading; the older loop then sees a newer run number after its delay and
            // returns.
            startPlaying();

        }

        private void Btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            // The choice is compared as text, and the port list is filled once at startup, so a
            // port plugged in later does not appear.
            if (ComboBox_ComPortSelection.SelectedItem.ToString() != "Debug Port")
            {
                SynthSerialPort.PortName = ComboBox_ComPortSelection.SelectedItem.ToString();
                SynthSerialPort.BaudRate = 9600;
                // Code page 28591 is ISO-8859-1, which writes each character from 0 to 255 as one
                // byte of the same value, so the volume and tone characters reach the hardware as
                // their numbers.
                SynthSerialPort.Encoding = System.Text.Encoding.GetEncoding(28591);
                // If the port is in use or gone, Open throws: the user is told, and Connect, Play and
                // the port list stay in their previous state.
                try
                {
                    SynthSerialPort.Open();
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.IO.IOException)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
            }
            else if (ComboBox_ComPortSelection.SelectedItem.ToString() == "Debug Port")
            {
                TextBox_ConsoleView.Visibility = Visibility.Visible;
                Lbl_Debug.Visibility = Visibility.Visible;
            }
            // Reached after a successful open or the debug choice; the port selection is then
            // locked, so startPlaying sees the same choice that Connect used.
            Btn_Connect.IsEnabled = false;
            Btn_Play.IsEnabled = true;
            ComboBox_ComPortSelection.IsEnabled = false;
        }

        private void TestBox_BPM_KeyDown(object sender, KeyEventArgs e)
        {
            string  keyName = e.Key.ToString() ;
            // Keeps only the digits: top-row D0 to D9, the Key names of 'D' plus one digit, and
            // NumPad0 to NumPad9. Every other key is marked handled and never reaches the box.
            if ((keyName[0] == 'D' && keyName.Length == 2) || keyName.StartsWith("NumPad"))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread, so the loop sees isPlaying change when Play is clicked again.
        /// Every click calls this method. A stopping click starts a call whose loop exits at once.
        /// The running loop exits when its current delay ends, even if Play was clicked again
        /// meanwhile, since a newer call has then taken over.
        /// </summary>
        async void startPlaying()
        {
            // Each call takes a new number; its loop compares this number with playRun after every
            // delay.
            int thisRun = ++playRun;

            double bpm;
            // One beat in milliseconds: 120 BPM gives 60 / 120 * 1000 = 500 ms per step. Text that
            // does not parse, or a value that is not positive, gives 0.
            var delayBetweenSamples = double.TryParse(TestBox_BPM.Text, out bpm) && bpm > 0 ? Convert.ToInt32((60 / bpm)*1000) : 0;

            // An empty, zero or non-numeric BPM, or one so high that a step rounds to 0 ms, gives
            // no tempo to play at: the button and BPM box go back to their stopped state.
            if (delayBetweenSamples < 1)
            {
                isPlaying = false;
                Btn_Play.Content = "Play";
                TestBox_BPM.IsEnabled = true;
                return;
            }

            // Each start begins again from the first step.
            int indexInSample = 0; 

            while (isPlaying)
            {

                // The controls are read again on every step, so a change to any step that is not
                // shaded takes effect the next time the loop reaches it.
                var transmittString = getTransmittString(getTone(indexInSample));

                // Logs even for a real port, so the console holds the history if it is shown
                // later.
                uiPrint(transmittString);

                if (ComboBox_ComPortSelection.SelectedItem.ToString() != "Debug Port")
                    {

                       SynthSerialPort.Write(transmittString);
                    }
                    // Shades the step whose data was just sent, before the index moves on.
                    disableGrid(indexInSample);
                    indexInSample++;

                // Wraps after the eighth step, keeping the index within 0 to 7, the range getTone
                // and disableGrid act on.
                if (indexInSample >= 8)
                    {
                        indexInSample = 0;
                    }
                
                // Awaiting hands the UI thread back, which lets a Stop click run and change
                // isPlaying while this loop is paused.
                await Task.Delay(delayBetweenSamples);   // Length of Sample Period

                // A newer call, from a Stop or Play click, owns the steps and the grid now.
                if (thisRun != playRun) return;
                
            }
            // 8 matches no case in disableGrid, so every step is re-enabled and unshaded once
            // playing stops.
            indexInSample = 8;
            disableGrid(indexInSample);
        }

        /// <summary>
        /// Print 
        /// </summary>
        /// <param name="transmittstring"></param>
        private void uiPrint(String transmittstring)
        {
            // Splits the two characters from getTransmittString back into numbers: the first is
            // the volume, the second holds the pitch index above its two low bits and the waveform
            // index in them. A tone character of 21 logs as 21 >> 2 = 5 and 21 & 3 = 1, so a 50%
            // step with octave "2", note "c" and "rect" logs "127,5,1".
            int volume = transmittstring[0];
            var pitchIndex = transmittstring[1] >> 2;
            var waveFormIndex = transmittstring[1] & 0b00000011;
          

            TextBox_ConsoleView.Text += volume.ToString() + "," + pitchIndex.ToString() + "," + waveFormIndex.ToString() + Environment.NewLine;
            TextBox_ConsoleView.ScrollToEnd();

        }
        /// <summary>
        /// Pass Strings for Hardware LUTS, and encode volume and tone into two characters
        /// </summary>
        /// <param name="dataPacket">string CMD for Relevant CH</param>
        /// <returns>Volume character followed by tone character "For CH" </returns>
        private string getTransmittString(List<string> dataPacket) 
        {
           
            // dataPacket holds octave, note, waveform and volume in that order, as getTone builds
            // it. Each octave covers a block of as many pitches as there are notes: octave "2"
            // (position 1) with note "c" (position 2) gives 1 * 3 + 2 = 5.
            var pitchIndex = (OctavesLookUpTable [dataPacket[0]] * listOfAllNotes.Count) + NotesLookUpTable[dataPacket[1]];
            var waveFormIndex = WavesLookUpTable[dataPacket[2]];
            // Scales the 0–100 slider percentage to 0–255. Convert.ToInt32 rounds halves to even,
            // but 2.55 * 50 is just under 127.5 as a double, so 50 gives 127, and 100 gives 255.
            var volume     = Convert.ToInt32(2.55 * int.Parse(dataPacket[3]));

            // Shifts the pitch two bits up and puts the waveform in the low bits: pitch 5 with
            // "rect" (1) gives 5 * 4 + 1 = 21. With the current lists the largest code is 8 * 4 +
            // 1 = 33.
            int  toneCode          = (pitchIndex * 4) + waveFormIndex;
            // Each number becomes one character with the same value; volume stays within 0 to 255,
            // so the port's encoding sends it as one byte.
            var volumeChar         = Convert.ToChar(volume);
            var toneChar           = Convert.ToChar(toneCode);

            return volumeChar.ToString() + toneChar.ToString();
        }

        private List<string> getTone(int index)
        {
            // Stays empty for an index outside 0 to 7; startPlaying only passes 0 to 7.
            List<string> tone = new List<string>();

            switch (index)
            {
                case 0:
                    // Octave, note, waveform, then rounded volume percent: getTransmittString
                    // reads the entries in this order.
                    tone = new List<string>() {ComboBox_Oct_0.SelectedItem.ToString(),ComboBox_Tone_0.SelectedItem.ToString(),ComboBox_WaveForm_0.SelectedItem.ToString(),Math.Round(Silder_Tone_Volume_0.Value).ToString()};
                    break;
                case 1:
                    tone = new List<string>() { ComboBox_Oct_1.SelectedItem.ToString(), ComboBox_Tone_1.SelectedItem.ToString(), ComboBox_WaveForm_1.SelectedItem.ToString(), Math.Round(Silder_Tone_Volume_1.Value).ToString() };
                    break;
                case 2:
                    tone = new List<string>() { ComboBox_Oct_2.SelectedItem.ToString(), ComboBox_Tone_2.SelectedItem.ToString(), ComboBox_WaveForm_2.SelectedItem.ToString(), Math.Round(Silder_Tone_Volume_2.Value).ToString() };
                    break;
                case 3:
                    tone = new List<string>() { ComboBox_Oct_3.SelectedItem.ToString(), ComboBox_Tone_3.SelectedItem.ToString(), ComboBox_WaveForm_3.SelectedItem.ToString(), Math.Round(Silder_Tone_Volume_3.Value).ToString() };
                    break;
                case 4:
                    tone = new List<string>() { ComboBox_Oct_4.SelectedItem.ToString(), ComboBox_Tone_4.SelectedItem.ToString(), ComboBox_WaveForm_4.SelectedItem.ToString(), Math.Round(Silder_Tone_Volume_4.Value).ToString() };
                    break;
                case 5:
                    tone = new List<string>() { ComboBox_Oct_5.SelectedItem.ToString(), ComboBox_Tone_5.SelectedItem.ToString(), ComboBox_WaveForm_5.SelectedItem.ToString(), Math.Round(Silder_Tone_Volume_5.Value).ToString() };
                    break;
                case 6:
                    tone = new List<string>() { ComboBox_Oct_6.SelectedItem.ToString(), ComboBox_Tone_6.SelectedItem.ToString(), ComboBox_WaveForm_6.SelectedItem.ToString(), Math.Round(Silder_Tone_Volume_6.Value).ToString() };
                    break;
                case 7:
                    tone = new List<string>() { ComboBox_Oct_7.SelectedItem.ToString(), ComboBox_Tone_7.SelectedItem.ToString(), ComboBox_WaveForm_7.SelectedItem.ToString(), Math.Round(Silder_Tone_Volume_7.Value).ToString() };
                    break;
            }

            return tone;
        }

        private void disableGrid(int index)
        {
            // Every step is reset first, so only the step named by index ends up disabled and
            // shaded, and an index outside 0 to 7 leaves all of them enabled.
            Grid_Tone_0.IsEnabled = true;
            Grid_Tone_1.IsEnabled = true;
            Grid_Tone_2.IsEnabled = true;
            Grid_Tone_3.IsEnabled = true;
            Grid_Tone_4.IsEnabled = true;
            Grid_Tone_5.IsEnabled = true;
            Grid_Tone_6.IsEnabled = true;
            Grid_Tone_7.IsEnabled = true;

            // Alpha 0 makes the background fully transparent, so unshaded steps show whatever lies
            // behind them.
            Grid_Tone_0.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            Grid_Tone_1.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            Grid_Tone_2.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            Grid_Tone_3.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            Grid_Tone_4.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            Grid_Tone_5.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            Grid_Tone_6.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            Grid_Tone_7.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

            switch (index)
            {
                case 0:
                    // Disabling the current step keeps its controls from being changed while it is
                    // the step on the beat; the opaque near-white background marks which step that
                    // is.
                    Grid_Tone_0.IsEnabled = false;
                    Grid_Tone_0.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 250, 250, 250));
                    break;
                case 1:
                    Grid_Tone_1.IsEnabled = false;
                    Grid_Tone_1.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 250, 250, 250));
                    break;
                case 2:
                    Grid_Tone_2.IsEnabled = false;
                    Grid_Tone_2.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 250, 250, 250));
                    break;
                case 3:
                    Grid_Tone_3.IsEnabled = false;
                    Grid_Tone_3.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 250, 250, 250));
                    break;
                case 4:
                    Grid_Tone_4.IsEnabled = false;
                    Grid_Tone_4.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 250, 250, 250));
                    break;
                case 5:
                    Grid_Tone_5.IsEnabled = false;
                    Grid_Tone_5.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 250, 250, 250));
                    break;
                case 6:
                    Grid_Tone_6.IsEnabled = false;
                    Grid_Tone_6.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 250, 250, 250));
                    break;
                case 7:
                    Grid_Tone_7.IsEnabled = false;
                    Grid_Tone_7.Background = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 250, 250, 250));
                    break;
            }
        }
    }
}
