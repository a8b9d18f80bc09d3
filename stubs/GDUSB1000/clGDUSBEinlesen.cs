// Stand-in for the device maker's library GDUSB1000: the reader of one converter. It talks to the
// simulated converter of ManagedEASYBus.GDUSB, records into <serial>.db3 and <serial>.se3 and raises the
// events the program handles. Only the members the program calls.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.Script.Serialization;
using GDUSB1000.GDUSBBackgroundWorker;
using GDUSB1000UC;
using ManagedEASYBus;
using ManagedEASYBus.EASYBusBefehle;
using ManagedEASYBus.EASYBusEigenschaften;
using ManagedEASYBus.EASYBusFehlerMeldungen;
using ManagedEASYBus.GDUSB;

namespace GDUSB1000.GDUSBBackgroundWorker
{
    public class MessDatenEventArgs : EventArgs
    {
        public MessDatenEventArgs(UInt32 inui32SerienNummer, DateTime indtZeitPunkt, double indblMessWert, double indblMinWert, double indblMaxWert, eEASYBusFehlerMeldungen ineFehlerCode, int ini32ErweiterterFehlerCode)
        {
            SerienNummer = inui32SerienNummer;
            ZeitPunkt = indtZeitPunkt;
            MessWert = indblMessWert;
            MinWert = indblMinWert;
            MaxWert = indblMaxWert;
            FehlerCode = ineFehlerCode;
            ErweiterterFehlerCode = ini32ErweiterterFehlerCode;
        }

        public UInt32 SerienNummer { get; private set; }
        public DateTime ZeitPunkt { get; private set; }
        public double MessWert { get; private set; }
        public double MinWert { get; private set; }
        public double MaxWert { get; private set; }
        public eEASYBusFehlerMeldungen FehlerCode { get; private set; }
        public int ErweiterterFehlerCode { get; private set; }
    }

    public class AtemPeriodeAbgeschlossenEventArgs : EventArgs
    {
        public AtemPeriodeAbgeschlossenEventArgs(TimeSpan intsAtemPeriode)
        {
            AtemPeriode = intsAtemPeriode;
        }

        public TimeSpan AtemPeriode { get; private set; }
    }

    public class MessungBeendetSpeichereMessdatenEventArgs : EventArgs
    {
    }

    public class MessungBeendetEventArgs : EventArgs
    {
    }

    public class DatenSpeichernBeendetEventArgs : EventArgs
    {
    }
}

namespace GDUSB1000
{
    public class clGDUSBEinlesen
    {
        private struct stMesswert
        {
            public DateTime dtZeit;
            public double dblWert;
            public eEASYBusFehlerMeldungen eFehler;
        }

        private const byte byAdresse = 1;
        private Int16 privi16ComPortNummer;
        private Thread privthLesen;
        private Thread privthAufzeichnung;
        private Thread privthSchreiben;
        private volatile bool privbBeenden;
        private List<stMesswert> privlstMesswerte = new List<stMesswert>();
        private string privstrDatenbankDatei;
        private string privstrEinstellungsDatei;
        private GDUSB1000UserControl.InitGDUSB1000UserControl privEinstellungen;

        public event EventHandler<EASYBusEventArgs> onEASYBusDatenÜbertragungBeendet;
        public event EventHandler<MessDatenEventArgs> onEASYBusDatenEingegangen;
        public event EventHandler<AtemPeriodeAbgeschlossenEventArgs> onAtemPeriodeAbgeschlossen;
        public event EventHandler<MessungBeendetSpeichereMessdatenEventArgs> onMessungWirdGespeichert;
        public event EventHandler<MessungBeendetEventArgs> onMessungBeendet;
        public event EventHandler<DatenSpeichernBeendetEventArgs> onDatenSpeichernBeendet;

        public clGDUSBEinlesen(Int16 ini16ComPortNummer)
        {
            privi16ComPortNummer = ini16ComPortNummer;
            GDUSB1000Abstrahierung = new clGDUSB1000Geraet(ini16ComPortNummer);
        }

        public clGDUSB1000Geraet GDUSB1000Abstrahierung { get; private set; }

        public bool ThreadLäuft
        {
            get { return null != privthLesen && privthLesen.IsAlive; }
        }

        public bool AufzeichnungLäuft { get; private set; }

        public bool SchreibeThreadLäuft { get; private set; }

        public int AnzahlDerZuSpeicherndenDatensäte
        {
            get { return privlstMesswerte.Count; }
        }

        private string DatenbankVerbindung
        {
            get { return string.Format("Data Source={0};Version=3;", privstrDatenbankDatei); }
        }

        private void Austausch(eEASYBusBefehl ineBefehl, double indblFloatWert)
        {
            clEASYBusDatenPaket Anfrage = new clEASYBusDatenPaket(byAdresse, ineBefehl, indblFloatWert, 0);
            onEASYBusDatenÜbertragungBeendet?.Invoke(this, new EASYBusEventArgs(privi16ComPortNummer, Anfrage, GDUSB1000Abstrahierung.Anfrage(Anfrage)));
        }

        /// <summary>
        /// Reads the device's settings on a thread; every exchange raises onEASYBusDatenÜbertragungBeendet.
        /// </summary>
        public void EinstellungenEinlesen(int ini32Durchlaeufe)
        {
            privbBeenden = false;
            privthLesen = new Thread(delegate ()
            {
                eEASYBusBefehl[] arrBefehle = {
                    eEASYBusBefehl.SeriennummerÜbertragung, eEASYBusBefehl.SoftwareProgrammKennung, eEASYBusBefehl.AnzeigeBereichEinheitÜbertragung,
                    eEASYBusBefehl.AnzeigeBereichMinDatenübertragung, eEASYBusBefehl.AnzeigeBereichMaxDatenübertragung, eEASYBusBefehl.AnzeigeMessartDatenübertragung,
                    eEASYBusBefehl.MesswerttDatenübertragung, eEASYBusBefehl.MeterÜberNormalHöheNullDatenübertragung, eEASYBusBefehl.SensorOffsetDatenübertragung,
                    eEASYBusBefehl.SensorScaleDatenübertragung };
                for (int i32Durchlauf = 0; i32Durchlauf < ini32Durchlaeufe && !privbBeenden; i32Durchlauf++)
                {
                    foreach (eEASYBusBefehl eBefehl in arrBefehle)
                    {
                        Austausch(eBefehl, 0.0);
                    }
                    // The height correction flag is asked with float value 32.
                    Austausch(eEASYBusBefehl.MeterÜberNormalHöheNullKorrektur_Aktiv, 32.0);
                    for (int i32Funktion = (int)GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.ZyklusZeitSetzen; i32Funktion <= (int)GeraeetespezifischeFunktion.eGeraeetespezifischeFunktion.StoppbedingungSetzen; i32Funktion++)
                    {
                        Austausch(eEASYBusBefehl.GeraeetespezifischeFunktionHandler, i32Funktion);
                    }
                }
            });
            privthLesen.IsBackground = true;
            privthLesen.Start();
        }

        /// <summary>
        /// Creates <serial>.db3 and <serial>.se3 in the folder and samples the measured value every cycle
        /// time until AufzeichnungManuellBeenden, or until the stop time when a stop condition is set.
        /// </summary>
        public void AufzeichnungStarten(string instrVerzeichnis, GDUSB1000UserControl.InitGDUSB1000UserControl inEinstellungen)
        {
            if (AufzeichnungLäuft || SchreibeThreadLäuft)
            {
                return;
            }
            string strSerienNummer;
            UInt32 ui32SerienNummer;
            GDUSB1000Abstrahierung.SerienNummer(out strSerienNummer);
            GDUSB1000Abstrahierung.SerienNummer(out ui32SerienNummer);
            privstrDatenbankDatei = Path.Combine(instrVerzeichnis, strSerienNummer + ".db3");
            privstrEinstellungsDatei = Path.Combine(instrVerzeichnis, strSerienNummer + ".se3");
            using (SQLiteConnection db = new SQLiteConnection(DatenbankVerbindung))
            using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE messwerte (id INTEGER PRIMARY KEY, zeit TEXT, messwert REAL, messwertfehlercode INTEGER);", db))
            {
                db.Open();
                cmd.ExecuteNonQuery();
            }
            File.WriteAllText(privstrEinstellungsDatei, "");
            privEinstellungen = inEinstellungen;
            privlstMesswerte.Clear();
            privbBeenden = false;
            AufzeichnungLäuft = true;
            privthAufzeichnung = new Thread(delegate ()
            {
                DateTime dtStart = DateTime.UtcNow;
                double dblMin = double.MaxValue, dblMax = double.MinValue, dblSumme = 0.0;
                int i32Gueltige = 0;
                bool bUeberMittelwert = false;
                DateTime? dtLetzterAnstieg = null;
                while (!privbBeenden && !(0 < inEinstellungen.StoppBedingung && 0 < inEinstellungen.TriggerSchwelle5OderStoppZeitInSekunden &&
                    (DateTime.UtcNow - dtStart).TotalSeconds >= inEinstellungen.TriggerSchwelle5OderStoppZeitInSekunden))
                {
                    clEASYBusDatenPaket Antwort = GDUSB1000Abstrahierung.Anfrage(new clEASYBusDatenPaket(byAdresse, eEASYBusBefehl.MesswerttDatenübertragung, 0.0, 0));
                    stMesswert Messwert = new stMesswert { dtZeit = DateTime.UtcNow, dblWert = Antwort.FloatWert(), eFehler = Antwort.FehlerCode() };
                    privlstMesswerte.Add(Messwert);
                    if (eEASYBusFehlerMeldungen.KEIN_FEHLER == Messwert.eFehler)
                    {
                        dblMin = Math.Min(dblMin, Messwert.dblWert);
                        dblMax = Math.Max(dblMax, Messwert.dblWert);
                        dblSumme += Messwert.dblWert;
                        i32Gueltige++;
                        // A breath ends at each upward crossing of the running mean.
                        bool bUeber = Messwert.dblWert > dblSumme / i32Gueltige;
                        if (bUeber && !bUeberMittelwert)
                        {
                            if (dtLetzterAnstieg.HasValue)
                            {
                                onAtemPeriodeAbgeschlossen?.Invoke(this, new AtemPeriodeAbgeschlossenEventArgs(Messwert.dtZeit - dtLetzterAnstieg.Value));
                            }
                            dtLetzterAnstieg = Messwert.dtZeit;
                        }
                        bUeberMittelwert = bUeber;
                    }
                    onEASYBusDatenEingegangen?.Invoke(this, new MessDatenEventArgs(ui32SerienNummer, Messwert.dtZeit, Messwert.dblWert, dblMin, dblMax, Messwert.eFehler, 0));
                    Thread.Sleep(Math.Max(1, inEinstellungen.ZyklusZeit));
                }
                onMessungWirdGespeichert?.Invoke(this, new MessungBeendetSpeichereMessdatenEventArgs());
                AufzeichnungLäuft = false;
                onMessungBeendet?.Invoke(this, new MessungBeendetEventArgs());
            });
            privthAufzeichnung.IsBackground = true;
            privthAufzeichnung.Start();
        }

        public void AufzeichnungManuellBeenden()
        {
            privbBeenden = true;
        }

        /// <summary>
        /// Reading it starts the thread that writes the values into the database and the settings into
        /// the .se3; true when the write was started.
        /// </summary>
        public bool SchreibeMessWerteInDatei
        {
            get
            {
                if (SchreibeThreadLäuft || AufzeichnungLäuft || null == privstrDatenbankDatei)
                {
                    return false;
                }
                SchreibeThreadLäuft = true;
                privthSchreiben = new Thread(delegate ()
                {
                    using (SQLiteConnection db = new SQLiteConnection(DatenbankVerbindung))
                    {
                        db.Open();
                        using (SQLiteTransaction transaktion = db.BeginTransaction())
                        using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO messwerte (zeit, messwert, messwertfehlercode) VALUES (@zeit, @messwert, @fehler);", db, transaktion))
                        {
                            SQLiteParameter parZeit = cmd.Parameters.Add("@zeit", System.Data.DbType.String);
                            SQLiteParameter parWert = cmd.Parameters.Add("@messwert", System.Data.DbType.Double);
                            SQLiteParameter parFehler = cmd.Parameters.Add("@fehler", System.Data.DbType.Int32);
                            foreach (stMesswert Messwert in privlstMesswerte)
                            {
                                parZeit.Value = Messwert.dtZeit.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                                parWert.Value = Messwert.dblWert;
                                parFehler.Value = (int)Messwert.eFehler;
                                cmd.ExecuteNonQuery();
                            }
                            transaktion.Commit();
                        }
                    }
                    File.WriteAllText(privstrEinstellungsDatei, new JavaScriptSerializer().Serialize(privEinstellungen));
                    SchreibeThreadLäuft = false;
                    onDatenSpeichernBeendet?.Invoke(this, new DatenSpeichernBeendetEventArgs());
                });
                privthSchreiben.IsBackground = true;
                privthSchreiben.Start();
                return true;
            }
        }

        /// <summary>
        /// Ends the reading and recording threads; with inbWarten the call waits until they have ended.
        /// </summary>
        public void ThreadsBeenden(bool inbWarten)
        {
            privbBeenden = true;
            if (inbWarten)
            {
                privthLesen?.Join();
                privthAufzeichnung?.Join();
            }
        }
    }
}
