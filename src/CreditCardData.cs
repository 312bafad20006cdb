using System;
using System.Text;

namespace Symbol.MagStripe2
{
	/// <summary>
	/// Class to provide interface to Credit Card data
	/// </summary>
	public class CreditCardData
	{
		#region private members

		/// <summary>
		/// - Card holder name.
		/// </summary>
		private string psCardHolderName;
		/// <summary>
		/// - Card number.
		/// </summary>
		private string psCardNumber;		
		/// <summary>
		/// - Expiration date.
		/// </summary>
		private string psExpirationDate;
		/// <summary>
		/// - handle to MagStripeData object
		/// </summary>
		private MagStripeData pMagData;
		#endregion
		internal CreditCardData(MagStripeData magData)
		{
			pMagData = magData;
		}
		#region public properties
		
		/// <summary>
		/// Card Holder Name
		/// </summary>
		public string CardHolderName{
			// Every getter calls IsValid, which parses track 1 again and fills the fields before
			// they are returned.
			get {
				if (!IsValid)
					return "";
				return psCardHolderName;
			}
		}
		
		/// <summary>
		/// Card Number
		/// </summary>
		public string CardNumber{
			get {
				if (!IsValid)
					return "";
				return psCardNumber;
			}
		}

		/// <summary>
		/// Masked Card Number
		/// </summary>
		public string CardNumberMasked
		{
			get 
			{
				if (!IsValid)
                {
                    return "";
                }
				else
                {
                    return Mask(psCardNumber);
                }
			}

		}
		
		/// <summary>
		/// Expiration Date
		/// </summary>
		public string ExpirationDate
		{
			get 
			{
				if (IsValid == false)
					return "";
				return psExpirationDate;
			}
		}
		/// <summary>
		/// Replaces all but the last four characters, so "4111222233334444" becomes
		/// "XXXXXXXXXXXX4444". Numbers of four characters or fewer come back unchanged.
		/// </summary>
		private static string Mask(string Number)
        {
            StringBuilder masked = new StringBuilder(Number);
            for (int i = 0; i < masked.Length - 4; i++)
            {
                masked[i] = 'X';
            }
            return masked.ToString();
        }
		
		/// <summary>
        /// Sets if the CreditCardData is valid
		/// </summary>
		public bool IsValid
		{
			get
			{
				//Credit card data should always be in track 1.  We will not check track 2.
				try 
				{
					// Expected track 1 layout is "B<number>^<name>^YYMM...". For example,
					// "B4111^DOE/J^2512" yields number "4111", name "DOE/J", and expiry on the
					// last day of December 2025. Any parsing exception, including an empty track,
					// makes the card invalid.
					if (pMagData.Track1Decode == false)
						return false;

					string track1Data = pMagData.Track1Data;
					
					//Make sure it starts with a B
					if (track1Data.Substring(0,1) != "B")
						return false;

					//Get the card number
					int index = track1Data.IndexOf("^", 1);
					if (index == -1)
						return false;
					psCardNumber = track1Data.Substring(1, index-1);
					
					int start = index+1;
					//Get the location of the next separator
					index = track1Data.IndexOf("^", start);
					if (index == -1)
						return false;

					//Expiration year (two digits)
					int Year = 0;
					
					//Expiration month
					int Month = 0;


					// Missing or non-numeric year or month digits, or a month the calendar cannot
					// take, fall back to January 2002.
					try
					{
						//Get Year
						Year = Convert.ToInt32(track1Data.Substring(index+1, 2));

						//Get Month
						Month = Convert.ToInt32(track1Data.Substring(index+3, 2));
						DateTime.DaysInMonth(Year + 2000, Month);
					}
					//some cards have number ending with ^0000, for which we need to guess the exp date
					catch
					{
						Year = 2;
						Month = 1;
					}

					//Get the days in the given Month
					int Day	= DateTime.DaysInMonth(Year	+ 2000, Month);
					//Initialize calendar
					DateTime calendar = new DateTime (Year+2000, Month, Day);

					//set the expiration date
					psExpirationDate = calendar.ToShortDateString();
					//Get the card holder name
					psCardHolderName = track1Data.Substring(start, index-start);
				
					return true;
				}
				catch
				{
					//Catch any parsing exceptions
					return false;
				}
			}
		}
		#endregion
	}
}
