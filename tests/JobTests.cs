/*
 * Checks each job the library does, using the two readers set up by the base class: listing and
 * opening readers, enabling them, reading versions, swipes with and without waiting, cancelling,
 * parsing cards, configuring, PIN entry and disposal. Input is queued through SwipeCard and
 * TypePIN, either before a blocking call or while an event-driven call is pending. Events reach
 * handlers only when Pump runs this thread's messages, so the tests can check which thread a
 * handler ran on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Symbol.MagStripe2;
using Xunit;

namespace Symbol.MagStripe2.Tests
{
	/// <summary>
	/// One test for each job an application gets from the library (../shared/JOBS.md).
	/// </summary>
	public class JobTests : ReaderTests
	{
		[Fact]
		public void ListsTheAttachedReaders()
		{
			Device[] devices = Devices.SupportedDevices;

			// The order and ports come from MSR_READERS, which the base class sets: MSR3000 on
			// COM1 first, then DCR7000.
			Assert.Equal(2, devices.Length);
			Assert.Equal("MSR3000", devices[0].DeviceName);
			Assert.Equal("msr3000.dll", devices[0].DllName);
			Assert.Equal("COM1", devices[0].PortName);
			Assert.NotEmpty(devices[0].FriendlyName);
			Assert.Equal("DCR7000", devices[1].DeviceName);
		}

		[Fact]
		public void OpensTheFirstAListedOrANamedReader()
		{
			// The firmware version begins with the device name, which is how each test tells which
			// reader opened.
			using (MagStripe2 first = new MagStripe2())
				Assert.StartsWith("MSR3000", first.Version.FWVersion);
			using (MagStripe2 listed = new MagStripe2(Devices.SupportedDevices[1]))
				Assert.StartsWith("DCR7000", listed.Version.FWVersion);
			using (MagStripe2 byDll = new MagStripe2("DCR7000.DLL"))
				Assert.StartsWith("DCR7000", byDll.Version.FWVersion);
			using (MagStripe2 byDevice = new MagStripe2("dcr7000"))
				Assert.StartsWith("DCR7000", byDevice.Version.FWVersion);

			// A blank name is a usage error. A well-formed but unknown name is an operation
			// failure, with INVALID_DEVICE in its Result and the resource text as its message.
			Throws("InvalidUsageException", () => new MagStripe2(" "));
			Exception unknown = Throws("OperationFailureException", () => new MagStripe2("MSR9999"));
			Assert.Equal((int)Results.INVALID_DEVICE, ResultOf(unknown));
			Assert.Equal(Message("INVALID_DEVICE"), unknown.Message);
		}

		[Fact]
		public void EnablesAndDisablesWithStatus()
		{
			List<States> states = new List<States>();
			using (MagStripe2 reader = new MagStripe2())
			{
				reader.OnStatus += delegate(StatusData status) { states.Add(status.State); };

				// Enable and Disable each raise exactly one status: IDLE, then STOPPED.
				reader.Enable();
				Assert.True(reader.IsEnabled);
				reader.Disable();
				Assert.False(reader.IsEnabled);
				Assert.Equal(new[] { States.IDLE, States.STOPPED }, states.ToArray());
			}
		}

		[Fact]
		public void ReportsVersions()
		{
			using (MagStripe2 reader = new MagStripe2())
			{
				Assert.StartsWith("MSR3000", reader.Version.FWVersion);
				Assert.NotEmpty(reader.Version.DLLVersion);
				Assert.NotEmpty(reader.Version.APIVersion);
				Assert.Equal(typeof(MagStripe2).Assembly.GetName().Version.ToString(3), reader.Version.Assembly);
			}
		}

		[Fact]
		public void SwipeWaitReadsTimesOutAndRefusesABadTimeout()
		{
			using (MagStripe2 reader = new MagStripe2())
			{
				// Each track loses its start and end sentinels. "%B…^2512101?" gives Track1Data
				// starting at B, ";…?" gives Track2Data, and "+333?" gives "333".
				MagStripeData data = Read(reader, Card + "+333?");

				Assert.Equal(Results.SUCCESS, data.Result);
				Assert.Equal("Swipe Complete", data.EventStatus);
				Assert.Equal(Card + "+333?", data.Data);
				Assert.Equal("B4111111111111111^DOE/JOHN^2512101", data.Track1Data);
				Assert.Equal("4111111111111111=2512101", data.Track2Data);
				Assert.Equal("333", data.Track3Data);
				Assert.True(data.Track1Decode && data.Track2Decode && data.Track3Decode);
				Assert.Equal(PAN, data.PANData);

				// No card is queued, so the 1000 ms wait runs out. 999 and 300001 lie just outside
				// the accepted 1000–300000 range. All three come back as a Result rather than an
				// exception.
				Assert.Equal(Results.MSR_ERR_TIMEOUT, reader.SwipeWait(1000).Result);
				Assert.Equal(Results.INVALID_TIMEOUT, reader.SwipeWait(999).Result);
				Assert.Equal(Results.INVALID_TIMEOUT, reader.SwipeWait(300001).Result);
			}
		}

		[Fact]
		public void SwipeRaisesStatusAndDeliversTheDataOnTheCallersThread()
		{
			List<States> states = new List<States>();
			MagStripeData swiped = null;
			int thread = 0;
			using (MagStripe2 reader = new MagStripe2())
			{
				reader.Enable();
				reader.OnStatus += delegate(StatusData status) { states.Add(status.State); };
				reader.OnSwipe += delegate(MagStripeData data) { swiped = data; thread = Thread.CurrentThread.ManagedThreadId; };

				// Swipe returns at once. A second call while the first is pending gets PENDING,
				// and the pump waits for the READY status.
				Assert.Equal(Results.SUCCESS, reader.Swipe());
				Assert.Equal(Results.PENDING, reader.Swipe());
				Pump(() => states.Count == 1);
				// Refused while the swipe is being read, without touching the read's data.
				MagStripeData refused = reader.SwipeWait(5000);
				SwipeCard(Card);
				Pump(() => swiped != null);

				Assert.Equal(Results.PENDING, refused.Result);
				// READY is raised when the reader is armed, IDLE once the card has been read.
				Assert.Equal(new[] { States.READY, States.IDLE }, states.ToArray());
				Assert.Equal(Results.SUCCESS, swiped.Result);
				Assert.Equal(Card, swiped.Data);
				Assert.Equal(PAN, swiped.PANData);
				// OnSwipe ran on the test thread during Pump, not on the reader's own thread.
				Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
			}
		}

		[Fact]
		public void SwipeCancelEndsAPendingSwipeWithoutOnSwipe()
		{
			List<States> states = new List<States>();
			bool swiped = false;
			using (MagStripe2 reader = new MagStripe2())
			{
				// Cancelling with nothing pending gives NOSWIPEISSUED, even before Enable.
				Assert.Equal(Results.NOSWIPEISSUED, reader.SwipeCancel());
				reader.Enable();
				reader.OnStatus += delegate(StatusData status) { states.Add(status.State); };
				reader.OnSwipe += delegate(MagStripeData data) { swiped = true; };

				reader.Swipe();
				Pump(() => states.Count == 1);
				Assert.Equal(Results.SUCCESS, reader.SwipeCancel());
				Pump(() => states.Count == 2);
				// Pumping 300 ms more gives a late OnSwipe time to arrive, so the check that none
				// came means something.
				Pump(() => swiped, 300);

				Assert.Equal(new[] { States.READY, States.IDLE }, states.ToArray());
				Assert.False(swiped);
				Assert.False(reader.IsSwipePending);
			}
		}

		[Fact]
		public void ReadsCardDataFromTrack1()
		{
			using (MagStripe2 reader = new MagStripe2())
			{
				CreditCardData card = Read(reader, Card).CreditCardData;

				Assert.True(card.IsValid);
				Assert.Equal("DOE/JOHN", card.CardHolderName);
				Assert.Equal(PAN, card.CardNumber);
				// Only the last four digits stay: 16 digits become 12 X's and 1111.
				Assert.Equal("XXXXXXXXXXXX1111", card.CardNumberMasked);
				// Track 1's "2512" is read as year 25, month 12, and turned into that month's last
				// day in the current culture's short date format.
				Assert.Equal(new DateTime(2025, 12, 31).ToShortDateString(), card.ExpirationDate);
			}
		}

		[Fact]
		public void ConfigChangesHowTheNextSwipeIsSplit()
		{
			using (MagStripe2 reader = new MagStripe2())
			{
				Config config = reader.Config;
				Assert.False(config.IsDCR);
				// Values above 2048 are capped at 2048.
				config.BufferSize = 5000;
				Assert.Equal(2048, config.BufferSize);
				// With track 1 running from "%B" to "^", Track1Data is just the card number. PAN
				// sentinels "^"…"^" then pick out the holder's name.
				config.TrackSentinels.Track1.DeleteAll();
				config.TrackSentinels.Track1.Add("%B", "^");
				config.PANDataSentinels.DeleteAll();
				config.PANDataSentinels.Add("^", "^");

				MagStripeData data = Read(reader, Card);

				Assert.Equal(PAN, data.Track1Data);
				Assert.Equal("DOE/JOHN", data.PANData);
			}
		}

		[Fact]
		public void EnterDebitPINWaitReturnsThePINBlockTimesOutAndRefuses()
		{
			using (MagStripe2 reader = new MagStripe2("DCR7000"))
			{
				// The PIN is queued before the blocking call so the wait finds it.
				TypePIN("1234");
				PINData pin = reader.EnterDebitPINWait(5, PAN);

				Assert.Equal(Results.SUCCESS, pin.Result);
				Assert.Equal(PAN, pin.PANData);
				// Worked example for the 8-byte block: the PIN field 04 12 34 FF FF FF FF FF XOR
				// the PAN field 00 00 11 11 11 11 11 11 (the 12 digits before the check digit)
				// gives 04 12 25 EE EE EE EE EE.
				Assert.Equal(18, pin.PINEncryptedData.Length);
				// After the 10-byte key serial number: ISO 9564 format 0 of PIN 1234 and the PAN.
				Assert.Equal(new byte[] { 0x04, 0x12, 0x25, 0xEE, 0xEE, 0xEE, 0xEE, 0xEE },
					new ArraySegment<byte>(pin.PINEncryptedData, 10, 8));

				// A timeout of 0 expires at once, leaving the data null.
				pin = reader.EnterDebitPINWait(0, PAN);
				Assert.Equal(Results.MSR_ERR_TIMEOUT, pin.Result);
				Assert.Null(pin.PINEncryptedData);

				// Unlike SwipeWait, bad input throws here: a timeout outside 0–65535, or an empty
				// PAN.
				Throws("InvalidUsageException", () => reader.EnterDebitPINWait(-1, PAN));
				Throws("InvalidUsageException", () => reader.EnterDebitPINWait(65536, PAN));
				Throws("InvalidUsageException", () => reader.EnterDebitPINWait(5, ""));
			}
			using (MagStripe2 reader = new MagStripe2("MSR3000"))
			{
				Exception e = Throws("InvalidUsageException", () => reader.EnterDebitPINWait(5, PAN));
				Assert.Equal(Message("NOT_DCR_DEVICE"), e.Message);
			}
		}

		[Fact]
		public void EnterDebitPINDeliversThePINDataOnTheCallersThread()
		{
			PINData entered = null;
			int thread = 0;
			using (MagStripe2 reader = new MagStripe2("DCR7000"))
			{
				reader.OnPINEnter += delegate(PINData pin) { entered = pin; thread = Thread.CurrentThread.ManagedThreadId; };

				// EnterDebitPIN returns at once. The PIN is typed afterwards, and OnPINEnter
				// arrives during Pump.
				Assert.Equal(Results.SUCCESS, reader.EnterDebitPIN(5, PAN));
				TypePIN("1234");
				Pump(() => entered != null);

				Assert.Equal(Results.SUCCESS, entered.Result);
				Assert.Equal(18, entered.PINEncryptedData.Length);
				Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
			}
		}

		[Fact]
		public void DisposeDisablesAndLaterCallsThrow()
		{
			List<States> states = new List<States>();
			MagStripe2 reader = new MagStripe2();
			reader.Enable();
			reader.OnStatus += delegate(StatusData status) { states.Add(status.State); };

			reader.Dispose();
			// The second Dispose does nothing more, so only one STOPPED status is raised.
			reader.Dispose();

			Assert.False(reader.IsEnabled);
			Assert.Equal(new[] { States.STOPPED }, states.ToArray());
			Assert.Throws<ObjectDisposedException>(() => reader.Enable());
			Assert.Throws<ObjectDisposedException>(() => reader.SwipeWait(5000));
			// Even reading Config throws once the reader is disposed.
			Assert.Throws<ObjectDisposedException>(() => reader.Config);

			// Disposed while a second swipe's thread waits to deliver the card: the card still arrives.
			states.Clear();
			int swipes = 0;
			reader = new MagStripe2();
			reader.Enable();
			reader.OnStatus += delegate(StatusData status) { states.Add(status.State); };
			reader.OnSwipe += delegate(MagStripeData data) { swipes++; };
			reader.Swipe();
			SwipeCard(Card);
			Pump(() => swipes == 1);
			reader.Swipe();
			Pump(() => states.Count == 3);
			SwipeCard(Card);
			// Once IsSwipePending turns false, the card has been read but OnSwipe has not run yet,
			// because nothing is pumping messages.
			while (reader.IsSwipePending)
				Thread.Sleep(5);

			reader.Dispose();
			Pump(() => swipes == 2);

			Assert.Equal(2, swipes);
			// STOPPED from Dispose comes before the second swipe's IDLE, because that IDLE is only
			// delivered during the later Pump.
			Assert.Equal(new[] { States.READY, States.IDLE, States.READY, States.STOPPED, States.IDLE }, states.ToArray());
		}
	}
}
