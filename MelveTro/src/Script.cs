/*
 * Builds the game's dialogue cinemas: a set of shared static cinemas that LoadScript fills with
 * lines, plus loader methods that build a fresh cinema against a given scene each time they are
 * called. Each Cinema is created with a cast array, and the first argument of AddLine and
 * CastEvent is a position in that array. For example, in the Felix, Wiley, Wren cast, 0 is Felix
 * and 2 is Wren. A CastEvent attached to a line changes another cast member's expression and pose,
 * or moves them to a destination looked up from the scene's level. LoadScript must run before the
 * static cinemas are used, because their field initializers only set the cast and add no lines.
 */
using System;
using System.Linq;
using Vulpine;
using Vulpine.Theater;
using Vulpine.Character;
using Microsoft.Xna.Framework;
using Vulpine.Entity;

namespace MelveTro
{
    /// <summary>
    /// Holds every scripted cinema. The static fields are shared by all callers, so lines added by
    /// LoadScript stay on them for the rest of the program, and the Load…Cinema methods return new
    /// objects that callers own.
    /// </summary>
    public static class Script
    {
        /// <summary>
        /// Intro cinema, plays the first opportunity it can.
        /// </summary>
        public static Vulpine.Theater.Cinema IntroCinema = new Vulpine.Theater.Cinema(Script.StringList("Felix", "Wiley", "Wren"));

        /// <summary>
        /// Basic attack complete
        /// </summary>
        public static Vulpine.Theater.Cinema BasicAttackComplete = new Vulpine.Theater.Cinema(Script.StringList("Felix", "Wiley", "Wren"));

        /// <summary>
        /// Standard attack complete.
        /// </summary>
        public static Vulpine.Theater.Cinema StandardAttackComplete = new Vulpine.Theater.Cinema(Script.StringList("Felix", "Wiley", "Wren"));

        /// <summary>
        /// Strong attack complete.
        /// </summary>
        public static Vulpine.Theater.Cinema StrongAttackComplete = new Vulpine.Theater.Cinema(Script.StringList("Felix", "Wiley", "Wren"));

        /// <summary>
        /// Complete cinema.
        /// </summary>
        public static Vulpine.Theater.Cinema BlockingComplete = new Vulpine.Theater.Cinema(Script.StringList("Felix", "Wiley", "Wren"));

        /// <summary>
        /// Complete cinema.
        /// </summary>
        public static Vulpine.Theater.Cinema BackAwayComplete = new Vulpine.Theater.Cinema(Script.StringList("Felix", "Wiley", "Wren"));

        /// <summary>
        /// Ending cinema.
        /// </summary>
        public static Vulpine.Theater.Cinema LessonComplete = new Vulpine.Theater.Cinema(Script.StringList("Felix", "Wiley", "Wren"));

        /// <summary>
        /// End Trial script.
        /// </summary>
        public static Vulpine.Theater.Cinema EndTrialCinema = new Vulpine.Theater.Cinema(Script.StringList("Felix"));

        /// <summary>
        /// Returns its params array as the cast list. A call with separate string arguments gets a
        /// new array built from those arguments, so no two cinemas share one cast array.
        /// </summary>
        private static String[] StringList(params String[] args)
        {
            return args;
        }

        /// <summary>
        /// Builds a two-line cinema with cast Felix (0) and Haggard (1). Both lines use speaker -1
        /// with null text, so the cinema is only a carrier for its flags and the event below.
        /// </summary>
        public static Vulpine.Theater.Cinema LoadHaggardCinema(Vulpine.Entity.Scene scene)
        {
            Vulpine.Theater.Cinema c = new Vulpine.Theater.Cinema(Script.StringList("Felix", "Haggard"));
            // Lines must exist before Lines[0] and Lines[1] are indexed below; without these two
            // calls those indexers would be out of range.
            c.AddLine(-1, null);
            c.AddLine(-1, null);

            // Moves cast 0 (Felix) to the level's "Deathwatch" destination with a neutral Eyes
            // expression and Standing pose.
            Vulpine.Theater.CastEvent ce = new Vulpine.Theater.CastEvent(0, Vulpine.Theater.FacialExpression.Eyes, Vulpine.Theater.CinemaPose.Standing);
            ce.TargetDestination = scene.Level.FindDestination("Deathwatch");
            c.Lines[0].Events.Add(ce);
            // Both lines auto-continue, so the pair runs through without waiting for input; the
            // second line carries the IsHaggardEvent flag for whatever reads it.
            c.Lines[0].IsAutoContinue = true;
            c.Lines[1].IsHaggardEvent = true;
            c.Lines[1].IsAutoContinue = true;
            
            return c;
        }

        /// <summary>
        /// Builds the opening exchange between Felix (0) and Wiley (1). The first and last lines
        /// are configured through the CinemaLine that AddLine returns, and they walk Wiley in and
        /// then move both characters out.
        /// </summary>
        public static Vulpine.Theater.Cinema LoadIntroCinema(Vulpine.Entity.Scene scene)
        {
            Vulpine.Theater.Cinema c = new Vulpine.Theater.Cinema(Script.StringList("Felix", "Wiley"));
            Vulpine.Theater.CinemaLine cl;
            // An unspoken opening line with speaker -1 and empty text. It exists only to run
            // Wiley's entrance before any dialogue appears.
            c.AddLine(-1, FacialExpression.SlightSmile, CinemaPose.Standing, "");
            // Wiley (cast 1) walks to "WileyIn". The line auto-continues, so the first spoken line
            // starts once the entrance event has been handled.
            Vulpine.Theater.CastEvent ce = new Vulpine.Theater.CastEvent(1, Vulpine.Theater.FacialExpression.Eyes, Vulpine.Theater.CinemaPose.Standing);
            ce.TargetDestination = scene.Level.FindDestination("WileyIn");
            ce.IsWalking = true;
            cl = c.Lines[0];
            cl.IsAutoContinue = true;
            cl.Events.Add(ce);
            c.AddLine(0, FacialExpression.Grin, CinemaPose.Standing, "Any Luck?");
            c.AddLine(1, FacialExpression.SlightSmile, CinemaPose.Standing, "Nothing, you?");
            c.AddLine(0, FacialExpression.Grin, CinemaPose.Standing, "'Fraid not.");
            c.AddLine(0, FacialExpression.Eyes_BrowLooking, CinemaPose.Shy, "Hmm...");
            c.AddLine(0, FacialExpression.Eyes_BrowLooking, CinemaPose.Shy, "I think there's a prey shortage a few miles away from here.");
            c.AddLine(1, FacialExpression.SlightSmile, CinemaPose.FrontPaws, "So?");
            c.AddLine(0, FacialExpression.Eyes, CinemaPose.Shy, "If he enjoys killing so much, wouldn't he go where the animals are more...");
            c.AddLine(0, FacialExpression.Grin, CinemaPose.Shy, "Edgy?");
            // A line can take several strings, such as the two sentences here.
            c.AddLine(1, FacialExpression.Grin, CinemaPose.Standing, 
                "I'm all for bashing the guy's skull in, but I really ain't in the mood for more hide and seek.",
                "You're on your own pal.");
            c.AddLine(0, FacialExpression.Teeth, Vulpine.Theater.CinemaPose.Standing, "Okay then.", "I'll see ya around!");
            // The returned line is kept so the exit events and flags can be attached to it after
            // it is built.
            cl = c.AddLine(1, FacialExpression.Yawn, CinemaPose.Standing, "Yeah, yeah...");
            Vulpine.Theater.CastEvent rmFelix = new Vulpine.Theater.CastEvent(0, FacialExpression.Eyes, CinemaPose.Standing);
            Vulpine.Theater.CastEvent rmWiley = new Vulpine.Theater.CastEvent(1, FacialExpression.Yawn, CinemaPose.Standing);
            rmWiley.TargetDestination = scene.Level.FindDestination("WileyOut");
            rmWiley.IsWalking = true;
            // Felix is sent to "FelixOut" with IsWalking false, while Wiley walks to "WileyOut".
            // Both events sit on the same faded, auto-continuing final line.
            rmFelix.TargetDestination = scene.Level.FindDestination("FelixOut");
            rmFelix.IsWalking = false;
            cl.IsFaded = true;
            cl.IsAutoContinue = true;
            cl.Events.Add(rmFelix);
            cl.Events.Add(rmWiley);
            return c;
        }

        /// <summary>
        /// Puts the scene into a fixed state, then builds the long Felix (0) and Haggard (1)
        /// conversation. The setup runs first because it changes live scene characters, and one
        /// later event reads Felix's position after it has been set here.
        /// </summary>
        public static Vulpine.Theater.Cinema LoadEndingCinema(Vulpine.Entity.Scene scene)
        {
            // Reset Haggard's limbs.

            Vulpine.Character.Character haggard = scene.GetCharacter("Haggard");
            // The "Blood" limb gets full opacity, and RefreshColor is called after the Alphaf
            // change to apply it.
            Vulpine.Character.Limb blood = haggard.FindLimb("Blood");
            blood.Alphaf = 1f;
            blood.RefreshColor();

            Vulpine.Character.Character felix = scene.GetCharacter("Felix");
            // FindDestination's result is read through .Value and offset with XNA unit vectors.
            // For a destination D, Felix ends at D + (300, 0, 200), and Haggard at Felix + (-400,
            // 0, 0) = D + (-100, 0, 200). So they stand 400 apart on X, facing each other.
            felix.Position = scene.Level.FindDestination("ShowdownHaggard").Value + Vector3.Right * 300 + Vector3.Backward * 200;
            haggard.Position = felix.Position + Vector3.Left * 400;
            felix.Direct = Direct.Right; haggard.Direct = Direct.Left;
            // Facing is set explicitly through Direct, with Turn cleared on both.
            haggard.Turn = false; felix.Turn = false;
            // Haggard's status and state are reset and the dead and fainted flags are cleared,
            // along with Felix's fainted flag. This brings both characters back to a standing,
            // living state whatever the scene held before.
            haggard.Status.Reset();
            haggard.ResetState();
            haggard.IsDead = false;
            haggard.IsFainted = false;
            felix.IsFainted = false;
            Vulpine.Theater.Cinema c = new Vulpine.Theater.Cinema(Script.StringList("Felix", "Haggard"));
            // The returned line is kept so that Felix's reaction can be added as an extra event on
            // Haggard's first line.
            Vulpine.Theater.CinemaLine laugh = c.AddLine(1, FacialExpression.Eyes, CinemaPose.Look, "You little...");
            laugh.Events.Add(new CastEvent(0, FacialExpression.SlightSmile, CinemaPose.Slump));
            c.AddLine(1, FacialExpression.Eyes, CinemaPose.Upright, "WHO ARE YOU!");
            // This AddLine overload gives no expression or pose, only the speaker and text.
            c.AddLine(0, "When I heard there was a bear out here killing for fun, I wasn't sure what to expect.", "It's the same story every time but I never expect it.");
            c.AddLine(1, FacialExpression.Eyes, CinemaPose.ErellBack, "*Hack*");
            c.AddLine(1, FacialExpression.SlightSmile, CinemaPose.Look,  "Just shut up and answer the question.");
            c.AddLine(0, "Why?");
            c.AddLine(1, FacialExpression.Teeth, CinemaPose.Upright, "I wanna know the name of the man I'm gonna kill next.");
            c.AddLine(1, "Heh heh..");
            c.AddLine(1, FacialExpression.Eyes, CinemaPose.ErellBack, "*Hack*");
            c.AddLine(0, "...");
            // Lines.Count - 1 is the line just added ("..."), so only that line is flagged silent.
            // The same pattern is used after the later additions.
            c.Lines[c.Lines.Count - 1].IsSilent = true;
            c.AddLine(0, "Felix");
            c.AddLine(1, FacialExpression.Eyes, CinemaPose.Sit, "Don't get sassy with me!", "You wait until I-");
            c.AddLine(1, FacialExpression.Eyes, CinemaPose.ErellBack, "*Hack* *Hack* *Hack*");
            // Events[0] on a line built with an expression and pose is the speaker's own event,
            // here Haggard's ErellBack pose. It is marked to repeat the pose, unlike the single
            // "*Hack*" lines.
            c.Lines[c.Lines.Count - 1].Events[0].IsRepeatPose = true;
            c.AddLine(0, "I won't kill you, but I can't just leave if you're going to kill someone again later on");
            // Haggard's reaction is added as a second event on Felix's line, so both characters
            // change at once.
            c.Lines[c.Lines.Count - 1].Events.Add( new CastEvent(1, Vulpine.Theater.FacialExpression.Eyes, Vulpine.Theater.CinemaPose.ErellBack));
            c.AddLine(1, FacialExpression.SlightSmile, CinemaPose.Look, "What's it to you.");
            c.AddLine(1, FacialExpression.Eyes_BrowLooking, CinemaPose.Upright, "I  kill more than I need to, what of it!", "Anybody that doesn't like it, can try and kill me if the want!");
            c.AddLine(1, FacialExpression.Eyes, CinemaPose.ErellBack, "*Hack*");
            c.AddLine(1, FacialExpression.SlightSmile, CinemaPose.Look, "Even some little bushy-tailed punk like you.");
            c.AddLine(0, FacialExpression.SlightSmile, CinemaPose.Slump, "Dozens of animals who do nothing wrong and want to live die every day while animals like you live taking everything you can get from the world waiting to die.");
            c.AddLine(1, FacialExpression.SlightSmile, CinemaPose.Look, "Are you trying to talk me to death!", "Either kill me or shut your pointy nose trap!");
            c.AddLine(1, FacialExpression.Eyes, CinemaPose.ErellBack, "*Hack*");
            c.AddLine(0, FacialExpression.WhiskerPull, CinemaPose.Slump, "You know, why should't you die?");
            c.Lines[c.Lines.Count - 1].Events.Add(new CastEvent(1, Vulpine.Theater.FacialExpression.Eyes, Vulpine.Theater.CinemaPose.Look));
            c.AddLine(0, FacialExpression.Teeth, CinemaPose.Shy, "You won't eat, so more food for everyone else!", "You can't kill anyone if you're dead, and I have a hunch no one is going to miss you when you're gone!");
            c.AddLine(0, FacialExpression.Eyes, CinemaPose.Slump, "But!");
            c.AddLine(0, FacialExpression.WhiskerPull, CinemaPose.Paw_Dig, 
                "Tomorrow could be the day you could start helping people to make up for it!",
                "Use your size to build something or protect someone.",
                "Go make a garden and maybe share it with everyone!",
                "Learning to read is always a good start!",
                "If you die today, there's no chance for a tomorrow.");

            c.AddLine(1, FacialExpression.WhiskerPull, CinemaPose.Look, "Heh heh heh!");
            c.AddLine(1, FacialExpression.Eyes, CinemaPose.ErellBack, "*Hack*");
            c.Lines[c.Lines.Count - 1].Events.Add(new CastEvent(0, FacialExpression.Grin, CinemaPose.Paw_Dig));
            c.AddLine(1, FacialExpression.Teeth, CinemaPose.Upright, "You're out of your mind if you think I'm going to be some pansy tomorrow!");
            c.AddLine(0, FacialExpression.Eyes, CinemaPose.Slump, "Maybe so, but unlikely is better than impossible.");
            c.AddLine(0, FacialExpression.Teeth, CinemaPose.Slump, "I'll be back tomorow!", "I don't think you can do much harm in your current condition.");
            c.Lines[c.Lines.Count - 1].Events[0].TargetDirection = Direct.Left;
            c.Lines[c.Lines.Count - 1].Events[0].TargetDestination = scene.GetCharacter("Felix").Position;
            c.Lines[c.Lines.Count - 1].Events[0].IsWalking = true;
            c.AddLine(0, FacialExpression.SlightSmile, CinemaPose.PawDig, "In the mean time you can think about all the people lying here.");

            c.AddLine(1, FacialExpression.Teeth, CinemaPose.Upright, "You're the dumbest animal if I've ever seen one!", "You think I'm Joking!?", "I'm gonna kill you the first chance I get!");
            c.AddLine(1, FacialExpression.Eyes_BrowLooking, CinemaPose.Upright, "You, your friends, family, all of you!");
            
            c.AddLine(0, FacialExpression.Eyes, CinemaPose.ThroughtfulSlump, " If you're not willing to give up this life, I'll break whatever I need to until you do!");
            c.AddLine(0, FacialExpression.SlightSmile, CinemaPose.PawDig, "Even if it means you'll never walk again.");

            // AddLine returns the line, so CameraType can be set in the same statement. The camera
            // change is set on the first of the five one-word lines that follow.
            c.AddLine(1, FacialExpression.SlightSmile, CinemaPose.Upright, "The").CameraType = Vulpine.Theater.CinemaCam.ActiveEntities;
            c.AddLine(1, FacialExpression.SlightSmile, CinemaPose.Upright, "First");
            c.AddLine(1, FacialExpression.SlightSmile, CinemaPose.Upright, "Chance");
            c.AddLine(1, FacialExpression.SlightSmile, CinemaPose.Upright, "I");
            // The final word of the threat is marked faded.
            c.AddLine(1, FacialExpression.Eyes_BrowLooking, CinemaPose.Upright, "Get!").IsFaded = true;
            // The closing line is flagged silent the same way as "..." above.
            c.AddLine(0, "*Sigh* Busy day tomorrow.");
            c.Lines[c.Lines.Count - 1].IsSilent = true;

            // The ending cinema is marked never-ending; the same flag is set on EndTrialCinema and
            // LessonComplete.
            c.IsNeverEnding = true; 
            return c;
        }

        /// <summary>
        /// Adds the single line of EndTrialCinema, whose cast holds only Felix. Its event index 0
        /// therefore refers to Felix, who takes the ToErell pose.
        /// </summary>
        static void LoadAdventureScript()
        {
            // Lines[0] on the next line is this line only while EndTrialCinema starts empty.
            // AddLine appends, so a second call would add a duplicate line while Lines[0] stays
            // the first one.
            Script.EndTrialCinema.AddLine(-1, "End of Trial.");
            Script.EndTrialCinema.Lines[0].Events.Add(new CastEvent(0, FacialExpression.Eyes, CinemaPose.ToErell));
            Script.EndTrialCinema.IsNeverEnding = true;
        }

        /// <summary>
        /// Fills every static cinema with its lines. Each call appends to the shared fields, so it
        /// is meant to run once; a repeat doubles every script and leaves the hard-coded indexes
        /// pointing at the first copy.
        /// </summary>
        public static void LoadScript()
        {
            // The end-of-trial content is loaded first; it does not depend on the lines added
            // below.
            LoadAdventureScript();

            // The intro cast is Felix, Wiley, Wren, so speaker 2 is Wren. Wren opens the lesson.
            IntroCinema.AddLine(2, FacialExpression.SlightSmile, Vulpine.Theater.CinemaPose.Shout, 
                "Training is vital in this blood borne oasis.",
                "Every day is a test of wit, strength, and skill!"
            );
            // Lines[0] is the line added just above, because IntroCinema has no lines before this
            // method runs. Wiley's FrontPaws reaction plays while Wren speaks.
            IntroCinema.Lines[0].Events.Add(new CastEvent(1, FacialExpression.Eyes, Vulpine.Theater.CinemaPose.FrontPaws));

            IntroCinema.AddLine(2, 
                "So tell me...");
           
            IntroCinema.AddLine(2,
                "Why can't you two ever show up on time!");

            IntroCinema.AddLine(0, FacialExpression.Reluctant, CinemaPose.Standing,
                 "Well ya see...");
            IntroCinema.AddLine(2, FacialExpression.Yawn, CinemaPose.Shout,
                 "*Sigh* Were you attacked?");
            IntroCinema.AddLine(0, 
                 "no...");
            IntroCinema.AddLine(2,
                "Then I don't care for your excuse.");
            // A spoken line of dots, flagged silent through the returned line.
            IntroCinema.AddLine(2, FacialExpression.SlightSmile, CinemaPose.Shout,
                "......").IsSilent = true;
            IntroCinema.AddLine(2, FacialExpression.Eyes_BrowLooking, CinemaPose.Shout,
                "WAKE UP!!!!");
            // The "WAKE UP" line gets two extra events, so Felix and Wiley both react on it.
            IntroCinema.Lines[IntroCinema.Lines.Count - 1].Events.Add(new CastEvent(0, FacialExpression.Reluctant, CinemaPose.FrontPaws));
            IntroCinema.Lines[IntroCinema.Lines.Count - 1].Events.Add(new CastEvent(1, FacialExpression.Eyes, CinemaPose.SkyPull));

            IntroCinema.AddLine(1, FacialExpression.AngryBrow, CinemaPose.FrontPaws,
                "Owww!!!");
            IntroCinema.AddLine(2, FacialExpression.Eyes_BrowLooking, CinemaPose.Shout, 
                "I didn't bring you here to sleep.");
            IntroCinema.AddLine(1, FacialExpression.Reluctant, CinemaPose.FrontPaws,
                "Why do you have to do this so early?!!");
            IntroCinema.AddLine(2, FacialExpression.Eyes, CinemaPose.Shout,
                "Once again, predators are least active early in the day and I don't want to waste all this time keeping look out.");
            IntroCinema.AddLine(2, FacialExpression.SlightSmile, CinemaPose.Shout, "Do try and grasp that!");
            IntroCinema.AddLine(1, FacialExpression.SlightSmile, CinemaPose.FrontPaws,
                "*Groan*");
            IntroCinema.AddLine(2, FacialExpression.Eyes, CinemaPose.Shout,
                "If that will be all, let us begin.");
            IntroCinema.AddLine(2, FacialExpression.Eyes, CinemaPose.Turns,
                "Ahem ahem!");
            IntroCinema.AddLine(2, FacialExpression.Eyes, CinemaPose.Shout, 
                "Today I will be recapping your basic fighting skills.",
                "You've done this a few times already so I'll assume this will go over quite quickly.");
            IntroCinema.AddLine(2, 
                "Any questions?");
            IntroCinema.AddLine(0, FacialExpression.Eyes, CinemaPose.Standing,
                "No...");
            IntroCinema.AddLine(2,
                "Good, we'll begin with the basic attacks.");
            IntroCinema.AddLine(2,
                "As you may recall, light attacks consist mostly of quick strikes for consecutive hits.");
            // The intro ends on an instruction for the player; the next part of the lesson is in a
            // separate cinema below.
            IntroCinema.AddLine(2,
                "Preform a few light attacks for a brief moment.");

            // Each "…Complete" cinema holds Wren's next step of the lesson, and each one ends with
            // a new instruction line.
            BasicAttackComplete.AddLine(2, FacialExpression.Eyes, CinemaPose.Shout,
                "Following the light attack is the standard attack. The standard attack balances power with speed.");
            BasicAttackComplete.AddLine(2, "Give me a few standard attacks.");

            StandardAttackComplete.AddLine(2, FacialExpression.Eyes, CinemaPose.Shout,
                "Lastly, the ''Strong Attack'' is, as expected, the strongest and slowest of the general attack set.");
            StandardAttackComplete.AddLine(2, "Preform several strong attacks");

            StrongAttackComplete.AddLine(2, FacialExpression.Eyes, CinemaPose.Shout,
                "Minor improvement, but improvement nonetheless.");
            StrongAttackComplete.AddLine(2, 
                "We'll return to offensive manuevers momentarily.", "For now we'll move on to defensive skills.");
            StrongAttackComplete.AddLine(2, 
                "All too often are defensive skills depreciatied in the world of combat.",
                "Recklessly attacking your opponent will not always work.",
                "Keep that in mind.");
            StrongAttackComplete.AddLine(2, "Show me your defensive stance.");

            BlockingComplete.AddLine(2, FacialExpression.Eyes, CinemaPose.Shout,
                "Whist in that position you may also retreat from your opponent.");
            BlockingComplete.AddLine(2, "Walk backwards for a little while.");

            BackAwayComplete.AddLine(2, FacialExpression.Eyes, CinemaPose.Shout,
                "As important as defense is, we're going to keep it short for the time being.",
                "Back on the offensive side of matters, are somewhat specialized attacks.");
            BackAwayComplete.AddLine(2,
                "To smite your enemies above ground, or come down on your enemies beneath you, there's the familiar air attack.",
                "Show me your aerial attacks.");

            // LessonComplete closes the lesson with Wren, then a short exchange between Felix and
            // Wiley.
            LessonComplete.AddLine(2, FacialExpression.Eyes, CinemaPose.Shout,
                "This concludes the lesson for the day.",
                "My apologizes for such a small session but I have important matters to attend to at the moment.");
            LessonComplete.AddLine(2, FacialExpression.SlightSmile, CinemaPose.Shout,
                "I'm sure you're both really disappointed.");
            LessonComplete.AddLine(2, FacialExpression.Grin, Vulpine.Theater.CinemaPose.Standing,
                "You're free to do whatever you wish with the day, I, however, recommend that you practice.");
            // Speaker -1 with dotted text marked silent, a pause line with no cast speaker.
            LessonComplete.AddLine(-1, "........").IsSilent = true;
            LessonComplete.AddLine(1, FacialExpression.Eyes, Vulpine.Theater.CinemaPose.FrontPaws, "I'm going back to sleep.");
            LessonComplete.AddLine(0, FacialExpression.Reluctant, Vulpine.Theater.CinemaPose.FrontPaws, "But...");
            LessonComplete.AddLine(1, FacialExpression.Eyes, Vulpine.Theater.CinemaPose.Stand, "Good night!");
            // The returned line is flagged silent in the same statement, as with the other pause
            // lines.
            LessonComplete.AddLine(0, ".....").IsSilent = true;

            LessonComplete.AddLine(0, FacialExpression.WhiskerPull, Vulpine.Theater.CinemaPose.Stand, "Good morning!");
            LessonComplete.AddLine(1, FacialExpression.WhiskerPull, Vulpine.Theater.CinemaPose.Stand, "Heh, good one!");
            // Lines[2] is the third line added to LessonComplete, Wren's "You're free to do
            // whatever…" line, and Events[0] is Wren's own event. It is given a walk to the fixed
            // point (1800, 0, 0). The index only holds while the lines above keep their order.
            LessonComplete.Lines[2].Events[0].TargetDestination = new Vector3(1800, 0, 0);
            LessonComplete.Lines[2].Events[0].IsWalking = true;
            LessonComplete.IsNeverEnding = true;
        }
    }
}
