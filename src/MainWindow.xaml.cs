using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using System.Windows.Media.Media3D;
using GDUSB1000;
using System.Diagnostics;
using System.Data.SQLite;

using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.IO;
using System.Security.AccessControl;
using System.Globalization;
using MessageBox = System.Windows.MessageBox;
using ZedGraph;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using ManagedEASYBus;
using GDUSB1000.GDUSBBackgroundWorker;
using GDUSB1000UC;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using Spire.Pdf.Annotations;

namespace USBMehrfachAusleseSoftware
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        #region GUI-Ereignisse unterdrücken während Arbeitsaktion läuft
        private void MainWindow_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            // While a work action runs, mouse and drag input in the whole window is swallowed in
            // the preview phase so no control can react.
            e.Handled = privbArbeiteAktionAb;
        }

        private void MainWindow_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            e.Handled = privbArbeiteAktionAb;
        }

        private void MainWindow_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = privbArbeiteAktionAb;
        }
        #endregion
        #region Button "Starte GDUSB-Aufzeichnung" rechts Maustaste GDUSB-Einstellungen wählen
        private void privbtnSucheVorhandeneGDUSB_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            wpfGDUSBEinstellungen dlgGDUSBEinstellungen = new wpfGDUSBEinstellungen(
            new GDUSB1000UC.GDUSB1000UserControl.InitGDUSB1000UserControl(
            Properties.Settings.Default.settingStartBedingung,
            Properties.Settings.Default.settingStartSignal,
            Properties.Settings.Default.settingStoppbedingung,
            Properties.Settings.Default.settingStoppSignal,
            Properties.Settings.Default.settingStoppVerzoegerungInSekunden,
            Properties.Settings.Default.settingZyklusZeitInMilliSekunden,
            Properties.Settings.Default.settingPreTriggerBytes,
            Properties.Settings.Default.settingVerwendeKanalInAufzeichnung,
            "",
            Properties.Settings.Default.settingTriggerSchwelle5OderStoppZeitInSekunden,
            Properties.Settings.Default.settingZeigeGrossAnzeigeBeiAufzeichnungAn));
            dlgGDUSBEinstellungen.Owner = this;
            dlgGDUSBEinstellungen.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? dlgResult = dlgGDUSBEinstellungen.ShowDialog();
            if (dlgResult == true)
            {
                Properties.Settings.Default.settingStartBedingung = dlgGDUSBEinstellungen.Einstellungen.StartBedingung;
                Properties.Settings.Default.settingStartSignal = dlgGDUSBEinstellungen.Einstellungen.StartSignal;
                Properties.Settings.Default.settingStoppbedingung = dlgGDUSBEinstellungen.Einstellungen.StoppBedingung;
                Properties.Settings.Default.settingStoppSignal = dlgGDUSBEinstellungen.Einstellungen.StoppSignal;
                Properties.Settings.Default.settingZyklusZeitInMilliSekunden = dlgGDUSBEinstellungen.Einstellungen.ZyklusZeit;
                Properties.Settings.Default.settingVerwendeKanalInAufzeichnung = dlgGDUSBEinstellungen.Einstellungen.VerwendeKanalInAufzeichnung;
                Properties.Settings.Default.settingTriggerSchwelle5OderStoppZeitInSekunden = dlgGDUSBEinstellungen.Einstellungen.TriggerSchwelle5OderStoppZeitInSekunden;
                Properties.Settings.Default.settingZeigeGrossAnzeigeBeiAufzeichnungAn = dlgGDUSBEinstellungen.Einstellungen.GrossAnzeigeAktivieren;
                // Set to true on every confirmed dialog, whatever the dialog returned.
                Properties.Settings.Default.settingWriteToMemory = true;
                Properties.Settings.Default.Save();
            }
        } 
        #endregion
        #region ZedGraph Bezeichnung Messzeitpunkt
        string XAxis_ScaleFormatEvent( GraphPane pane, ZedGraph.Axis axis, double val, int index)
        {
            // The axis value is an OLE Automation date; NaN yields an empty label instead of an
            // exception from FromOADate.
            if (!double.IsNaN(val))
                return string.Format("{0:yyyy-MM-dd\r\nHH:mm:ss.fff}", DateTime.FromOADate(val).ToLocalTime());
            else
                return "";

        }
        #endregion
        #region Sprachauswahländerung
        /// <summary>
        /// Sprachauswahländerung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbSpracheGeändert(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                System.Windows.Controls.ComboBox pb = sender as System.Windows.Controls.ComboBox;
                if (pb != null)
                {
                    System.Windows.Controls.ComboBoxItem pcbi =  pb.SelectedItem as System.Windows.Controls.ComboBoxItem;
                    if (pcbi != null && pcbi.Tag != null)
                    {
                        // The item's Tag must hold a culture name such as "de-DE"; an unknown name
                        // throws and is reported through ExceptionInfo without saving.
                        String CountryCode = (String)pcbi.Tag;
                        CultureInfo ci = new CultureInfo(CountryCode);
                        Thread.CurrentThread.CurrentUICulture = ci;
                        this.SpracheÄndern();
                        // The culture's normalized Name is stored, so later handlers rebuild the
                        // same culture from the setting.
                        Properties.Settings.Default.settingProgrammSprache = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                        Properties.Settings.Default.Save();

                    }
                }
            }
            catch (Exception excep)
            {
                StackTrace excepST = new StackTrace(true);
                ExceptionInfo(excepST, excep, true);

            }
        }
        #endregion
        #region Auf das endgültige Laden des Fenster warten
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            wpfStatusSpashScreen.EndDisplay();
        }
        #endregion
        #region Verzeichnis für die Aufzeichnung generieren / ändern
        private bool GeneriereNächstesVerzeichnisFürAufzeichnung(out string outstrVerzeichnisName)
        {
            // Get the DirectorySecurity of the documents folder.
            DirectorySecurity dSecurity = System.IO.Directory.GetAccessControl(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            // Add the FileSystemAccessRule to the security settings.
            System.Security.Principal.SecurityIdentifier identity = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
            // Grants Everyone (WorldSid) create, read, write and delete rights, inherited by
            // subfolders and files, on the new session folder; the rule is built on a copy of the
            // Documents ACL and applied only at CreateDirectory.
            dSecurity.AddAccessRule(new FileSystemAccessRule(identity,
            FileSystemRights.CreateDirectories | FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes
            | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete
            | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize
            , InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            short i16Versuche = 0;
            // Folder names look like 2024-01-05_1430_0000; with the "000#" format, counter 12
            // gives 0012, and the minute stamp is taken again on each try.
            string strVerzeichnisName = string.Format("{0}_{1:000#}", DateTime.Now.ToString("yyyy-MM-dd_HHmm"), i16Versuche);
            privstrLetztesVerzeichnisFürAufzeichnung = string.Format("{0}\\{1}\\{2}\\",Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString(),
                privstrProduktName, strVerzeichnisName);
            // Counts up until the name is unused, so several sessions started within one minute
            // each get their own folder under Documents\<product>.
            while (System.IO.Directory.Exists(privstrLetztesVerzeichnisFürAufzeichnung))
            {
                i16Versuche++;
            strVerzeichnisName = string.Format("{0}_{1:000#}", DateTime.Now.ToString("yyyy-MM-dd_HHmm"), i16Versuche);
            privstrLetztesVerzeichnisFürAufzeichnung = string.Format("{0}\\{1}\\{2}\\", Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString(),
                privstrProduktName, strVerzeichnisName);
            }
            // CreateDirectory also creates the product folder if it does not exist yet.
            System.IO.Directory.CreateDirectory(privstrLetztesVerzeichnisFürAufzeichnung, dSecurity);
            outstrVerzeichnisName = privstrLetztesVerzeichnisFürAufzeichnung;
            // Always returns true; exceptions from creating the folder propagate to the caller.
            return true;
        }
        #endregion
        #region DatenSpeichernFertig
        private void GDUSB1000_onDatenSpeichernBeendet(object source, GDUSB1000.GDUSBBackgroundWorker.DatenSpeichernBeendetEventArgs e)
        {
            // Event handlers run on worker threads whose culture is not the UI's; setting it from
            // the stored language keeps resources and number formats in the chosen language.
            CultureInfo ci = new CultureInfo(Properties.Settings.Default.settingProgrammSprache);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            clGDUSBEinlesen pclGDUSBEinlesen = source as clGDUSBEinlesen;
            // Unsubscribed at once so a repeated save-finished event from the same device is not
            // handled again.
            pclGDUSBEinlesen.onDatenSpeichernBeendet -= GDUSB1000_onDatenSpeichernBeendet;
            // Gucken ob noch ein anderer Thread aktiv ist da erst dann das GUI Freizugeben ist
            Boolean isOtherThreadAlive = false;
            // The GUI is released and the recording reloaded only when no device is still writing
            // or recording; the last device to finish triggers the reload.
            foreach (var GDUSB1000 in privArrGDUSB1000)
            {
                if (GDUSB1000.SchreibeThreadLäuft || GDUSB1000.AufzeichnungLäuft)
                {
                    isOtherThreadAlive = true;
                    break;
                }
            }
            if (!isOtherThreadAlive)
            {
                // Runs on the raising thread before the GUI is re-enabled, so the reload uses the
                // folder set by the most recent GeneriereNächstesVerzeichnisFürAufzeichnung call.
                LadeVergangeneGDUSBAufzeichung(privstrLetztesVerzeichnisFürAufzeichnung);
                this.Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    privbtnStarteGDUSBAufzeichnung.IsEnabled = true;
                    privbtnSucheVorhandeneGDUSB.IsEnabled = true;
                    privbtnAufzeichnungBeenden.IsEnabled = false;
                    tIGDUSB1000Einstellungen.IsEnabled = true;
                    tcGDUSB1000.IsEnabled = true;
                    privbtnLadeVergangeneGDUSBAufzeichnung.IsEnabled = true;
                    privcbSprachAuswahlBox.IsEnabled = true;
                    privbtnInfo.IsEnabled = true;
                }), System.Windows.Threading.DispatcherPriority.Render, null);
            }
        }
        #endregion
        #region Atemperiode abgeschlossen
        private void GDUSB1000_onAtemPeriodeAbgeschlossen(object source, AtemPeriodeAbgeschlossenEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                try
                {
                    int i32PeriodenZahl = 0;
                    // The count lives only in the label text; a label that does not parse restarts
                    // the count at 1.
                    int.TryParse(lsPeriodenZahl.Content.ToString(), out i32PeriodenZahl);
                    i32PeriodenZahl++;
                    lsPeriodenZahl.Content = i32PeriodenZahl.ToString();
                    lsPeriodenDauer.Content = string.Format("{0} s", e.AtemPeriode.TotalSeconds);
                    // The period labels are shown only in the NormalBreathing state, and only the
                    // first time.
                    if (TracheostomaStates.eStates.NormalBreathing == privTracheostomaState && lsPeriodenZahl.Visibility != System.Windows.Visibility.Visible)
                    {
                        lsPeriodenInformation.Visibility = System.Windows.Visibility.Visible;
                        lsPeriodenZahl.Visibility = System.Windows.Visibility.Visible;
                        lsPeriodenDauer.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                catch (Exception excep)
                {
                    StackTrace excepST = new StackTrace(true);
                    ExceptionInfo(excepST, excep, true);
                }
            }), System.Windows.Threading.DispatcherPriority.Input, null);
        }
        #endregion
        #region Messung wird gespeichert
        private void GDUSB1000_onMessungWirdGespeichert(object source, MessungBeendetSpeichereMessdatenEventArgs e)
        {
            CultureInfo ci = new CultureInfo(Properties.Settings.Default.settingProgrammSprache);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            clGDUSBEinlesen pclGDUSBEinlesen = source as clGDUSBEinlesen;
            pclGDUSBEinlesen.onMessungWirdGespeichert -= GDUSB1000_onMessungWirdGespeichert;
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                try
                {
                    if (!privbTracheostomaGUI)
                    {
                        lStatus.Visibility = System.Windows.Visibility.Visible;
                        lStatus.Content = Properties.Resources.SpeichereMessdaten;
                    }
                }
                catch (Exception excep)
                {
                    StackTrace excepST = new StackTrace(true);
                    ExceptionInfo(excepST, excep, true);
                }
            }), System.Windows.Threading.DispatcherPriority.Render, null);
            Thread.Sleep(0);
        }
        #endregion
        #region Aufzeichnungs Ende- Event
        private void GDUSB1000_onMessungBeendet(object source, MessungBeendetEventArgs e)
        {
            CultureInfo ci = new CultureInfo(Properties.Settings.Default.settingProgrammSprache);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            DispatcherOperation opLaufeAktion = Dispatcher.BeginInvoke(new Action(delegate ()
            {
                try
                {
                    clGDUSBEinlesen pclGDUSBEinlesen = source as clGDUSBEinlesen;
                    pclGDUSBEinlesen.onMessungBeendet -= GDUSB1000_onMessungBeendet;
                    pclGDUSBEinlesen.onEASYBusDatenEingegangen -= GDUSB1000_onEASYBusDatenEingegangen;
                    // Decremented once per device that ends; the handler is unsubscribed just
                    // before, so a second end event from the same device does not count twice.
                    privi32LaufendeGDUSBAufzeichnungen--;
                    // Gucken ob noch ein anderer Thread aktiv ist da erst dann das GUI Freigeben ist
                    Boolean isOtherThreadAlive = false;
                    UInt32 txtSerien;
                    pclGDUSBEinlesen.GDUSB1000Abstrahierung.SerienNummer(out txtSerien);
                    // Only the large display of the device that ended is closed here; the rest are
                    // closed and the list cleared once no recording runs.
                    foreach (var item in ModulGrossAnzeigen)
                    {
                        if (item.EASYBusSerienNummer == txtSerien)
                        {
                            item.Close();
                            break;
                        }
                    }
                    foreach (var pclGDUSBEinlesens in privArrGDUSB1000)
                    {
                        if (pclGDUSBEinlesens.AufzeichnungLäuft)
                        {
                            isOtherThreadAlive = true;
                            break;
                        }
                    }
                    // This assignment overwrites the result of the loop above, so only the device
                    // that raised the event decides whether the shared recording state is torn
                    // down.
                    isOtherThreadAlive = pclGDUSBEinlesen.AufzeichnungLäuft;
                    if (!isOtherThreadAlive)
                    {
                        tmrZähler.Tick -= tmrZähler_Tick;
                        tmrZähler.Stop();
                        privbtnAufzeichnungBeenden.IsEnabled = false;
                        bool bSpeichernGestartet = true;
                        if (!privbTracheostomaGUI)
                        {
                            lStatus.Visibility = System.Windows.Visibility.Visible;
                            lStatus.Content = Properties.Resources.SpeichereMessdaten;
                            // The status is set and hidden again right away, so on the normal GUI
                            // it is not left visible here.
                            lStatus.Visibility = System.Windows.Visibility.Hidden;
                        }
                        if (!privbTracheostomaGUI)
                        {
                            tcGDUSB1000.SelectedItem = tIGDUSB1000Einstellungen;
                        }
                        // A device with zero or fewer records to save gets its database and
                        // settings files deleted instead of written, so the session folder holds
                        // only files of devices that delivered data.
                        if (pclGDUSBEinlesen.AnzahlDerZuSpeicherndenDatensäte <= 0)
                        {
                            // Keine Daten vorhanden: leere Dateien entfernen
                            String strSerienNummer = "";
                            pclGDUSBEinlesen.GDUSB1000Abstrahierung.SerienNummer(out strSerienNummer);
                            String strDatenbankDatei = privstrLetztesVerzeichnisFürAufzeichnung + "\\" + strSerienNummer + ".db3";
                            String strEinstellungsDatei = privstrLetztesVerzeichnisFürAufzeichnung + "\\" + strSerienNummer + ".se3";
                            if (System.IO.File.Exists(strDatenbankDatei))
                            {
                                System.IO.File.Delete(strDatenbankDatei);
                            }
                            if (System.IO.File.Exists(strEinstellungsDatei))
                            {
                                System.IO.File.Delete(strEinstellungsDatei);
                            }
                        }
                        else
                        {
                            // Removing before adding keeps exactly one subscription even if this
                            // branch runs again for the same device, so the save-finished handler
                            // fires once per device.
                            pclGDUSBEinlesen.onDatenSpeichernBeendet -= GDUSB1000_onDatenSpeichernBeendet;
                            pclGDUSBEinlesen.onDatenSpeichernBeendet += GDUSB1000_onDatenSpeichernBeendet;
                            // Starting the write and reading its result happen in one property
                            // access; bSpeichernGestartet only collects that result.
                            bSpeichernGestartet &= pclGDUSBEinlesen.SchreibeMessWerteInDatei;
                            // Die Graphischen Anzeigen schliessen 
                            foreach (var item in ModulGrossAnzeigen)
                            {
                                item.Close();
                                Thread.Sleep(0);
                            }
                            ModulGrossAnzeigen.Clear();
                        }
                        privbLiveAnzeige = false;
                    }
                }
                catch (Exception excep)
                {
                    StackTrace excepST = new StackTrace(true);
                    ExceptionInfo(excepST, excep, true);
                }
                    
            }), System.Windows.Threading.DispatcherPriority.Render, null);
            // TimeSpan(25000) counts ticks of 100 ns, so the wait is 2.5 ms, not 25 s; the handler
            // returns after that even if the dispatcher has not yet run the cleanup.
            opLaufeAktion.Wait(new TimeSpan(25000));
            Thread.Sleep(0);

        }
        #endregion
        #region Manuelles Beenden der Aufzeichnung
        private void privbtnAufzeichnungBeenden_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                try
                {
                    // Each device is asked to stop; their end events then drive saving and the GUI
                    // release.
                    if (privArrGDUSB1000 != null && 0 < privArrGDUSB1000.Length)
                    {
                        foreach (var item in privArrGDUSB1000)
                        {
                            item.AufzeichnungManuellBeenden();
                        }
                    }
                    if (!privbTracheostomaGUI)
                    {
                        lStatus.Visibility = System.Windows.Visibility.Visible;
                        lStatus.Content = Properties.Resources.AufzeichnungBeenden;
                    }
                    
                }
                catch (Exception excep)
                {
                    StackTrace excepST = new StackTrace(true);
                    ExceptionInfo(excepST, excep, true);
                }
            }), System.Windows.Threading.DispatcherPriority.Render, null);
            // Briefly yields so the queued stop request can start before the click handler
            // returns.
            Thread.Sleep(10);
        }
        #endregion

    }
}
