/*
 * Finds the GDUSB1000 USB converters, gives each one a reader, and routes each EASYBus
 * request/reply pair that a reader reports to the matching device control in the tree. The
 * background worker does the discovery. Reader events arrive on reader threads and are passed to
 * the UI thread through the Dispatcher, where onEASYBusDatenÜbertragungBeendet logs the exchange
 * and updates the control whose COM port number matches. privArrGDUSB1000 and tvVerfuegbareGDUSBs
 * are shared by the worker and the UI thread: readers are created first, tree entries next, and
 * only then are settings requested. Unhandled UI exceptions are shown in a message box with their
 * full inner-exception chain.
 */
namespace USBMehrfachAusleseSoftware
{
    using System;
    using System.ComponentModel;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using USBMehrfachAusleseSoftware.Properties;
    using GDUSB1000;
    using GDUSB1000.GDUSBBackgroundWorker;
    using ManagedEASYBus;
    using ManagedEASYBus.EASYBusBefehle;
    using ManagedEASYBus.EASYBusEigenschaften;
    using ManagedEASYBus.EASYBusFehlerMeldungen;
    using GDUSB1000UC;
    using SiLabs;
    using ManagedEASYBus.GDUSB;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region BackgroundWorker
        /// <summary>
        /// Runs on the worker thread. It enumerates the converters, replaces the old readers, waits
        /// for the UI thread to build one control per port, asks every reader for its settings, and
        /// then waits until all reader threads have stopped or a cancel is requested. If
        /// enumeration reports an error, it skips all of this and only sets Result.
        /// </summary>
        private void bgwGDUSBSuchenUndAuflisten_DoWork(object sender, DoWorkEventArgs e)
        {
            // Neues CultureInfo Objekt mit dem gewünschten CultureInfo erstellen
            CultureInfo neueCulture = new CultureInfo(Properties.Settings.Default.settingProgrammSprache);

            // The worker thread does not take the UI thread's culture, so both cultures are set
            // here. Number formatting and resource lookups on this thread then follow the
            // configured program language.
            Thread.CurrentThread.CurrentCulture = neueCulture;

            Thread.CurrentThread.CurrentUICulture = neueCulture;

            // Progress 0 with a null state comes before any port is reported. ReportProgress
            // throws InvalidOperationException unless the worker has WorkerReportsProgress set.
            bgwGDUSBSuchenUndAuflisten.ReportProgress(0, null);

            string[] comPorts;

            // Only GDUSB1000 converters are listed. If the result is anything other than NO_ERROR,
            // nothing below runs: the old readers stay in place, and Result is still set to 0.
            CP210x.e_FehlerMeldungen eFehlerMeldungen = CP210x.VorhandeneWandlerAuflisten(CP210x.e_DORTAREN_USB_Geräte.GDUSB1000, out comPorts);
            if (CP210x.e_FehlerMeldungen.NO_ERROR == eFehlerMeldungen)
            {
                // Only ports with a port number above 0 can be read, so only those get a reader and
                // a control.
                comPorts = comPorts.Where(strComPort => 0 < CP210x.ComPortNummer(strComPort)).ToArray();
                foreach (string strComPort in comPorts)
                {
                    // Each port's name is sent as the progress state with percentage 1.
                    // Thread.Sleep(0) gives up the rest of the time slice so the UI thread can
                    // take the report sooner.
                    bgwGDUSBSuchenUndAuflisten.ReportProgress(1, strComPort);
                    Thread.Sleep(0);
                }

                // The earlier readers are told to end their threads before the array is replaced.
                // If they kept running, two readers could work on the same COM port. The check
                // allows for the first run, when there is no array yet or it is empty.
                if ((null != privArrGDUSB1000) && 0 < privArrGDUSB1000.Length)
                {
                    for (int i16Index = 0; i16Index < privArrGDUSB1000.Length; ++i16Index)
                    {
                        privArrGDUSB1000[i16Index].ThreadsBeenden(false);
                    }
                }

                // The new array is filled first and handed over whole, so replies handled on the UI
                // thread meanwhile never see an empty slot.
                clGDUSBEinlesen[] arrGDUSB1000 = new clGDUSBEinlesen[comPorts.Length];

                for (int i16Index = 0; i16Index < arrGDUSB1000.Length; ++i16Index)
                {
                    // The port name is turned into its number again here. That number is the key
                    // the reader opens and the key replies are later matched on.
                    Int16 i16ComNummer = (Int16)CP210x.ComPortNummer(comPorts[i16Index]);
                    if (0 < i16ComNummer)
                    {
                        arrGDUSB1000[i16Index] = new clGDUSBEinlesen(i16ComNummer);
                        // Removing the handler before adding it keeps exactly one subscription.
                        // Removing a handler that was never attached does nothing, so running this
                        // on a new object is harmless.
                        arrGDUSB1000[i16Index].onEASYBusDatenÜbertragungBeendet -= MainWindow_onEASYBusDatenÜbertragungBeendet;
                        arrGDUSB1000[i16Index].onEASYBusDatenÜbertragungBeendet += MainWindow_onEASYBusDatenÜbertragungBeendet;
                        Thread.Sleep(0);
                    }
                }
                // This one reference assignment hands the finished array to the UI thread. Replies
                // routed from now on can search it, for example by serial number when a control is
                // removed.
                privArrGDUSB1000 = arrGDUSB1000;
                // Busy-waits until the UI thread has added one tree entry per converter. The
                // entries come from the ReportProgress(1, port) calls above, which run on the UI
                // thread, so this loop is the only sync between the two. Thread.Sleep(0) only
                // gives up the time slice, so the loop keeps a core busy while it waits.
                while (tvVerfuegbareGDUSBs.Items.Count < privArrGDUSB1000.Length)
                {
                    Thread.Sleep(0);
                }
                // Settings are only requested once every control exists. Replies reach
                // onEASYBusDatenÜbertragungBeendet, which matches them to a control by COM port
                // number. A reply that arrives before its control exists finds no match and is
                // dropped. Every slot is filled, as only ports with a number above 0 are listed.
                for (Int16 i16Index = 0; i16Index < privArrGDUSB1000.Length; ++i16Index)
                {
                    // Every reader gets the same argument 1. The replies come back one by one
                    // through MainWindow_onEASYBusDatenÜbertragungBeendet and fill in the
                    // controls.
                    privArrGDUSB1000[i16Index].EinstellungenEinlesen(1);
                }

                // The worker stays in DoWork while any reader thread is still running, so the
                // worker counts as busy for that long. The flag is reset on each pass and OR-ed
                // over every reader. It ends false only when no reader reports ThreadLäuft, and
                // with an empty array the loop ends after one pass.
                bool bNoch_Hintergrund_Threads_Aktiv = true;
                while (bNoch_Hintergrund_Threads_Aktiv)
                {
                    bNoch_Hintergrund_Threads_Aktiv = false;

                    for (Int16 i16Index = 0; i16Index < privArrGDUSB1000.Length; ++i16Index)
                    {
                        bNoch_Hintergrund_Threads_Aktiv |= privArrGDUSB1000[i16Index].ThreadLäuft;
                    }

                    Thread.Sleep(0);

                    // A cancel request is checked once per polling pass. It sets e.Cancel and
                    // leaves the loop at once, without stopping the readers.
                    if (bgwGDUSBSuchenUndAuflisten.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                }
            }

            // Result is set on every path, including the cancel path. When e.Cancel is true,
            // reading Result in RunWorkerCompleted throws InvalidOperationException.
            e.Result = 0;
        }
        #endregion BackgroundWorker

        #region EASYBus

        /// <summary>
        /// Runs on the UI thread, queued by MainWindow_onEASYBusDatenÜbertragungBeendet. It copies
        /// both packets, optionally logs them, then finds the tree control with the same COM port
        /// number and applies the reply according to the command that was sent. Any exception is
        /// reported through ExceptionInfo and never leaves this method.
        /// </summary>
        private void onEASYBusDatenÜbertragungBeendet(ManagedEASYBus.EASYBusEigenschaften.EASYBusEventArgs e)
        {
            // While any recording counted in privi32LaufendeGDUSBAufzeichnungen is running, every
            // exchange is dropped whole. Nothing is logged and no control is updated.
            if (0 < privi32LaufendeGDUSBAufzeichnungen)
            {
                return;
            }

            try
            {
                Action CallBackDelegate = null;

                // Fresh packets are built from the event's packets. Everything below, including
                // the message delegate queued later, works on these local copies.
                clEASYBusDatenPaket EingehendesDatenPaket = new clEASYBusDatenPaket();
                clEASYBusDatenPaket AusgehendesDatenPaket = new clEASYBusDatenPaket();
                // The byte count is cast to sbyte, so only counts up to 127 keep their sign. The
                // error code is copied only when it differs from KEIN_FEHLER, so a new packet's
                // own default stands otherwise.
                EingehendesDatenPaket.BytesHinzufuegen(e.EingehendesDatenPaket.DatenBytes(), (sbyte)e.EingehendesDatenPaket.AnzahlDerVorhandeneDatenBytes());
                if (eEASYBusFehlerMeldungen.KEIN_FEHLER != e.EingehendesDatenPaket.FehlerCode())
                {
                    EingehendesDatenPaket.FehlerCode(e.EingehendesDatenPaket.FehlerCode());
                }
                if (eEASYBusFehlerMeldungen.KEIN_FEHLER != e.AusgehendesDatenPaket.FehlerCode())
                {
                    AusgehendesDatenPaket.FehlerCode(e.AusgehendesDatenPaket.FehlerCode());
                }
                AusgehendesDatenPaket.BytesHinzufuegen(e.AusgehendesDatenPaket.DatenBytes(), (sbyte)e.AusgehendesDatenPaket.AnzahlDerVorhandeneDatenBytes());

                // Log text is built only when it has somewhere to go: either file logging is
                // switched on, or the trace box is visible.
                if ((null != EingehendesDatenPaket) &&
                    (Properties.Settings.Default.settingEASYBusLoggingAktiv || Visibility.Visible == richTextBox1.Visibility))
                {
                    try
                    {
                        // Each line pairs the outgoing value with the incoming one, written as
                        // "sent -> received". Example: Adresse: 1 -> 1.
                        string strLogText = String.Format("Adresse: {0} -> {1}\r\n", AusgehendesDatenPaket.Adresse(), EingehendesDatenPaket.Adresse());
                        strLogText += String.Format("FehlerCode: {0} -> {1}\r\n", AusgehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.FehlerCode());
                        // For the device-specific handler command, the function travels in the
                        // float value. Values of 256 or more have 256 subtracted before they are
                        // shown as a function name: 257 is logged as function 1.
                        if (eEASYBusBefehl.GeraeetespezifischeFunktionHandler == AusgehendesDatenPaket.EASYBusBefehl())
                        {
                            GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion eGDUSBFunktion = (GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion)AusgehendesDatenPaket.FloatWert();
                            if (256 <= AusgehendesDatenPaket.FloatWert())
                            {
                                eGDUSBFunktion = (GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion)(AusgehendesDatenPaket.FloatWert() - 256);
                            }
                            strLogText += String.Format("Befehl: {0} ->", eGDUSBFunktion);
                        }
                        else
                        {
                            strLogText += String.Format("Befehl: {0} ->", AusgehendesDatenPaket.EASYBusBefehl());
                        }
                        // The same decoding as above is applied to the reply, so both sides of the
                        // "Befehl" line can be compared directly.
                        if (eEASYBusBefehl.GeraeetespezifischeFunktionHandler == EingehendesDatenPaket.EASYBusBefehl())
                        {
                            GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion eGDUSBFunktion = (GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion)EingehendesDatenPaket.FloatWert();
                            if (256 <= EingehendesDatenPaket.FloatWert())
                            {
                                eGDUSBFunktion = (GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion)(EingehendesDatenPaket.FloatWert() - 256);
                            }
                            strLogText += String.Format("{0}\r\n", eGDUSBFunktion);
                        }
                        else
                        {
                            strLogText += String.Format("{0}\r\n", EingehendesDatenPaket.EASYBusBefehl());
                        }
                        strLogText += String.Format("nInteger: {0} -> {1}\r\n", AusgehendesDatenPaket.IntegerWert(), EingehendesDatenPaket.IntegerWert());
                        strLogText += String.Format("nFloatWert: {0} -> {1}\r\n", AusgehendesDatenPaket.FloatWert(), EingehendesDatenPaket.FloatWert());

                        // When settingEASYBusLoggingAktiv is set, the log file sits next to the
                        // executable and is opened, appended and closed for every exchange. This
                        // requires write access to the program folder. Any failure is reported
                        // through ExceptionInfo and does not stop the routing below.
                        if (Properties.Settings.Default.settingEASYBusLoggingAktiv)
                        {
                            // The path comes from the entry assembly's location, and the file name
                            // is joined with a backslash. This builds a Windows path only.
                            FileInfo applInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                            string directory = applInfo.DirectoryName;
                            string fileName = directory + @"\ebEASYBus.log";
                            if (!System.IO.File.Exists(fileName))
                            {
                                FileStream myFstream = System.IO.File.Create(fileName);
                                myFstream.Close();
                                myFstream.Dispose();
                            }

                            // Opening with append set to true keeps every earlier exchange. Each
                            // exchange adds one block of lines to the file.
                            StreamWriter myStreamWriter = new StreamWriter(fileName, true);
                            myStreamWriter.Write(strLogText); // Write string
                            myStreamWriter.Close();
                            myStreamWriter.Dispose();
                        }

                        // The trace box is written only while it is visible. Hidden exchanges are
                        // not buffered for later display.
                        if (Visibility.Visible == richTextBox1.Visibility)
                        {
                            // Add new line in the RichTextBox paragraph
                            Paragraph myParagraph = new Paragraph();

                            // set the font size of text
                            myParagraph.FontSize = 11;

                            // remove extra space from the inserted paragraph
                            myParagraph.Margin = new Thickness(0);

                            // insert a new line into the tracing result
                            myParagraph.Inlines.Add(strLogText);

                            // insert the result at the beginning
                            if (richTextBox1.Document.Blocks.Count > 0)
                            {
                                // Each new block goes in front of the first one, so the newest
                                // exchange is always shown at the top.
                                richTextBox1.Document.Blocks.InsertBefore(richTextBox1.Document.Blocks.FirstBlock, myParagraph);
                            }
                            else
                            {
                                richTextBox1.Document.Blocks.Add(myParagraph);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A logging failure is reported here and swallowed. Routing the reply to
                        // the control below still happens.
                        StackTrace stackTrace = new StackTrace(true);
                        ExceptionInfo(stackTrace, ex, true);
                    }
                }

                // Routing needs at least one tree item. Before the worker has added the controls,
                // a reply has nothing to match and is dropped.
                if ((null != EingehendesDatenPaket) && (null != tvVerfuegbareGDUSBs) && (0 < tvVerfuegbareGDUSBs.Items.Count) &&
                    tvVerfuegbareGDUSBs.HasItems)
                {
                    // Set when this reply shows that the sensor behind the converter is gone. It
                    // is read after the switch to decide whether the control is removed.
                    bool bGDUSBWirdEntfernt = false;

                    for (int i16Index = 0; i16Index < tvVerfuegbareGDUSBs.Items.Count; ++i16Index)
                    {
                        if (null != tvVerfuegbareGDUSBs.Items[i16Index])
                        {
                            // Only items whose exact runtime type is GDUSB1000UserControl are
                            // considered. Items of any other type, including derived types, are
                            // skipped.
                            if (typeof(GDUSB1000UserControl) == tvVerfuegbareGDUSBs.Items[i16Index].GetType())
                            {
                                GDUSB1000UserControl gdusbSteuerelement = (GDUSB1000UserControl)tvVerfuegbareGDUSBs.Items[i16Index];
                                // The reply's COM port number decides which control it belongs to.
                                // Only the first matching control is handled, because every path
                                // below ends the loop.
                                if (gdusbSteuerelement.ComPortNummer == e.ComPortNummer)
                                {
                                    // The switch is on the command that was sent, not on the
                                    // reply's command. The setter cases pass the reply's error
                                    // code along, so the control can react to a request the device
                                    // refused.
                                    switch (AusgehendesDatenPaket.EASYBusBefehl())
                                    {
                                        case eEASYBusBefehl.MesswerttDatenübertragung:
                                            {
                                                // The measured value is shown first, even when the
                                                // reply turns out to mean the sensor is unavailable.
                                                gdusbSteuerelement.SetzeAnzeigeWert(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.FloatWert(), EingehendesDatenPaket.IntegerWert());
                                                // Either reply marks the sensor as unplugged:
                                                // SENSOR_UNAVAILABLE alone, or
                                                // INVALID_WIRELESSBUS_ADDRESS together with that
                                                // exact float value. Any other
                                                // INVALID_WIRELESSBUS_ADDRESS reply does not count
                                                // as unplugged.
                                                if (eEASYBusFehlerMeldungen.SENSOR_UNAVAILABLE == EingehendesDatenPaket.FehlerCode() ||
                                                    (eEASYBusFehlerMeldungen.INVALID_WIRELESSBUS_ADDRESS == EingehendesDatenPaket.FehlerCode() &&
                                                     1.00000013e+08d == EingehendesDatenPaket.FloatWert()))
                                                {
                                                    bGDUSBWirdEntfernt = true;
                                                    gdusbSteuerelement.SensorIstAbgesteckt = true;
                                                }
                                                if (privbTracheostomaGUI)
                                                {
                                                    if (eEASYBusFehlerMeldungen.KEIN_FEHLER == EingehendesDatenPaket.FehlerCode())
                                                    {
                                                        // The unit text is always taken from the first
                                                        // reader in privArrGDUSB1000, whichever control
                                                        // matched this reply.
                                                        lsAktuellerDruckwert.Content = String.Format("{0} {1}", EingehendesDatenPaket.Text(), privArrGDUSB1000[0].GDUSB1000Abstrahierung.AnzeigeBereichEinheit.ToString());
                                                        // Offset correction is enabled only for an
                                                        // error-free value other than exactly 0.0. A reading
                                                        // of 0.0 or any error greys it out.
                                                        if (0.0 == EingehendesDatenPaket.FloatWert())
                                                        {
                                                            lOffsetCorrection.Foreground = Brushes.Gray;
                                                            lOffsetCorrection.IsEnabled = false;
                                                        }
                                                        else
                                                        {
                                                            lOffsetCorrection.Foreground = Brushes.Black;
                                                            lOffsetCorrection.IsEnabled = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        lsAktuellerDruckwert.Content = EingehendesDatenPaket.Text();
                                                        lOffsetCorrection.Foreground = Brushes.Gray;
                                                        lOffsetCorrection.IsEnabled = false;
                                                    }
                                                }
                                            }
                                            break;

                                        case eEASYBusBefehl.SoftwareProgrammKennung:
                                            {
                                                gdusbSteuerelement.SetzeProgrammKennung(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.FloatWert(), EingehendesDatenPaket.IntegerWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.SeriennummerÜbertragung:
                                            {
                                                // The integer value is cast to UInt32 as the serial
                                                // number. Later, removing or reconnecting a control
                                                // finds its reader by comparing against this value.
                                                gdusbSteuerelement.SetzeSerienNummer(EingehendesDatenPaket.FehlerCode(), (UInt32)EingehendesDatenPaket.IntegerWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.AnzeigeBereichMinDatenübertragung:
                                        case eEASYBusBefehl.AnzeigeBereichMinÜbertragen:
                                            {
                                                gdusbSteuerelement.SetzeAnzeigeWertMin(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.FloatWert(), EingehendesDatenPaket.IntegerWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.AnzeigeBereichMaxDatenübertragung:
                                        case eEASYBusBefehl.AnzeigeBereichMaxÜbertragen:
                                            {
                                                gdusbSteuerelement.SetzeAnzeigeWertMax(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.FloatWert(), EingehendesDatenPaket.IntegerWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.AnzeigeBereichEinheitÜbertragung:
                                        case eEASYBusBefehl.AnzeigeBereichEinheitSetzen:
                                            {
                                                gdusbSteuerelement.SetzeAnzeigeEinheit(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.IntegerWert());

                                                // The unsupported-unit message appears only for a
                                                // failed read of the unit, where both the request
                                                // and the reply are
                                                // AnzeigeBereichEinheitÜbertragung. A failed
                                                // AnzeigeBereichEinheitSetzen only updates the
                                                // control.
                                                if ((eEASYBusFehlerMeldungen.KEIN_FEHLER != EingehendesDatenPaket.FehlerCode()) &&
                                                    (eEASYBusBefehl.AnzeigeBereichEinheitÜbertragung == EingehendesDatenPaket.EASYBusBefehl()) &&
                                                    (eEASYBusBefehl.AnzeigeBereichEinheitÜbertragung == AusgehendesDatenPaket.EASYBusBefehl()))
                                                {
                                                    if (null == CallBackDelegate)
                                                    {
                                                        CallBackDelegate = delegate ()
                                                        {
                                                            try
                                                            {
                                                                // The delegate captures the local packet copies.
                                                                // This lets it build the message from the requested
                                                                // unit text, the reply's text and the translated
                                                                // error after this handler has moved on.
                                                                String strMessage = String.Format(Properties.Resources.UnitNotSupportedFromSensorOrDevice, AusgehendesDatenPaket.Text(), EingehendesDatenPaket.Text(), SprachAusgabe.Texte(EingehendesDatenPaket.FehlerCode()));
                                                                MessageBox.Show(this, strMessage);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                StackTrace stackTrace = new StackTrace(true);
                                                                ExceptionInfo(stackTrace, ex, true);
                                                            }
                                                        };
                                                    }

                                                    // The message box is queued at Normal priority
                                                    // rather than shown inline. The wait stops after at
                                                    // most one second, and routing continues whether the
                                                    // box has appeared or not.
                                                    var op = Dispatcher.BeginInvoke(CallBackDelegate, DispatcherPriority.Normal);
                                                    op.Wait(new TimeSpan(0, 0, 1));
                                                }
                                            }
                                            break;

                                        case eEASYBusBefehl.AnzeigeMessartDatenübertragung:
                                        case eEASYBusBefehl.AnzeigeMessartÜbertragen:
                                            {
                                                gdusbSteuerelement.SetzeAnzeigeMessArt(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.IntegerWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.MesswertEinheitSetzen:
                                            {
                                                gdusbSteuerelement.GDUSB1000Eigenschaften.MessbereichEinheitSetzen(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.IntegerWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.MesswertMessartSetzen:
                                            {
                                                gdusbSteuerelement.GDUSB1000Eigenschaften.MessbereichMessArtSetzen(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.IntegerWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.MesswertMinSetzen:
                                            {
                                                gdusbSteuerelement.GDUSB1000Eigenschaften.MessbereichMinSetzen(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.FloatWert(), EingehendesDatenPaket.IntegerWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.MesswertMaxSetzen:
                                            {
                                                gdusbSteuerelement.GDUSB1000Eigenschaften.MessbereichMaxSetzen(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.FloatWert(), EingehendesDatenPaket.IntegerWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.MeterÜberNormalHöheNullDatenübertragung:
                                        case eEASYBusBefehl.MeterÜberNormalHöheNullSetzen:
                                            {
                                                gdusbSteuerelement.SetzeMeterÜberNormalHöhenNull(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.IntegerWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.MeterÜberNormalHöheNullKorrektur_Aktiv:
                                        case eEASYBusBefehl.MeterÜberNormalHöheNullKorrektur_ÜbernehmenUndSichern:
                                            {
                                                // Only an outgoing float value that casts to 32
                                                // updates the correction-active state. Any other
                                                // value under these two commands leaves the control
                                                // as it is.
                                                if (32 == (Int32)AusgehendesDatenPaket.FloatWert())
                                                {
                                                    gdusbSteuerelement.SetzeMeterÜberNormalHöhenNullKorrekturAktiv(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.IntegerWert());
                                                }
                                            }
                                            break;

                                        case eEASYBusBefehl.SensorOffsetDatenübertragung:
                                        case eEASYBusBefehl.SensorOffsetÜbernehmenUndSichern:
                                            {
                                                gdusbSteuerelement.SetzeOffset(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.FloatWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.SensorScaleDatenübertragung:
                                        case eEASYBusBefehl.SensorScaleÜbernehmenUndSichern:
                                            {
                                                gdusbSteuerelement.SetzeScale(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.FloatWert());
                                            }
                                            break;

                                        case eEASYBusBefehl.GeraeetespezifischeFunktionHandler:
                                            {
                                                // Both the requested function and the answered
                                                // function are read from the float values. The
                                                // request is taken from the outgoing packet because
                                                // the reply might carry a different function.
                                                GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion eGDUSBFunktionEingehend = (GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion)EingehendesDatenPaket.FloatWert();
                                                GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion eGDUSBFunktion = (GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion)AusgehendesDatenPaket.FloatWert();
                                                // Only values above 256 are reduced by 256: 258
                                                // becomes function 2.
                                                if (256 < AusgehendesDatenPaket.FloatWert())
                                                {
                                                    eGDUSBFunktion = (GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion)(AusgehendesDatenPaket.FloatWert() - 256);
                                                }
                                                if (256 < EingehendesDatenPaket.FloatWert())
                                                {
                                                    eGDUSBFunktionEingehend = (GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion)(EingehendesDatenPaket.FloatWert() - 256);
                                                }

                                                // The reply is applied when it answers the same
                                                // function that was requested, or when it carries an
                                                // error. A mismatched reply with no error is
                                                // ignored.
                                                if (eGDUSBFunktion == eGDUSBFunktionEingehend || eEASYBusFehlerMeldungen.KEIN_FEHLER != EingehendesDatenPaket.FehlerCode())
                                                {
                                                    switch (eGDUSBFunktionEingehend)
                                                    {
                                                        case GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.ZyklusZeitSetzen:
                                                            {
                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.ZyklusZeitSetzen(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.IntegerWert());
                                                            }
                                                            break;

                                                        case GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.TiefPassFilterSetzen:
                                                            {
                                                                // The integer value holds hundredths: 150 becomes a
                                                                // filter value of 1.5.
                                                                Double dTiefPassfilter = EingehendesDatenPaket.IntegerWert() / 100.0d;
                                                                gdusbSteuerelement.SetzeTiefPassFilter(EingehendesDatenPaket.FehlerCode(), dTiefPassfilter);
                                                            }
                                                            break;

                                                        case GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.SchwellWert1Setzen:
                                                            {
                                                                Int16 i16DezimalpunktPosition = 0;
                                                                double dSchwell_Wert_1 = 0.0;

                                                                // The decimal point position comes from the
                                                                // control's current settings. That position must
                                                                // already be known for the threshold to scale
                                                                // correctly.
                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.AnzeigeDezimalpunktPositon(out i16DezimalpunktPosition);

                                                                // The raw integer is narrowed to Int16 and then
                                                                // divided by 10 to the power of the decimal point
                                                                // position. Example: raw 1234 with position 2 gives
                                                                // 12.34; with position 0 it stays 1234.
                                                                dSchwell_Wert_1 = ((Int16)EingehendesDatenPaket.IntegerWert() / Math.Pow(10, i16DezimalpunktPosition));

                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.SchwellWert1Setzen(EingehendesDatenPaket.FehlerCode(), dSchwell_Wert_1);
                                                            }
                                                            break;

                                                        case GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.SchwellWert2Setzen:
                                                            {
                                                                Int16 i16DezimalpunktPosition = 0;
                                                                double dSchwell_Wert_2 = 0.0;

                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.AnzeigeDezimalpunktPositon(out i16DezimalpunktPosition);

                                                                dSchwell_Wert_2 = ((Int16)EingehendesDatenPaket.IntegerWert() / Math.Pow(10, i16DezimalpunktPosition));

                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.SchwellWert2Setzen(EingehendesDatenPaket.FehlerCode(), dSchwell_Wert_2);
                                                            }
                                                            break;

                                                        case GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.SchwellWert3Setzen:
                                                            {
                                                                Int16 i16DezimalpunktPosition = 0;
                                                                double dSchwell_Wert_3 = 0.0;

                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.AnzeigeDezimalpunktPositon(out i16DezimalpunktPosition);

                                                                dSchwell_Wert_3 = ((Int16)EingehendesDatenPaket.IntegerWert() / Math.Pow(10, i16DezimalpunktPosition));

                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.SchwellWert3Setzen(EingehendesDatenPaket.FehlerCode(), dSchwell_Wert_3);
                                                            }
                                                            break;

                                                        case GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.SchwellWert4Setzen:
                                                            {
                                                                Int16 i16DezimalpunktPosition = 0;
                                                                double dSchwell_Wert_4 = 0.0;

                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.AnzeigeDezimalpunktPositon(out i16DezimalpunktPosition);

                                                                dSchwell_Wert_4 = ((Int16)EingehendesDatenPaket.IntegerWert() / Math.Pow(10, i16DezimalpunktPosition));

                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.SchwellWert4Setzen(EingehendesDatenPaket.FehlerCode(), dSchwell_Wert_4);
                                                            }
                                                            break;

                                                        case GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.StoppZeitSetzen:
                                                            {
                                                                // The stop time is narrowed to Int16 before it is
                                                                // handed to the control.
                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.StoppZeitSetzen(EingehendesDatenPaket.FehlerCode(), (Int16)EingehendesDatenPaket.IntegerWert());
                                                            }
                                                            break;

                                                        case GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.StartbedingungSetzen:
                                                            {
                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.StartBedingungSetzen(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.IntegerWert());
                                                            }
                                                            break;

                                                        case GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.StoppbedingungSetzen:
                                                            {
                                                                gdusbSteuerelement.GDUSB1000Eigenschaften.StoppBedingungSetzen(EingehendesDatenPaket.FehlerCode(), EingehendesDatenPaket.IntegerWert());
                                                            }
                                                            break;

                                                        case GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.AufzeichnungiGDUSBsSave:
                                                            {
                                                                if (1 == EingehendesDatenPaket.IntegerWert())
                                                                {
                                                                    var strJSON = gdusbSteuerelement.GDUSB1000Eigenschaften.JSON;
                                                                }
                                                            }
                                                            break;
                                                    }
                                                }
                                            }
                                            break;
                                    }

                                    // Runs once the reply has been applied. It either removes the
                                    // control of an unplugged sensor or, if a sensor was marked
                                    // unplugged and has now replied normally, clears that mark and
                                    // requests its settings again.
                                    if (bGDUSBWirdEntfernt)
                                    {
                                        // With removal turned off, the control stays in the tree,
                                        // flagged as unplugged. Its next normal reply then takes
                                        // the reconnect branch below.
                                        if (!Properties.Settings.Default.settingEntferneGDUSBOhneSensor)
                                        {
                                            break; // for (int i16Index = 0 ; i16Index < tvVerfuegbareGDUSBs.Items.Count ; ++i16Index)
                                        }

                                        // The reader is found by serial number, not by COM port,
                                        // and only its threads are ended. Its slot stays in
                                        // privArrGDUSB1000.
                                        foreach (clGDUSBEinlesen gdusb in privArrGDUSB1000)
                                        {
                                            UInt32 nSerialNumber = 0;
                                            gdusb.GDUSB1000Abstrahierung.SerienNummer(out nSerialNumber);
                                            if (gdusbSteuerelement.SerienNummer == nSerialNumber)
                                            {
                                                gdusb.ThreadsBeenden(false);
                                                break;// foreach (clGDUSBEinlesen gdusb in privArrGDUSB1000)
                                            }
                                        }
                                        //
                                        // verwendetes GDUSB-Steuerelement aus der Auflistung entfernen
                                        //
                                        tvVerfuegbareGDUSBs.Items.RemoveAt(i16Index);
                                        break; // for (int i16Index = 0 ; i16Index < tvVerfuegbareGDUSBs.Items.Count ; ++i16Index)
                                    }
                                    else if ((gdusbSteuerelement.SensorIstAbgesteckt) && !bGDUSBWirdEntfernt)
                                    {
                                        // A reply without the unplugged condition clears the flag.
                                        // The reader with the same serial number is then asked for
                                        // its settings again, so the control is refilled after the
                                        // sensor is plugged back in.
                                        gdusbSteuerelement.SensorIstAbgesteckt = false;
                                        foreach (clGDUSBEinlesen gdusb in privArrGDUSB1000)
                                        {
                                            UInt32 nSerialNumber = 0;
                                            gdusb.GDUSB1000Abstrahierung.SerienNummer(out nSerialNumber);
                                            if (gdusbSteuerelement.SerienNummer == nSerialNumber)
                                            {
                                                gdusb.EinstellungenEinlesen(1);
                                                break; // foreach (clGDUSBEinlesen gdusb in privArrGDUSB1000)
                                            }
                                        }
                                        break; // for (int i16Index = 0 ; i16Index < tvVerfuegbareGDUSBs.Items.Count ; ++i16Index)
                                    }
                                    // Ends the scan once the matching control has been handled.
                                    // Any further control with the same COM port number is never
                                    // updated.
                                    break; // for (int i16Index = 0 ; i16Index < tvVerfuegbareGDUSBs.Items.Count ; ++i16Index)
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while routing is reported here. Nothing is retried, and the reply is
                // lost.
                StackTrace stackTrace = new StackTrace(true);
                ExceptionInfo(stackTrace, ex, true);
            }
        }

        /// <summary>
        /// Raised on a reader's thread. The event arguments are passed unchanged to
        /// onEASYBusDatenÜbertragungBeendet through BeginInvoke at Background priority, so the
        /// reader thread does not wait and the UI handles the reply once higher-priority work is
        /// done.
        /// </summary>
        private void MainWindow_onEASYBusDatenÜbertragungBeendet(object source, ManagedEASYBus.EASYBusEigenschaften.EASYBusEventArgs e)
        {
            Action<ManagedEASYBus.EASYBusEigenschaften.EASYBusEventArgs> methodEASYBusEventArgs = this.onEASYBusDatenÜbertragungBeendet;
            this.Dispatcher.BeginInvoke(methodEASYBusEventArgs, DispatcherPriority.Background, e);
        }

        /// <summary>
        /// Raised on a reader's thread for each incoming measurement. Adding the value pair and, in
        /// the Tracheostoma GUI, enabling the next-step button are both queued to the UI thread.
        /// The caller does not wait for either.
        /// </summary>
        private void GDUSB1000_onEASYBusDatenEingegangen(object source, MessDatenEventArgs e)
        {
            Action CallBackDelegate = null;

            // BeginInvoke with only a delegate queues at Normal priority. Any exception from
            // WertePaarHinzufügen is reported through ExceptionInfo on the UI thread and never
            // reaches the reader thread.
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                try
                {
                    // Every field of the event is passed on, including the extended error code.
                    // Failed readings are therefore recorded along with good ones.
                    WertePaarHinzufügen(e.SerienNummer, e.ZeitPunkt, e.MessWert, e.MinWert, e.MaxWert, e.FehlerCode, e.ErweiterterFehlerCode);
                }
                catch (Exception ex)
                {
                    StackTrace stackTrace = new StackTrace(true);
                    ExceptionInfo(stackTrace, ex, true);
                }
            }));

            if (privbTracheostomaGUI)
            {
                if (null == CallBackDelegate)
                {
                    CallBackDelegate = delegate ()
                    {
                        try
                        {
                            // The next button is shown only when both the next and repeat buttons
                            // are disabled and the state is not one of storing data, storing CSV
                            // data or calculating system parameters. Otherwise the buttons stay as
                            // they are.
                            if (false == imgNextButton.IsEnabled && false == imgRepeatButton.IsEnabled && TracheostomaStates.eStates.StoringData != privTracheostomaState &&
                                TracheostomaStates.eStates.StoringCSVData != privTracheostomaState &&
                                TracheostomaStates.eStates.CalculatingSystemParameters != privTracheostomaState)
                            {
                                // Button für den nächsten Messschritt aktivieren
                                imgNextButton.IsEnabled = true;
                                imgNextButton.Visibility = Visibility.Visible;
                            }
                        }
                        catch (Exception ex)
                        {
                            StackTrace stackTrace = new StackTrace(true);
                            ExceptionInfo(stackTrace, ex, true);
                        }
                    };
                }

                // Send is the highest dispatcher priority. This callback can therefore run before
                // the Normal-priority value-adding delegate queued above it.
                Dispatcher.BeginInvoke(CallBackDelegate, DispatcherPriority.Send);
            }
        }
        #endregion EASYBus

        #region Dispatcher_UnhandledException
        /// <summary>
        /// Shows any exception that escapes UI-thread code. The caption names the exception source,
        /// and the body lists message, stack trace and target site for the exception and for each
        /// inner exception in turn.
        /// </summary>
        void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Exception ex = e.Exception;

            String strMessage = String.Format("Exception in {0}", ex.Source);

            String strException = String.Format("\tException\r\n{0}\r\n-----------------------------------------\r\n\tStackTrace\r\n{1}\r\n-----------------------------------------\r\n\tTargetSite:\r\n{2}", ex.Message, ex.StackTrace, ex.TargetSite);

            // The chain is walked from the outer exception to the innermost one, with one
            // separated block per inner exception. An exception with no inner exception gets only
            // the first block.
            while (null != ex.InnerException)
            {
                strException += String.Format("\r\n------------------------------------------------------------------------------\r\n\tInnerException\r\n{0}\r\n------------------------------------------------------------------------------\r\n\tStackTrace\r\n{1}\r\n------------------------------------------------------------------------------\r\n\tTargetSite\r\n{2}", ex.InnerException.Message, ex.InnerException.StackTrace, ex.InnerException.TargetSite);
                ex = ex.InnerException;
            }

            // e.Handled is left false, so after the box is closed the exception goes on to WPF's
            // default handling.
            MessageBox.Show(strException, strMessage);
        }
        #endregion Dispatcher_UnhandledException
    }
}
