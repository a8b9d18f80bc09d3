/*
 * Groups helper types nested in MainWindow. A small tracker takes timestamped values, remembers
 * when the lowest and highest values came, and after a ten-second start phase sets a period from
 * the gap between those two moments. A pressure routine runs fixed-point integer arithmetic once,
 * in its constructor. Event-argument classes and delegates carry the data of a recording that
 * starts or ends, and several enums name device registers, bit flags and production states. A
 * paginator cuts a row count into printable pages and builds one PageElement per page, which draws
 * a table when rendered.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WinForms = System.Windows.Forms;

namespace USBMehrfachAusleseSoftware
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Call Init before the first NeuerWerteIndex: it sets the start time and the minimum and
		/// maximum sentinels that the comparisons depend on.
		/// </summary>
		private class clAtemperiodeErmitteln
		{
			private DateTime dtStartZeit;
			private DateTime dtStoppZeit;
			private DateTime dtZeitPunktMaximum;
			private double dblMaximum;
			private DateTime dtZeitPunktMinimum;
			private double dblMinimum;
			private TimeSpan tsAtemPeriodenDauer;
			private double dblBandUmMinUndMaxWert;
			private TimeSpan tsDauerBisStart;

			public void Init()
			{
				// The start time comes from UtcNow, so the timestamps passed to NeuerWerteIndex
				// must also be UTC, or the ten-second check in NeuerWerteIndex is shifted by the
				// local offset.
				dtStartZeit = DateTime.UtcNow;
				dtStoppZeit = dtStartZeit;
				dtZeitPunktMaximum = dtStartZeit;
				dtZeitPunktMinimum = dtStartZeit;
				// The minimum starts at MaxValue and the maximum at MinValue, so any real value
				// replaces one of them.
				dblMinimum = double.MaxValue;
				dblMaximum = double.MinValue;
				tsDauerBisStart = new TimeSpan(0, 0, 10);
			}

			public void NeuerWerteIndex(double indblMesswert, DateTime indtZeitPunkt)
			{
				// Because of the else-if, a value that lowers the minimum is not also checked
				// against the maximum; the very first value therefore only sets the minimum.
				if (indblMesswert < dblMinimum)
				{
					dblMinimum = indblMesswert;
					dtZeitPunktMinimum = indtZeitPunkt;
				}
				else if (indblMesswert > dblMaximum)
				{
					dblMaximum = indblMesswert;
					dtZeitPunktMaximum = indtZeitPunkt;
				}
				// No period is set during the first ten seconds after Init. After that, each call
				// sets it anew.
				if ((dtStartZeit + tsDauerBisStart) <= indtZeitPunkt)
				{
					// The gap is taken in whichever order keeps it positive. It is then doubled,
					// so a maximum at 12.0 s and a minimum at 13.5 s give 1.5 s, and the period
					// becomes 3 s.
					if (dtZeitPunktMaximum > dtZeitPunktMinimum)
					{
						tsAtemPeriodenDauer = dtZeitPunktMaximum - dtZeitPunktMinimum;
					}
					else
					{
						tsAtemPeriodenDauer = dtZeitPunktMinimum - dtZeitPunktMaximum;
					}
					tsAtemPeriodenDauer = tsAtemPeriodenDauer.Add(tsAtemPeriodenDauer);
				}				
			}
		}

		/// <summary>
		/// When native code calls through this delegate, the text arrives as a UTF-16 string
		/// pointer. Its length is passed separately in the last parameter.
		/// </summary>
		public delegate void tAufzeichnungGestartet(UInt64 ui64SerienNummer, double OADateStartZeit, UInt64 ZyklusZeitInMilliSekunden, double MinWert, double MaxWert, [MarshalAs(UnmanagedType.LPWStr)] string wcPtrSchnittstellenBezeichnung, int ini32sizeTextLaenge);

		public class clPressureCalc
		{
			public clPressureCalc()
			{
				Int16 cps = 0;

				UInt16 Padc = 26240;
				UInt16 Tadc = 32448;
				Int16 a0=16078;
				Int16 b1=-19463;
				Int16 b2=-15081;
				Int16 c12=13256;

				// The compensated value is computed from fixed sample inputs. The results below
				// stay in locals and are not kept by the instance.
				cps = calculatePCompLong(Padc, Tadc, a0, b1, b2, c12);

				UInt16 kPa = mpl115a1_CalculatePressure(cps);
				// The 16-bit result is split into the bits above the low four bits and the low
				// four bits themselves.
				UInt16 Wert1 = (UInt16)(kPa >> 4);
				UInt16 Wert2 = (UInt16)(kPa & 0x0f);

				double cpmx = ((double)(Tadc >> 6) - 605.75) / -5.35; 
			}
            /// <summary>
            /// The value is multiplied by 1041 and then shifted right by 14, which divides by
            /// 16384, and 800 is added. For example, 0 gives 800, and 1023 gives 1064943 &gt;&gt;
            /// 14 = 64, so the result is 864.
            /// </summary>
            private UInt16 mpl115a1_CalculatePressure(Int16 PComp)
            {
				Int32 i32Verstärkung = (1041 * PComp) >> 14;
				Int32 i32Versatz = i32Verstärkung + 800;
				UInt16 ui16Ergebnis = (UInt16)i32Versatz;
				return ui16Ergebnis;
            }
            Int16 calculatePCompLong(
				UInt16 Padc,
				UInt16 Tadc,
				Int16 a0,
				Int16 b1,
				Int16 b2,
				Int16 c12
			)
			{
				//reduce to 10 bit resolution
				Padc = (UInt16)(Padc >> 6);
				// A right shift by 6 keeps the top 10 bits of a 16-bit reading, so 65535 becomes
				// 1023.
				Tadc = (UInt16)(Tadc >>  6);

				//calculate per algo in datasheet.
				int c,t,x;
				c = c12;
				t = (Int16)Tadc;
				x = c * t;
				// Each product is shifted right to bring it back to the scale of the next term: >>
				// 11 here, >> 1 for the b2 term, and >> 9 on the final sum.
				int y = x >> 11;
				c = b1;
				t = (Int16)y;
				x = c + t;
				int pcomp_lt = x;				
				c = pcomp_lt;
				t = (Int16)Padc;
				x = c * t;
				int pcomp_t = x;				
				// a0 is shifted left by 10 so that it matches the scale of the product of pcomp_lt
				// and the 10-bit pressure reading.
				c = a0 << 10;
				t = pcomp_t;
				x = c + t;
				int pcomp_pt = x;				
				c = b2;
				t = (Int16)Tadc;
				x = c * t;
				int pcomp_tt = x >> 1;				
				c = pcomp_pt;
				t = pcomp_tt;
				x = c + t;
				int pcomp = x >> 9;
				return (Int16)pcomp;
			}
		}

        #region Aufzeichnung wurde gestartet / wird gestartet

        public class AufzeichnungGestartetEventArgs : EventArgs
		{
			private String privstrSchnittstellenBezeichnung;
			private UInt64 privui64SerienNummer;
			private DateTime privdtStartZeit;
			private UInt64 privuiZyklusZeitInMilliSekunden;
			private double privdblMinWert;
			private double privdblMaxWert;

			public AufzeichnungGestartetEventArgs(UInt64 inui64SerienNummer, double inOADateStartZeit, UInt64 ZyklusZeitInMilliSekunden, double indblMinWert, double indblMaxWert, string inwcPtrSchnittstellenBezeichnung)
			{
				privui64SerienNummer = inui64SerienNummer;
				// The start time arrives as an OLE Automation date, meaning days as the whole part
				// and the time of day as the fraction, so adding 0.5 moves it by 12 hours.
				privdtStartZeit = DateTime.FromOADate(inOADateStartZeit);
				privuiZyklusZeitInMilliSekunden = ZyklusZeitInMilliSekunden;
				privstrSchnittstellenBezeichnung = inwcPtrSchnittstellenBezeichnung;
				privdblMinWert = indblMinWert;
				privdblMaxWert = indblMaxWert;
			}

			public String SchnittstellenBezeichnung
			{
				get
				{
					return privstrSchnittstellenBezeichnung;
				}
			}

			public UInt64 SerienNummer
			{
				get
				{
					return privui64SerienNummer;
				}
			}

			public DateTime StartZeit
			{
				get
				{
					return privdtStartZeit;
				}
			}

			public UInt64 ZyklusZeitInMilliSekunden
			{
				get
				{
					return privuiZyklusZeitInMilliSekunden;
				}
			}

			public double MinWert
			{
				get
				{
					return privdblMinWert;
				}
			}

			public double MaxWert
			{
				get
				{
					return privdblMaxWert;
				}
			}

		}

		public delegate void AufzeichnungGestartetEventHandler(object source, AufzeichnungGestartetEventArgs e);

		public class AufzeichnungBeendetEventArgs : EventArgs
		{
			private String privstrSchnittstellenBezeichnung;
			private Int64 privi64AnzahlDerMessWerte;
			private UInt64 privui64SerienNummer;
			private DateTime privdtStoppZeit;

			/// <summary>
			/// The stop time is derived rather than passed in. For example, 600 values at a 100 ms
			/// cycle give 60000 ms, so the stop time is one minute after the start.
			/// </summary>
			public AufzeichnungBeendetEventArgs(UInt64 inui64SerienNummer, double inOADateStartZeit, Int64 ini64AnzahlDerMessWerte, UInt64 ZyklusZeitInMilliSekunden, string inwcPtrSchnittstellenBezeichnung)
			{
				privui64SerienNummer = inui64SerienNummer;
				privi64AnzahlDerMessWerte = ini64AnzahlDerMessWerte;
				// One value is taken per cycle, so the values span their count times the cycle time.
				privdtStoppZeit = DateTime.FromOADate(inOADateStartZeit).AddMilliseconds(ini64AnzahlDerMessWerte * (double)ZyklusZeitInMilliSekunden);
				privstrSchnittstellenBezeichnung = inwcPtrSchnittstellenBezeichnung;
			}

			public String SchnittstellenBezeichnung
			{
				get
				{
					return privstrSchnittstellenBezeichnung;
				}
			}

			public Int64 AnzahlDerMessWerte
			{
				get
				{
					return privi64AnzahlDerMessWerte;
				}
			}

			public UInt64 SerienNummer
			{
				get
				{
					return privui64SerienNummer;
				}
			}

			public DateTime StoppZeit
			{
				get
				{
					return privdtStoppZeit;
				}
			}
		}

		public delegate void AufzeichnungBeendetEventHandler(object source, AufzeichnungBeendetEventArgs e);

		#endregion AufzeichnungsDatenKlasse

		#region Eigenschaften Werte aus Registerbanken des Sensors

		/// <summary>
		/// The members carry no explicit values, so they are numbered from 0 in the order listed.
		/// </summary>
		public enum eGMUDGeräteSpezifischeInterneFunktionen
		{
			SensorWert,
			SensorMinPeak,
			SensorMaxPeak,
			SensorMittelWertA,
			FertigungsZustand,
			SensorMittelWert,
			NormWert,
			TastenWerte,
			SerienNummerLow,
			SerienNummerHigh,
			MessBereichLow,
			MessBereichHigh,
			MessBereichDezimalPunktPosition,
			MessBereichEinheitIndex,
			MessBereichMessArtIndex,
			KonfigurationsFlags,
			AnalogAusgangSpannungNullpunkt,
			AnalogAusgangSpannungSteigung,
			AnalogAusgangStromNullpunkt,
			AnalogAusgangStromSteigung,
			AbgleichTabelleAnzeigeWert1,
			AbgleichTabelleSensorWert1,
			AbgleichTabelleAnzeigeWert2,
			AbgleichTabelleSensorWert2,
			AbgleichTabelleAnzeigeWert3,
			AbgleichTabelleSensorWert3,
			AbgleichTabelleAnzeigeWert4,
			AbgleichTabelleSensorWert4,
			AbgleichTabelleAnzeigeWert5,
			AbgleichTabelleSensorWert5,
			DACWert
		}

		#endregion

		#region Eigenschaften Werte aus Registerbanken des Sensors

		public enum eGMUDGeräteSpezifischeFunktionen
		{
			AnzeigeEinheitIndex,
			AnzeigeDezimalPunktPosition,
			AnzeigeFilter,
			AnalogAusgangTyp,
			AnalogAusgangLow,
			AnalogAusgangHigh,
			AnalogAusgangVorzugslage,
			Offset,
			Scale
		}

		#endregion

		#region Konfigurationsbits

		/// <summary>
		/// Each value is a single bit, so the flags combine with bitwise OR; SchnittstelleAktiv
		/// together with PeakDetektionAktiv is 5. The alarm flags are the top two bits of a 16-bit
		/// word.
		/// </summary>
		public enum eGMUDKonfigurationsFlags
		{
			SchnittstelleAktiv = 1,
			MeeresHöhenKorrekturAktiv = 2,
			PeakDetektionAktiv = 4,
			SchnelleFilterungAktiv = 8,
			SchnelleMessung = 16,
			AlarmAktiv = 16384,
			AlarmSignalisieren = 32768
		}

		#endregion

		#region Konfigurationsbits

		public enum eGMUDWerksDatenKonfigurationsFlags
		{
			KonfigurationGespert = 1,
			I2CSensor = 2,
			StromSparModus = 4,
			NormWertVonExternVorgeben = 8,
			SensorImmerAbschalten = 16,
			DACWertVonExternVorgeben = 32,
			EASYBusSchnittstelle = 64,
			AlarmAusgangVorhanden = 32768
		}

		#endregion

		#region Fertigungszustände

		/// <summary>
		/// Fertig is 0, the state with no test bit set. The other states are single bits.
		/// </summary>
		public enum eGMUDFertigungsZustand
		{
			Fertig = 0,
			SegmentTestWaagerecht = 1,
			SegmentTestSenkrecht = 2,
			SegmentTestAlleSegmete = 4,
			AAGAbgleich = 8
		}

		#endregion

		#region CollectionViewer für die Tabellendarstellung

		public class PageElement : System.Windows.Controls.UserControl
		{
			private const int PageMargin = 75;
			private const int LineMargin = 3;
			private const int HeaderHeight = 25;
			private const int LineHeight = 20;
			private const int ColumnWidth = 140;
			private int _CurrentRow;
			private int _Rows;

			public PageElement(int currentRow, int rows)
			{
				Margin = new Thickness(PageMargin);
				_CurrentRow = currentRow;
				_Rows = rows;
			}

			public static int RowsPerPage(double height)
			{
				// Rows fit into the height left after both page margins, the header and one line
				// margin, at 23 units per row. A height of 1056 gives (1056 - 150 - 25 - 3) / 23 =
				// 38.17, which floors to 38 rows.
				int result = (int)Math.Floor((height - PageMargin * 2 - HeaderHeight - LineMargin) / (double)(LineHeight + LineMargin));
				return result;
			}

			private static FormattedText MakeText(string text)
			{
				return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Tahoma"), 14, Brushes.Black);
			}

			/// <summary>
			/// Draws a header row of four 140-unit columns and a 2-unit rule, then one line per row
			/// from _CurrentRow. A new Random is created on each render, so the three value columns
			/// change every time the page is drawn.
			/// </summary>
			protected override void OnRender(DrawingContext dc)
			{
				Random rnd = new Random();
				Point pt = new Point(0, 0);
				dc.DrawText(MakeText("Row Number"), pt);
				pt.X += ColumnWidth;
				for (int i = 1; i < 4; i++)
				{
					dc.DrawText(MakeText("Column " + i), pt);
					pt.X += ColumnWidth;
				}
				pt.X = 0; pt.Y += LineHeight;
				// The rule is as wide as Width, which GetPage sets to the page width.
				dc.DrawRectangle(Brushes.Black, null, new Rect(pt, new Size(Width, 2)));
				pt.Y += 5;
				for (int row = _CurrentRow; row < (_CurrentRow + _Rows); row++)
				{
					dc.DrawText(MakeText(row.ToString()), pt);
					pt.X += ColumnWidth;
					for (int col = 1; col < 4; col++)
					{
						dc.DrawText(MakeText((rnd.Next()).ToString()), pt);
						pt.X += ColumnWidth;
					}
					pt.Y += LineHeight;
					pt.X = 0;
				}
			}
		}

		public class RandomTabularPaginator : DocumentPaginator
		{
			private int _RowsPerPage;
			private Size _PageSize;
			private int _Rows;

			public RandomTabularPaginator(int rows, Size pageSize)
			{
				_Rows = rows;
				// The value goes through the PageSize setter rather than the field, so
				// _RowsPerPage is computed before PageCount or GetPage need it.
				PageSize = pageSize;
			}

			public override bool IsPageCountValid
			{
				get { return true; }
			}

			public override int PageCount
			{
				// Rounds up so that a partial last page counts: 100 rows at 38 per page give 3
				// pages.
				get { return (int)Math.Ceiling((double)(_Rows) / _RowsPerPage); }
			}

			public override Size PageSize
			{
				get { return _PageSize; }
				set
				{
					_PageSize = value;
					// Rows per page depend only on the page height and are recomputed whenever the
					// size changes.
					_RowsPerPage = PageElement.RowsPerPage(PageSize.Height);
				}
			}

			public override IDocumentPaginatorSource Source
			{
				get { return null; }
			}

			public override DocumentPage GetPage(int pageNumber)
			{
				// Pages are numbered from 0. With 100 rows and 38 per page, page 2 starts at row
				// 76 and holds min(38, 24) = 24 rows.
				int firstRow = _RowsPerPage * pageNumber;
				PageElement page = new PageElement(firstRow, Math.Min(_RowsPerPage, _Rows - firstRow));
				page.Width = PageSize.Width;
				page.Height = PageSize.Height;
				// Measure and Arrange are called here so the element has its layout before it is
				// wrapped in a DocumentPage for output.
				page.Measure(PageSize);
				page.Arrange(new Rect(new Point(0, 0), PageSize));
				return new DocumentPage(page);
			}
		}


		#endregion
	}
}
