/*
 * Lists the attached readers, opens one, shows its versions and one card swipe with its parsed
 * fields, and on a DCR reader asks for a debit PIN for the swiped number.
 */
using System;
using Symbol.MagStripe2;

namespace Example
{
	/// <summary>
	/// Opens the first reader (or the one named on the command line), lists the readers, reads one swipe
	/// and, on a DCR reader, takes a debit PIN for the card's number.
	/// </summary>
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			// A named reader is looked up by DLL name or device name, with case ignored; with no
			// name, the first listed reader opens. Leaving the using block disposes it, which also
			// disables it.
			using (MagStripe2 reader = args.Length > 0 ? new MagStripe2(args[0]) : new MagStripe2())
			{
				foreach (Device device in Devices.SupportedDevices)
					Console.WriteLine("Reader {0} ({1}) on {2}: {3}", device.DeviceName, device.DllName, device.PortName, device.FriendlyName);
				reader.OnStatus += delegate(StatusData status) { Console.WriteLine("Status: {0}", status.Text); };
				Console.WriteLine("Firmware {0}, driver {1}, API {2}", reader.Version.FWVersion, reader.Version.DLLVersion, reader.Version.APIVersion);

				Console.WriteLine("Swipe a card...");
				// The wait lasts at most 30000 ms. A timeout comes back in Result, not as an
				// exception.
				MagStripeData swipe = reader.SwipeWait(30000);
				Console.WriteLine("Result: {0} ({1})", swipe.Result, swipe.EventStatus);
				// Any result other than SUCCESS, a timeout included, ends the program before the
				// card's fields are read.
				if (swipe.Result != Results.SUCCESS)
					return;
				Console.WriteLine("Data: {0}", swipe.Data);
				Console.WriteLine("Track 1: {0}\nTrack 2: {1}\nTrack 3: {2}", swipe.Track1Data, swipe.Track2Data, swipe.Track3Data);
				Console.WriteLine("PAN: {0}", swipe.PANData);
				CreditCardData card = swipe.CreditCardData;
				Console.WriteLine("Card holder: {0}, number: {1}, expires: {2}", card.CardHolderName, card.CardNumberMasked, card.ExpirationDate);

				// EnterDebitPINWait throws on a non-DCR reader or an empty PAN, so both conditions
				// are checked first.
				if (reader.Config.IsDCR && swipe.PANData != "")
				{
					Console.WriteLine("Enter the PIN on the pad...");
					PINData pin = reader.EnterDebitPINWait(30, swipe.PANData);
					Console.WriteLine("PIN result: {0}", pin.Result);
					// PINEncryptedData is null unless the entry succeeded. On success it is 18
					// bytes: a 10-byte key serial number, then an 8-byte PIN block.
					if (pin.Result == Results.SUCCESS)
						Console.WriteLine("Key serial number and PIN block: {0}", BitConverter.ToString(pin.PINEncryptedData));
				}
			}
		}
	}
}
