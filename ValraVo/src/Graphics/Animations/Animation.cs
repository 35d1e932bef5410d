/*
 * Plays a frame-based animation. Each update while playing interpolates every keyframed property
 * at the current frame, then moves one frame forward. Past MaxLength the frame wraps to 0, and in
 * play-once mode playback stops and "OnEnded" is triggered. Keyframes for each property are kept
 * in KeyFrames. getNearestLeft chooses the pair of keyframes around a frame and the fraction
 * between them, and KeyFrame.Submit applies that pair. Load does not fill KeyFrames; it passes the
 * stored content to AnimationProcessor. The private Get/Set pairs exchange loops, play-once,
 * start/stop and start-on values as boxed objects.
 */
using System;
using System.Collections.Generic;


using SharpDepend.Datatypes;
using SharpDepend.Storage;
using ValraVo.Graphics.Components;

using ValraVo.Graphics.EntityProperties;
using ValraVo.Resources;

using ValraVo.Graphics.GUI;
using SoundEngine3.Debug;

namespace ValraVo.Graphics.Animations
{
    public class Animation : BaseObject
    {

        public override void OnFocusing()
        {
        }
        public override void OnUnfocusing()
        {
        }

     int _CurrentFramePosition = 0;

        private SharpDepend.Datatypes.Vector2 _startStop;

        // Public variables
        public Int32 MaxLength
        {
            get;
            set;
        }
        public Int32 CurrentFramePosition
        {
            get
            {
                return _CurrentFramePosition;
            }
            set
            {
                // Clamps to the range 0..MaxLength. With MaxLength 100, setting 150 stores 100 and
                // setting -3 stores 0.
                _CurrentFramePosition = (value < 0) ? 0 : ((value > MaxLength) ? MaxLength : value);
            }
        }
        public Vector2 StartStop
        {
            get
            {
                // Y always mirrors MaxLength, so a change made through MaxLength appears here. X
                // is returned as it was last set.
                _startStop.Y = this.MaxLength;
                return _startStop;
            }

            set
            {
                _startStop = value;
                // Only Y takes effect, as the length; the fractional part is truncated.
                this.MaxLength = (int)_startStop.Y;
            }
        }
        public Dictionary<EntityProperty, List<KeyFrame>> KeyFrames = new Dictionary<EntityProperty, List<KeyFrame>>();

 
        
        /// <summary>
        /// Expects an "AnimationContent" child. Each of its nodes names an owner, a property and an
        /// animation, and each grandchild node is one keyframe.
        /// </summary>
        public void Load(CustomNode fromNode)
        {
            CustomNode animationContent = fromNode.Get("AnimationContent");

            if (animationContent.Nodes.Count > 0)
            {
                foreach (CustomNode entityPropertyNode in animationContent.Nodes)
                {
                    string entityPropertyOwner = entityPropertyNode.GetPropertyValue("EntityPropertyOwner");
                    string entityPropertyName = entityPropertyNode.GetPropertyValue("EntityPropertyName");
                    string animationName = entityPropertyNode.GetPropertyValue("AnimationName");

                    // Dictionary.Add sits behind this call, so loading the same animation, owner
                    // and property twice throws an ArgumentException.
                    AnimationProcessor.Prepeare(animationName, entityPropertyOwner, entityPropertyName);

                    if (entityPropertyNode.Nodes.Count > 0)
                    {
                        foreach (CustomNode keyFrameNode in entityPropertyNode.Nodes)
                        {
                            // int.Parse throws if FramePosition is missing or is not an integer.
                            int framePosition = int.Parse(keyFrameNode.GetPropertyValue("FramePosition"));
                            string value = keyFrameNode.GetPropertyValue("EntityObjectValue");

                            AnimationProcessor.Prepeare(animationName, entityPropertyOwner, entityPropertyName, framePosition, value);
                        }
                    }
                }
            }
        }

        // Constructors
       public Animation(BasicGuiManager engineCore)
            : base(engineCore)
        {
            this.MaxLength = 100;
        }

        private void SetLoops(ref object loops)
        {
            int parsedLoops;
            // A value whose text does not parse as an integer leaves m_loops unchanged.
            if (loops != null && Int32.TryParse(loops.ToString(), out parsedLoops))
                m_loops = parsedLoops;
        }
        private object GetLoops()
        {
            return m_loops;
        }

        private void SetPlayOnce(ref object playOnce)
        {
            // The unboxing cast throws unless the value is a boxed bool.
            m_playOnce = (bool)playOnce;
        }
        private object GetPlayOnce()
        {
            return m_playOnce;
        }

        private void TogglePlay()
        {
            if (isPlaying)
            {
                this.Stop();
            }
            else
            {
                this.Play();
            }
        }

         private void SetStartStop(ref object startStop)
         {
             this.StartStop = (Vector2)startStop;
         }
         private object GetStartStop()
         {
             return this.StartStop;
         }



        private bool isPlaying = false;

        private bool startOn = false;


        private void SetStartOn(ref object startStop)
         {
             this.startOn = (bool)startStop;
             // Setting true starts playback at once. Setting false does not stop it.
             if (startOn)
             {
                 this.Play();
             }
         }
         private object GetStartOn()
         {
             return this.startOn;
         }




         private int m_loops;
         private bool m_playOnce;
         


        // Public methods
        public Dictionary<EntityProperty, List<KeyFrame>> GetAllKeyframes()
        {
            return this.KeyFrames;
        }

        /// <summary>
        /// Finds the keyframe at or before the frame (k1), the keyframe after it (k2), and the
        /// fraction between them. It returns false only when the list is empty.
        /// </summary>
        private bool getNearestLeft(List<KeyFrame> keyFrames, Int32 currrentFramePosition, ref KeyFrame k1, ref KeyFrame k2, ref float procent)
        {
            if (keyFrames.Count == 0)
            {
                procent = 0f;
                k1 = k2 = null;
                return false;
            }

            if (keyFrames.Count == 1)
            {
                procent = 0f;
                k1 = k2 = keyFrames[0];
                return true;
            }

            // With exactly two keyframes, the pair is taken in list order whatever the position:
            // frames 0 and 10 at position 4 give procent 0.4.
            if (keyFrames.Count == 2)
            {
                k1 = keyFrames[0];
                k2 = keyFrames[1];
            }
            else
            {
                // k1 defaults to the first keyframe and is replaced by the closest one at or
                // before the position. Index 0 is not checked in the loop, but it is already the
                // default.
                k1 = keyFrames[0];
                Int32 minLeft = Int32.MaxValue;

                for (int i = keyFrames.Count - 1; i >= 1; i--)
                {
                    if ((keyFrames[i].Frame <= currrentFramePosition) && ((currrentFramePosition - keyFrames[i].Frame) < minLeft))
                    {
                        k1 = keyFrames[i];
                        minLeft = currrentFramePosition - k1.Frame;
                    }
                }

                // k2 defaults to the last keyframe. Past every keyframe it stays there: frames 0,
                // 10 and 20 at position 25 give k1 = k2 = frame 20.
                k2 = keyFrames[keyFrames.Count - 1];
                Int32 minRight = Int32.MaxValue;

                for (int i = keyFrames.Count - 1; i >= 0; i--)
                {
                    if ((keyFrames[i].Frame > currrentFramePosition) && (keyFrames[i].Frame - currrentFramePosition < minRight))
                    {
                        k2 = keyFrames[i];
                        minRight = k2.Frame - currrentFramePosition;
                    }
                }
            }

            // The same keyframe on both sides means the value is held, with no interpolation.
            if (k1 == k2)
            {
                procent = 0;
                return true;
            }

            Int32 startKeyframePosition = k1.Frame;
            Int32 startKeyframePositionNext = k2.Frame;

            if (startKeyframePositionNext < startKeyframePosition)
            {
                startKeyframePosition = k1.Frame;
                startKeyframePositionNext = k2.Frame;
            }

            // Frames 0, 10 and 20 at position 15 give k1 = 10 and k2 = 20, so procent = 5 / 10 =
            // 0.5.
            Int32 framePositionNow = currrentFramePosition - startKeyframePosition;
            procent = (float)framePositionNow / (float)(startKeyframePositionNext - startKeyframePosition);

            return true;
        }

        public void UpdateFrameState()
        {
            this.UpdateFrameState(this.CurrentFramePosition);
        }

        /// <summary>
        /// Lists without keyframes are skipped. Every other property is set from its surrounding
        /// pair.
        /// </summary>
        public void UpdateFrameState(Int32 currentFramePosition)
        {

            foreach (KeyValuePair<EntityProperty, List<KeyFrame>> pair in this.KeyFrames)
            {
                if (pair.Value.Count > 0)
                {
                    
                    KeyFrame keyFrame1 = null;
                    KeyFrame keyFrame2 = null;
                    float procent = 0;

                    if (getNearestLeft(pair.Value, currentFramePosition, ref keyFrame1, ref keyFrame2, ref procent))
                    {
                        keyFrame1.Submit(keyFrame2, procent);
                    }
                } 

            }
        }

        public void Play()
        {
            this.isPlaying = true;
        }


        public bool IsPlaying()
        {
            return isPlaying;
        }

        public void Pause()
        {

        }

        public void Stop()
        {
            this.isPlaying = false;
        }

        public override void Update()
        {
            // Components update before this animation's own frame step.
            for (int i = 0; i < this.Components.Count; i++)
            {
                this.Components[i].Update();
            }

            this.OnUpdate();

        }
        public override void OnUpdate()
        {
            if (isPlaying)
            {
                // The current frame is applied before advancing, so frame 0 is rendered first.
                this.UpdateFrameState(this.CurrentFramePosition);

                // The prefix increment yields the value passed to the setter, not the clamped one.
                // With MaxLength 100, frame 100 becomes 101, which is greater than 100, so the
                // frame resets to 0. That gives 101 applied frames per cycle.
                if (++this.CurrentFramePosition > this.MaxLength)
                {
                    this.CurrentFramePosition = 0;
                    
                    // Without play-once, playback loops from 0 indefinitely.
                    if(m_playOnce)
                    {
                        this.Stop();
                        this.Trigger("OnEnded");
                    }
                }
            }

        }
    }
}
