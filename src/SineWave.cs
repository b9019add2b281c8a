/*
 * After each update, Value is sin(phase) * amplitude + 1, so it swings around 1: with amplitude
 * 0.2 it stays between 0.8 and 1.2. The value given to the constructor lasts only until the first
 * update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    public class SineWave
    {
        private float count, amplitude, frequency;

        private float _value = 1;

        public float Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public SineWave(float value, float amplitude, float frequency)
        {
            this._value = value;
            this.amplitude = amplitude;
            this.frequency = frequency;
            this.count = 0;
        }

        public void update()
        {
            // The phase grows by frequency times 1.4 per call, not per second, and is wrapped by
            // 2π to keep the float small.
            this.count += this.frequency * 1.4f;

            this.Value = (float)(Math.Sin(this.count) * this.amplitude + 1);

            if(count > 2 * (float)Math.PI)
            {
                count -= 2 * (float)Math.PI;
            }
        }

        /// <summary>
        /// Only the phase goes back to zero; Value keeps its last figure until the next update.
        /// </summary>
        public void reset()
        {
            this.count = 0;
        }
    }
}
