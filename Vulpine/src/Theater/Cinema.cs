using System.Collections.Generic;
using Vulpine.Character;

namespace Vulpine.Theater
{
    /// <summary>
    /// The Cinema is a specialized dialog-oriented scripting event.
    /// It has a CinemaCast representing a list of unique names of characters
    /// to be used in the scene represented by the Cinema via indexing.
    /// A Cinema can have nothing but a CinemaCast and CinemaLines.
    /// </summary>
    public class Cinema
    {
        /// <summary>
        /// This cinema will go on forever until terminated by a special 
        /// action.
        /// </summary>
        public bool IsNeverEnding;

        /// <summary>
        /// The list of names of the characters that belong in this scene.
        /// Indexed by the SpeakerID of any of the CinemaLines.
        /// </summary>
        public System.Collections.Generic.List<string> Cast;

        /// <summary>
        /// The series of lines of dialog.
        /// </summary>
        public System.Collections.Generic.List<CinemaLine> Lines;


        public Cinema(string[] cast)
        {
            // The cast names are copied into a new list, so later changes to the array do not
            // affect the cinema.
            Cast = new List<string>(cast);
            Lines = new List<CinemaLine>();
        }

        /// <summary>
        /// Create a new CinemaLine to be played within this Cinema.
        /// SpeakerID = -1 indicates that there is no speaker (ex: simple camera movement).
        /// </summary>
        public CinemaLine AddLine(int castSpeakerID, params string[] sentences)
        {
            CinemaLine cline = new CinemaLine(this, castSpeakerID);
            // A null params array counts as no sentences rather than an error.
            if (sentences != null)
            {
                foreach (string y in sentences)
                {
                    cline.AddSentence(y);
                }
            }
            Lines.Add(cline);
            return cline;
        }

        /// <summary>
        /// Creates a line that decides how the Speaker looks while talking.
        /// </summary>
        public CinemaLine AddLine(int castSpeakerID, FacialExpression speakerFace, CinemaPose speakerPose, params string[] sentences)
        {
            CinemaLine cline = this.AddLine(castSpeakerID, sentences);
            // The speaker event uses the speaker ID as its character ID, so a line with ID -1
            // still gets an event with CharacterID -1.
            CastEvent castEvent = new CastEvent(castSpeakerID, speakerFace, speakerPose);
            cline.Events.Add(castEvent);
            return cline;
        }

        /// <summary>
        /// The result lines up with Cast index for index. Unmatched names stay null, and when
        /// several characters share a name the first one in sceneCharacters is used. Name matching
        /// is exact and case-sensitive.
        /// </summary>
        public List<Character.Character> GetCast(List<Character.Character> sceneCharacters)
        {
            List<Character.Character> ret = new List<Character.Character>();
            for (int i = 0; i < Cast.Count; i++)
            {
                ret.Add(null);
                foreach (Character.Character character in sceneCharacters)
                {
                    if (Cast[i] == character.Name)
                    {
                        ret[i] = character;
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
