/*
 * Holds the magnetic stripe reader's settings: a buffer size capped at 2048, a PIN encryption
 * format byte, a DCR flag fixed at construction, and ordered lists of start/end sentinel pairs for
 * each track and for PAN data. The constructor seeds the default pairs, and callers then edit the
 * lists through SentinelsClass. A single ResourceManager is passed down to every list so that
 * argument errors can fetch message text.
 */
namespace Symbol.MagStripe2
{
	using System.Collections;
	using System.Resources;
    
	public class Config
	{
		#region fields
		private byte					pPINEncryptionFormat;
		private SentinelsClass			pPANDataSentinels;
		private TrackSentinelsClass		pTrackSentinels;
		private bool					pbIsDCR; //this property does not go in the config file, set it in the constructor
		private int						pnBufferSize;
		private ResourceManager Resource;
		#endregion
        #region public methods
		/// <summary>
		/// Track 3 starts with three pairs that share "?" as the end sentinel. PAN data starts with
		/// two pairs, "%B" ending at "^" and ";" ending at "=".
		/// </summary>
		internal Config(bool bIsDCR, ResourceManager resource)
		{
            Resource = resource;
			pbIsDCR = bIsDCR;
			pPINEncryptionFormat = 0;
			pnBufferSize = 2048;
			pTrackSentinels = new TrackSentinelsClass(Resource);
			pTrackSentinels.Track1.Add("%", "?");
			pTrackSentinels.Track2.Add(";", "?");
			pTrackSentinels.Track3.Add(";", "?");
			pTrackSentinels.Track3.Add("%", "?");
			pTrackSentinels.Track3.Add("+", "?");
			pPANDataSentinels = new SentinelsClass(Resource);
			pPANDataSentinels.Add("%B", "^");
			pPANDataSentinels.Add(";", "=");
		}
		#endregion
		#region public properties
		public bool IsDCR
		{
			get
			{
				return pbIsDCR;
			}
		}
		public int BufferSize
		{
			get
			{
				return pnBufferSize;
			}
			// Negative values throw. Values above 2048 are clamped without an error, so setting
			// 5000 stores 2048, while 0 is accepted as given.
			set
			{
				if(value < 0)
				{
					throw new InvalidUsageException(Resource.GetString("NEGATIVENUM"));
				}
				else if(value > 2048)
				{
					pnBufferSize = 2048;
				}
				else
				{
					pnBufferSize = value;
				}
				
			}
		}
		public byte PINEncryptionFormat
		{
			get
			{
				return pPINEncryptionFormat;
			}
			set
			{
				pPINEncryptionFormat = value;
			}
		}
		public TrackSentinelsClass TrackSentinels
		{
			get
			{
				return pTrackSentinels;
			}
		}
		
		public SentinelsClass PANDataSentinels
		{
			get
			{
				return pPANDataSentinels;
			}
		}
		#endregion
		#region nested classes
		public class SentinelsClass
		{
			private ArrayList pSentinelSets;
			private ResourceManager Resource;
			internal SentinelsClass(ResourceManager resource)
			{
				Resource = resource;
				pSentinelSets = new ArrayList();
			}
			public int Length
			{
				get
				{
					return pSentinelSets.Count;
				}
			}
			/// <summary>
			/// An index outside 0..Length-1 makes the underlying ArrayList throw.
			/// </summary>
			public SentinelSet this[int index]
			{
				get
				{
					return (SentinelSet)pSentinelSets[index];
				}
			}
			/// <summary>
			/// A pair matches only when both strings are equal by value. A duplicate still returns
			/// SUCCESS, so the caller cannot tell it was skipped, and each stored pair stays
			/// unique.
			/// </summary>
			public Results Add(string startSentinel, string endSentinel)
			{
				for(int i=0; i<pSentinelSets.Count; i++)
				{
					if(((SentinelSet)pSentinelSets[i]).StartSentinel == startSentinel &&
						((SentinelSet)pSentinelSets[i]).EndSentinel == endSentinel)
					{
						return Results.SUCCESS; //duplicate; ignore
					}
				}
				pSentinelSets.Add(new SentinelSet(startSentinel, endSentinel));
				return Results.SUCCESS;
			}
			/// <summary>
			/// Removes every matching pair. The i-- after RemoveAt makes the loop check the element
			/// that shifted into the freed slot. Returns ITEM_NOTFOUND when nothing matched.
			/// </summary>
			public Results Delete(string startSentinel, string endSentinel)
			{
				Results result = Results.ITEM_NOTFOUND;
				for(int i=0; i<pSentinelSets.Count; i++)
				{
					if(((SentinelSet)pSentinelSets[i]).StartSentinel == startSentinel &&
						((SentinelSet)pSentinelSets[i]).EndSentinel == endSentinel)
					{
						pSentinelSets.RemoveAt(i);
						i--;
						result = Results.SUCCESS;
					}
				}
				return result;
			}
			/// <summary>
			/// Only negative indexes get the resource message. An index at or past Length makes
			/// ArrayList.RemoveAt throw.
			/// </summary>
			public Results Delete(int index)
			{
				if(index < 0)
				{
					throw new InvalidUsageException(Resource.GetString("NEGATIVENUM"));
				}
				pSentinelSets.RemoveAt(index);
				return Results.SUCCESS;
			}
			public Results DeleteAll()
			{
				pSentinelSets.Clear();
				return Results.SUCCESS;
			}
		}
		
		/// <summary>
		/// Immutable once built. The constructor is internal, so outside code gets instances only
		/// by reading a SentinelsClass.
		/// </summary>
		public class SentinelSet
		{
			private string psStartSentinel;
			private string psEndSentinel;
			internal SentinelSet(string startSentinel, string endSentinel)
			{
				psStartSentinel = startSentinel;
				psEndSentinel = endSentinel;
			}
			public string StartSentinel
			{
				get
				{
					return psStartSentinel;
				}
			}
			public string EndSentinel
			{
				get
				{
					return psEndSentinel;
				}
			}
		}
		
		/// <summary>
		/// The three track lists are independent and start empty. Config adds the default pairs.
		/// </summary>
		public class TrackSentinelsClass
		{
			private SentinelsClass pTrack1;
			private SentinelsClass pTrack2;
			private SentinelsClass pTrack3;
			internal TrackSentinelsClass(ResourceManager resource)
			{
				pTrack1 = new SentinelsClass(resource);
				pTrack2 = new SentinelsClass(resource);
				pTrack3 = new SentinelsClass(resource);
			}
			public SentinelsClass Track1
			{
				get
				{
					return pTrack1;
				}
			}
			public SentinelsClass Track2
			{
				get
				{
					return pTrack2;
				}
			}
			public SentinelsClass Track3
			{
				get
				{
					return pTrack3;
				}
			}
		}
		#endregion
    }
}
