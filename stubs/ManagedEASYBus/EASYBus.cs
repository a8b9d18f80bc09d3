// Stand-in for the device maker's library ManagedEASYBus: commands, error codes, the bus packet and the
// transfer event. Only the members the program calls; written from those calls, not the maker's code.
using System;
using System.Globalization;
using ManagedEASYBus.EASYBusBefehle;
using ManagedEASYBus.EASYBusFehlerMeldungen;

namespace ManagedEASYBus.EASYBusBefehle
{
    public enum eEASYBusBefehl
    {
        MesswerttDatenübertragung,
        SoftwareProgrammKennung,
        SeriennummerÜbertragung,
        AnzeigeBereichMinDatenübertragung,
        AnzeigeBereichMinÜbertragen,
        AnzeigeBereichMaxDatenübertragung,
        AnzeigeBereichMaxÜbertragen,
        AnzeigeBereichEinheitÜbertragung,
        AnzeigeBereichEinheitSetzen,
        AnzeigeMessartDatenübertragung,
        AnzeigeMessartÜbertragen,
        MesswertEinheitSetzen,
        MesswertMessartSetzen,
        MesswertMinSetzen,
        MesswertMaxSetzen,
        MeterÜberNormalHöheNullDatenübertragung,
        MeterÜberNormalHöheNullSetzen,
        MeterÜberNormalHöheNullKorrektur_Aktiv,
        MeterÜberNormalHöheNullKorrektur_ÜbernehmenUndSichern,
        SensorOffsetDatenübertragung,
        SensorOffsetÜbernehmenUndSichern,
        SensorScaleDatenübertragung,
        SensorScaleÜbernehmenUndSichern,
        GeraeetespezifischeFunktionHandler
    }
}

namespace ManagedEASYBus.EASYBusFehlerMeldungen
{
    public enum eEASYBusFehlerMeldungen : short
    {
        KEIN_FEHLER = 0,
        SENSOR_UNAVAILABLE,
        INVALID_WIRELESSBUS_ADDRESS,
        UNKNOWN_COMMAND
    }

    public static class SprachAusgabe
    {
        /// <summary>
        /// Readable text of an error code.
        /// </summary>
        public static string Texte(eEASYBusFehlerMeldungen ineFehlerCode)
        {
            switch (ineFehlerCode)
            {
                case eEASYBusFehlerMeldungen.KEIN_FEHLER: return "OK";
                case eEASYBusFehlerMeldungen.SENSOR_UNAVAILABLE: return "Sensor not available";
                case eEASYBusFehlerMeldungen.INVALID_WIRELESSBUS_ADDRESS: return "Invalid bus address";
                default: return "Unknown command";
            }
        }
    }
}

namespace ManagedEASYBus.EASYBusEigenschaften
{
    public class EASYBusEventArgs : EventArgs
    {
        public EASYBusEventArgs(Int16 ini16ComPortNummer, clEASYBusDatenPaket inAusgehendesDatenPaket, clEASYBusDatenPaket inEingehendesDatenPaket)
        {
            ComPortNummer = ini16ComPortNummer;
            AusgehendesDatenPaket = inAusgehendesDatenPaket;
            EingehendesDatenPaket = inEingehendesDatenPaket;
        }

        public Int16 ComPortNummer { get; private set; }
        public clEASYBusDatenPaket AusgehendesDatenPaket { get; private set; }
        public clEASYBusDatenPaket EingehendesDatenPaket { get; private set; }
    }
}

namespace ManagedEASYBus
{
    /// <summary>
    /// One bus packet: byte 0 the address, byte 1 the command, bytes 2 to 9 the float value, bytes 10
    /// to 13 the integer value. The error code is kept beside the bytes.
    /// </summary>
    public class clEASYBusDatenPaket
    {
        public static readonly string[] Einheiten = { "°C", "°F", "%", "mbar", "bar", "Pa", "hPa", "kPa", "MPa", "psi" };

        /// <summary>
        /// Name of a unit index, else the index as text.
        /// </summary>
        public static string EinheitText(int ini32Einheit)
        {
            return (0 <= ini32Einheit && ini32Einheit < Einheiten.Length) ? Einheiten[ini32Einheit] : ini32Einheit.ToString();
        }

        private byte[] privarrDatenBytes = new byte[14];
        private int privi32AnzahlBytes;
        private eEASYBusFehlerMeldungen priveFehlerCode = eEASYBusFehlerMeldungen.KEIN_FEHLER;

        public clEASYBusDatenPaket()
        {
        }

        public clEASYBusDatenPaket(byte inbyAdresse, eEASYBusBefehl ineBefehl, double indblFloatWert, int ini32IntegerWert)
        {
            privarrDatenBytes[0] = inbyAdresse;
            privarrDatenBytes[1] = (byte)ineBefehl;
            BitConverter.GetBytes(indblFloatWert).CopyTo(privarrDatenBytes, 2);
            BitConverter.GetBytes(ini32IntegerWert).CopyTo(privarrDatenBytes, 10);
            privi32AnzahlBytes = privarrDatenBytes.Length;
        }

        public void BytesHinzufuegen(byte[] inarrBytes, sbyte ini8Anzahl)
        {
            Array.Copy(inarrBytes, 0, privarrDatenBytes, privi32AnzahlBytes, ini8Anzahl);
            privi32AnzahlBytes += ini8Anzahl;
        }

        public byte[] DatenBytes()
        {
            return privarrDatenBytes;
        }

        public int AnzahlDerVorhandeneDatenBytes()
        {
            return privi32AnzahlBytes;
        }

        public eEASYBusFehlerMeldungen FehlerCode()
        {
            return priveFehlerCode;
        }

        public void FehlerCode(eEASYBusFehlerMeldungen ineFehlerCode)
        {
            priveFehlerCode = ineFehlerCode;
        }

        public byte Adresse()
        {
            return privarrDatenBytes[0];
        }

        public eEASYBusBefehl EASYBusBefehl()
        {
            return (eEASYBusBefehl)privarrDatenBytes[1];
        }

        public double FloatWert()
        {
            return BitConverter.ToDouble(privarrDatenBytes, 2);
        }

        public int IntegerWert()
        {
            return BitConverter.ToInt32(privarrDatenBytes, 10);
        }

        /// <summary>
        /// The unit's name for the unit commands, else the value as text.
        /// </summary>
        public string Text()
        {
            switch (EASYBusBefehl())
            {
                case eEASYBusBefehl.AnzeigeBereichEinheitÜbertragung:
                case eEASYBusBefehl.AnzeigeBereichEinheitSetzen:
                case eEASYBusBefehl.MesswertEinheitSetzen:
                    return EinheitText(IntegerWert());
                default:
                    return FloatWert().ToString("0.00", CultureInfo.CurrentCulture);
            }
        }
    }
}
