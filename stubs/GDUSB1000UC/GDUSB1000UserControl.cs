// Stand-in for the device maker's library GDUSB1000UC: the control that shows one converter in the list,
// its settings store and the recording settings bundle. Only the members the program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Controls;
using ManagedEASYBus;
using ManagedEASYBus.EASYBusFehlerMeldungen;

namespace GDUSB1000UC
{
    public class GDUSB1000UserControl : UserControl
    {
        /// <summary>
        /// The settings of one recording.
        /// </summary>
        public class InitGDUSB1000UserControl
        {
            public InitGDUSB1000UserControl(int ini32StartBedingung, int ini32StartSignal, int ini32StoppBedingung, int ini32StoppSignal,
                int ini32StoppVerzoegerungInSekunden, int ini32ZyklusZeit, int ini32PreTriggerBytes, bool inbVerwendeKanalInAufzeichnung,
                string instrKanalBezeichnung, double indblTriggerSchwelle5OderStoppZeitInSekunden, bool inbGrossAnzeigeAktivieren)
            {
                StartBedingung = ini32StartBedingung;
                StartSignal = ini32StartSignal;
                StoppBedingung = ini32StoppBedingung;
                StoppSignal = ini32StoppSignal;
                StoppVerzoegerungInSekunden = ini32StoppVerzoegerungInSekunden;
                ZyklusZeit = ini32ZyklusZeit;
                PreTriggerBytes = ini32PreTriggerBytes;
                VerwendeKanalInAufzeichnung = inbVerwendeKanalInAufzeichnung;
                KanalBezeichnung = instrKanalBezeichnung;
                TriggerSchwelle5OderStoppZeitInSekunden = indblTriggerSchwelle5OderStoppZeitInSekunden;
                GrossAnzeigeAktivieren = inbGrossAnzeigeAktivieren;
            }

            public int StartBedingung { get; private set; }
            public int StartSignal { get; private set; }
            public int StoppBedingung { get; private set; }
            public int StoppSignal { get; private set; }
            public int StoppVerzoegerungInSekunden { get; private set; }
            public int ZyklusZeit { get; private set; }
            public int PreTriggerBytes { get; private set; }
            public bool VerwendeKanalInAufzeichnung { get; private set; }
            public string KanalBezeichnung { get; private set; }
            public double TriggerSchwelle5OderStoppZeitInSekunden { get; private set; }
            public bool GrossAnzeigeAktivieren { get; private set; }
        }

        /// <summary>
        /// Keeps every value a ...Setzen method receives without error.
        /// </summary>
        public class clGDUSB1000Eigenschaften
        {
            private Dictionary<string, object> privWerte = new Dictionary<string, object>();

            internal void WertSetzen(string instrName, eEASYBusFehlerMeldungen ineFehlerCode, object inWert)
            {
                if (eEASYBusFehlerMeldungen.KEIN_FEHLER == ineFehlerCode)
                {
                    privWerte[instrName] = inWert;
                }
            }

            public void MessbereichEinheitSetzen(eEASYBusFehlerMeldungen ineFehlerCode, int ini32Einheit) { WertSetzen("MessbereichEinheit", ineFehlerCode, ini32Einheit); }
            public void MessbereichMessArtSetzen(eEASYBusFehlerMeldungen ineFehlerCode, int ini32MessArt) { WertSetzen("MessbereichMessArt", ineFehlerCode, ini32MessArt); }
            public void MessbereichMinSetzen(eEASYBusFehlerMeldungen ineFehlerCode, double indblWert, int ini32Wert) { WertSetzen("MessbereichMin", ineFehlerCode, indblWert); }
            public void MessbereichMaxSetzen(eEASYBusFehlerMeldungen ineFehlerCode, double indblWert, int ini32Wert) { WertSetzen("MessbereichMax", ineFehlerCode, indblWert); }
            public void ZyklusZeitSetzen(eEASYBusFehlerMeldungen ineFehlerCode, int ini32ZyklusZeit) { WertSetzen("ZyklusZeit", ineFehlerCode, ini32ZyklusZeit); }
            public void SchwellWert1Setzen(eEASYBusFehlerMeldungen ineFehlerCode, double indblWert) { WertSetzen("SchwellWert1", ineFehlerCode, indblWert); }
            public void SchwellWert2Setzen(eEASYBusFehlerMeldungen ineFehlerCode, double indblWert) { WertSetzen("SchwellWert2", ineFehlerCode, indblWert); }
            public void SchwellWert3Setzen(eEASYBusFehlerMeldungen ineFehlerCode, double indblWert) { WertSetzen("SchwellWert3", ineFehlerCode, indblWert); }
            public void SchwellWert4Setzen(eEASYBusFehlerMeldungen ineFehlerCode, double indblWert) { WertSetzen("SchwellWert4", ineFehlerCode, indblWert); }
            public void StoppZeitSetzen(eEASYBusFehlerMeldungen ineFehlerCode, Int16 ini16StoppZeit) { WertSetzen("StoppZeit", ineFehlerCode, ini16StoppZeit); }
            public void StartBedingungSetzen(eEASYBusFehlerMeldungen ineFehlerCode, int ini32Bedingung) { WertSetzen("StartBedingung", ineFehlerCode, ini32Bedingung); }
            public void StoppBedingungSetzen(eEASYBusFehlerMeldungen ineFehlerCode, int ini32Bedingung) { WertSetzen("StoppBedingung", ineFehlerCode, ini32Bedingung); }

            /// <summary>
            /// Decimal point of the display, taken from the display range: the integer value is the float
            /// value times ten to the power of the decimal point position.
            /// </summary>
            public void AnzeigeDezimalpunktPositon(out Int16 outi16Position)
            {
                object objPosition;
                outi16Position = privWerte.TryGetValue("AnzeigeDezimalpunktPositon", out objPosition) ? (Int16)objPosition : (Int16)0;
            }

            public string JSON
            {
                get { return new JavaScriptSerializer().Serialize(privWerte); }
            }
        }

        private TextBlock privtbAnzeige = new TextBlock();
        // Shown lines in their order: name and text.
        private Dictionary<string, string> privZeilen = new Dictionary<string, string>();

        public GDUSB1000UserControl(Int16 ini16ComPortNummer)
        {
            ComPortNummer = ini16ComPortNummer;
            GDUSB1000Eigenschaften = new clGDUSB1000Eigenschaften();
            Content = privtbAnzeige;
            ZeileSetzen("COM", eEASYBusFehlerMeldungen.KEIN_FEHLER, "COM" + ini16ComPortNummer);
        }

        public Int16 ComPortNummer { get; private set; }
        public UInt32 SerienNummer { get; private set; }
        public bool SensorIstAbgesteckt { get; set; }
        public clGDUSB1000Eigenschaften GDUSB1000Eigenschaften { get; private set; }

        private void ZeileSetzen(string instrName, eEASYBusFehlerMeldungen ineFehlerCode, object inWert)
        {
            privZeilen[instrName] = eEASYBusFehlerMeldungen.KEIN_FEHLER == ineFehlerCode ? Convert.ToString(inWert) : SprachAusgabe.Texte(ineFehlerCode);
            GDUSB1000Eigenschaften.WertSetzen(instrName, ineFehlerCode, inWert);
            privtbAnzeige.Text = string.Join("\r\n", privZeilen.Select(z => z.Key + ": " + z.Value));
        }

        public void SetzeSerienNummer(eEASYBusFehlerMeldungen ineFehlerCode, UInt32 inui32SerienNummer)
        {
            if (eEASYBusFehlerMeldungen.KEIN_FEHLER == ineFehlerCode)
            {
                SerienNummer = inui32SerienNummer;
            }
            ZeileSetzen("Seriennummer", ineFehlerCode, inui32SerienNummer);
        }

        public void SetzeProgrammKennung(eEASYBusFehlerMeldungen ineFehlerCode, double indblWert, int ini32Wert) { ZeileSetzen("Programmkennung", ineFehlerCode, indblWert); }
        public void SetzeAnzeigeWert(eEASYBusFehlerMeldungen ineFehlerCode, double indblWert, int ini32Wert) { ZeileSetzen("Wert", ineFehlerCode, indblWert); }
        public void SetzeAnzeigeWertMin(eEASYBusFehlerMeldungen ineFehlerCode, double indblWert, int ini32Wert) { ZeileSetzen("Min", ineFehlerCode, indblWert); }

        public void SetzeAnzeigeWertMax(eEASYBusFehlerMeldungen ineFehlerCode, double indblWert, int ini32Wert)
        {
            ZeileSetzen("Max", ineFehlerCode, indblWert);
            if (0.0 != indblWert)
            {
                GDUSB1000Eigenschaften.WertSetzen("AnzeigeDezimalpunktPositon", ineFehlerCode, (Int16)Math.Round(Math.Log10(Math.Abs(ini32Wert / indblWert))));
            }
        }

        public void SetzeAnzeigeEinheit(eEASYBusFehlerMeldungen ineFehlerCode, int ini32Einheit)
        {
            ZeileSetzen("Einheit", ineFehlerCode, clEASYBusDatenPaket.EinheitText(ini32Einheit));
        }

        public void SetzeAnzeigeMessArt(eEASYBusFehlerMeldungen ineFehlerCode, int ini32MessArt) { ZeileSetzen("Messart", ineFehlerCode, ini32MessArt); }
        public void SetzeMeterÜberNormalHöhenNull(eEASYBusFehlerMeldungen ineFehlerCode, int ini32Hoehe) { ZeileSetzen("Höhe", ineFehlerCode, ini32Hoehe); }
        public void SetzeMeterÜberNormalHöhenNullKorrekturAktiv(eEASYBusFehlerMeldungen ineFehlerCode, int ini32Aktiv) { ZeileSetzen("Höhenkorrektur", ineFehlerCode, ini32Aktiv); }
        public void SetzeOffset(eEASYBusFehlerMeldungen ineFehlerCode, double indblOffset) { ZeileSetzen("Offset", ineFehlerCode, indblOffset); }
        public void SetzeScale(eEASYBusFehlerMeldungen ineFehlerCode, double indblScale) { ZeileSetzen("Scale", ineFehlerCode, indblScale); }
        public void SetzeTiefPassFilter(eEASYBusFehlerMeldungen ineFehlerCode, double indblFilter) { ZeileSetzen("Tiefpassfilter", ineFehlerCode, indblFilter); }
    }
}
