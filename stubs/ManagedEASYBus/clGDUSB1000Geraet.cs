// Stand-in for a GDUSB1000 converter with its pressure sensor: no hardware is needed. It answers each
// request packet with a packet of the same command and keeps the device functions' values.
using System;
using ManagedEASYBus.EASYBusBefehle;
using ManagedEASYBus.EASYBusFehlerMeldungen;

namespace ManagedEASYBus.GDUSB
{
    public class GeraeetespezifischeFunktion
    {
        public enum eGeraeetespezifischeFunktion
        {
            ZyklusZeitSetzen,
            TiefPassFilterSetzen,
            SchwellWert1Setzen,
            SchwellWert2Setzen,
            SchwellWert3Setzen,
            SchwellWert4Setzen,
            StoppZeitSetzen,
            StartbedingungSetzen,
            StoppbedingungSetzen,
            AufzeichnungiGDUSBsSave
        }
    }

    /// <summary>
    /// One simulated converter with sensor on a COM port. Values are shown with two decimals, so the
    /// integer value of a reading is the float value times 100.
    /// </summary>
    public class clGDUSB1000Geraet
    {
        private const int i32EinheitMbar = 3;
        // Cycle time in ms, low-pass filter in hundredths, thresholds 1 to 4 in hundredths of the unit,
        // stop time in s, start and stop condition, save flag; indexed by eGeraeetespezifischeFunktion.
        private readonly int[] privarrFunktionsWerte = { 1000, 250, 500, 1000, -500, -1000, 60, 0, 0, 0 };
        private UInt32 privui32SerienNummer;

        public clGDUSB1000Geraet(Int16 ini16ComPortNummer)
        {
            privui32SerienNummer = 10000000u + (UInt32)ini16ComPortNummer;
        }

        public string AnzeigeBereichEinheit
        {
            get { return clEASYBusDatenPaket.Einheiten[i32EinheitMbar]; }
        }

        public void SerienNummer(out UInt32 outui32SerienNummer)
        {
            outui32SerienNummer = privui32SerienNummer;
        }

        public void SerienNummer(out String outstrSerienNummer)
        {
            outstrSerienNummer = privui32SerienNummer.ToString();
        }

        /// <summary>
        /// Breathing-like pressure in mbar: a wave of four seconds around zero.
        /// </summary>
        public double Messwert(DateTime indtZeitPunkt)
        {
            double dblSekunden = indtZeitPunkt.TimeOfDay.TotalSeconds;
            return Math.Round(8.0 * Math.Sin(2.0 * Math.PI * dblSekunden / 4.0) + 1.5 * Math.Sin(2.0 * Math.PI * dblSekunden / 1.3), 2);
        }

        public clEASYBusDatenPaket Anfrage(clEASYBusDatenPaket inAnfrage)
        {
            double dblWert = 0.0;
            int i32Wert = 0;
            eEASYBusFehlerMeldungen eFehler = eEASYBusFehlerMeldungen.KEIN_FEHLER;
            switch (inAnfrage.EASYBusBefehl())
            {
                case eEASYBusBefehl.SeriennummerÜbertragung:
                    dblWert = privui32SerienNummer;
                    i32Wert = (int)privui32SerienNummer;
                    break;
                case eEASYBusBefehl.SoftwareProgrammKennung:
                    dblWert = 1.02;
                    i32Wert = 102;
                    break;
                case eEASYBusBefehl.AnzeigeBereichEinheitÜbertragung:
                    i32Wert = i32EinheitMbar;
                    break;
                case eEASYBusBefehl.AnzeigeBereichMinDatenübertragung:
                    dblWert = -100.0;
                    i32Wert = -10000;
                    break;
                case eEASYBusBefehl.AnzeigeBereichMaxDatenübertragung:
                    dblWert = 100.0;
                    i32Wert = 10000;
                    break;
                case eEASYBusBefehl.AnzeigeMessartDatenübertragung:
                    // Relative pressure
                    i32Wert = 2;
                    break;
                case eEASYBusBefehl.MesswerttDatenübertragung:
                    dblWert = Messwert(DateTime.UtcNow);
                    i32Wert = (int)Math.Round(dblWert * 100.0);
                    break;
                case eEASYBusBefehl.MeterÜberNormalHöheNullDatenübertragung:
                    i32Wert = 0;
                    break;
                case eEASYBusBefehl.MeterÜberNormalHöheNullKorrektur_Aktiv:
                    dblWert = inAnfrage.FloatWert();
                    i32Wert = 0;
                    break;
                case eEASYBusBefehl.SensorOffsetDatenübertragung:
                    dblWert = 0.0;
                    break;
                case eEASYBusBefehl.SensorScaleDatenübertragung:
                    dblWert = 1.0;
                    break;
                case eEASYBusBefehl.GeraeetespezifischeFunktionHandler:
                    // The function number comes in the float value and goes back with the function's value.
                    dblWert = inAnfrage.FloatWert();
                    int i32Funktion = (int)dblWert;
                    if (0 <= i32Funktion && i32Funktion < privarrFunktionsWerte.Length)
                    {
                        i32Wert = privarrFunktionsWerte[i32Funktion];
                    }
                    else
                    {
                        eFehler = eEASYBusFehlerMeldungen.UNKNOWN_COMMAND;
                    }
                    break;
                default:
                    eFehler = eEASYBusFehlerMeldungen.UNKNOWN_COMMAND;
                    break;
            }
            clEASYBusDatenPaket Antwort = new clEASYBusDatenPaket(inAnfrage.Adresse(), inAnfrage.EASYBusBefehl(), dblWert, i32Wert);
            Antwort.FehlerCode(eFehler);
            return Antwort;
        }
    }
}
