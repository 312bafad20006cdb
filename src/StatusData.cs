using Symbol.MagStripe2;

namespace Symbol.MagStripe2
{
	/// <summary>
	/// This class contains the data acquired during a Status Event method.
	/// </summary>
	public class StatusData
	{
		#region private members

		/// <summary>
		/// - The verbose text of the event.
		/// </summary>
		private string pText;
		/// <summary>
		/// - The open/close state of MagStripe.
		/// </summary>
		private States pState;

		#endregion
		/// <summary>
		/// Constructor for StatusData object.
		/// </summary>
		internal StatusData(States state, string text)
		{
			// State and text are fixed when the object is created; the class exposes only getters.
			pState		= state;
			pText		= text;

		}

		#region public properties
		
		/// <summary>
		/// MagStripe State property.
		/// </summary>
		public States State{	get { return pState;} }


		/// <summary>
		///  Text to describe status event.
		/// </summary>
		public string Text{ get {return pText;} }		

		#endregion
	}
}
