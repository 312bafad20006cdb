using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Symbol.MagStripe2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Symbol.MagStripe2.Tests
{
	/// <summary>
	/// Base of the test classes: attaches two readers to the driver stand-in, an MSR3000 and a
	/// DCR7000 (PIN pad), once for the process, since Devices.SupportedDevices is cached, and
	/// gives each test the input a person would: a swipe, a PIN typed on the pad.
	/// </summary>
	public abstract class ReaderTests
	{
		protected const string Card = "%B4111111111111111^DOE/JOHN^2512101?;4111111111111111=2512101?";
		protected const string PAN = "4111111111111111";
		static readonly string Swipes = Path.GetTempFileName(), Pins = Path.GetTempFileName();

		static ReaderTests()
		{
			Environment.SetEnvironmentVariable("MSR_READERS", "MSR3000:COM1,DCR7000:COM2");
			Environment.SetEnvironmentVariable("MSR_SWIPES", Swipes);
			Environment.SetEnvironmentVariable("MSR_PINS", Pins);
		}

		protected static void SwipeCard(string data)
		{
			File.AppendAllText(Swipes, data + "\n");
		}

		protected static void TypePIN(string pin)
		{
			File.AppendAllText(Pins, pin + "\n");
		}

		/// <summary>Swipes data and reads it with SwipeWait.</summary>
		protected static MagStripeData Read(MagStripe2 reader, string data)
		{
			SwipeCard(data);
			return reader.SwipeWait(5000);
		}

		/// <summary>Pumps this thread's messages, which delivers the events, until done or time is up.</summary>
		protected static void Pump(Func<bool> done, int milliseconds = 5000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		/// <summary>The library's exceptions are internal: checks the type by name.</summary>
		protected static Exception Throws(string typeName, Action action)
		{
			Exception e = Assert.ThrowsAny<Exception>(() => action());
			Assert.Equal(typeName, e.GetType().Name);
			return e;
		}

		protected static int ResultOf(Exception e)
		{
			return (int)e.GetType().GetProperty("Result").GetValue(e, null);
		}

		protected static string Message(string key)
		{
			string text = new ResourceManager("Symbol.MagStripe2.Resource", typeof(MagStripe2).Assembly).GetString(key);
			Assert.False(string.IsNullOrEmpty(text));
			return text;
		}
	}
}
