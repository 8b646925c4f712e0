/*
 * Drives a character's frame-based animation and its idle motions. UpdateAnimationControl advances
 * FramePercent through the current frame each tick. When the frame ends it steps frameIndex, wraps
 * it with RoundAnimation and sets the one-tick flags FinishedFrame, FinishedCycle and
 * SoundActivated; it also runs the delay, freeze, breathing, talking and blinking timers.
 * AnimateCharacter then reads that state: it snapshots last values when a frame starts, switches
 * layers, sets the roll and interpolates every limb angle. AnimatePart applies per-limb breathing
 * and expression-driven attachments. Because AnimateCharacter reads the flags and percent left by
 * UpdateAnimationControl, it is meant to run after the update within the same tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Vulpine.Animation
{
    public class AnimationControl
    {

        /// <summary>
        /// Multiplies the per-tick frame advance: 2 plays twice as fast and 0 stalls on the current
        /// frame.
        /// </summary>
        private float speed = 1;

        private Animation animation;
        private int frameIndex;
        private int loopStartIndex;
        /// <summary>
        /// Set when a frame flagged IsSoundActivated ends, and turned into a one-tick
        /// SoundActivated on the following update unless the control is hard-frozen.
        /// </summary>
        private bool isSoundActivationPending;

        /// <summary>
        /// While true, assignments to Animation are ignored; SetLockAnimation is the way to swap
        /// animations under the lock.
        /// </summary>
        public bool IsAnimationLocked = false;
        /// <summary>
        /// Index of the frame that just ended, or -1 right after the animation changes.
        /// </summary>
        public int LastFrameIndex;
        /// <summary>
        /// Progress through the current frame, normally in [0, 1); leaving that range ends the
        /// frame within the same update.
        /// </summary>
        public float FramePercent;
        public bool FirstRound;
        public bool FirstPlay;
        public bool FinishedCycle;
        public bool FinishedFrame;
        public int PlayCount;
        /// <summary>
        /// True for exactly one update after a sound-flagged frame has ended.
        /// </summary>
        public bool SoundActivated;
        /// <summary>
        /// The frame being interpolated toward; it always matches frameIndex after any frame
        /// change.
        /// </summary>
        public Frame NextFrame;
        /// <summary>
        /// reversed is the requested direction and reverseSet the direction in effect since the
        /// last frame change; while they differ, FramePercent runs backwards.
        /// </summary>
        private bool reversed;
        private bool reverseSet;

        /// <summary>
        /// Roll captured at the start of a frame, with its sign normalized for facing direction; it
        /// is the starting point of GetMasterAngle's interpolation.
        /// </summary>
        private float lastMasterAngle;
        private Direct lastDirection;

        /// <summary>
        /// Set when the animation is replaced, so the next update does not advance FramePercent and
        /// HasStartedFrame reports true.
        /// </summary>
        private bool animationChanged = false;

        /// <summary>
        /// When non-null, it replaces the current frame's expression for every attachment lookup.
        /// </summary>
        public Expression OverrideExpression;

        public bool BreathingEnabled = true;
        public bool ManualRoll;
        /// <summary>
        /// ManualRoll is cleared at the end of each AnimateCharacter, so a caller that drives the
        /// roll must set it again every tick.
        /// </summary>
        public bool ManualDirection;
        public bool ManualPercentEnabled;
        public float ManualFramePercent;

        #region Frame

        /// <summary>
        /// Frozen keeps the frame index on the frame that just ended, FrozenEnd freezes once a
        /// cycle completes, and IsFrozenHard stops FramePercent from advancing at all.
        /// </summary>
        private bool frozen;
        public bool FrozenEnd;
        public bool IsFrozenHard;

        #endregion

        #region Head Animation
        
        /// <summary>
        /// blink is added to the eyelid closure; it rises toward 1 while blinking is true, and
        /// reaching 1 clears the flag so it falls back to 0.
        /// </summary>
        private float blink;
        private bool blinking;

        public bool IsTalking;
        /// <summary>
        /// While IsTalking, talk swings between 0 and talkTarget, and that value opens the inner
        /// mouth.
        /// </summary>
        private float talkTarget;
        private float talk;
        #endregion

        #region Delay

        /// <summary>
        /// Time-based hold, measured in Data.GetTime units; see DelayTimer.
        /// </summary>
        private bool isDelayed;
        private int endDelayTimeStamp;

        #endregion

        /// <summary>
        /// Angle overrides keyed first by the limb function cast to int, then by function index;
        /// GetOverride checks them before the frame's angle is used.
        /// </summary>
        public SortedList<int, SortedList<int, float>> OverrideList = new SortedList<int, SortedList<int, float>>();

        public int RenderTimeStamp;
        /// <summary>
        /// Stamped only when Frozen goes from false to true, so repeated freezing keeps the first
        /// time.
        /// </summary>
        public int FrozenTimeStamp;
        public int FrameStartTimeStamp;
        /// <summary>
        /// Body scale factor that drifts between 0.99 and 1.02, applied in AnimatePart.
        /// </summary>
        public float Breath = 1f;
        /// <summary>
        /// Start of the current cycle; LastCycleLength receives the elapsed time each time
        /// RoundAnimation wraps.
        /// </summary>
        public int StartTimeStamp;
        public int LastCycleLength;
        private float breatheTarget = 1f;
        /// <summary>
        /// Random countdown to the next blink, decreased by 0.15 per unit of delta.
        /// </summary>
        private float blinkTimer = Data.Random(100);
        /// <summary>
        /// Marks that FramePercent has left [0, 1); it is consumed in the same update.
        /// </summary>
        private bool ending;

        /// <summary>
        /// Pupil position used for Auto pupils; AutoPupilsFoward sets only its X from the facing
        /// direction.
        /// </summary>
        public Vector2 AutoPupilCoord = new Vector2(1, -0.8f);

        /// <summary>
        /// When true, limbs interpolate with a 1.15 factor and so slightly overshoot their target
        /// near the end of a frame.
        /// </summary>
        public static bool InertiaEnabled = true;
        public static float RenderSpeed = 0;

        /// <summary>
        /// Forces AnimateCharacter to snapshot the last values on its next call, even in the middle
        /// of a frame.
        /// </summary>
        public bool IsAngleUpdateNeeded = true;

        #region Get Set

        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public int FrameIndex
        {
            get { return frameIndex; }
        }

        public int LoopStartIndex
        {
            // Clamped into the frame range; for example, 5 frames with loopStartIndex 7 gives 4.
            // UpdateAnimationControl resets the field to 0 at its end, so it must be set again
            // before every update in which it should apply.
            get { return (int)MathHelper.Clamp(loopStartIndex, 0, Animation.Frame.Count - 1); }
            set { loopStartIndex = value; }
        }

        public bool Reversed
        {
            get
            {
                return reversed;
            }
            set
            {
                if (reversed != value)
                {
                    reversed = value;
                }
            }
        }

        public bool Frozen
        {
            get { return frozen; }
            set
            {
                // The timestamp is recorded only on a false-to-true transition.
                if (!frozen)
                {
                    if (value)
                        FrozenTimeStamp = Data.GetTime();
                }

                frozen = value;
            }
        }

        public int DelayTimer
        {
            set
            {
                // 0 cancels any delay; any other value is a duration added to the current time,
                // and the control stays Frozen until that time passes.
                if (value == 0)
                {
                    isDelayed = false;
                    return;
                }
                endDelayTimeStamp = Data.GetTime() + value;
                isDelayed = true;
            }
        }

        public bool IsDelayed
        {
            get { return isDelayed; }
        }

        public int EndDelayTimeStamp
        {
            get { return endDelayTimeStamp; }
            set
            {
                endDelayTimeStamp = value;
                // Setting an absolute end time recomputes isDelayed at once, so a time already
                // past leaves the control undelayed.
                isDelayed = Data.GetTime() < value;
            }
        }

        /// <summary>
        /// True on the tick a frame changes or a new animation is assigned.
        /// </summary>
        public bool HasStartedFrame { get { return FinishedFrame || animationChanged; } }

                
        public bool IsAttackStageStartFrame
        {
            get
            {
                // A frame inside an attack stage starts that stage if there is no previous frame,
                // or if the index wrapped backwards (LastFrameIndex greater than FrameIndex).
                // Otherwise it starts the stage only when the previous frame's stage differs.
                if (AttackStage != FrameAttackStage.None)
                {
                    if (LastFrameIndex == -1 || LastFrameIndex > FrameIndex)
                        return true;

                    return AttackStage != Animation.Frame[LastFrameIndex].AttackStage;
                }
                return false;
            }
        }

        public FrameAttackStage AttackStage { get { return animation != null ? animation.Frame[FrameIndex].AttackStage : FrameAttackStage.None; } }

        public bool FrameIsAttack { get { return animation != null && animation.Frame[FrameIndex].IsAttackFrame; } }

        public bool FrameIsTurned { get { return animation != null && animation.Frame[FrameIndex].IsTurnedOnFrame; } }

        public bool FrameIsFlipped { get { return animation != null && animation.Frame[FrameIndex].IsFlippedOnFrame; } }

        public bool FrameIsLying { get { return animation != null && animation.Frame[FrameIndex].IsLyingDown; } }

        public float AnimationPercent
        {
            get
            {
                // Sums the PercentOfAnimation of earlier frames plus the current frame's share
                // scaled by FramePercent; TotalTime multiplies in and divides back out. For
                // example, shares 0.25, 0.25 and 0.5, at frame 2 with FramePercent 0.5, give 0.25
                // + 0.25 + 0.25 = 0.75.
                if (animation == null) return 0;

                float spottedTime = 0;

                for (int i = 0; i < FrameIndex; i++)
                {
                    spottedTime += animation.Frame[i].PercentOfAnimation * Animation.TotalTime;
                }
                spottedTime += Animation.TotalTime * animation.Frame[FrameIndex].PercentOfAnimation * FramePercent;

                return spottedTime / Animation.TotalTime;
            }
        }

        public Expression NextExpression
        {
            get
            {
                return OverrideExpression == null ? NextFrame.Expression : OverrideExpression;
            }
        }

        public Animation Animation
        {
            get { return animation; }
            set
            {
                // A full reset happens only for a different, unlocked animation; assigning the
                // same instance keeps playback where it is.
                if (animation != value && !IsAnimationLocked)
                {
                    FirstRound = true;
                    FirstPlay = true;
                    PlayCount = 0;

                    animationChanged = true;
                    animation = value;

                    frameIndex = 0;
                    FramePercent = 0;

                    LastFrameIndex = -1;

                    // This reads the Animation getter, which already returns the new value.
                    NextFrame = Animation.Frame[FrameIndex];

                    Reversed = false;

                    Frozen = false;
                    FrozenEnd = false;
                    IsFrozenHard = false;
                    ending = false;

                    // Cancels any pending delay, so the new animation starts at once.
                    this.DelayTimer = 0;

                    FrameStartTimeStamp = Data.GetTime();
                    StartTimeStamp = FrameStartTimeStamp;
                }
            }
        }
        

        public float MasterAngleTarget
        {
            get
            {
                if (this.Animation == null) return 0;

                return this.Animation.Frame[FrameIndex].Angle;
            }
        }

        #endregion

        #region Public

        #region Animation

        public void SetFrame(int frame)
        {
            if (animation == null) return;
            // Out-of-range indices are clamped; FramePercent is not reset, so the jump keeps its
            // position within the frame.
            frame = (int)MathHelper.Clamp(frame, 0, animation.Frame.Count - 1);
            frameIndex = frame;
            NextFrame = animation.Frame[frame];
        }

        public void SetSpeedTimed(float time)
        {
            if (Animation != null)
            {
                // Subtracts one 60 Hz tick (16.67 ms) for each frame transition, then sets speed
                // so that TotalTime fits the remaining time. For example, TotalTime 1 with 4
                // frames and time 1.05 gives 1.05 - 0.05 = 1.0 and speed 1. If the time does not
                // exceed the transition overhead, speed becomes 0.
                time -= System.Math.Max(0, Animation.Frame.Count - 1) * 16.666666f / 1000;
                time = System.Math.Max(time, 0);
                if (time == 0)
                {
                    speed = 0;
                    return;
                }
                speed = Animation.TotalTime / time;
            }
        }

        public float GetAnimationValue(float lastValue, float targetValue)
        {
            // Linear blend from the last value to the target by FramePercent.
            return lastValue + (targetValue - lastValue) * FramePercent;
        }

        public Vector2 GetAnimationValue(Vector2 lastValue, Vector2 targetValue)
        {
            return lastValue + (targetValue - lastValue) * FramePercent;
        }

        public void SetLockAnimation(Animation animation)
        {
            // Unlocks only to let the setter run, then relocks; the setter still resets only if
            // the animation differs.
            IsAnimationLocked = false;
            Animation = animation;
            IsAnimationLocked = true;

        }

        #endregion

        /// <summary>
        /// Creates the inner list on first use and overwrites any existing angle for the same
        /// function and index.
        /// </summary>
        public void AddOverride(Character.LimbFunc function, int index, float angle)
        {
            if (!OverrideList.ContainsKey((int)function))
                OverrideList.Add((int)function, new SortedList<int, float>());

            if (!OverrideList[(int)function].ContainsKey(index))
                OverrideList[(int)function].Add(index, angle);
            else OverrideList[(int)function][index] = angle;
        }

        /// <summary>
        /// Leaves targetAngle untouched when no override exists.
        /// </summary>
        public bool GetOverride(Character.LimbFunc func, int index, ref float targetAngle)
        {
            if (OverrideList.ContainsKey((int)func) && OverrideList[(int)func].ContainsKey(index))
            {
                targetAngle = OverrideList[(int)func][index];
                return true;
            }
            return false;
        }


        public void AutoPupilsFoward(Direct direct)
        {
            AutoPupilCoord.X = direct == Direct.Left ? -1 : 1;
        }

        #region Value


        /// <summary>
        /// Takes the target angle from an override, looked up by the limb's own FunctionIndex, or
        /// else from the frame using the possibly mirrored index. Limbs in a turned layer get the
        /// angle negated. Both the last angle b and the target are unwrapped to within 180° of the
        /// last target a, so the blend takes the short way round. For example, a = 350, b = 10 and
        /// target 20 become 370 and 380.
        /// </summary>
        public void SetLimbAngle(Character.Limb l, int index)
        {
            float angle = 0;

            if (!GetOverride(l.Function, l.FunctionIndex, ref angle)) angle = NextFrame.GetAngle(l.Function, index);

            if (l.InTurnedLayer) angle = Data.GetLockedDegree(-angle);

            float a = Data.GetLockedDegree(l.LastTargetAngle);
            float b = l.LastAngle;

            while (b < a - 180) b += 360;
            while (b > a + 180) b -= 360;
            while (angle < a - 180) angle += 360;
            while (angle > a + 180) angle -= 360;

            // With inertia on and FramePercent at 0.9, percent is 1.035, placing the limb just
            // past its target.
            float percent = FramePercent * (InertiaEnabled ? 1.15f : 1);

            l.Angle = b + (angle - b) * percent;
            l.TargetAngle = angle;
        }

        /// <summary>
        /// Blends from the snapshotted roll toward the frame angle, which Data.GetOrientedDegree
        /// re-expresses relative to that roll. Percent is capped at 1 and the result is passed
        /// through Data.GetLockedDegree.
        /// </summary>
        public float GetMasterAngle()
        {
            float angle = 0;

            float a = Data.GetLockedDegree(lastMasterAngle);
            float b = Data.GetOrientedDegree(NextFrame.Angle, a);
            float percent = FramePercent;
            
            if (percent > 1) percent = 1;

            angle = a + (b - a) * percent;
            
            return Data.GetLockedDegree(angle);
        }

        #endregion

        #endregion

        #region Private

        /// <summary>
        /// Wraps an out-of-range index. Past the end it continues from LoopStartIndex plus the
        /// overflow, so 5 frames, index 5 and LoopStartIndex 2 give 2. Below 0 it counts back from
        /// the end, so -1 gives 4. Any wrap clears FirstPlay and increments PlayCount.
        /// </summary>
        private bool RoundAnimation()
        {
            bool round = false;
            while (FrameIndex >= animation.Frame.Count)
            {
                int overflow = FrameIndex - animation.Frame.Count;

                this.frameIndex = LoopStartIndex + overflow;
                round = true;
            }

            while (FrameIndex < 0)
            {
                int overflow = FrameIndex;

                this.frameIndex = animation.Frame.Count + overflow;
                round = true;
            }

            if (round)
            {
                FirstPlay = false;
                PlayCount++;
            } 

            return round;
        }

        #endregion

        #region Forward
        /// <summary>
        /// Undoes the sign flip AnimateCharacter applied for left-facing characters, using the
        /// direction of the previous frame, and snapshots every limb as the start point of the next
        /// interpolation.
        /// </summary>
        public void UpdateLastValues(Character.Character ent)
        {
            bool flip = lastDirection == Direct.Left;
            lastMasterAngle = ent.Roll * (flip ? -1 : 1);

            foreach (Character.Limb limb in ent.Limbs)
                limb.UpdateLastAnimation();

        }

        public void UpdateAnimationControl(float delta)
        {
            if (animation == null) return;

            // Breathe
            if (Data.Target(ref Breath, breatheTarget, 0.0002f * delta))
                breatheTarget = breatheTarget < 1 ? 1.02f : 0.99f;

            // Talk
            float talkSpeed = 0.7f;
            // Each time the target is reached, talk heads to 0 if it was above 0.5 or talking has
            // stopped; otherwise it heads to 0.7, which gives a 0 ↔ 0.7 oscillation while talking.
            if (Data.Target(ref talk, talkTarget, 0.15f * talkSpeed * delta))
                talkTarget = talkTarget > 0.5f || !IsTalking ? 0 : talkSpeed;

            // Blink
            blinkTimer -= 0.15f * delta;

            // Starts a blink and draws a fresh random wait.
            if (blinkTimer <= 0)
            {
                blinking = true;
                blinkTimer = Data.Random(100);
            }

            Data.Target(ref blink, blinking ? 1 : 0, 0.045f * delta);

            if (blink >= 1f)
                blinking = false;


            // The rate per unit of delta is 1 / (60 × frame time) × Speed. For example, TotalTime
            // 1 and a frame share of 0.25 give 1/15, so the frame lasts 15 ticks at delta 1. The
            // sign is negative while the requested direction differs from the one in effect. This
            // step is skipped on the tick after an animation change and while hard-frozen; a soft
            // Frozen still advances the percent.
            if (!animationChanged && !IsFrozenHard)
            {
                float timePercent = Animation.TotalTime * NextFrame.PercentOfAnimation;
                float framesPerSec = (1f / (60f * timePercent)) * Speed;
                FramePercent += (framesPerSec) * ((Reversed != reverseSet ? -1 : 1)) * delta;
            }

            // Reasserts Frozen every tick until the delay's end time has passed.
            if (isDelayed)
            {
                Frozen = true;
                if (endDelayTimeStamp < Data.GetTime())
                {
                    Frozen = false;
                    isDelayed = false;
                }                    
            }

            // These flags last for one update only.
            FinishedCycle = false;
            FinishedFrame = false;
            animationChanged = false;

            if (isSoundActivationPending && !IsFrozenHard)
            {
                SoundActivated = true;
                isSoundActivationPending = false;
            }
            else SoundActivated = false;

            if (!ending)
            {
                // Reaching 1 is clamped, and a negative value also ends the frame; either way the
                // step below runs in the same update.
                if (FramePercent >= 1 || FramePercent < 0)
                {
                    if (FramePercent >= 1)
                        FramePercent = 1;
                    ending = true;
                }
            }

            if (ending)
            {
                ending = false;
                FirstRound = false;

                isSoundActivationPending = Animation.Frame[FrameIndex].IsSoundActivated;

                FinishedFrame = true;
                LastFrameIndex = FrameIndex;

                // If the direction changed during the frame, the index moves two steps in the new
                // direction: forward 3 → 5, backward 3 → 1.
                if (reverseSet && !Reversed) frameIndex++;
                if (!reverseSet && Reversed) frameIndex--;

                frameIndex = frameIndex + (Reversed ? -1 : 1);
                FramePercent = 0;

                FinishedCycle = RoundAnimation();

                if (FinishedCycle)
                {
                    LastCycleLength = Data.ElapsedTime(StartTimeStamp);
                    StartTimeStamp = Data.GetTime();
                }

                // The direction requested now becomes the one in effect for the next frame.
                reverseSet = Reversed;

                // A frozen control reports no frame, cycle or sound events.
                if (Frozen)
                {
                    FinishedCycle = false;
                    FinishedFrame = false;
                    SoundActivated = false;
                }

                // Returns to the frame that just ended. FrozenEnd turns a completed cycle into a
                // permanent freeze there.
                if (Frozen || (FrozenEnd && FinishedCycle))
                {
                    frameIndex = LastFrameIndex;
                    Frozen = true;
                }

                this.NextFrame = Animation.Frame[FrameIndex];
                FrameStartTimeStamp = Data.GetTime();
            }

            // The loop start point only applies when set just before this update.
            loopStartIndex = 0;
        }

        public void AnimateCharacter(Character.Character character)
        {
            if (Animation == null) return;

            #region Update Angles

            // Snapshots the start pose at the first tick of each frame, or when a snapshot is
            // forced.
            if (FramePercent == 0 || IsAngleUpdateNeeded)
            {
                this.UpdateLastValues(character);
                RenderTimeStamp = 0;
                IsAngleUpdateNeeded = false;
            }

            // Layer order and turned layers switch once the frame is past halfway, and every
            // limb's InTurnedLayer is rebuilt from the frame's turned layers.
            if (FinishedFrame || FramePercent > 0.5)
            {
                character.LayerOrder = Animation.Frame[FrameIndex].LayerOrder;
                character.TurnedLayers = Animation.Frame[FrameIndex].TurnedLayers;

                foreach (Character.Limb l1 in character.Limbs)
                    l1.InTurnedLayer = false;

                foreach (Character.CharacterLayer l in character.TurnedLayers)
                    foreach (Character.Limb l1 in character.DrawGroups[(int)l])
                    {
                        l1.InTurnedLayer = true;
                    }
            }
            #endregion

            // Remembered so that the next UpdateLastValues can undo this tick's roll sign.
            lastDirection = character.Direct;

            {
                if (!ManualRoll)
                {
                    // The roll is negated for left-facing characters; UpdateLastValues reverses
                    // this.
                    character.Roll = GetMasterAngle();
                    if (character.Direct == Direct.Left)
                        character.Roll = -character.Roll;
                }


                AnimateAngles(character);

                // Both manual flags last for a single call.
                ManualRoll = false;
                ManualPercentEnabled = false;
            }
        }

        /// <summary>
        /// Limbs are mirrored when facing left without a turn or right with a turn; a paired limb
        /// then reads its partner's index. Skeleton limbs take their Reversed flag once past 70% of
        /// the frame and then interpolate angles. Framed attachments take their target frame number
        /// from the expression.
        /// </summary>
        public void AnimateAngles(Character.Character character)
        {
            bool flip = character.Direct == Direct.Left && !character.Turn ||
                character.Direct == Direct.Right && character.Turn;

            foreach (Character.Limb limb in character.Limbs)
            {
                int index = limb.FunctionIndex;
                if (flip && limb.pairLimb != null) index = limb.pairLimb.FunctionIndex;
                
                if (limb.LinkType == Character.LinkType.Skeleton)
                {
                    if (FinishedFrame || FramePercent > 0.7f)
                        limb.Reversed = NextFrame.Value[(int)limb.Function].GetReversed(index);
                    
                    SetLimbAngle(limb, index);
                }
                else if (limb.LinkType == Character.LinkType.Attachment)
                {
                    if (limb.Function == Character.LimbFunc.None) continue;

                    Character.AttachFunc function = (Character.AttachFunc)limb.Function;

                    if (limb.HasFrames)
                        limb.AnimationValue.X =
                            (int)NextExpression.GetData(function, index);
                }
            }
        }
        
        public void AnimatePart(Character.Character character, Character.Limb l)
        {
            if (l.LinkType == Character.LinkType.Skeleton)
            {
                if (BreathingEnabled)
                {
                    // The body scales by Breath around its bottom-centre point and skips the rest.
                    if (l.Function == Character.LimbFunc.Body)
                    {
                        Cube bound = l.Bound;
                        Vector3 point = new Vector3(bound.Center.X, l.Bound.Bottom, 0);
                        l.ScaleLinked(Breath, point);
                        return;
                    }
                }
            }
            else if (l.LinkType == Character.LinkType.Attachment)
            {
                if (l.Function == Character.LimbFunc.None) return;

                if (NextFrame == null || NextExpression == null) return;

                bool flip =
                    character.Direct == Direct.Left && !character.Turn ||
                    character.Direct == Direct.Right && character.Turn;

                int index = l.FunctionIndex;
                Character.AttachFunc function = (Character.AttachFunc)l.Function;

                if (flip && l.pairLimb != null) index = l.pairLimb.FunctionIndex;
                // Eyelid closure is the blended lid value plus blink, clamped to [0, 1]. At 0 the
                // lid is hidden; otherwise its height becomes Frame[0].Height × value, so 0.5
                // gives half height.
                if (function == Character.AttachFunc.Eyelid)
                {
                    l.AnimationValue.X = GetAnimationValue(l.LastAnimationValue.X, NextExpression.Lid[index]);
                    float value = MathHelper.Clamp(l.AnimationValue.X + blink, 0, 1);

                    l.IsDrawn = value > 0;

                    if (l.IsDrawn)
                    {
                        l.Y = l.Frame[0].Position.Y + l.Frame[0].Height;
                        l.Y -= l.Height;
                        l.Expand(0, l.Frame[0].Height * value - l.Height, l.Bound.UpperPosition);
                    }
                }
                else if (function == Character.AttachFunc.InnerMouth)
                {
                    // The inner mouth opens the same way as the lid, with talk in place of blink.
                    l.AnimationValue.X = GetAnimationValue(l.LastAnimationValue.X, NextExpression.InMouth[index]);
                    float value = MathHelper.Clamp(l.AnimationValue.X + talk, 0, 1);

                    l.IsDrawn = value > 0;

                    if (l.IsDrawn)
                    {
                        l.Y = l.Frame[0].Position.Y + l.Frame[0].Height;
                        l.Y -= l.Height;
                        l.Expand(0, l.Frame[0].Height * value - l.Height, l.Bound.UpperPosition);
                    }
                }
                else if (function == Character.AttachFunc.Lip)
                {
                    // The lip lengthens by up to 40% of its root limb's base height as the
                    // inner-mouth value goes from 0 to 1.
                    l.AnimationValue.X = GetAnimationValue(l.LastAnimationValue.X, NextExpression.InMouth[index]);
                    l.Expand(0, l.Frame[0].Height
                        + l.rootLimb.Frame[0].Height * l.AnimationValue.X * 0.4f
                        - l.Height, l.Bound.UpperPosition);
                }
                else if (function == Character.AttachFunc.Chin)
                {
                    // The chin lengthens by up to 5% of its own base height.
                    l.AnimationValue.X = GetAnimationValue(l.LastAnimationValue.X, NextExpression.InMouth[index]);
                    l.Expand(0, l.Frame[0].Height
                        + (l.Frame[0].Height) * 0.05f* l.AnimationValue.X
                        - l.Height, l.Bound.UpperPosition);
                }
                else if (function == Character.AttachFunc.Pupil)
                {
                    // The Auto check uses the limb's own FunctionIndex, while the coordinate
                    // lookup uses the possibly mirrored index.
                    PupilDirect direct = NextExpression.Pupil[l.FunctionIndex];
                    Vector2 managedCoord = direct == PupilDirect.Auto ? AutoPupilCoord : NextExpression.GetPupilCoord(index);

                    // Mirror pupils
                    if (character.Direct == Direct.Left && direct != PupilDirect.Auto)
                        managedCoord.X = managedCoord.X * -1;

                    l.AnimationValue = GetAnimationValue(l.LastAnimationValue, managedCoord);

                    // The coordinate is halved to a -0.5..0.5 offset and then shifted to a 0..1
                    // fraction of the root's free space. For example, Y = -0.8 becomes -0.4 and
                    // then places the pupil at 0.1 of the free height.
                    Vector2 size = l.AnimationValue * 0.5f;
                    Data.Lock(ref size.X, 0.9f);
                    
                    l.X = l.rootLimb.Pos.X + (l.rootLimb.Width - l.Width) * (size.X + 0.5f);
                    l.Y = l.rootLimb.Pos.Y + (l.rootLimb.Height - l.Height) * (size.Y + 0.5f);
                }
                else if (l.HasFrames)
                {
                    // Other framed attachments blend between their last and target frame numbers
                    // by FramePercent.
                    Character.LimbFrame.Interpolate(l, (int)l.LastAnimationValue.X, (int)l.AnimationValue.X, FramePercent);
                }
            }
        }

        #endregion
    }
}
