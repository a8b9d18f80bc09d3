/*
 * Edits the recording settings of one converter in a dialog. The constructor copies the given
 * bundle into text boxes and check boxes. The OK handler parses them back into a new bundle and
 * stores it in Einstellungen. Einstellungen is public so that whoever opened the dialog can read
 * it once ShowDialog returns true.
 */
using System.Globalization;
using System.Windows;
using GDUSB1000UC;

namespace USBMehrfachAusleseSoftware
{
    /// <summary>
    /// Interaktionslogik für wpfGDUSBEinstellungen.xaml
    /// </summary>
    public partial class wpfGDUSBEinstellungen : Window
    {
        /// <summary>
        /// The bundle passed in is kept so that the OK handler can take from it the fields this
        /// dialog has no box for.
        /// </summary>
        public wpfGDUSBEinstellungen(GDUSB1000UserControl.InitGDUSB1000UserControl inEinstellungen)
        {
            InitializeComponent();
            Einstellungen = inEinstellungen;
            tbStartBedingung.Text = inEinstellungen.StartBedingung.ToString();
            tbStartSignal.Text = inEinstellungen.StartSignal.ToString();
            tbStoppBedingung.Text = inEinstellungen.StoppBedingung.ToString();
            tbStoppSignal.Text = inEinstellungen.StoppSignal.ToString();
            tbZyklusZeit.Text = inEinstellungen.ZyklusZeit.ToString();
            // The double is written in the current culture, and the OK handler parses it in that
            // culture too. On a German system, 2.5 shows as "2,5" and reads back as 2.5.
            tbTriggerSchwelle5OderStoppZeitInSekunden.Text = inEinstellungen.TriggerSchwelle5OderStoppZeitInSekunden.ToString(CultureInfo.CurrentCulture);
            cbVerwendeKanalInAufzeichnung.IsChecked = inEinstellungen.VerwendeKanalInAufzeichnung;
            cbGrossAnzeigeAktivieren.IsChecked = inEinstellungen.GrossAnzeigeAktivieren;
        }

        public GDUSB1000UserControl.InitGDUSB1000UserControl Einstellungen { get; private set; }

        /// <summary>
        /// Closes with true only when every number parses; the values the dialog does not show are kept.
        /// </summary>
        private void privbtnOK_Click(object sender, RoutedEventArgs e)
        {
            int i32StartBedingung, i32StartSignal, i32StoppBedingung, i32StoppSignal, i32ZyklusZeit;
            double dblTriggerSchwelle5OderStoppZeitInSekunden;
            // The && chain stops at the first text that fails, for example "abc" in tbStartSignal.
            // Einstellungen and DialogResult then stay as they were, so the window stays open with
            // the entered text and shows no message.
            if (int.TryParse(tbStartBedingung.Text, out i32StartBedingung) && int.TryParse(tbStartSignal.Text, out i32StartSignal) &&
                int.TryParse(tbStoppBedingung.Text, out i32StoppBedingung) && int.TryParse(tbStoppSignal.Text, out i32StoppSignal) &&
                int.TryParse(tbZyklusZeit.Text, out i32ZyklusZeit) &&
                double.TryParse(tbTriggerSchwelle5OderStoppZeitInSekunden.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out dblTriggerSchwelle5OderStoppZeitInSekunden))
            {
                // IsChecked is a nullable bool, so comparing it with true turns an undetermined
                // (null) check box into false.
                Einstellungen = new GDUSB1000UserControl.InitGDUSB1000UserControl(i32StartBedingung, i32StartSignal, i32StoppBedingung, i32StoppSignal,
                    Einstellungen.StoppVerzoegerungInSekunden, i32ZyklusZeit, Einstellungen.PreTriggerBytes, cbVerwendeKanalInAufzeichnung.IsChecked == true,
                    Einstellungen.KanalBezeichnung, dblTriggerSchwelle5OderStoppZeitInSekunden, cbGrossAnzeigeAktivieren.IsChecked == true);
                // For a window opened with ShowDialog, setting DialogResult closes it and makes
                // that call return true.
                DialogResult = true;
            }
        }
    }
}
