namespace Vulpine.Entity
{
    using System;
    using Vulpine.Level;

    /// <summary>
    /// Action event information such as required action and its controls
    /// </summary>
    public class ActionEventInfo
    {
		/// <summary>
		/// Evoked once the action event is considered a success
		/// </summary>
		public event EventHandler<object, ActionEventInfo> Success;

		/// <summary>
		/// Minimum success timing for the buttons
		/// </summary>
		private int minSuccess;
		/// <summary>
		/// Maximum success timing for the buttons
		/// </summary>
		private int maxSuccess;

        /// <summary>
        /// The inherited event from the ActionEventVolumes
        /// </summary>
        public ActionEvent Event;
        /// <summary>
        /// The interface style of action event
        /// </summary>
        public ActionEventStyle Style;
        /// <summary>
        /// The control feature of the action event - defines its possibilities
        /// </summary>
        public ActionEventControl Control;

        /// <summary>
        /// Nullable, so an unset button can be told apart from button 0.
        /// </summary>
        public int? ConstantButtonID;

        /// <summary>
        /// Action event duration
        /// </summary>
        public int Duration;
        /// <summary>
        /// Course on event success
        /// </summary>
        public int CourseOnSuccess;

        /// <summary>
        /// Action event start time
        /// </summary>
        public int StartTime;
        /// <summary>
        /// Time the action event was initiated
        /// </summary>
        public int TriggeredTime;
        /// <summary>
        /// Time between each stance within balance
        /// </summary>
        public int CycleDuration;
        /// <summary>
        /// Number of interface cycles in action event
        /// </summary>
        public int ComboCount;

		/// <summary>
		/// This action event ends once the triggered action event ends
		/// </summary>
		public bool IsEndedOnExit;
		/// <summary>
		/// Has it passed the success course condition?
		/// </summary>
		public bool HasEnded;
		/// <summary>
		/// Has the action event been triggered?
		/// </summary>
		public bool HasResult;

        /// <summary>
        /// Action event ends at the expiration time (StartTime + Duration)
        /// </summary>
        public int ExpirationTime
        {
            // For example, StartTime 500 and Duration 300 expire at 800.
            get { return StartTime + Duration; }
        }
		/// <summary>
		/// Minimum success timing for the buttons
		/// </summary>
		public int MinSuccess
		{
			get { return minSuccess; }
			set { minSuccess = value; }
		}
		/// <summary>
		/// Maximum success timing for the buttons
		/// </summary>
		public int MaxSuccess
		{
			get { return maxSuccess; }
			set { maxSuccess = value; }
		}

        /// <summary>
        /// Set balance action event
        /// </summary>
        /// <param name="failPercent">Percent of cycleDuration to give up to fail</param>
        /// <param name="cycleDuration">Total cycle duration</param>
        public void SetBalanceEvent(float failPercent, int cycleDuration)
        {
            // The success window is the middle of the cycle, trimmed by failPercent at each end.
            // For example, cycleDuration 1000 and failPercent 0.2 give MinSuccess 200 and
            // MaxSuccess 800. Each product is truncated to int before use.
            minSuccess = (int)(cycleDuration * failPercent);
            maxSuccess = cycleDuration - (int)(cycleDuration * failPercent);
            CycleDuration = cycleDuration;
        }
		/// <summary>
		/// Handlers are cleared after the first call, so one set of subscribers is told of success
		/// at most once. TriggeredTime is stamped from Data.GetTime only when a handler ran, and
		/// never from the time argument.
		/// </summary>
		public void TriggerSuccessEvent(int time, object sender)
		{
			if (Success != null)
			{
				Success(sender, this);
				Success = null;
				TriggeredTime = Data.GetTime();
			}
		}

		/// <summary>
		/// Action event info
		/// </summary>
        public ActionEventInfo(ActionEvent actEvent, ActionEventStyle style, ActionEventControl control,
            int successCourse, int duration)
        {
            Event = actEvent;
            Style = style;
            Control = control;
            Duration = duration;
            CourseOnSuccess = successCourse;

            // The window starts as the whole duration, from 0 (the field default) to duration,
            // until SetBalanceEvent narrows it.
            MaxSuccess = duration;
            CycleDuration = duration;
            // With no other setting, three interface cycles are used.
            ComboCount = 3;
        }
    }
}
