using System;

namespace Vulpine.Theater
{
    /// <summary>
    /// Each line of dialog or events within a cinema is stored as a CinemaLine.
    /// </summary>
    public class CinemaLine
    {
        public Cinema parent;

        /// <summary>
        /// The SpeakerID is the index within the Cast where the Speaker is.
        /// -1 to signal no Speaker is occurring.
        /// </summary>
        public int SpeakerID;
        public CinemaCam CameraType;
        public bool IsAutoContinue;
        public bool IsFaded;
        /// <summary>
        /// In addition to FadedOut on its own, the Haggard Gui should be faded in along with it.
        /// </summary>
        public bool IsHaggardEvent;
        bool isSilent;
        public bool IsSilent
        {
            get
            {
                // A negative SpeakerID always makes the line silent, whatever was set.
                return isSilent || SpeakerID < 0;
            }
            set
            {
                isSilent = value;
            }
        }

        /// <summary>
        /// The name of the Speaker, found via its ID in the CinemaCast.
        /// Or null if none is assigned.
        /// </summary>
        public string SpeakerName
        {
            get
            {
                // Returns null for any out-of-range ID, not only -1. It still throws if parent is
                // null.
                if (parent.Cast.Count <= SpeakerID || SpeakerID < 0)
                {
                    return null;
                }
                return parent.Cast[SpeakerID];
            }
        }


        /// <summary>
        /// The sentences of dialog
        /// </summary>
        public System.Collections.Generic.List<string> Sentences 
            = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<CastEvent> Events
            = new System.Collections.Generic.List<CastEvent>();

        /// <summary>
        /// The line does not add itself to the parent; Cinema.AddLine does that.
        /// </summary>
        public CinemaLine(Cinema parentCinema, int castSpeakerID)
        {
            this.parent = parentCinema;
            this.SpeakerID = castSpeakerID;
        }
        public void AddSentence(string sentence)
        {
            Sentences.Add(sentence);
        }
    }
}
