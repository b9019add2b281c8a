using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    /// <summary>
    /// A grid of danger values over the screen, one cell per Ai.MAP_CHUNK_SIZE_X by
    /// Ai.MAP_CHUNK_SIZE_Y pixels; lower is safer. A background thread keeps calling update(),
    /// which subclasses override to stamp their sources after the base has decayed the grid.
    /// </summary>
    public class InfluenceMap
    {
        public const int SCREEN_X = GameConstants.RENDER_AREA_X;
        public const int SCREEN_Y = GameConstants.RENDER_AREA_Y;

        public float[,] mapValues;
        /// <summary>The largest value after the last decay.</summary>
        public float maxValue;
        public volatile bool abortThread;

        private readonly float decayRate;
        private readonly Texture2D texture;
        private readonly int pollsBetweenUpdates;
        private int pollsToWait;
        private volatile bool run;
        private Thread thread;

        /// <param name="decayRate">Factor each value is multiplied by on every update.</param>
        /// <param name="pollsBetweenUpdates">Polls of the worker (about 17 ms apart) skipped between
        /// two updates; 0 updates on every poll.</param>
        public InfluenceMap(int dimensionsX, int dimensionsY, float decayRate, Texture2D texture, int pollsBetweenUpdates)
        {
            // 900 / 24 leaves a part row at the bottom of the screen; paths traced down there are
            // stamped too, so the grid gets one row more.
            mapValues = new float[dimensionsX, dimensionsY + 1];
            this.decayRate = decayRate;
            this.texture = texture;
            this.pollsBetweenUpdates = pollsBetweenUpdates;
        }

        /// <summary>
        /// While true the worker updates the map. Setting it starts the worker if none is running,
        /// also after endThread (Ai's finalizer ends the threads of the maps in use).
        /// </summary>
        public bool runThread
        {
            get { return run; }
            set
            {
                run = value;
                if (value && (thread == null || abortThread))
                {
                    if (thread != null) thread.Join();
                    abortThread = false;
                    thread = new Thread(threadMethod) { IsBackground = true, Name = GetType().Name };
                    thread.Start();
                }
            }
        }

        protected virtual void threadMethod()
        {
            while (!abortThread)
            {
                if (runThread)
                {
                    update();
                }
                Thread.Sleep(17);
            }
        }

        /// <summary>
        /// Returns false between updates. On an update it decays every value, records maxValue and
        /// returns true, telling the subclass to stamp its sources.
        /// </summary>
        public virtual bool update()
        {
            if (pollsToWait-- > 0)
            {
                return false;
            }
            pollsToWait = pollsBetweenUpdates;
            float[,] values = mapValues;
            float max = float.MinValue;
            for (int i = 0; i < values.GetLength(0); i++)
            {
                for (int j = 0; j < values.GetLength(1); j++)
                {
                    values[i, j] *= decayRate;
                    max = Math.Max(max, values[i, j]);
                }
            }
            maxValue = max;
            return true;
        }

        /// <summary>
        /// Ends the worker after its current poll.
        /// </summary>
        public void endThread()
        {
            abortThread = true;
        }

        public void draw(SpriteBatch batch)
        {
            draw(batch, maxValue);
        }

        /// <summary>
        /// Tints each cell red, fully at fullValue or more.
        /// </summary>
        public void draw(SpriteBatch batch, float fullValue)
        {
            float[,] values = mapValues;
            for (int i = 0; i < values.GetLength(0); i++)
            {
                for (int j = 0; j < values.GetLength(1); j++)
                {
                    if (values[i, j] > 0 && fullValue > 0)
                    {
                        batch.Draw(texture, new Rectangle(i * Ai.MAP_CHUNK_SIZE_X, j * Ai.MAP_CHUNK_SIZE_Y, Ai.MAP_CHUNK_SIZE_X, Ai.MAP_CHUNK_SIZE_Y),
                            Color.Red * Math.Min(values[i, j] / fullValue, 1f));
                    }
                }
            }
        }
    }
}
