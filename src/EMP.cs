/*
 * Electric bolts arc from the firing tank to every other living tank, to each sprite in the four
 * lists it was given, to the plane when it is on screen, and to a growing number of random points.
 * placeBolts rebuilds all bolts and the buzz rings around targets. It runs once in the constructor
 * and then each time the short bolt timer expires, but a half-step counter lets only every second
 * call rebuild. update runs the 3.6-second duration timer three times faster once the firer is
 * dead, then puts the effect on the game's delete list. draw paints a shadow pass under the main
 * pass, and Draw2 separately tiles random noise across the screen with the same transparency.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    /// <summary>
    /// Electric bolts arcing from the firing tank to the other tanks, mines, mervs, missiles, crates and the plane.
    /// Also used as a start screen effect.
    /// </summary>
    public class EMP : Sprite
    {
        private Texture2D bolt1;
        private Texture2D bolt2;
        private Texture2D noise;
        /// <summary>
        /// Static, so all EMP instances share one line texture, and each constructor overwrites it.
        /// </summary>
        private static Texture2D lineTexture;
        
        private Timer EMPDurationTimer;
        private Timer boltChangeTimer;
        private const float UPDATE_RATE = 0.5f;
        /// <summary>
        /// Starts at 1 so the first call from the constructor builds bolts immediately.
        /// </summary>
        private float updateCount = 1;
        private float scaleFactor = 1;
        /// <summary>
        /// Recomputed in update before any draw, so the starting value of 255 is never used.
        /// </summary>
        private float transparency = 255;

        public TankSprite firedBy;
        private TankSprite[] tanks;
        private Plane plane;

        private List<Bolt> bolts = new List<Bolt>();
        private List<Buzz> buzzes = new List<Buzz>();

        /// <summary>
        /// Holds references to the caller's lists, not copies, so each rebuild sees the mines,
        /// mervs, missiles and crates that exist at that moment.
        /// </summary>
        private List<List<Sprite>> effectedSprites = new List<List<Sprite>>();

        private bool startScreenEMP = false;

        public EMP(Texture2D bolt1, Texture2D bolt2, Texture2D line, TankSprite[] tanks, Random rand, Texture2D noise, Vector2 position, TankSprite firedBy, List<Sprite> mines, List<Sprite> mervs, List<Sprite> missiles, List<Sprite> crates, Plane plane, bool startScreenEMP)
        {
            EMPDurationTimer = new Timer(3.6f, false, null);
            boltChangeTimer = new Timer(0.05142857006617955, false, null);
            this.bolt1 = bolt1;
            this.bolt2 = bolt2;
            this.tanks = tanks;
            lineTexture = line;
            this.noise = noise;
            this.startScreenEMP = startScreenEMP;
            this.plane = plane;

            effectedSprites.Add(mines);
            effectedSprites.Add(mervs);
            effectedSprites.Add(missiles);
            effectedSprites.Add(crates);

            this.firedBy = firedBy;

            EMPDurationTimer.start();
            boltChangeTimer.start();

            placeBolts();

            SoundMgr.slidingPlaySound(SoundEffectType.emp, firedBy.position.X);
            if (!startScreenEMP)
                Game1.addInterestingEventToReplay(0.45f);
        }

        private void placeBolts()
        {
            if (updateCount >= 1)
            {
                // Grows linearly from 0.5 to 1.0 as currentTime goes from 0 to totalTime; halfway
                // through it is 0.75.
                scaleFactor = (float)((EMPDurationTimer.currentTime * 0.5) / EMPDurationTimer.totalTime + 0.5);
                if (startScreenEMP)
                    scaleFactor *= 2;

                bolts.Clear();
                buzzes.Clear();
                List<Vector2> startPos = new List<Vector2>();
                List<Vector2> endPos = new List<Vector2>();
                // The firing tank and dead tanks get no bolt aimed at them.
                for (int i = 0; i < tanks.Length; ++i)
                {
                    if (tanks[i] != firedBy && !tanks[i].Dead)
                    {
                        startPos.Add(firedBy.position);
                        endPos.Add(tanks[i].position);
                    }
                }
                foreach (List<Sprite> currentList in effectedSprites)
                {
                    foreach (Sprite currentItem in currentList)
                    {
                        startPos.Add(firedBy.position);
                        endPos.Add(currentItem.position);

                        // Crates arriving through a portal use the portal's approximate scale
                        // times 1.6 while it is visible, 1.4 once the crate is fading in, and 0
                        // before that, which gives a zero-size buzz; other sprites use 1.
                        float sizeDetach = 1f;
                        if (currentItem is Crate)
                        {
                            Crate crt = currentItem as Crate;
                            if (crt.isPortalling)
                            {
                                if (crt.portal.portalAlpha > 0.1f)
                                    sizeDetach = crt.portal.ApproxCurrentScale * 1.6f;
                                else if (crt.portal.timer.getCompletedWeight() > Crate.CRATE_APPEAR_TIME_WEIGHT)
                                    sizeDetach = 1.4f;
                                else
                                    sizeDetach = 0;
                            }
                            else
                                sizeDetach = 1.4f;
                        }

                        // The buzz size is a random value from 0.2 to 0.3 times the crate factor
                        // and scaleFactor; a random angle sets its rotation.
                        buzzes.Add(new Buzz(currentItem, ((float)Game1.random.NextDouble() * 0.1f + 0.2f) * sizeDetach * scaleFactor, (float)Game1.random.NextDouble() * (float)Math.PI * 2));
                    }
                }
                if (plane != null && Game1.isOnScreen(plane.position) && plane.isActive)
                {
                    startPos.Add(firedBy.position);
                    endPos.Add(plane.position);
                    // The plane gets a larger buzz, from 0.4 to 0.7 times scaleFactor.
                    buzzes.Add(new Buzz(plane, ((float)Game1.random.NextDouble() * 0.3f + 0.4f) * scaleFactor, (float)Game1.random.NextDouble() * (float)Math.PI * 2));
                }

                // Adds stray bolts, int(30 × currentTime / totalTime) of them, for example 15 at
                // the halfway point; their ends fall anywhere in an area that reaches one render
                // width or height past each screen edge.
                for (int i = 0; i < (int)(30 * EMPDurationTimer.currentTime / EMPDurationTimer.totalTime); ++i)
                {
                    startPos.Add(firedBy.position);
                    endPos.Add(new Vector2(Game1.random.Next(-Game1.RENDER_AREA_X, Game1.RENDER_AREA_X * 2),
                        Game1.random.Next(-Game1.RENDER_AREA_Y, Game1.RENDER_AREA_Y * 2)));
                }

                for (int k = 0; k < startPos.Count && k < endPos.Count; ++k)
                {
                    Vector2 begin = startPos[k];
                    Vector2 end = endPos[k];
                    bool endNotReached = false;
                    int timeout = 0;
                    // Do first bolt.
                    Bolt lastBolt = new Bolt(begin, end, Vector2.Normalize(end - begin), Game1.random, out endNotReached, scaleFactor / 1.5f, lineTexture);
                    bolts.Add(lastBolt);
                    List<Bolt> lastBoltsAdded = new List<Bolt>();
                    lastBoltsAdded.Add(lastBolt);
                    // Builds the bolt as branching generations, up to 50 of them. Bolt reports a
                    // flag through endNotReached, and each new child overwrites it, so the last
                    // child built in a generation decides whether the loop goes on.
                    while (!endNotReached && timeout < 50)
                    {
                        timeout++;
                        List<Bolt> newBoltsAdded = new List<Bolt>();
                        // Above, get the bolts added last time. Here we enumerate over them to add in the new bolts.
                        foreach (Bolt currentBolt in lastBoltsAdded)
                        {
                            // int(rand × 2.5) gives 0 or 1 with 40% chance each and 2 with 20%
                            // chance.
                            int newBoltCount = (int)(Game1.random.NextDouble() * 2.5f);
                            // The first parent in a generation always gets a child, so a
                            // generation is never empty while the loop runs.
                            if (newBoltCount == 0 && newBoltsAdded.Count == 0)
                                newBoltCount = 1;
                            // A split that would make each child thinner than 0.1 becomes a single
                            // child instead.
                            if (newBoltCount == 2 && currentBolt.scale / newBoltCount < 0.1f)
                                newBoltCount = 1;
                            // A parent with no children is marked as a branch end by switching it
                            // to the second bolt texture.
                            if (newBoltCount == 0)
                                currentBolt.tex = bolt2;
                            for (int i = 0; i < newBoltCount; ++i)
                            {
                                lastBolt = new Bolt(currentBolt.endPos, end, Vector2.Normalize(end - currentBolt.endPos), Game1.random, out endNotReached, currentBolt.scale / newBoltCount, lineTexture);
                                bolts.Add(lastBolt);
                                newBoltsAdded.Add(lastBolt);
                                if (endNotReached)
                                {
                                    // When a child reports the flag, an extra bolt is added from
                                    // its end straight to the target, using the second bolt
                                    // texture.
                                    bolts.Add(new Bolt(lastBolt.endPos, end, currentBolt.scale / newBoltCount, bolt2));
                                }
                            }
                        }
                        lastBoltsAdded = newBoltsAdded;
                    }
                }
                endPos.Clear();
                startPos.Clear();

                // Every tank gets a buzz, including dead ones; only a living firer gets the larger
                // 0.5 to 0.7 size, and the start screen enlarges all tank buzzes by 25%.
                for (int i = 0; i < tanks.Length; i++)
                {
                    if (tanks[i] == firedBy && !tanks[i].Dead)
                        buzzes.Add(new Buzz(tanks[i], ((float)Game1.random.NextDouble() * 0.2f + 0.5f) * scaleFactor * (startScreenEMP ? 1.25f : 1), (float)Game1.random.NextDouble() * (float)Math.PI * 2));
                    else
                        buzzes.Add(new Buzz(tanks[i], ((float)Game1.random.NextDouble() * 0.2f + 0.3f) * scaleFactor * (startScreenEMP ? 1.25f : 1), (float)Game1.random.NextDouble() * (float)Math.PI * 2));
                }

                // Subtracting 1 and then adding the 0.5 rate below leaves 0.5, so the next call
                // skips and the one after rebuilds.
                updateCount--;
            }
            updateCount += UPDATE_RATE;
        }

        public void setInactive()
        {
            Game1.deleteList.Add(this);
        }

        public override void update(GameTime gameTime)
        {
            // A dead firer makes the effect run out three times as fast.
            EMPDurationTimer.update(gameTime, firedBy.Dead ? 3 : 1);

            boltChangeTimer.update(gameTime, 1);
            // The sine argument runs from 0 to about 2.64 radians, so transparency rises from 0 to
            // a peak of 0.7 and falls back to about 0.34 when the timer ends.
            transparency = (float)(0.7 * Math.Sin(EMPDurationTimer.currentTime * 2.641592653589793 / EMPDurationTimer.totalTime)); // 2.6416

            if (EMPDurationTimer.timeUp())
                setInactive();

            if (boltChangeTimer.timeUp())
            {
                // Resetting before placeBolts restarts the interval for the next rebuild attempt.
                boltChangeTimer.reset();
                placeBolts();
            }
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            // Order matters: the Draw2 bolts and 1.1-scale black buzzes go down first as a
            // backing, and the normal bolts and buzzes are drawn over them.
            foreach (Bolt currentBolt in bolts)
            {
                currentBolt.Draw2(spriteBatch, transparency);
            }

            foreach (Buzz currentBuzz in buzzes)
            {
                currentBuzz.Draw(spriteBatch, bolt1, 1.1f, Color.Black);
            }

            foreach (Bolt currentBolt in bolts)
            {
                currentBolt.Draw(spriteBatch, transparency);
            }

            foreach (Buzz currentBuzz in buzzes)
            {
                currentBuzz.Draw(spriteBatch, bolt1, 1, new Color(255, 255, transparency, 255));
            }
        }

        /// <summary>
        /// Draws the noise that appears on the screen when the EMP effect is on.
        /// </summary>
        public void Draw2(SpriteBatch spriteBatch)
        {
            // Tiles 64-pixel squares over a 1600 by 900 area, 25 columns by 15 rows, each cut from
            // a random offset in the noise texture so the pattern changes every frame.
            for (int i = 0; i < 1600; i += 64)
            {
                for (int j = 0; j < 900; j+= 64)
                {
                    spriteBatch.Draw(noise, new Vector2(i, j), new Rectangle(Game1.draw_random.Next(64), Game1.draw_random.Next(64), 64, 64), new Color(255, 255, 255, transparency));
                }
            }
        }

        public static void drawLine(SpriteBatch spriteBatch, Vector2 posA, Vector2 posB, Color col, float scale, Texture2D lineTexture)
        {
            // Stretches the line texture across the two points: it is centred on their midpoint,
            // rotated to their direction, and scaled on x by length over texture width so it spans
            // the gap exactly, with scale setting the thickness.
            Vector2 center = (posA + posB) / 2;
            Vector2 diff = posA - posB;
            float length = diff.Length();
            float angle = (float)Math.Atan2(diff.Y, diff.X);
            spriteBatch.Draw(lineTexture, center, null, col, angle, new Vector2(lineTexture.Width / 2f, lineTexture.Height / 2f), new Vector2(length / lineTexture.Width, scale), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Similar to drawLine, just with a longer length.
        /// </summary>
        public static void drawLine2(SpriteBatch spriteBatch, Vector2 posA, Vector2 posB, Color col, float scale, Texture2D lineTexture)
        {
            Vector2 center = (posA + posB) / 2;
            Vector2 diff = posA - posB;
            float length = diff.Length();
            float angle = (float)Math.Atan2(diff.Y, diff.X);
            // Besides the 3 extra pixels of length, the thickness is doubled, so a 100-pixel gap
            // on a 10-pixel texture scales x by 10.3 instead of 10.
            spriteBatch.Draw(lineTexture, center, null, col, angle, new Vector2(lineTexture.Width / 2f, lineTexture.Height / 2f), new Vector2((length + 3f) / lineTexture.Width, 2 * scale), SpriteEffects.None, 0);
        }
    }
}
