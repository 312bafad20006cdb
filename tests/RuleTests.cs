/*
 * Checks the rules that the job tests rest on, using reads driven by the base class's swipe
 * helper. It covers how a swipe is split into tracks, how the PAN is taken, how track 1 becomes
 * card data, the sentinel and buffer-size settings, and how driver errors are reported. Each test
 * opens its own reader in a using block, so that reader is disposed before the next test starts.
 */
using System;
using Symbol.MagStripe2;
using Xunit;

namespace Symbol.MagStripe2.Tests
{
	/// <summary>
	/// The rules the jobs rest on: how a swipe is split, how track 1 is parsed, the sentinel and
	/// buffer settings, and the driver's errors.
	/// </summary>
	public class RuleTests : ReaderTests
	{
		[Fact]
		public void TracksAreSplitByTheFirstMatchingPairFromWhereThePreviousTrackEnded()
		{
			using (MagStripe2 reader = new MagStripe2())
			{
				MagStripeData data = Read(reader, "%AAA?;BBB?;CCC?");
				// Each search starts after the previous match, so the second ;...? pair becomes
				// track 3.
				Assert.Equal(new[] { "AAA", "BBB", "CCC" }, new[] { data.Track1Data, data.Track2Data, data.Track3Data });

				// No track 1, so the search does not move; track 3 tries ";" before "+".
				data = Read(reader, ";BBB?+CCC?;DDD?");
				Assert.False(data.Track1Decode);
				Assert.Equal(new[] { "", "BBB", "DDD" }, new[] { data.Track1Data, data.Track2Data, data.Track3Data });
			}
		}

		[Fact]
		public void PANIsTakenByTheFirstMatchingPairWith2To19Digits()
		{
			using (MagStripe2 reader = new MagStripe2())
			{
				// "12" has two digits, the lower bound, so the track-1 number wins over the longer
				// track-2 one.
				Assert.Equal("12", Read(reader, "%B12^DOE^2512?;4111111111111111=2512?").PANData);
				// Twenty digits in track 1 give an empty PAN, and track 2's four digits are not
				// used instead.
				Assert.Equal("", Read(reader, "%B12345678901234567890^DOE^2512?;4111=2512?").PANData);
				Assert.Equal(PAN, Read(reader, ";4111111111111111=2512?").PANData);
			}
		}

		[Fact]
		public void CardDataFollowsTheTrack1Layout()
		{
			using (MagStripe2 reader = new MagStripe2())
			{
				// The three inputs have no track 1, format code A instead of B, and no ^ before
				// the expiry.
				foreach (string invalid in new[] { ";4111111111111111=2512?", "%A4111111111111111^DOE/JOHN^2512?", "%B4111111111111111^DOE/JOHN2512?" })
				{
					CreditCardData card = Read(reader, invalid).CreditCardData;
					Assert.False(card.IsValid);
					// Concatenating the four fields checks with one assertion that all of them are
					// empty.
					Assert.Equal("", card.CardNumber + card.CardNumberMasked + card.CardHolderName + card.ExpirationDate);
				}

				// Cards ending with ^0000 get a guessed expiry: the end of January 2002.
				CreditCardData guessed = Read(reader, "%B4111111111111111^DOE/JOHN^0000?").CreditCardData;
				Assert.True(guessed.IsValid);
				Assert.Equal(PAN, guessed.CardNumber);
				Assert.Equal("DOE/JOHN", guessed.CardHolderName);
				// ToShortDateString keeps the comparison in the current culture, as the library's
				// output is.
				Assert.Equal(new DateTime(2002, 1, 31).ToShortDateString(), guessed.ExpirationDate);

				Assert.Equal("1234", Read(reader, "%B1234^DOE/JOHN^2512?").CreditCardData.CardNumberMasked);
			}
		}

		[Fact]
		public void SentinelsAndBufferSizeKeepTheirRules()
		{
			using (MagStripe2 reader = new MagStripe2())
			{
				Config.SentinelsClass track1 = reader.Config.TrackSentinels.Track1;
				Assert.Equal(Results.SUCCESS, track1.Add("%", "?"));
				Assert.Equal(1, track1.Length);
				// The same start sentinel with a different end counts as a new entry.
				track1.Add("%", "^");
				Assert.Equal(2, track1.Length);
				Assert.Equal(Results.SUCCESS, track1.Delete("%", "^"));
				// Deleting a missing pair returns a code rather than throwing.
				Assert.Equal(Results.ITEM_NOTFOUND, track1.Delete("%", "^"));
				Assert.Equal("?", track1[0].EndSentinel);

				// A negative index throws, with the NEGATIVENUM resource text as its message.
				Assert.Equal(Message("NEGATIVENUM"), Throws("InvalidUsageException", () => track1.Delete(-1)).Message);
				Throws("InvalidUsageException", () => reader.Config.BufferSize = -1);
				// Only negative sizes are rejected, so zero is stored.
				reader.Config.BufferSize = 0;
				Assert.Equal(0, reader.Config.BufferSize);
			}
		}

		[Fact]
		public void ADriverErrorCarriesItsResourceMessage()
		{
			using (MagStripe2 reader = new MagStripe2("DCR7000"))
			{
				// On this reader, format 1 makes MSR_GetPINBlock fail with MSR_ERR_PARAMETER.
				reader.Config.PINEncryptionFormat = 1;

				Exception e = Throws("OperationFailureException", () => reader.EnterDebitPINWait(5, PAN));

				Assert.Equal((int)Results.MSR_ERR_PARAMETER, ResultOf(e));
				Assert.Equal("MSR_GetPINBlock: " + Message("MSR_ERR_PARAMETER"), e.Message);
			}
			// A driver code's message is looked up by its name, which may be any of its aliases.
			foreach (string name in Enum.GetNames(typeof(Results)))
				if (name.StartsWith("MSR"))
					Message(name);
		}
	}
}
