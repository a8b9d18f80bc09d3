/*
 * A code-built window titled with a serial number shows one large label. It sizes itself to that
 * label. WertAnzeigen rewrites the label with the value to two decimals and the unit, or with the
 * error text when the code is not KEIN_FEHLER.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ManagedEASYBus.EASYBusFehlerMeldungen;

namespace USBMehrfachAusleseSoftware
{
    /// <summary>
    /// Large display of one device's latest value while recording.
    /// </summary>
    public class wpfModulGrossAnzeige : Window
    {
        private Label privlWert = new Label { FontSize = 72, Margin = new Thickness(20) };
        private string privstrEinheit;

        public wpfModulGrossAnzeige(UInt32 inui32SerienNummer, string instrEinheit)
        {
            EASYBusSerienNummer = inui32SerienNummer;
            privstrEinheit = instrEinheit;
            Title = inui32SerienNummer.ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = privlWert;
        }

        public UInt32 EASYBusSerienNummer { get; private set; }

        public void WertAnzeigen(double indblWert, eEASYBusFehlerMeldungen ineFehlerCode)
        {
            // For example, 21.456 with unit "mbar" gives "21.46 mbar"; the decimal separator
            // follows the current culture.
            privlWert.Content = eEASYBusFehlerMeldungen.KEIN_FEHLER == ineFehlerCode ? string.Format("{0:0.00} {1}", indblWert, privstrEinheit) : SprachAusgabe.Texte(ineFehlerCode);
        }
    }
}
