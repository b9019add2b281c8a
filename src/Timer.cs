/*
 * A countdown timer: currentTime starts at totalTime, and update subtracts scaled elapsed game
 * time while the timer runs. It counts as up only once the value drops below zero. The weight and
 * fraction methods turn the remaining time into ratios.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    public class Timer
    {
        bool beenInitialised;
        public double totalTime;
        public double currentTime;
        public bool isRunning;

        /// <summary>
        /// Any object the caller stores with the timer; the timer itself never reads it.
        /// </summary>
        public object linkedObject;

        public Timer(double pTotalTime, bool pStartTiming = false, object ob = null)
        {
            totalTime = pTotalTime;
            currentTime = totalTime;
            isRunning = pStartTiming;
            linkedObject = ob;
            beenInitialised = true;
        }

        public void start()
        {
            isRunning = true;
        }

        public void stop()
        {
            isRunning = false;
        }

        /// <summary>
        /// Restores the full time and leaves isRunning as it was.
        /// </summary>
        public void reset()
        {
            currentTime = totalTime;
        }

        public void resetTo(double resetVal)
        {
            currentTime = resetVal;
        }

        //Changes both totalTime and currentTime to the reset value
        public void completeResetTo(double resetVal)
        {
            currentTime = resetVal;
            totalTime = resetVal;
        }

        public bool timeUp()
        {
            // Strictly below zero, so a value of exactly zero is not yet up.
            return currentTime < 0;
        }

        public float getCompletedWeight()
        {
            // The share of time elapsed: total 2 and current 0.5 give 0.75. Once time is up,
            // current is negative, so the result goes slightly above 1. With a total of zero, the
            // floating-point division gives NaN.
            return (float)((totalTime - currentTime) / totalTime);
        }

        public float getFraction()
        {
            // The remaining share squared: 0.5 left of 2 is 0.25, which squares to 0.0625.
            return (float)(currentTime * currentTime / (totalTime * totalTime));
        }

        public void update(GameTime gametime, float speedModifier = 1f)
        {
            if (!beenInitialised)
            {
                throw new Exception("Error: Timer has not been initialised yet");
            }
            else
            {
                // Subtraction stops after the first step below zero, so currentTime ends at a
                // small negative value. A speedModifier of 2 counts down twice as fast.
                if (isRunning && !timeUp())
                {
                    currentTime -= gametime.ElapsedGameTime.TotalSeconds * speedModifier;
                }
            }
        }
    }
}
