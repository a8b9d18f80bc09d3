/*
 * Handles scrolling and zooming in the chart: each handler locks the window, detaches the chart's
 * mouse and zoom handlers, shows a wait cursor and status text, and then queues a dispatcher task
 * that refills every curve from its SQLite database, thinned to about 4000 buckets over the
 * visible time span. The busy flag privbArbeiteAktionAb keeps a second action from starting until
 * the first has finished. doZoom_Completed runs when the reload task ends, reattaches the handlers
 * and restores the zoom options that the zoom handler saved in privbHZoom, privbVZoom and
 * privbMouseWheelZoom. The file also starts the device search and, on a background thread, the
 * loading of a past recording.
 */
using ManagedEASYBus;
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using USBMehrfachAusleseSoftware.Properties;
using ZedGraph;

namespace USBMehrfachAusleseSoftware
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Handles a scroll of the chart: for a horizontal scroll every curve whose Tag is an
		/// existing database file is reloaded, thinned to about 4000 buckets over the id range of
		/// the visible time span; a vertical scroll only locks and unlocks the UI.
		/// </summary>
		private void zcChart_ScrollDoneEvent(ZedGraphControl sender, System.Windows.Forms.ScrollBar scrollBar, System.Windows.Forms.ScrollEventArgs scrollEventArgs, ZoomState oldState, ZoomState newState)
		{
			// While the busy flag is set, the scroll is ignored; it is cleared at the end of the
			// reload task and again in doZoom_Completed.
			if (privbArbeiteAktionAb == false)
			{
				try
				{
					privbArbeiteAktionAb = true;

					// Turning off hit testing on the window and the host keeps clicks away from
					// the chart while it is rebuilt; doZoom_Completed turns it back on.
					IsHitTestVisible = false;
					windowsFormsHost1.IsHitTestVisible = false;

					zcChart.Capture = false;
					this.CaptureMouse();


					// These four handlers are detached so that input during the reload cannot
					// start another action; doZoom_Completed attaches the same four again.
					zcChart.MouseDownEvent -= zcChart_MouseDownEvent;
					zcChart.MouseMoveEvent -= zcChart_MouseMoveEvent;
					zcChart.MouseUpEvent -= zcChart_MouseUpEvent;
					zcChart.ZoomEvent -= zcChart_ZoomEvent;


					// Add new task into the Dispatcher event loop
					DispatcherOperation operStatus = Dispatcher.BeginInvoke(
						DispatcherPriority.Render, (Action)(() =>
					{
						// An error while showing the status goes to ExceptionInfo and does not
						// stop the reload that follows.
						try
						{
							if (!privbTracheostomaGUI)
							{
								lStatus.Visibility = Visibility.Visible;
								lStatus.Content = Properties.Resources.ErstelleKurven;
							}
							SetCursor(Cursors.Wait);

							Thread.Sleep(0);
						}
						catch (Exception lsex)
						{
							StackTrace LstackTrace = new StackTrace(true);

							ExceptionInfo(LstackTrace, lsex, true);
						}

					}));

					// Block main thread while the async operation is in progress
					operStatus.Wait();

					// Add new task into the Dispatcher event loop
					DispatcherOperation operNeuLaden = Dispatcher.BeginInvoke(
						DispatcherPriority.Send, (Action)(() =>
					{
						// Only a horizontal scroll changes the visible time span, so only then are
						// the curves rebuilt.
						if (scrollEventArgs.ScrollOrientation == System.Windows.Forms.ScrollOrientation.HorizontalScroll)
						{
							//Kurven aufbauen

							foreach (CurveItem myCurve in zcChart.GraphPane.CurveList)
							{
								// The curve's Tag holds the path of that channel's database;
								// curves without such a file keep their points unchanged.
								if (File.Exists(myCurve.Tag as string))
								{
									myCurve.Clear();
									// The Tag was checked with File.Exists just before, so this
									// connects only to a database that already exists.
									SQLiteConnection db = new SQLiteConnection(string.Format("Data Source={0};Version=3;New=True;Compress=False;UTF8Encoding=True;Cache Size=5000", myCurve.Tag as string));
									db.Open();
									if (ConnectionState.Open == db.State)
									{
										//min/max der Datenbank laden
										string sqlCommand;
										// The X axis holds OLE automation dates; they are turned
										// back into DateTime and written to the millisecond for
										// the range query on zeit.
										sqlCommand = string.Format("SELECT\r\n\tMIN(\"id\"),\r\n\tMAX(\"id\")\r\n\tFROM messwerte\r\n\tWHERE \"zeit\" BETWEEN '{0:yyyy-MM-dd HH:mm:ss.fff}' AND '{1:yyyy-MM-dd HH:mm:ss.fff}';", DateTime.FromOADate(sender.GraphPane.XAxis.Scale.Min), DateTime.FromOADate(sender.GraphPane.XAxis.Scale.Max));
										SQLiteCommand chartCmd = new SQLiteCommand(sqlCommand, db);
										SQLiteDataReader chartCmdRead = chartCmd.ExecuteReader();
										Int64 i64ID_Min = 0;
										Int64 i64ID_Max = 0;
										Boolean lbIDGefunden = false;
										// MIN/MAX over no matching rows give one row of NULLs, so
										// the IsDBNull checks leave lbIDGefunden false and the
										// curve stays empty.
										while (chartCmdRead.Read() && !chartCmdRead.IsDBNull(0) && !chartCmdRead.IsDBNull(1))
										{
											i64ID_Min = chartCmdRead.GetInt64(0);
											i64ID_Max = chartCmdRead.GetInt64(1);
											lbIDGefunden = true;
										}
										chartCmdRead.Close();
										if (lbIDGefunden)
										{
											//Anzahl der Punkte
											Int64 i64AnzahlID = i64ID_Max - i64ID_Min;
											//Schrittweite für einen Punkt
											Int64 i64ID_Schritt = i64AnzahlID / 4000;
											// Integer division gives 0 when the range is under
											// 4000 ids, and the loop would then never advance;
											// with step 1 each id gets its own bucket. For
											// example, min 1001 and max 201001 give 200000 / 4000
											// = 50.
											if (i64ID_Schritt <= 0)
											{
												i64ID_Schritt = 1;
											}
											// Starts one below the minimum id, so the first bucket
											// covers i64ID_Min - 1 .. i64ID_Min + step - 2; with
											// step 50 and min 1001 that is 1000..1049. The last
											// bucket starts at or below the maximum id, so it holds
											// the newest reading.
											for (Int64 i64ID_Aktuell = i64ID_Min - 1; i64ID_Aktuell <= i64ID_Max; i64ID_Aktuell = i64ID_Aktuell + i64ID_Schritt)
											{
												// Each bucket only aggregates error-free readings
												// (messwertfehlercode = 0). Their min, average and
												// max are added as three points at the bucket's
												// earliest time, so the curve shows the bucket's
												// spread as a vertical stroke.
												sqlCommand = string.Format("SELECT\r\n\tMIN(\"zeit\"),\r\n\tCOUNT (\"id\"),\r\n\tMIN(\"messwert\"),\r\n\tAVG(\"messwert\"),\r\n\tMAX(\"messwert\")\r\n\tFROM messwerte\r\n\tWHERE \"id\" BETWEEN {0} AND {1}\r\n\tAND \"messwertfehlercode\" = 0;", i64ID_Aktuell, i64ID_Aktuell + i64ID_Schritt - 1);
												chartCmd.CommandText = sqlCommand;
												chartCmdRead = chartCmd.ExecuteReader();
												int i32AnzahlMesswerte = 0;
												double dMin, dAvg, dMax;
												dMin = 0;
												dAvg = 0;
												dMax = 0;
												while (chartCmdRead.Read())
												{
													// An exception while reading a bucket is discarded,
													// and the loop goes on with the next row or bucket.
													try
													{
														// COUNT is 0 when the bucket has no error-free
														// reading; the else branch then looks for readings
														// with an error code.
														i32AnzahlMesswerte = chartCmdRead.GetInt32(1);
														if (i32AnzahlMesswerte > 0)
														{
															DateTime dtZeit;
															dtZeit = chartCmdRead.GetDateTime(0);
															dMin = chartCmdRead.GetDouble(2);
															dAvg = chartCmdRead.GetDouble(3);
															dMax = chartCmdRead.GetDouble(4);
															myCurve.AddPoint(dtZeit.ToOADate(), dMin);
															myCurve.AddPoint(dtZeit.ToOADate(), dAvg);
															myCurve.AddPoint(dtZeit.ToOADate(), dMax);
														}
														else
														{
															// The reader must be closed before chartCmd is
															// reused. The outer while then reads on from the new
															// reader, whose single row is read below, so the
															// loop ends after it.
															chartCmdRead.Close();
															// Column 2 is the smallest error code in the bucket
															// and column 3 a bare messwert of one of its rows;
															// MIN(zeit) stays at column 0.
															sqlCommand = string.Format("SELECT\r\n\tMIN(\"zeit\"),\r\n\tCOUNT (\"id\"),\r\n\tMIN(\"messwertfehlercode\"),\r\n\t\"messwert\",\r\n\tMAX(\"messwertfehlercode\")\r\n\tFROM messwerte\r\n\tWHERE \"id\" BETWEEN {0} AND {1}\r\n\tAND \"messwertfehlercode\" != 0;", i64ID_Aktuell, i64ID_Aktuell + i64ID_Schritt - 1);
															chartCmd.CommandText = sqlCommand;
															chartCmdRead = chartCmd.ExecuteReader();
															if (chartCmdRead.Read())
															{
																DateTime dtZeit;
																dtZeit = chartCmdRead.GetDateTime(0);
																dMin = chartCmdRead.GetDouble(2);
																dAvg = chartCmdRead.GetDouble(3);
																dMax = chartCmdRead.GetDouble(4);
																// A NaN point breaks the line at this time. Its Tag
																// keeps the error code as an int and the messwert,
																// which is held in dAvg here.
																myCurve.AddPoint(dtZeit.ToOADate(), Double.NaN);
																myCurve.Points[myCurve.Points.Count - 1].Tag = new object[] { (int)(dMin), dAvg };
															}
														}
													}
													catch
													{
													}
												}
												chartCmdRead.Close();

											}
										}
										// Only the last reader still needs disposing; each earlier
										// one was closed in the loop.
										chartCmdRead.Dispose();
										db.Close();
										zcChart.AxisChange();
										zcChart.Invalidate();
									}
									db.Dispose();
								}
							}

							// After all curves, the axes are rescaled and the chart is redrawn;
							// Thread.Sleep(0) only gives up the rest of the time slice between
							// steps.
							zcChart.AxisChange();
							Thread.Sleep(0);
							zcChart.Invalidate();
							Thread.Sleep(0);
							zcChart.Update();
							Thread.Sleep(0);
							windowsFormsHost1.UpdateLayout();
							Thread.Sleep(0);
						}
						// Also runs on a vertical scroll, so the flag is cleared whether or not
						// curves were rebuilt.
						privbArbeiteAktionAb = false;
					}));
					// doZoom_Completed runs once this reload task has finished on the dispatcher.
					operNeuLaden.Completed += doZoom_Completed;

				}
				catch (Exception)
				{

				}

			}
		}

		/// <summary>
		/// The WPF parts take the WPF cursor, but the chart is a WinForms control and needs a
		/// WinForms cursor. Only Wait maps to WaitCursor; every other cursor maps to Default.
		/// </summary>
		private void SetCursor(Cursor inCursorType)
		{
			Cursor = inCursorType;

			toolBar1.Cursor = inCursorType;
			toolBarTray1.Cursor = inCursorType;
			tcGDUSB1000.Cursor = inCursorType;

			if (Cursors.Wait == inCursorType)
			{
				zcChart.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			}
			else
			{
				zcChart.Cursor = System.Windows.Forms.Cursors.Default;
			}
		}

		/// <summary>
		/// Works in three dispatcher steps, waiting on each of the first two: lock the UI, show the
		/// status, then reload the curves and set the scroll limits.
		/// </summary>
		private void zcChart_ZoomEvent(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
		{
			if (privbArbeiteAktionAb == false)
			{

				// Add new task into the Dispatcher event loop
				DispatcherOperation operSperren = Dispatcher.BeginInvoke(
					// With priority Render
					DispatcherPriority.Render, (Action)delegate
					{
						// Disabling the window and setting the busy flag here, inside the first
						// step, keeps further zoom or scroll input out until doZoom_Completed
						// runs.
						this.Focus();

						SetCursor(Cursors.Wait);

						IsEnabled = false;
						privbArbeiteAktionAb = true;
						IsHitTestVisible = false;
						windowsFormsHost1.IsHitTestVisible = false;


						zcChart.Capture = false;
						this.CaptureMouse();

						SetCursor(Cursors.Wait);
						zcChart.MouseDownEvent -= zcChart_MouseDownEvent;
						zcChart.MouseMoveEvent -= zcChart_MouseMoveEvent;
						zcChart.MouseUpEvent -= zcChart_MouseUpEvent;
						zcChart.ZoomEvent -= zcChart_ZoomEvent;

						// The zoom options are saved before being switched off, so that
						// doZoom_Completed can restore the user's settings.
						privbHZoom = zcChart.IsEnableHZoom;
						privbVZoom = zcChart.IsEnableVZoom;
						privbMouseWheelZoom = zcChart.IsEnableWheelZoom;

						zcChart.IsEnableHZoom = false;
						zcChart.IsEnableVZoom = false;
						zcChart.IsEnableWheelZoom = false;

						Thread.Sleep(0);
					}
					);
				Thread.Sleep(0);
				// Block main thread while the async operation is in progress
				operSperren.Wait();
				Thread.Sleep(0);
				// Add new task into the Dispatcher event loop
				DispatcherOperation operStatus = Dispatcher.BeginInvoke(
					// With priority Render
					DispatcherPriority.Render, (Action)(() =>
				{

					try
					{
						SetCursor(Cursors.Wait);
						if (!privbTracheostomaGUI)
						{
							lStatus.Visibility = Visibility.Visible;
							lStatus.Content = Properties.Resources.ErstelleKurven;
						}
					}
					catch (Exception lsex)
					{
						StackTrace LstackTrace = new StackTrace(true);

						ExceptionInfo(LstackTrace, lsex, true);
					}
					Thread.Sleep(0);
				}));
				Thread.Sleep(0);
				// Block main thread while the async operation is in progress
				operStatus.Wait();
				Thread.Sleep(0);

				// Add new task into the Dispatcher event loop
				DispatcherOperation operNeuLaden = Dispatcher.BeginInvoke(
					DispatcherPriority.Normal, (Action)(() =>
				{
					try
					{
						// The Y range from before the reload is kept so that it can widen the
						// vertical scroll range afterwards.
						double Lymin = zcChart.GraphPane.YAxis.Scale.Min;
						double Lymax = zcChart.GraphPane.YAxis.Scale.Max;

						// The extreme start values let the first database's times replace them; if
						// no curve has readings, they stay at these extremes.
						DateTime lsdtMinDatum = DateTime.MaxValue;
						DateTime lsdtMaxDatum = DateTime.MinValue;
						//Kurven aufbauen

						foreach (CurveItem myCurve in zcChart.GraphPane.CurveList)
						{
							if (File.Exists(myCurve.Tag as string))
							{
								myCurve.Clear();
								SQLiteConnection db = new SQLiteConnection(string.Format("Data Source={0};Version=3;New=True;Compress=False;UTF8Encoding=True;Cache Size=5000", myCurve.Tag as string));
								db.Open();
								if (ConnectionState.Open == db.State)
								{
									//min/max der Datenbank laden
									string sqlCommand = "SELECT\r\n\tMIN(\"zeit\"),\r\n\tMAX(\"zeit\")\r\n\tFROM messwerte;";
									SQLiteCommand chartCmd = new SQLiteCommand(sqlCommand, db);
									SQLiteDataReader chartCmdRead = chartCmd.ExecuteReader();
									// An empty table gives NULL and leaves the time span unchanged.
									while (chartCmdRead.Read() && !chartCmdRead.IsDBNull(0))
									{
										if (lsdtMinDatum > chartCmdRead.GetDateTime(0))
										{
											lsdtMinDatum = chartCmdRead.GetDateTime(0);
										}
										if (lsdtMaxDatum < chartCmdRead.GetDateTime(1))
										{
											lsdtMaxDatum = chartCmdRead.GetDateTime(1);
										}
									}
									chartCmdRead.Close();
									// As in the scroll handler, MIN/MAX are NULL when no reading
									// lies in the visible range; then no bucket is built.
									sqlCommand = string.Format("SELECT\r\n\tMIN(\"id\"),\r\n\tMAX(\"id\")\r\n\tFROM messwerte\r\n\tWHERE \"zeit\" BETWEEN '{0:yyyy-MM-dd HH:mm:ss.fff}' AND '{1:yyyy-MM-dd HH:mm:ss.fff}';", DateTime.FromOADate(sender.GraphPane.XAxis.Scale.Min), DateTime.FromOADate(sender.GraphPane.XAxis.Scale.Max));
									chartCmd = new SQLiteCommand(sqlCommand, db);
									chartCmdRead = chartCmd.ExecuteReader();
									Int64 i64ID_Min = 0;
									Int64 i64ID_Max = 0;
									Boolean lbIDGefunden = false;
									while (chartCmdRead.Read() && !chartCmdRead.IsDBNull(0) && !chartCmdRead.IsDBNull(1))
									{
										i64ID_Min = chartCmdRead.GetInt64(0);
										i64ID_Max = chartCmdRead.GetInt64(1);
										lbIDGefunden = true;
									}
									chartCmdRead.Close();
									if (lbIDGefunden)
									{
										//Anzahl der Punkte
										Int64 i64AnzahlID = i64ID_Max - i64ID_Min;
										//Schrittweite für einen Punkt
										Int64 i64ID_Schritt = i64AnzahlID / 4000;

										if (i64ID_Schritt <= 0)
										{
											i64ID_Schritt = 1;
										}
										// Uses the same bucketing as the scroll handler:
										// error-free buckets give min, average and max points, and
										// error buckets give NaN points with a Tag.
										for (Int64 i64ID_Aktuell = i64ID_Min - 1; i64ID_Aktuell <= i64ID_Max; i64ID_Aktuell = i64ID_Aktuell + i64ID_Schritt)
										{
											sqlCommand = string.Format("SELECT\r\n\tMIN(\"zeit\"),\r\n\tCOUNT (\"id\"),\r\n\tMIN(\"messwert\"),\r\n\tAVG(\"messwert\"),\r\n\tMAX(\"messwert\")\r\n\tFROM messwerte\r\n\tWHERE \"id\" BETWEEN {0} AND {1}\r\n\tAND \"messwertfehlercode\" = 0;", i64ID_Aktuell, i64ID_Aktuell + i64ID_Schritt - 1);
											chartCmd.CommandText = sqlCommand;
											chartCmdRead = chartCmd.ExecuteReader();
											int i32AnzahlMesswerte = 0;
											double dMin, dAvg, dMax;
											dMin = 0;
											dAvg = 0;
											dMax = 0;
											while (chartCmdRead.Read())
											{
												try
												{
													i32AnzahlMesswerte = chartCmdRead.GetInt32(1);
													if (i32AnzahlMesswerte > 0)
													{
														DateTime dtZeit;
														dtZeit = chartCmdRead.GetDateTime(0);
														dMin = chartCmdRead.GetDouble(2);
														dAvg = chartCmdRead.GetDouble(3);
														dMax = chartCmdRead.GetDouble(4);
														myCurve.AddPoint(dtZeit.ToOADate(), dMin);
														myCurve.AddPoint(dtZeit.ToOADate(), dAvg);
														myCurve.AddPoint(dtZeit.ToOADate(), dMax);
													}
													else
													{
														chartCmdRead.Close();
														sqlCommand = string.Format("SELECT\r\n\tMIN(\"zeit\"),\r\n\tCOUNT (\"id\"),\r\n\tMIN(\"messwertfehlercode\"),\r\n\t\"messwert\",\r\n\tMAX(\"messwertfehlercode\")\r\n\tFROM messwerte\r\n\tWHERE \"id\" BETWEEN {0} AND {1}\r\n\tAND \"messwertfehlercode\" != 0;", i64ID_Aktuell, i64ID_Aktuell + i64ID_Schritt - 1);
														chartCmd.CommandText = sqlCommand;
														chartCmdRead = chartCmd.ExecuteReader();
														if (chartCmdRead.Read())
														{
															DateTime dtZeit;
															dtZeit = chartCmdRead.GetDateTime(0);
															dMin = chartCmdRead.GetDouble(2);
															dAvg = chartCmdRead.GetDouble(3);
															dMax = chartCmdRead.GetDouble(4);
															myCurve.AddPoint(dtZeit.ToOADate(), Double.NaN);
															myCurve.Points[myCurve.Points.Count - 1].Tag = new object[] { (int)(dMin), dAvg };
														}
													}
												}
												catch
												{
												}
											}
											chartCmdRead.Close();
										}
									}
									chartCmdRead.Dispose();
									db.Close();
									zcChart.AxisChange();
									zcChart.Invalidate();
								}
								db.Dispose();
							}
						}

						// The horizontal scroll range covers every database's whole recording, so
						// the scroll bar can move past the zoomed window.
						zcChart.ScrollMaxX = lsdtMaxDatum.ToOADate();
						zcChart.ScrollMinX = lsdtMinDatum.ToOADate();
						// The vertical scroll range is only ever widened to include the Y range
						// from before the reload, never narrowed.
						if (zcChart.ScrollMinY > Lymin)
						{
							zcChart.ScrollMinY = Lymin;
						}
						if (zcChart.ScrollMaxY < Lymax)
						{
							zcChart.ScrollMaxY = Lymax;
						}
						Thread.Sleep(0);
						windowsFormsHost1.UpdateLayout();
						Thread.Sleep(0);
						zcChart.AxisChange();
						Thread.Sleep(0);
						zcChart.Invalidate();
						Thread.Sleep(0);
						zcChart.Update();
						Thread.Sleep(0);
					}
					catch (Exception lsex)
					{
						StackTrace LstackTrace = new StackTrace(true);

						ExceptionInfo(LstackTrace, lsex, true);
					}
				}));
				// Completion restores the UI state that the first step changed.
				operNeuLaden.Completed += doZoom_Completed;
			}


		}
		/// <summary>
		/// Undoes what the scroll and zoom handlers set up: it clears the busy flag, restores the
		/// saved zoom options, hides the status, restores hit testing and the cursor, and attaches
		/// the four chart handlers again.
		/// </summary>
		private void doZoom_Completed(object sender, EventArgs e)
		{
			privbArbeiteAktionAb = false;
			zcChart.IsEnableHZoom = privbHZoom;
			zcChart.IsEnableVZoom = privbVZoom;
			zcChart.IsEnableWheelZoom = privbMouseWheelZoom;

			lStatus.Visibility = Visibility.Hidden;

			// With a non-empty zoom stack the back and undo buttons are enabled and scroll bars
			// are shown; the else branch leaves the scroll bars as they are.
			if (zcChart.GraphPane.ZoomStack.Count > 0)
			{
				privbtnZoomZurück.IsEnabled = true;
				privbtnZoomRückgängig.IsEnabled = true;
				zcChart.IsShowHScrollBar = true;
				zcChart.IsShowVScrollBar = true;
			}
			else
			{
				privbtnZoomZurück.IsEnabled = false;
				privbtnZoomRückgängig.IsEnabled = false;
			}

			IsHitTestVisible = true;
			windowsFormsHost1.IsHitTestVisible = true;
			this.CaptureMouse();
			tIGDUSB1000EchtzeitDiagramm.Focus();
			zcChart.Capture = true;
			zcChart.Focus();
			this.UpdateLayout();
			SetCursor(Cursors.Arrow);

			zcChart.MouseDownEvent += zcChart_MouseDownEvent;
			zcChart.MouseMoveEvent += zcChart_MouseMoveEvent;
			zcChart.MouseUpEvent += zcChart_MouseUpEvent;
			zcChart.ZoomEvent += zcChart_ZoomEvent;
			// The window is enabled last, after the handlers are attached again.
			IsEnabled = true;
		}

		/// <summary>
		/// On a right double click, finds the chart object nearest the click, using a Graphics
		/// object that is disposed straight after the search.
		/// </summary>
		private void zcChart_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				object lObj = new object();
				int lInt;
				using (Graphics gDiagramm = zcChart.CreateGraphics())
				{
					zcChart.GraphPane.FindNearestObject(new System.Drawing.PointF(e.X, e.Y), gDiagramm, out lObj, out lInt);
				}
			}
		}

		/// <summary>
		/// Event für die Buttons
		/// </summary>
		private void privbtnSucheVorhandeneGDUSB_Click(object sender, RoutedEventArgs e)
		{
			// Nothing happens unless the background worker exists. Otherwise the settings tab is
			// selected, except in the Tracheostoma GUI, and the three buttons stay disabled while
			// the search runs.
			if (bgwGDUSBSuchenUndAuflisten != null)
			{
				if (!privbTracheostomaGUI)
				{
					tcGDUSB1000.SelectedItem = tIGDUSB1000Einstellungen;
				}
				bgwGDUSBSuchenUndAuflisten.RunWorkerAsync();
				privbtnSucheVorhandeneGDUSB.IsEnabled = false;
				privbtnStarteGDUSBAufzeichnung.IsEnabled = false;
				privbtnLadeVergangeneGDUSBAufzeichnung.IsEnabled = false;
			}
		}

		/// <summary>
		/// Clears the chart and starts a background thread that loads the recording at the given
		/// path.
		/// </summary>
		private void LadeVergangeneGDUSBAufzeichung(string instrPfadZuDenDaten)
		{
			// ParameterizedThreadStart needs a method taking object, so this binds to the
			// same-named overload with an object parameter, not to this string method.
			ParameterizedThreadStart pts = new ParameterizedThreadStart(LadeVergangeneGDUSBAufzeichung);
			// Waits for a load that is still running before its thread field is replaced; this
			// blocks the caller until that load ends.
			if (privthLadeDaten != null && privthLadeDaten.IsAlive == true)
			{
				privthLadeDaten.Join();
			}
			privthLadeDaten = new Thread(pts);

			// As a background thread, it does not keep the process alive when the window closes.
			privthLadeDaten.IsBackground = true;


			#region alte Kurven und Marker Löschen

			// Clearing GraphObjList also removes the two cross objects, so they are added back at
			// once.
			zcChart.GraphPane.CurveList.Clear();
			zcChart.GraphPane.GraphObjList.Clear();
			zcChart.GraphPane.GraphObjList.Add(privloYCross);
			zcChart.GraphPane.GraphObjList.Add(privloXCross);

			// Zooming out fully resets the zoom stack and axes before the new data arrives.
			zcChart.ZoomOutAll(zcChart.GraphPane);
			zcChart.AxisChange();
			zcChart.Invalidate();

			#endregion


			// Zoom is enabled and the Y axis is set to autoscale, so the loaded curves choose
			// their own vertical range.
			zcChart.IsEnableZoom = true;
			zcChart.GraphPane.YAxis.Scale.MaxAuto = true;
			zcChart.GraphPane.YAxis.Scale.MinAuto = true;

			// The data path is handed to the thread as its start parameter.
			privthLadeDaten.Start(instrPfadZuDenDaten);

			zcChart.AxisChange();
			zcChart.Invalidate();
		}

	}
}
