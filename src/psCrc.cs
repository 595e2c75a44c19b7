/*
 * A desktop window that computes a 16-bit parameter CRC from values typed into its boxes.
 * Text-change handlers parse each box into a field and blank the shown CRC, so a stale result
 * never stays on screen after an input changes. The radio-button handlers set fProfinet and
 * fSlewRing, which pick the record layout. On the button click, button1_Click packs the first byte
 * and the fields into tArray in big-endian order, then feeds every packed byte through calc_crc
 * starting from 0xFFFF and shows the result in decimal and hex.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PsCrc
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
	}

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : System.Windows.Window
	{
		/// <summary>
		/// The value has 17 bits, but calc_crc casts each step to ushort, so only its low 16 bits,
		/// 0x4CEB, survive in the result.
		/// </summary>
		private const uint PSAFE_POLY16 = 0x14CEB; // Polynom fuer Prozessabbildsicherung

		/// <summary>
		/// Scratch record, rebuilt from index 0 on each click; the longest layout fills only 15
		/// bytes, and bytes past nLength are left from earlier clicks but never read.
		/// </summary>
		private byte[] tArray = new byte[256];

		/// <summary>
		/// Each numeric field holds the last value its text box parsed without error; a failed
		/// parse keeps the previous value, and button1_Click packs whatever is stored.
		/// </summary>
		private uint nAufl;					   // Auflösung einer Motion Control Achse
		private uint nGesAufl;                 // Verfahrbereich einer Motion Control Achse
		private uint nAuflDrehk;			  // Encoderauflösung fuer Modul-Ballscrew-Drive (Schwenklager)
		private uint nPosAuflGeschw;
		private ushort nTorzeit;				//Torzeit
		private ushort nZaehneDrehk;			// Anzahl Zaehne Schwenklager
		private ushort nZaehneCodierer;			// Anzahl Zaehne Zahnrad
		/// <summary>
		/// True writes the gate time as two bytes; false writes only its low byte.
		/// </summary>
		private bool fProfinet;
		/// <summary>
		/// Chooses between the standard layout and the slew-ring layout in button1_Click.
		/// </summary>
		private bool fSlewRing;

		private ushort usCRCSumme;

		public MainWindow()
		{
			InitializeComponent();

			// Index 1 for scaling adds 8 to the first byte in the standard layout, so the default
			// first byte is 0 + 1 * 8 = 8.
			cCodeSequence.SelectedIndex = 0;
			cSkalierung.SelectedIndex = 1;

            // These texts reach the fields only through the matching TextChanged handlers, which
            // parse them on each change.
            cAufl.AppendText("4096");
            cGesAufl.AppendText("16777216");
            cTorzeit.AppendText("10");
            cCrc.AppendText("");
            cZaehneDrehk.AppendText("100");
            cZaehneCod.AppendText("10");
            cAuflDrehk.AppendText("3600");
            cPosAuflGeschw.AppendText("3600");

			// Checking this raises cProfinet_Checked, which checks cStandard; its handler in turn
			// clears fSlewRing and sets the gate time box to "10".
			cProfinet.IsChecked = true;
			fSlewRing = false;
		}

		// CRC16 berechnen
		// prof. safety implementation guide PNO-Order no. 2.392
		private ushort calc_crc(ushort crc, byte data)
		{
			byte dat1, dat2;   // [0..1]

			// Bitwise CRC, most significant bit first: each round compares bit 15 of crc with bit
			// 7 of data and shifts crc left, XORing in the polynomial when the two bits differ.
			for (int n = 0; n<sizeof(byte) * 8;n++)
			{
				if ((crc & 0x8000) > 0)
					dat1 = 1;
				else
					dat1 = 0;

				if ((data & 0x80) > 0)
					dat2 = 1;
				else
					dat2 = 0;

				// Example: crc 0xFFFF, data 0x08: bits 1 and 0 differ, so 0x1FFFE ^ 0x14CEB =
				// 0x0B315, and the cast gives 0xB315.
				if (dat1 != dat2)
					crc = (ushort)((crc << 1) ^ PSAFE_POLY16);
				else
					crc = (ushort)(crc << 1);

				// Moves the next data bit into bit 7; data is a by-value copy, so the caller's
				// byte is unchanged.
				data = (byte)(data << 1);
			}

			return crc;
		}

		private void button1_Click(object sender, RoutedEventArgs e)
		{
			uint nIndex = 0;
			uint nLength;
			byte nFirstByte;

			// The code-sequence index forms the low part of the first byte; in the slew-ring
			// layout it is the whole byte.
			nFirstByte = (byte)cCodeSequence.SelectedIndex;

			if (!fSlewRing)
				nFirstByte += (byte)(cSkalierung.SelectedIndex * 8);

		    tArray[nIndex++] = nFirstByte;

		    if (!fSlewRing)
		    {
		        unsafe
		        {
		            fixed (uint* pDWORD = &nAufl)
		            {
		                // Reads the uint's bytes from offset 3 down to 0, so on a little-endian
		                // machine the most significant byte comes first: 4096 becomes 00 00 10 00.
		                tArray[nIndex++] = *((byte*) pDWORD + 3); // high-Wortes to Big Endian
		                tArray[nIndex++] = *((byte*) pDWORD + 2);
		                tArray[nIndex++] = *((byte*) pDWORD + 1);
		                tArray[nIndex++] = *((byte*) pDWORD + 0); // low-Wortes to Big Endian
		            }

		            fixed (uint* pDWORD = &nGesAufl)
		            {
		                tArray[nIndex++] = *((byte*) pDWORD + 3); // high-Wortes to Big Endian
		                tArray[nIndex++] = *((byte*) pDWORD + 2);
		                tArray[nIndex++] = *((byte*) pDWORD + 1);
		                tArray[nIndex++] = *((byte*) pDWORD + 0); // low-Wortes to Big Endian
		            }

		            // Torzeit oder nicht?
		            fixed (ushort* pWORD = &nTorzeit)
		            {
		                // Only with Profinet is the high byte written, so in the other mode a gate
		                // time above 255 enters the CRC by its low byte alone.
		                if (fProfinet)
		                {
		                    tArray[nIndex++] = *((byte*) pWORD + 1);
		                    // high-Wortes to Big Endian
		                }
		                tArray[nIndex++] = *((byte*) pWORD + 0); // low-Wortes to Big Endian
		            }
		        }
		    }
		    else
		    {
		        unsafe
		        {
		            // Slew-ring layout: teeth counts (2 bytes each), slew-ring resolution (4),
		            // gate time (2 or 1), then the resolution from cPosAuflGeschw (4).
		            fixed (ushort* pWORD = &nZaehneDrehk)
		            {
		                tArray[nIndex++] = *((byte*) pWORD + 1); // high-Wortes to Big Endian
		                tArray[nIndex++] = *((byte*) pWORD + 0); // low-Wortes to Big Endian
		            }

		            fixed (ushort* pWORD = &nZaehneCodierer)
		            {
		                tArray[nIndex++] = *((byte*) pWORD + 1); // high-Wortes to Big Endian
		                tArray[nIndex++] = *((byte*) pWORD + 0); // low-Wortes to Big Endian
		            }

		            fixed (uint* pDWORD = &nAuflDrehk)
		            {
		                tArray[nIndex++] = *((byte*) pDWORD + 3); // high-Wortes to Big Endian
		                tArray[nIndex++] = *((byte*) pDWORD + 2);
		                tArray[nIndex++] = *((byte*) pDWORD + 1);
		                tArray[nIndex++] = *((byte*) pDWORD + 0); // low-Wortes to Big Endian
		            }

		            // Torzeit oder nicht?
		            fixed (ushort* pWORD = &nTorzeit)
		            {
		                if (fProfinet)
		                {
		                    tArray[nIndex++] = *((byte*) pWORD + 1);
		                    // high-Wortes to Big Endian
		                }
		                tArray[nIndex++] = *((byte*) pWORD + 0); // low-Wortes to Big Endian
		            }

		            fixed (uint* pDWORD = &nPosAuflGeschw)
		            {
		                tArray[nIndex++] = *((byte*) pDWORD + 3); // high-Wortes to Big Endian
		                tArray[nIndex++] = *((byte*) pDWORD + 2);
		                tArray[nIndex++] = *((byte*) pDWORD + 1);
		                tArray[nIndex++] = *((byte*) pDWORD + 0); // low-Wortes to Big Endian
		            }
		        }
		    }

		    // Worked lengths: standard layout 1+4+4+2 = 11 bytes (10 without Profinet); slew-ring
		    // layout 1+2+2+4+2+4 = 15 bytes (14 without Profinet).
		    nLength = nIndex;

			//Profisafe-CRC-Summe = 0xFFFF
			usCRCSumme = 0xFFFF;

		    // Bytes go in record order; any change to the packing order or layout changes the CRC.
		    for (nIndex = 0; nIndex < nLength; nIndex++)
		    {
		        usCRCSumme = calc_crc(usCRCSumme, tArray[nIndex]);
		    }

		    // und zum Schluss die CRC-Summe ausgeben

			cCrc.Text = string.Format("{0,10:D}", usCRCSumme);
            // Width 10 right-aligns the value with spaces; hex is uppercase without leading zeros,
            // so 0x00AB shows as AB.
            cCRChex.Text = string.Format("{0,10:X}", usCRCSumme);
		}

		private void cProfinet_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
                fProfinet = true;
                // Label shown next to the result for this mode.
                cTextCrcName.Text = "(F__iPar__Crc)";

				cCrc.Text = "";
				cCRChex.Text = "";

				cCodeType.Visibility = Visibility.Visible;
				cStandard.Visibility = Visibility.Visible;
				cSlewRing.Visibility = Visibility.Visible;
				// Forces the standard layout, and through cStandard_Checked resets the gate time
				// box to "10".
				cStandard.IsChecked = true;
			}
			catch (Exception)
			{
			}
		}

		private void cProfibus_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				fProfinet = false;
				// The layout choices are hidden here, and checking cStandard resets fSlewRing to
				// false.
				cTextCrcName.Text = "(Standard Parameter CRC)";

				cCrc.Text = "";
				cCRChex.Text = "";

				cCodeType.Visibility = Visibility.Hidden;
				cStandard.Visibility = Visibility.Hidden;
				cSlewRing.Visibility = Visibility.Hidden;
				cStandard.IsChecked = true;
			}
			catch (Exception)
			{
			}
		}

		// ganz schonmal der erste Check auf Text in der Textbox
		private void cAufl_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// An empty box throws FormatException, so clearing the text shows the warning, and
				// nAufl keeps its last valid value.
				nAufl = Convert.ToUInt32(cAufl.Text);
			}
			catch (ArgumentNullException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (FormatException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (OverflowException)
			{
				MessageBox.Show("Overflow", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			// Runs after success or a handled error, so the shown CRC is always blanked once the
			// input changes.
			cCrc.Text = "";
			cCRChex.Text = "";
		}

		// ganz schonmal der erste Check auf Text in der Textbox
		private void cGesAufl_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Values above uint.MaxValue raise OverflowException and leave nGesAufl unchanged.
				nGesAufl = Convert.ToUInt32(cGesAufl.Text);
			}
			catch (ArgumentNullException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (FormatException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (OverflowException)
			{
				MessageBox.Show("Overflow", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			cCrc.Text = "";
			cCRChex.Text = "";
		}

		// ganz schonmal der erste Check auf Text in der Textbox
		private void cTorzeit_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// ushort range: 0 to 65535; a larger gate time is rejected with the overflow
				// warning.
				nTorzeit = Convert.ToUInt16(cTorzeit.Text);
			}
			catch (ArgumentNullException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (FormatException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (OverflowException)
			{
				MessageBox.Show("Overflow", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			cCrc.Text = "";
			cCRChex.Text = "";
		}

		private void cCodeSequence_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selection changes are not stored; button1_Click reads SelectedIndex directly.
			cCrc.Text = "";
			cCRChex.Text = "";
		}

		private void cSkalierung_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			cCrc.Text = "";
			cCRChex.Text = "";
		}

		private void cStandard_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				// The scaling box shows again, because its index is added to the first byte only
				// in this layout.
				fSlewRing = false;

				cSkalierung.Visibility = Visibility.Visible;
				cZaehneDrehk.Visibility = Visibility.Hidden;
				cZaehneCod.Visibility = Visibility.Hidden;
				cAuflDrehk.Visibility = Visibility.Hidden;
				cPosAuflGeschw.Visibility = Visibility.Hidden;
				cTextPosAuflGeschw.Visibility = Visibility.Hidden;

				cTextScaling.Content = "Scaling function";
				cTextAufl.Content = "Resolution";
				cTextGesAufl.Content = "Total measuring range";
				// Setting the text raises cTorzeit_TextChanged, so nTorzeit follows the new
				// default.
				cTorzeit.Text = "10";
			}
			catch (Exception)
			{
			}
		}

		private void cSlewRing_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				// Scaling is hidden, since this layout leaves it out of the first byte.
				fSlewRing = true;

				cSkalierung.Visibility = Visibility.Hidden;
				cZaehneDrehk.Visibility = Visibility.Visible;
				cZaehneCod.Visibility = Visibility.Visible;
				cAuflDrehk.Visibility = Visibility.Visible;
				cPosAuflGeschw.Visibility = Visibility.Visible;
				cTextPosAuflGeschw.Visibility = Visibility.Visible;

				cTextScaling.Content = "Number of teeth slew ring";
				cTextAufl.Content = "Number of teeth encoder gear-wheel";
				cTextGesAufl.Content = "Resolution of the slew ring [steps]";
				// Gate time default for the slew-ring layout; nTorzeit is updated through the text
				// handler.
				cTorzeit.Text = "100";
			}
			catch (Exception)
			{

			}
		}

		// ganz schonmal der erste Check auf Text in der Textbox
		private void cZaehneDrehk_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Packed as two big-endian bytes, so the whole ushort range enters the record.
				nZaehneDrehk = Convert.ToUInt16(cZaehneDrehk.Text);
			}
			catch (ArgumentNullException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (FormatException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (OverflowException)
			{
				MessageBox.Show("Overflow", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			cCrc.Text = "";
			cCRChex.Text = "";
		}

		// ganz schonmal der erste Check auf Text in der Textbox
		private void cZaehneCod_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Same parse and rules as for cZaehneDrehk, stored in nZaehneCodierer.
				nZaehneCodierer = Convert.ToUInt16(cZaehneCod.Text);
			}
			catch (ArgumentNullException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (FormatException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (OverflowException)
			{
				MessageBox.Show("Overflow", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			cCrc.Text = "";
			cCRChex.Text = "";
		}

		// ganz schonmal der erste Check auf Text in der Textbox
		private void cAuflDrehk_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Packed as four big-endian bytes in the slew-ring layout only.
				nAuflDrehk = Convert.ToUInt32(cAuflDrehk.Text);
			}
			catch (ArgumentNullException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (FormatException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (OverflowException)
			{
				MessageBox.Show("Overflow", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			cCrc.Text = "";
			cCRChex.Text = "";
		}

		private void cPosAuflGeschw_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Last field of the slew-ring record; unused in the standard layout.
				nPosAuflGeschw = Convert.ToUInt32(cPosAuflGeschw.Text);
			}
			catch (ArgumentNullException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (FormatException)
			{
				MessageBox.Show("Bitte geben Sie eine Zahl ein!", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			catch (OverflowException)
			{
				MessageBox.Show("Overflow", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			cCrc.Text = "";
			cCRChex.Text = "";
		}
	}
}
