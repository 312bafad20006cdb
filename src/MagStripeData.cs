using System;
using Symbol.MagStripe2;

namespace Symbol.MagStripe2
{
	/// <summary>
	/// This class contains the data acquired during a Swipe Event method.
	/// </summary>
	public class MagStripeData
	{
		#region public members

		/// <summary>
		/// - Acquired Magnetic stripe DATA.
		/// </summary>		
		internal string		pData				= "";
		/// <summary>
		/// - Buffer size.
		/// </summary>
		internal int		pBufferSize;
		/// <summary>
		///  - The date-time of the swipe.
		/// </summary>
		internal DateTime	ptTimeStamp;
		/// <summary>
		/// - track decode/encode
		/// </summary>
		internal bool		pTrack1Decode;
		internal bool		pTrack2Decode;
		internal bool		pTrack3Decode;
		/// <summary>
		/// - track sampled
		/// </summary>
		internal bool		pTrack1Sampled;
		internal bool		pTrack2Sampled;
		internal bool		pTrack3Sampled;
		/// <summary>
		/// - Result of swipe data.
		/// </summary>
		internal Results	pResult;
		/// <summary>
		/// - The source of the event. (not used)
		/// </summary>
		internal string		pSourceText			= "";
		/// <summary>
		///  - The verbose reason for the swipe.
		/// </summary>
		internal string		pEventText			= "";

		#endregion

		#region private members
		/// <summary>
		/// - track1 string
		/// </summary>
		private string				pTrack1				= "";
		
		/// <summary>
		/// - track2 string
		/// </summary>
		private string				pTrack2				= "";

		/// <summary>
		/// - track3 string
		/// </summary>
		private string				pTrack3				= "";

		/// <summary>
		/// - CrediCardData reference
		/// </summary>
		internal CreditCardData		pCreditCardData;

		/// <summary>
		/// - holds the data from PAN data sentinels
		/// </summary>
		internal string				pPANData			= string.Empty;
		#endregion
		/// <summary>
		/// Constructor for MagStripeData object.
		/// </summary>
		internal MagStripeData(int bufferSize)
		{
			// CreditCardData keeps a reference back to this object and parses track 1 only when
			// its properties are read.
			pBufferSize = bufferSize;
			pData		= "";
			pCreditCardData = new CreditCardData(this);
		}

		#region public properties
		/// <summary>
		/// CreditCardData Object.
		/// </summary>
		public CreditCardData CreditCardData
		{
			get
			{
				return pCreditCardData;
			}
		}
		#endregion
	
		#region internal methods

        /// <summary>
        /// Parses swiped data to return the different track data
        /// </summary>
        /// <param name="TrackDataSentinels"> Sentinels for track data</param>
        internal void DecodeSwipeData(Config.TrackSentinelsClass TrackDataSentinels)
        {
            // Tracks are searched in order. Each track's search starts where the previous match
            // ended, so a later track cannot reuse an earlier track's text. A track whose decode
            // flag is false stays empty and does not move the search position.
            int startLocation = 0;
            this.pTrack1 = this.pTrack2 = this.pTrack3 = "";

            if (this.pTrack1Decode == true)
            {   //extract track1 data                                
                this.pTrack1 = GetData(pData, TrackDataSentinels.Track1, ref startLocation);
            }
            if (this.pTrack2Decode == true)
            {   //extract track2 data
                this.pTrack2 = GetData(pData, TrackDataSentinels.Track2, ref startLocation);
            }
            if (this.pTrack3Decode == true)
            {   //extract track3 data
                this.pTrack3 = GetData(pData, TrackDataSentinels.Track3, ref startLocation);
            }
        }

        /// <summary>
        /// Gets data between start and end sentinels
        /// </summary>
        /// <param name="strData">string of data to be parsed</param>
        /// <param name="sentinels">Data sentinels (start, end)</param>
        /// <param name="startLocation">location to start from in the strData string</param>
        /// <returns></returns>
        internal string GetData(string strData, Config.SentinelsClass sentinels, ref int startLocation)
        {
            // Tries each sentinel pair in order, and the first pair whose start and end are both
            // found wins. If none match, the result is empty and startLocation is unchanged.
            // Example: for "%ABC?;123?" and pair ("%","?"), start is at 0 and end at 4, so "ABC"
            // is returned and startLocation becomes 4. Track 2 with (";","?") then finds ";" at 5
            // and "?" at 9 and returns "123".
            int startIndex, endIndex;
            string extractedData = String.Empty;

            for (int i = 0; i < sentinels.Length; i++)
            {
                startIndex = strData.IndexOf(sentinels[i].StartSentinel, startLocation);
                if (startIndex != -1)
                {                    
                    endIndex = strData.IndexOf(sentinels[i].EndSentinel, startIndex + sentinels[i].StartSentinel.Length);
                    if (endIndex != -1)
                    {
                        extractedData = strData.Substring((startIndex + sentinels[i].StartSentinel.Length), (endIndex - startIndex - sentinels[i].StartSentinel.Length));
                        startLocation = endIndex;
                        break;
                    }
                }

            }
            return extractedData;
        }

		/// <summary>
		/// Gets data between start and end sentinels specifically for PAN sentinels
		/// </summary>
		/// <param name="PANDataSentinels">the PAN data sentinels</param>
		/// <returns>true if PAN data retrieval successful</returns>
		internal bool RetrievePANData(Config.SentinelsClass PANDataSentinels)
		{
			// The PAN search starts at 0, independent of the track positions.
			pPANData = string.Empty;
            int startLocation = 0;

            this.pPANData = GetData(pData, PANDataSentinels, ref startLocation);

            if (this.pPANData == String.Empty)
                return false;

			// since PAN data can never be less than 2 digits and greater than 19 digits, return false			
            if (this.pPANData.Length < 2 || this.pPANData.Length > 19)
            {
                this.pPANData = string.Empty;
                return false;
            }

            return true;
		}
		#endregion


		#region public properties
		/// <summary>
		/// PANdata : Get PAN data
		/// </summary>
		public string PANData
		{
			get { return pPANData;}
		}

		/// <summary>
		/// Result of swipe data
		/// </summary>
		public Results Result {get {return pResult;}}
		/// <summary>
		/// Acquired Magnetic stripe data
		/// </summary>
		public string Data {get {return pData;}}
		
		
		/// <summary>
		/// More information about the event
		/// </summary>
		public string EventStatus{get {return pEventText;}}

		
		/// <summary>
		///  Buffer size
		/// </summary>
		public int BufferSize{get {return pBufferSize;}}

		
		/// <summary>
		/// Track1 data
		/// </summary>
		public string Track1Data{get {return pTrack1;}}
		
		
		/// <summary>
		/// Track2 data
		/// </summary>
		public string Track2Data{get {return pTrack2;}}

		
		/// <summary>
		/// Track3 data
		/// </summary>
		public string Track3Data{get {return pTrack3;}}

		
		/// <summary>
		/// Track1 - TRUE if track decode/encoded is set.
		/// </summary>
		public bool Track1Decode{get {return pTrack1Decode;}}
		
		/// <summary>
		/// Track2 - TRUE if track decode/encoded is set.
		/// </summary>
		public bool Track2Decode{get {return pTrack2Decode;}}

		/// <summary>
		/// Track3 - TRUE if track decode/encoded is set.
		/// </summary>
		public bool Track3Decode{get {return pTrack3Decode;}}
		#endregion
	}
}
