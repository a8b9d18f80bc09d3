/*
 * Runs the main WPF window of a multi-device recorder. A background worker lists the found
 * converters. A start click opens a fresh session folder and starts every device in
 * privArrGDUSB1000. Device events arrive off the UI thread and are passed on with
 * Dispatcher.BeginInvoke to update a live ZedGraph chart, large per-device displays and status
 * labels. Once no device records or writes any more, the GUI is released and the session folder's
 * SQLite files are reloaded as stored curves. privstrLetztesVerzeichnisFürAufzeichnung ties
 * together folder creation, the deletion of empty files and that reload, while privbLiveAnzeige
 * decides whether live points are drawn.
 */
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
using ManagedEASYBus.EASYBusFehlerMeldungen;
using GDUSB1000.GDUSBBackgroundWorker;
using GDUSB1000UC;

namespace USBMehrfachAusleseSoftware
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        #region Felder
        /// <summary>
        /// Devices that a start click records; when it is null or empty, the click does nothing.
        /// </summary>
        private clGDUSBEinlesen[] privArrGDUSB1000;
        /// <summary>
        /// Searches for converters; its progress handler fills tvVerfuegbareGDUSBs and its
        /// completion handler unlocks the buttons again.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgwGDUSBSuchenUndAuflisten;
        private Thread privthLadeDaten;
        /// <summary>
        /// One-second DispatcherTimer that updates the elapsed-time label and rescales the chart
        /// while recording; its Tick handler is attached at start and detached when the last device
        /// ends.
        /// </summary>
        private DispatcherTimer tmrZähler = new DispatcherTimer();
        /// <summary>
        /// Large per-device value windows, opened at start when the setting asks for them, matched
        /// to devices by serial number, and all closed and cleared once no device records.
        /// </summary>
        private System.Collections.Generic.List<wpfModulGrossAnzeige> ModulGrossAnzeigen = new System.Collections.Generic.List<wpfModulGrossAnzeige>();
        /// <summary>
        /// Vertical (privloXCross) and horizontal (privloYCross) cross-hair lines, positioned in
        /// chart-fraction coordinates.
        /// </summary>
        private LineObj privloXCross;
        private LineObj privloYCross;
        /// <summary>
        /// While true, the Preview mouse and drag handlers mark their events handled, so the
        /// window's controls do not receive them.
        /// </summary>
        private bool privbArbeiteAktionAb;
        private bool privbTracheostomaGUI;
        /// <summary>
        /// True from a start click until the last device ends; WertePaarHinzufügen drops every
        /// value while it is false, so a reloaded chart gets no late live points.
        /// </summary>
        private bool privbLiveAnzeige;
        private bool privbHZoom;
        private bool privbVZoom;
        private bool privbMouseWheelZoom;
        /// <summary>
        /// Increased once per device started and decreased once per device ended.
        /// </summary>
        private int privi32LaufendeGDUSBAufzeichnungen;
        /// <summary>
        /// Session folder made by GeneriereNächstesVerzeichnisFürAufzeichnung; later used to build
        /// the paths of empty files to delete and to reload the session after saving.
        /// </summary>
        private string privstrLetztesVerzeichnisFürAufzeichnung;
        /// <summary>
        /// Used both as the subfolder under Documents and as the caption of the info box.
        /// </summary>
        private string privstrProduktName = System.Windows.Forms.Application.ProductName;
        /// <summary>
        /// Breath-period labels become visible only while this is NormalBreathing.
        /// </summary>
        private TracheostomaStates.eStates privTracheostomaState = TracheostomaStates.eStates.NormalBreathing;
        /// <summary>
        /// Start time of the session; the timer label shows DateTime.Now minus this.
        /// </summary>
        private DateTime privdtAufzeichnungsBeginn;
        #endregion
        #region Konstruktor
        public MainWindow()
        {
            // The saved language name drives both the format culture and the UI culture;
            // CultureInfo throws for an unknown name, and there is no catch in the constructor.
            CultureInfo ci = new CultureInfo(Properties.Settings.Default.settingProgrammSprache);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            SpracheÄndern();
            // Selects the combo item whose Tag string equals the culture name, e.g. "de-DE"; when
            // no Tag matches, nothing is selected.
            foreach (System.Windows.Controls.ComboBoxItem pcbi in privcbSprachAuswahlBox.Items)
            {
                if (ci.Name == (String)pcbi.Tag)
                {
                    privcbSprachAuswahlBox.SelectedItem = pcbi;
                }
            }

            // Progress reports are needed to stream each found device to the list; cancellation is
            // enabled on the worker.
            bgwGDUSBSuchenUndAuflisten = new System.ComponentModel.BackgroundWorker();
            bgwGDUSBSuchenUndAuflisten.WorkerReportsProgress = true;
            bgwGDUSBSuchenUndAuflisten.WorkerSupportsCancellation = true;
            bgwGDUSBSuchenUndAuflisten.DoWork += bgwGDUSBSuchenUndAuflisten_DoWork;
            bgwGDUSBSuchenUndAuflisten.ProgressChanged += bgwGDUSBSuchenUndAuflisten_ProgressChanged;
            bgwGDUSBSuchenUndAuflisten.RunWorkerCompleted += bgwGDUSBSuchenUndAuflisten_RunWorkerCompleted;

            // The x values are OLE Automation dates, labelled by XAxis_ScaleFormatEvent.
            zcChart.GraphPane.Title.IsVisible = false;
            // Date axis type so the OLE Automation x values are scaled as times.
            zcChart.GraphPane.XAxis.Type = ZedGraph.AxisType.Date;
            zcChart.GraphPane.XAxis.ScaleFormatEvent += XAxis_ScaleFormatEvent;
            // The cross-hair lines span the chart; zcChart_MouseMoveEvent moves them.
            privloXCross = new LineObj(System.Drawing.Color.Gray, 0, 0, 0, 1);
            // With a ChartFraction frame, (0,0)-(0,1) is a full-height vertical line and
            // (0,0)-(1,0) a full-width horizontal one; only X or Y is moved later.
            privloYCross = new LineObj(System.Drawing.Color.Gray, 0, 0, 1, 0);
            foreach (LineObj loCross in new LineObj[] { privloXCross, privloYCross })
            {
                // Clipping keeps the lines inside the plot rectangle when the mouse is over the
                // axes.
                loCross.Location.CoordinateFrame = CoordType.ChartFraction;
                loCross.IsClippedToChartRect = true;
                zcChart.GraphPane.GraphObjList.Add(loCross);
            }
            zcChart.ZoomEvent += zcChart_ZoomEvent;
            // ZedGraph raises ScrollDoneEvent, without ScrollEventArgs, right before ScrollEvent with the
            // real scroll bar and orientation; the two states are kept and handed on with the latter.
            ZoomState[] arrScrollZustände = null;
            zcChart.ScrollDoneEvent += delegate (ZedGraphControl zgc, System.Windows.Forms.ScrollBar sb, ZoomState oldState, ZoomState newState)
            {
                arrScrollZustände = new ZoomState[] { oldState, newState };
            };
            zcChart.ScrollEvent += delegate (object o, System.Windows.Forms.ScrollEventArgs sea)
            {
                if (null != arrScrollZustände)
                {
                    ZoomState[] arrZustände = arrScrollZustände;
                    arrScrollZustände = null;
                    zcChart_ScrollDoneEvent(zcChart, (System.Windows.Forms.ScrollBar)o, sea, arrZustände[0], arrZustände[1]);
                }
            };
            zcChart.MouseDownEvent += zcChart_MouseDownEvent;
            zcChart.MouseMoveEvent += zcChart_MouseMoveEvent;
            zcChart.MouseUpEvent += zcChart_MouseUpEvent;
            zcChart.MouseDoubleClick += zcChart_MouseDoubleClick;

            tmrZähler.Interval = TimeSpan.FromSeconds(1);
            // Subscribed on the application, so it catches unhandled exceptions of every window's
            // dispatcher, not only this one's.
            System.Windows.Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            privbTracheostomaGUI = Properties.Settings.Default.settingTracheostomaGUI;
            // Besides this panel, privbTracheostomaGUI also suppresses the status label and
            // automatic tab switches across this class.
            spTracheostoma.Visibility = privbTracheostomaGUI ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
        #region BackgroundWorker Fortschritt und Ende
        private void bgwGDUSBSuchenUndAuflisten_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // 0 starts a new search, 1 brings the COM port of one converter.
            if (0 == e.ProgressPercentage)
            {
                // Clears the list before a new search fills it.
                tvVerfuegbareGDUSBs.Items.Clear();
            }
            else
            {
                // The string user state is turned into a COM port number and cast to Int16 for the
                // control's constructor.
                tvVerfuegbareGDUSBs.Items.Add(new GDUSB1000UserControl((Int16)SiLabs.CP210x.ComPortNummer((String)e.UserState)));
            }
        }

        private void bgwGDUSBSuchenUndAuflisten_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (null != e.Error)
            {
                // The trace is built from the worker's exception, so frame 0 is the method where
                // it was thrown, not this handler.
                ExceptionInfo(new StackTrace(e.Error, true), e.Error, true);
            }
            privbtnSucheVorhandeneGDUSB.IsEnabled = true;
            privbtnLadeVergangeneGDUSBAufzeichnung.IsEnabled = true;
            // Start is allowed only if the search listed at least one device.
            privbtnStarteGDUSBAufzeichnung.IsEnabled = 0 < tvVerfuegbareGDUSBs.Items.Count;
        }
        #endregion
        #region Fehleranzeige
        /// <summary>
        /// Shows the exception with the first frame of the given stack trace in a message box, or
        /// writes it to the trace; callable from any thread.
        /// </summary>
        private void ExceptionInfo(StackTrace inStackTrace, Exception inException, bool inbAnzeigen)
        {
            // With new StackTrace(true), frame 0 is the method that built the trace, i.e. the
            // catching handler; file and line come from debug symbols and are empty or 0 without
            // them.
            StackFrame sfFrame = inStackTrace.GetFrame(0);
            String strText = String.Format("{0}\r\n\r\n{1} ({2}:{3})", inException.Message, sfFrame.GetMethod(), sfFrame.GetFileName(), sfFrame.GetFileLineNumber());
            if (inbAnzeigen)
            {
                // BeginInvoke queues the box on the UI thread without blocking a device or worker
                // thread that calls this.
                Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    MessageBox.Show(strText, inException.GetType().FullName);
                }));
            }
            else
            {
                // With inbAnzeigen false, the text goes only to the trace listeners and no UI
                // thread is needed.
                Trace.WriteLine(strText);
            }
        }
        #endregion
        #region Sprache der Oberfläche
        private void SpracheÄndern()
        {
            // Reads each text from the resources with the current UI culture, so it must run after
            // that culture is set.
            Title = Properties.Resources.FensterTitel;
            privbtnSucheVorhandeneGDUSB.Content = Properties.Resources.SucheVorhandeneGDUSB;
            privbtnStarteGDUSBAufzeichnung.Content = Properties.Resources.StarteGDUSBAufzeichnung;
            privbtnAufzeichnungBeenden.Content = Properties.Resources.AufzeichnungStoppen;
            privbtnLadeVergangeneGDUSBAufzeichnung.Content = Properties.Resources.LadeVergangeneGDUSBAufzeichnung;
            privbtnZoomZurück.Content = Properties.Resources.ZoomZurück;
            privbtnZoomRückgängig.Content = Properties.Resources.ZoomRückgängig;
            privbtnInfo.Content = Properties.Resources.Info;
            tIGDUSB1000Einstellungen.Header = Properties.Resources.GDUSB1000Einstellungen;
            tIGDUSB1000EchtzeitDiagramm.Header = Properties.Resources.GDUSB1000EchtzeitDiagramm;
            lOffsetCorrection.Content = Properties.Resources.OffsetCorrection;
            lsPeriodenInformation.Content = Properties.Resources.PeriodenInformation;
            zcChart.GraphPane.XAxis.Title.Text = Properties.Resources.DiagrammZeit;
            zcChart.GraphPane.YAxis.Title.Text = Properties.Resources.DiagrammMesswert;
            // Invalidate redraws the axis titles, which ZedGraph does not refresh by itself.
            zcChart.Invalidate();
        }
        #endregion
        #region GDUSB-Einstellungen aus den Programmeinstellungen
        private GDUSB1000UC.GDUSB1000UserControl.InitGDUSB1000UserControl LadeGDUSBEinstellungen()
        {
            // The empty string stands in the argument slot between the channel setting and the
            // trigger-threshold setting; all other values come straight from the saved settings.
            return new GDUSB1000UC.GDUSB1000UserControl.InitGDUSB1000UserControl(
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
            Properties.Settings.Default.settingZeigeGrossAnzeigeBeiAufzeichnungAn);
        }
        #endregion
        #region Aufzeichnung starten
        private void privbtnStarteGDUSBAufzeichnung_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String strVerzeichnis;
                // Short-circuit order: a session folder is created only when there are devices to
                // record.
                if (null == privArrGDUSB1000 || 0 == privArrGDUSB1000.Length || !GeneriereNächstesVerzeichnisFürAufzeichnung(out strVerzeichnis))
                {
                    return;
                }
                // Settings are read once, so every device of the session starts with the same
                // values.
                GDUSB1000UserControl.InitGDUSB1000UserControl Einstellungen = LadeGDUSBEinstellungen();
                // One live curve per device, labelled with its serial number and without a database
                // path in its Tag, so a zoom while recording keeps its points.
                zcChart.GraphPane.CurveList.Clear();
                // ZoomOutAll empties the zoom stack, and the auto limits let each tick's
                // AxisChange follow the growing data.
                zcChart.ZoomOutAll(zcChart.GraphPane);
                zcChart.GraphPane.XAxis.Scale.MinAuto = true;
                zcChart.GraphPane.XAxis.Scale.MaxAuto = true;
                privbLiveAnzeige = true;
                foreach (clGDUSBEinlesen pclGDUSBEinlesen in privArrGDUSB1000)
                {
                    UInt32 ui32SerienNummer;
                    pclGDUSBEinlesen.GDUSB1000Abstrahierung.SerienNummer(out ui32SerienNummer);
                    // Curves are looked up later by this label, so a device's serial number must
                    // be unique among the curves.
                    zcChart.GraphPane.AddCurve(ui32SerienNummer.ToString(), new PointPairList(), ColorSymbolRotator.StaticNextColor, SymbolType.None);
                    // One window per device, owned by this window and tracked for closing when the
                    // session ends.
                    if (Einstellungen.GrossAnzeigeAktivieren)
                    {
                        wpfModulGrossAnzeige GrossAnzeige = new wpfModulGrossAnzeige(ui32SerienNummer, pclGDUSBEinlesen.GDUSB1000Abstrahierung.AnzeigeBereichEinheit);
                        GrossAnzeige.Owner = this;
                        GrossAnzeige.Show();
                        ModulGrossAnzeigen.Add(GrossAnzeige);
                    }
                    // Removing before adding keeps one subscription per event when the same device
                    // objects record again; removing a handler that is not subscribed does
                    // nothing.
                    pclGDUSBEinlesen.onMessungBeendet -= GDUSB1000_onMessungBeendet;
                    pclGDUSBEinlesen.onMessungBeendet += GDUSB1000_onMessungBeendet;
                    pclGDUSBEinlesen.onEASYBusDatenEingegangen -= GDUSB1000_onEASYBusDatenEingegangen;
                    pclGDUSBEinlesen.onEASYBusDatenEingegangen += GDUSB1000_onEASYBusDatenEingegangen;
                    pclGDUSBEinlesen.onMessungWirdGespeichert -= GDUSB1000_onMessungWirdGespeichert;
                    pclGDUSBEinlesen.onMessungWirdGespeichert += GDUSB1000_onMessungWirdGespeichert;
                    pclGDUSBEinlesen.onAtemPeriodeAbgeschlossen -= GDUSB1000_onAtemPeriodeAbgeschlossen;
                    pclGDUSBEinlesen.onAtemPeriodeAbgeschlossen += GDUSB1000_onAtemPeriodeAbgeschlossen;
                    // Counted before the device starts, so a device that ends at once still finds
                    // its start counted.
                    privi32LaufendeGDUSBAufzeichnungen++;
                    pclGDUSBEinlesen.AufzeichnungStarten(strVerzeichnis, Einstellungen);
                }
                privdtAufzeichnungsBeginn = DateTime.Now;
                // Same remove-then-add pattern, so repeated starts do not make the timer fire the
                // handler twice per second.
                tmrZähler.Tick -= tmrZähler_Tick;
                tmrZähler.Tick += tmrZähler_Tick;
                tmrZähler.Start();
                // Held until GDUSB1000_onDatenSpeichernBeendet releases them.
                privbtnStarteGDUSBAufzeichnung.IsEnabled = false;
                privbtnSucheVorhandeneGDUSB.IsEnabled = false;
                privbtnLadeVergangeneGDUSBAufzeichnung.IsEnabled = false;
                tIGDUSB1000Einstellungen.IsEnabled = false;
                privcbSprachAuswahlBox.IsEnabled = false;
                privbtnInfo.IsEnabled = false;
                // Only Stop stays usable while recording.
                privbtnAufzeichnungBeenden.IsEnabled = true;
                if (!privbTracheostomaGUI)
                {
                    tcGDUSB1000.SelectedItem = tIGDUSB1000EchtzeitDiagramm;
                }
            }
            catch (Exception excep)
            {
                // The trace starts at this handler, so the message names the click handler rather
                // than the throwing method.
                StackTrace excepST = new StackTrace(true);
                ExceptionInfo(excepST, excep, true);
            }
        }

        private void tmrZähler_Tick(object sender, EventArgs e)
        {
            if (!privbTracheostomaGUI)
            {
                lStatus.Visibility = Visibility.Visible;
                // Elapsed time as hours, minutes and seconds; e.g. 75 s after start shows
                // 00:01:15. The escaped colons are needed in a TimeSpan custom format.
                lStatus.Content = String.Format(Properties.Resources.AufzeichnungLäuft, (DateTime.Now - privdtAufzeichnungsBeginn).ToString(@"hh\:mm\:ss"));
            }
            // AxisChange recomputes the auto-scaled axes to cover the points added since the last
            // tick, and Invalidate repaints.
            zcChart.AxisChange();
            zcChart.Invalidate();
        }

        /// <summary>
        /// Adds a live value to the curve of its device (NaN on an error, as the reload does) and to
        /// the device's large display.
        /// </summary>
        private void WertePaarHinzufügen(UInt32 inui32SerienNummer, DateTime indtZeitPunkt, double indblMessWert, double indblMinWert, double indblMaxWert, eEASYBusFehlerMeldungen ineFehlerCode, int ini32ErweiterterFehlerCode)
        {
            if (!privbLiveAnzeige)
            {
                return;
            }
            // ZedGraph's label indexer returns null when no curve has that label, e.g. after the
            // curve list was replaced by a reload.
            CurveItem myCurve = zcChart.GraphPane.CurveList[inui32SerienNummer.ToString()];
            if (null != myCurve)
            {
                // An OLE date counts days since 30 Dec 1899, with the time as a fraction, so 6 am
                // adds .25; a NaN y value leaves a gap in the line.
                myCurve.AddPoint(indtZeitPunkt.ToOADate(), eEASYBusFehlerMeldungen.KEIN_FEHLER == ineFehlerCode ? indblMessWert : Double.NaN);
            }
            // The large display gets the raw value together with the error code and decides itself
            // how to show it.
            foreach (var item in ModulGrossAnzeigen)
            {
                if (item.EASYBusSerienNummer == inui32SerienNummer)
                {
                    item.WertAnzeigen(indblMessWert, ineFehlerCode);
                }
            }
        }
        #endregion
        #region Vergangene Aufzeichnung laden
        private void privbtnLadeVergangeneGDUSBAufzeichnung_Click(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog dlgVerzeichnis = new FolderBrowserDialog())
            {
                // The dialog opens in Documents\<product name>, the parent of the session folders.
                dlgVerzeichnis.SelectedPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), privstrProduktName);
                if (System.Windows.Forms.DialogResult.OK == dlgVerzeichnis.ShowDialog())
                {
                    // Called directly on the UI thread; the chart work inside is queued back onto
                    // this same dispatcher.
                    LadeVergangeneGDUSBAufzeichung(dlgVerzeichnis.SelectedPath);
                    tcGDUSB1000.SelectedItem = tIGDUSB1000EchtzeitDiagramm;
                }
            }
        }

        /// <summary>
        /// Thread body: one curve per <serial>.db3 of the folder, its Tag the database path, the x
        /// range the stored time span; zcChart_ZoomEvent then fills the curves.
        /// </summary>
        private void LadeVergangeneGDUSBAufzeichung(object inobjPfadZuDenDaten)
        {
            try
            {
                // Only the selected folder itself is searched, not its subfolders.
                String[] arrDatenbanken = Directory.GetFiles((String)inobjPfadZuDenDaten, "*.db3");
                DateTime dtMinDatum = DateTime.MaxValue;
                DateTime dtMaxDatum = DateTime.MinValue;
                foreach (String strDatenbank in arrDatenbanken)
                {
                    // One connection per file, closed by the using block before the next file is
                    // opened.
                    using (SQLiteConnection db = new SQLiteConnection(String.Format("Data Source={0};Version=3;", strDatenbank)))
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT MIN(\"zeit\"), MAX(\"zeit\") FROM messwerte;", db))
                    {
                        db.Open();
                        using (SQLiteDataReader rd = cmd.ExecuteReader())
                        {
                            // MIN and MAX of an empty table still give one row of NULLs; IsDBNull
                            // skips such a file, so it does not affect the range.
                            if (rd.Read() && !rd.IsDBNull(0))
                            {
                                // Widens the overall range; e.g. files spanning 10:00–10:05 and
                                // 10:02–10:07 give 10:00–10:07.
                                dtMinDatum = rd.GetDateTime(0) < dtMinDatum ? rd.GetDateTime(0) : dtMinDatum;
                                dtMaxDatum = rd.GetDateTime(1) > dtMaxDatum ? rd.GetDateTime(1) : dtMaxDatum;
                            }
                        }
                    }
                }
                // The chart belongs to the UI thread, so the curves and the axis are changed
                // inside a queued delegate.
                Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    foreach (String strDatenbank in arrDatenbanken)
                    {
                        // Label is the file name without extension; the Tag holds the full
                        // database path, which sets these stored curves apart from the live ones.
                        zcChart.GraphPane.AddCurve(Path.GetFileNameWithoutExtension(strDatenbank), new PointPairList(), ColorSymbolRotator.StaticNextColor, SymbolType.None).Tag = strDatenbank;
                    }
                    // When no file had rows, the minimum is still MaxValue and the maximum
                    // MinValue, so the axis is left alone and nothing is loaded.
                    if (dtMinDatum <= dtMaxDatum)
                    {
                        zcChart.GraphPane.XAxis.Scale.Min = dtMinDatum.ToOADate();
                        zcChart.GraphPane.XAxis.Scale.Max = dtMaxDatum.ToOADate();
                        // Calls the zoom handler with null states, as a zoom would, so that it
                        // loads the points for the new range.
                        zcChart_ZoomEvent(zcChart, null, null);
                    }
                }));
            }
            catch (Exception excep)
            {
                StackTrace excepST = new StackTrace(true);
                ExceptionInfo(excepST, excep, true);
            }
        }
        #endregion
        #region Diagramm: Zoom, Fadenkreuz
        private void privbtnZoomZurück_Click(object sender, RoutedEventArgs e)
        {
            // Goes back one step on the pane's zoom stack.
            zcChart.ZoomOut(zcChart.GraphPane);
        }

        private void privbtnZoomRückgängig_Click(object sender, RoutedEventArgs e)
        {
            // Drops every zoom step and returns to the full scale.
            zcChart.ZoomOutAll(zcChart.GraphPane);
        }

        private bool zcChart_MouseMoveEvent(ZedGraphControl sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Drawing.RectangleF rcDiagramm = sender.GraphPane.Chart.Rect;
            // Pixel to fraction: with a plot left at 50 px and 400 px wide, a mouse x of 250 gives
            // 0.5, the middle.
            privloXCross.Location.X = (e.X - rcDiagramm.Left) / rcDiagramm.Width;
            privloYCross.Location.Y = (e.Y - rcDiagramm.Top) / rcDiagramm.Height;
            sender.Invalidate();
            // Returning false leaves ZedGraph's own mouse-move handling in place.
            return false;
        }

        // Both return false, so ZedGraph goes on with its own zoom and pan.
        private bool zcChart_MouseDownEvent(ZedGraphControl sender, System.Windows.Forms.MouseEventArgs e)
        {
            return false;
        }

        private bool zcChart_MouseUpEvent(ZedGraphControl sender, System.Windows.Forms.MouseEventArgs e)
        {
            return false;
        }
        #endregion
        #region Info
        private void privbtnInfo_Click(object sender, RoutedEventArgs e)
        {
            // The version comes from the executing assembly's name.
            MessageBox.Show(this, String.Format("{0}\r\nVersion {1}", privstrProduktName, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version), privstrProduktName);
        }
        #endregion
        #region GUI-Ereignisse unterdrücken während Arbeitsaktion läuft
        private void MainWindow_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            // Handled on the tunnelling preview event stops the drag query before it reaches any
            // child control.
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
            // The dialog starts from the saved settings, so cancelling it changes nothing.
            wpfGDUSBEinstellungen dlgGDUSBEinstellungen = new wpfGDUSBEinstellungen(LadeGDUSBEinstellungen());
            dlgGDUSBEinstellungen.Owner = this;
            dlgGDUSBEinstellungen.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? dlgResult = dlgGDUSBEinstellungen.ShowDialog();
            if (dlgResult == true)
            {
                // Only the fields assigned here are taken from the dialog; the others keep their
                // saved values.
                Properties.Settings.Default.settingStartBedingung = dlgGDUSBEinstellungen.Einstellungen.StartBedingung;
                Properties.Settings.Default.settingStartSignal = dlgGDUSBEinstellungen.Einstellungen.StartSignal;
                Properties.Settings.Default.settingStoppbedingung = dlgGDUSBEinstellungen.Einstellungen.StoppBedingung;
                Properties.Settings.Default.settingStoppSignal = dlgGDUSBEinstellungen.Einstellungen.StoppSignal;
                Properties.Settings.Default.settingZyklusZeitInMilliSekunden = dlgGDUSBEinstellungen.Einstellungen.ZyklusZeit;
                Properties.Settings.Default.settingVerwendeKanalInAufzeichnung = dlgGDUSBEinstellungen.Einstellungen.VerwendeKanalInAufzeichnung;
                Properties.Settings.Default.settingTriggerSchwelle5OderStoppZeitInSekunden = dlgGDUSBEinstellungen.Einstellungen.TriggerSchwelle5OderStoppZeitInSekunden;
                Properties.Settings.Default.settingZeigeGrossAnzeigeBeiAufzeichnungAn = dlgGDUSBEinstellungen.Einstellungen.GrossAnzeigeAktivieren;
                // Set on every confirmed dialog, whatever the dialog holds.
                Properties.Settings.Default.settingWriteToMemory = true;
                // Save persists the settings for the next start; LadeGDUSBEinstellungen reads them
                // at the next recording.
                Properties.Settings.Default.Save();
            }
        } 
        #endregion
        #region ZedGraph Bezeichnung Messzeitpunkt
        string XAxis_ScaleFormatEvent( GraphPane pane, ZedGraph.Axis axis, double val, int index)
        {
            // NaN values get an empty label; other values show the date on one line and the time
            // with milliseconds below it.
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
                        // The Tag must be a culture name; an unknown one throws in CultureInfo and
                        // is shown by the catch.
                        String CountryCode = (String)pcbi.Tag;
                        CultureInfo ci = new CultureInfo(CountryCode);
                        // Only the UI culture changes here; the format culture stays until the
                        // next program start, which applies the saved name to both.
                        Thread.CurrentThread.CurrentUICulture = ci;
                        this.SpracheÄndern();
                        // The name is saved so the constructor starts in this language next time.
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
            // Ends the splash screen only once the window has loaded.
            wpfStatusSpashScreen.EndDisplay();
        }
        #endregion
        #region Verzeichnis für die Aufzeichnung generieren / ändern
        private bool GeneriereNächstesVerzeichnisFürAufzeichnung(out string outstrVerzeichnisName)
        {
            // Get the DirectorySecurity of the documents folder.
            DirectorySecurity dSecurity = System.IO.Directory.GetAccessControl(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            // Add the FileSystemAccessRule to the security settings.
            System.Security.Principal.SecurityIdentifier identity = System.Security.Principal.WindowsIdentity.GetCurrent().User;
            // Grants the current user create, read, write and delete rights, inherited by
            // subfolders and files, on the new session folder; the rule is built on a copy of the
            // Documents ACL and applied only at CreateDirectory.
            dSecurity.AddAccessRule(new FileSystemAccessRule(identity,
            FileSystemRights.CreateDirectories | FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes
            | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete
            | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize
            , InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            short i16Versuche = 0;
            // Name is the current minute stamp plus the counter; a second recording in the same
            // minute gets the next counter value.
            string strVerzeichnisName = string.Format("{0}_{1:000#}", DateTime.Now.ToString("yyyy-MM-dd_HHmm"), i16Versuche);
            privstrLetztesVerzeichnisFürAufzeichnung = string.Format("{0}\\{1}\\{2}\\",Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString(),
                privstrProduktName, strVerzeichnisName);
            // Tries counter values until no folder exists; the time stamp is read again on each
            // try.
            while (System.IO.Directory.Exists(privstrLetztesVerzeichnisFürAufzeichnung))
            {
                i16Versuche++;
            strVerzeichnisName = string.Format("{0}_{1:000#}", DateTime.Now.ToString("yyyy-MM-dd_HHmm"), i16Versuche);
            privstrLetztesVerzeichnisFürAufzeichnung = string.Format("{0}\\{1}\\{2}\\", Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString(),
                privstrProduktName, strVerzeichnisName);
            }
            // Creates missing parent folders as well; this method either returns true or throws,
            // and a throw reaches the start handler's catch.
            System.IO.Directory.CreateDirectory(privstrLetztesVerzeichnisFürAufzeichnung, dSecurity);
            outstrVerzeichnisName = privstrLetztesVerzeichnisFürAufzeichnung;
            return true;
        }
        #endregion
        #region DatenSpeichernFertig
        private void GDUSB1000_onDatenSpeichernBeendet(object source, GDUSB1000.GDUSBBackgroundWorker.DatenSpeichernBeendetEventArgs e)
        {
            // The event may arrive on a device thread, so that thread's cultures are set to the
            // saved language.
            CultureInfo ci = new CultureInfo(Properties.Settings.Default.settingProgrammSprache);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            clGDUSBEinlesen pclGDUSBEinlesen = source as clGDUSBEinlesen;
            // Unsubscribes itself; when called directly with null arguments, this removes a
            // handler that was never added, which does nothing.
            pclGDUSBEinlesen.onDatenSpeichernBeendet -= GDUSB1000_onDatenSpeichernBeendet;
            // Gucken ob noch ein anderer Thread aktiv ist da erst dann das GUI Freizugeben ist
            Boolean isOtherThreadAlive = false;
            // Checks writing and recording: e.g. with two devices, the first one to finish sees
            // the second still busy and does nothing, and the last one releases the GUI.
            foreach (var gdusb in privArrGDUSB1000)
            {
                if (gdusb.SchreibeThreadLäuft || gdusb.AufzeichnungLäuft)
                {
                    isOtherThreadAlive = true;
                    break;
                }
            }
            if (!isOtherThreadAlive)
            {
                this.Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    // Runs on the UI thread, which owns the chart, before the GUI is re-enabled, so
                    // the reload uses the folder set by the most recent
                    // GeneriereNächstesVerzeichnisFürAufzeichnung call.
                    LadeVergangeneGDUSBAufzeichung(privstrLetztesVerzeichnisFürAufzeichnung);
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
            // Input priority; the handler runs on the UI thread because it reads and writes
            // labels.
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                try
                {
                    int i32PeriodenZahl = 0;
                    // The count lives in the label text: "4" becomes "5", and text that does not
                    // parse counts as 0, so it starts again at 1.
                    int.TryParse(lsPeriodenZahl.Content.ToString(), out i32PeriodenZahl);
                    i32PeriodenZahl++;
                    lsPeriodenZahl.Content = i32PeriodenZahl.ToString();
                    // Duration in seconds, formatted with the UI thread's culture, e.g. "3.25 s"
                    // or "3,25 s".
                    lsPeriodenDauer.Content = string.Format("{0} s", e.AtemPeriode.TotalSeconds);
                    // The labels are shown once, on the first period seen in the NormalBreathing
                    // state, and stay visible after that.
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
            // Unsubscribed after the first call; the start handler subscribes again for the next
            // session.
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
            // Sleep(0) gives up the rest of the calling thread's time slice so the UI thread can
            // run the queued update.
            Thread.Sleep(0);
        }
        #endregion
        #region Aufzeichnungs Ende- Event
        private void GDUSB1000_onMessungBeendet(object source, MessungBeendetEventArgs e)
        {
            CultureInfo ci = new CultureInfo(Properties.Settings.Default.settingProgrammSprache);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            // The device thread raises this, so all GUI and list work happens in the queued
            // delegate.
            DispatcherOperation opLaufeAktion = Dispatcher.BeginInvoke(new Action(delegate ()
            {
                try
                {
                    clGDUSBEinlesen pclGDUSBEinlesen = source as clGDUSBEinlesen;
                    // Stops both the end and live-data events for this device; the start click
                    // subscribes them again.
                    pclGDUSBEinlesen.onMessungBeendet -= GDUSB1000_onMessungBeendet;
                    pclGDUSBEinlesen.onEASYBusDatenEingegangen -= GDUSB1000_onEASYBusDatenEingegangen;
                    privi32LaufendeGDUSBAufzeichnungen--;
                    // Gucken ob noch ein anderer Thread aktiv ist da erst dann das GUI Freigeben ist
                    Boolean isOtherThreadAlive = false;
                    UInt32 ui32SerienNummer;
                    pclGDUSBEinlesen.GDUSB1000Abstrahierung.SerienNummer(out ui32SerienNummer);
                    // Closes only this device's large display; it stays in the list until the last
                    // device ends and the list is cleared.
                    foreach (var item in ModulGrossAnzeigen)
                    {
                        if (item.EASYBusSerienNummer == ui32SerienNummer)
                        {
                            item.Close();
                            break;
                        }
                    }
                    // Only recording is checked here; writing still under way is checked later by
                    // the save-finished handler.
                    foreach (var gdusb in privArrGDUSB1000)
                    {
                        if (gdusb.AufzeichnungLäuft)
                        {
                            isOtherThreadAlive = true;
                            break;
                        }
                    }
                    // The shared recording state is torn down only once no device records any
                    // more.
                    if (!isOtherThreadAlive)
                    {
                        // Detaching as well as stopping matches the remove-then-add at start.
                        tmrZähler.Tick -= tmrZähler_Tick;
                        tmrZähler.Stop();
                        privbtnAufzeichnungBeenden.IsEnabled = false;
                        if (!privbTracheostomaGUI)
                        {
                            lStatus.Visibility = System.Windows.Visibility.Visible;
                            lStatus.Content = Properties.Resources.SpeichereMessdaten;
                            // Set visible, then hidden, so the label ends up hidden.
                            lStatus.Visibility = System.Windows.Visibility.Hidden;
                        }
                        if (!privbTracheostomaGUI)
                        {
                            tcGDUSB1000.SelectedItem = tIGDUSB1000Einstellungen;
                        }
                        // Die Graphischen Anzeigen schliessen 
                        foreach (var item in ModulGrossAnzeigen)
                        {
                            // Every display is closed, including any already closed above for its
                            // device.
                            item.Close();
                            Thread.Sleep(0);
                        }
                        ModulGrossAnzeigen.Clear();
                        privbLiveAnzeige = false;
                    }
                    bool bSpeichernGestartet = true;
                    // Every device that ends has its values saved, or, with zero or fewer records
                    // to save, its database and settings files deleted instead of written, so the
                    // session folder holds only files of devices that delivered data.
                    if (pclGDUSBEinlesen.AnzahlDerZuSpeicherndenDatensäte <= 0)
                    {
                        // Keine Daten vorhanden: leere Dateien entfernen
                        String strSerienNummer = "";
                        // The string overload of SerienNummer gives the serial used as the file
                        // name.
                        pclGDUSBEinlesen.GDUSB1000Abstrahierung.SerienNummer(out strSerienNummer);
                        // Files are named <serial>.db3 and <serial>.se3 in the session folder.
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
                        // Nothing is written, so no save-finished event follows; the GUI is
                        // released here as that event would release it.
                        GDUSB1000_onDatenSpeichernBeendet(pclGDUSBEinlesen, null);
                    }
                    else
                    {
                        // Remove-then-add keeps a single subscription of the save-finished
                        // handler, which removes itself when it runs.
                        pclGDUSBEinlesen.onDatenSpeichernBeendet -= GDUSB1000_onDatenSpeichernBeendet;
                        pclGDUSBEinlesen.onDatenSpeichernBeendet += GDUSB1000_onDatenSpeichernBeendet;
                        bSpeichernGestartet &= pclGDUSBEinlesen.SchreibeMessWerteInDatei;
                    }
                }
                catch (Exception excep)
                {
                    StackTrace excepST = new StackTrace(true);
                    ExceptionInfo(excepST, excep, true);
                }
                    
            }), System.Windows.Threading.DispatcherPriority.Render, null);
            // 25000 ticks are 2.5 ms; the device thread waits at most that long for the queued
            // delegate and then goes on, finished or not.
            opLaufeAktion.Wait(new TimeSpan(25000));
            Thread.Sleep(0);

        }
        #endregion
        #region Manuelles Beenden der Aufzeichnung
        private void privbtnAufzeichnungBeenden_Click(object sender, RoutedEventArgs e)
        {
            // Queued so the click returns first; the stop calls and the status text then run on
            // the UI thread.
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                try
                {
                    if (privArrGDUSB1000 != null && 0 < privArrGDUSB1000.Length)
                    {
                        foreach (var item in privArrGDUSB1000)
                        {
                            // Asks each device to stop; the end and save events that follow
                            // release the GUI.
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
            // Blocks the UI thread for 10 ms; the queued stop only runs after this handler
            // returns.
            Thread.Sleep(10);
        }
        #endregion

    }
}
