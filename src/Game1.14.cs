using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ionic.Zip;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Newtonsoft.Json;

namespace RoboCritters
{
	public partial class Game1 : Game
	{
		private void drawGame(GameTime time)
		{
			// Nothing is drawn until an update has finished, so the frame never shows state that
			// update has not yet prepared.
			if (this.gameUpdateDone)
			{
				// num scales many of the fixed overlay positions and text sizes below; changing it
				// moves all of them together.
				float num = 1.171875f;
				// The alpha map and craters are finalised before any drawing because the landscape
				// pass below masks with landscape.alphaMap and must see this frame's craters.
				this.landscape.clearAlphaMapIfRequired(this.spriteBatch, base.GraphicsDevice);
				this.landscape.finaliseCraters(base.GraphicsDevice, this.spriteBatch);
				if (GameVariables.landscapeType == LandscapeType.WildWest)
				{
					Texture2D bgTex = this.landscape.getBgTex();
					// Each source strip is 1/32 of the backdrop height, rounded up, so 32 strips
					// always cover it. A 900-pixel backdrop gives 29-pixel strips.
					this.hazeBlockHeight = (int)Math.Ceiling((double)((float)bgTex.Height / 32f));
					// The destination strip height is fixed at 29, since Math.Ceiling(28.125) is
					// 29.
					this.hazeBlockHeight2 = (int)Math.Ceiling(28.125);
					// The haze phase only advances while nobody has paused, so the heat shimmer
					// freezes during a pause.
					if (Game1.pausedBy == -1)
					{
						this.hazeCount += this.hazeFrequency;
						// The phase is wrapped into [0, 2π) so the float never grows large enough
						// to lose precision in Math.Sin.
						if (this.hazeCount >= (float)Math.PI * 2f)
						{
							this.hazeCount %= (float)Math.PI * 2f;
						}
					}
					for (int i = 0; i < this.hazeDivision; i++)
					{
						// Neighbouring strips are 0.2π apart in phase, so the sway ripples down
						// the backdrop instead of moving as one block.
						float num2 = this.hazeCount + ((float)Math.PI * (float)i * 0.2f);
						// The sway amplitude grows with strip index by (i + hazeDivision) * 0.5 /
						// hazeDivision. With 32 strips that factor runs from 0.5 at the top to
						// about 0.98 at the bottom. The source rectangle is 60 pixels wider and
						// starts at -30, and the destination is shifted left by 30, so the
						// sideways sway never exposes the edge of the strip.
						this.spriteBatch.Draw(bgTex, new Rectangle((int)((float)Math.Sin((double)num2) * this.hazeAmplitude * (float)(i + this.hazeDivision) * 0.5f / (float)this.hazeDivision - 30f), i * this.hazeBlockHeight2, 1660, this.hazeBlockHeight2), new Rectangle(-30, i * this.hazeBlockHeight, bgTex.Width + 60, this.hazeBlockHeight), this.backgroundColor);
					}
				}
				else
				{
					this.spriteBatch.Draw(this.landscape.getBgTex(), this.screenSize, this.backgroundColor);
				}
				if (GameVariables.landscapeType == LandscapeType.Woodland && (GameVariables.typeOfLevel != TypeOfLevel.Preset || !Landscape.isLevelCavern()))
				{
					// Only the first 5/6 of the clouds are drawn here, behind the tanks and
					// landscape; the rest are drawn later in front. Integer division means 12
					// clouds split as 10 behind and 2 in front.
					for (int j = 0; j < this.clouds.Length * 5 / 6; j++)
					{
						this.spriteBatch.Draw(this.cloudPIC, this.clouds[j].position, null, Color.White, this.clouds[j].rotation, new Vector2((float)(this.cloudPIC.Width / 2), (float)(this.cloudPIC.Height / 2)), this.clouds[j].scale, SpriteEffects.None, 0f);
					}
				}
				if (GameVariables.landscapeType == LandscapeType.Gothic)
				{
					for (int k = 0; k < this.mist.Length * 5 / 6; k++)
					{
						this.spriteBatch.Draw(this.mistPIC, this.mist[k].position, null, Color.White, this.mist[k].rotation, new Vector2((float)(this.mistPIC.Width / 2), (float)(this.mistPIC.Height / 2)), this.mist[k].scale, SpriteEffects.None, 0f);
					}
				}
				else if (GameVariables.landscapeType == LandscapeType.Winter)
				{
					Vector2 vector = new Vector2((float)(this.snowPIC.Width / 2), (float)(this.snowPIC.Height / 2));
					for (int l = 0; l < this.snow.Length; l++)
					{
						this.spriteBatch.Draw(this.snowPIC, this.snow[l].position, null, Color.White, this.snow[l].rotation, vector, this.snow[l].scale, SpriteEffects.None, 0f);
					}
				}
				for (int m = 0; m < Game1.EMPs.Count; m++)
				{
					Game1.EMPs[m].draw(this.spriteBatch);
				}
				this.drawParticles(time);
				for (int n = 0; n < Game1.smokeParticles.Count; n++)
				{
					if (Game1.smokeParticles[n].isActive)
					{
						this.spriteBatch.Draw(this.smokePIC, Game1.smokeParticles[n].position, null, Game1.smokeParticles[n].transparencyColor, Game1.smokeParticles[n].rotation, new Vector2((float)(this.smokePIC.Width / 2), (float)(this.smokePIC.Height / 2)), Game1.smokeParticles[n].scale, SpriteEffects.None, 0f);
					}
				}
				for (int num3 = 0; num3 < Game1.smallParticles.Count; num3++)
				{
					if (Game1.smallParticles[num3].isActive)
					{
						this.spriteBatch.Draw(this.smallParticlePIC, Game1.smallParticles[num3].position, null, Game1.smallParticles[num3].color, Game1.smallParticles[num3].rotation, new Vector2((float)(this.smallParticlePIC.Width / 2), (float)(this.smallParticlePIC.Height / 2)), Game1.smallParticles[num3].scale, SpriteEffects.None, 0f);
					}
				}
				// Crates are drawn first, then all portal shades. An additive batch is opened only
				// if at least one crate has a portal, which avoids two batch switches in the
				// common case.
				if (this.crates.Count > 0)
				{
					bool flag = false;
					foreach (Sprite sprite in this.crates)
					{
						((Crate)sprite).draw(this.spriteBatch);
					}
					foreach (Crate crate in this.crates)
					{
						if (crate.portal != null)
						{
							flag = true;
							crate.portal.drawShade(this.spriteBatch);
						}
					}
					if (flag)
					{
						// Portal glows need additive blending, so the batch is ended and
						// restarted. It is then reopened as NonPremultiplied, the blend state the
						// following draws expect.
						this.spriteBatch.End();
						this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, default(Matrix?));
						foreach (Crate crate2 in this.crates)
						{
							if (crate2.portal != null)
							{
								crate2.portal.draw(this.spriteBatch);
							}
						}
						this.spriteBatch.End();
						this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
					}
				}
				// Tank extras are drawn before the landscape, so the ground covers whatever part
				// of them lies below the surface.
				TankSprite.drawExtra(Game1.tanks, this.spriteBatch);
				// The mask is bound before the batch that draws the landscape. Only that one
				// texture is drawn inside the shader's batch, so the alpha mask affects nothing
				// else.
				Game1.AlphaShader.Parameters["MaskTexture"].SetValue(this.landscape.alphaMap);
				this.spriteBatch.End();
				this.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
				Game1.AlphaShader.CurrentTechnique.Passes[0].Apply();
				this.spriteBatch.Draw(this.landscape.finishedLandscapeTex, Vector2.Zero, Color.White);
				this.spriteBatch.End();
				this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
				// Tanks and explosions are drawn after the landscape so they appear on top of the
				// ground.
				TankSprite.draw(Game1.tanks, this.spriteBatch);
				for (int num4 = 0; num4 < this.tinyExplosions.Count; num4++)
				{
					this.tinyExplosions[num4].draw(this.spriteBatch);
				}
				for (int num5 = 0; num5 < this.smallExplosions.Count; num5++)
				{
					this.smallExplosions[num5].draw(this.spriteBatch);
				}
				for (int num6 = 0; num6 < this.smallishExplosions.Count; num6++)
				{
					this.smallishExplosions[num6].draw(this.spriteBatch);
				}
				for (int num7 = 0; num7 < this.mediumExplosions.Count; num7++)
				{
					this.mediumExplosions[num7].draw(this.spriteBatch);
				}
				for (int num8 = 0; num8 < this.largeExplosions.Count; num8++)
				{
					this.largeExplosions[num8].draw(this.spriteBatch);
				}
				for (int num9 = 0; num9 < Game1.fireRings.Count; num9++)
				{
					Game1.fireRings[num9].draw(this.spriteBatch);
				}
				this.spriteBatch.End();
				// This batch and the next one carry the overscanOffset translation, so sonic waves
				// and projectiles are shifted by it. Batches opened later without a matrix are not
				// shifted.
				this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, new Matrix?(Matrix.CreateTranslation(new Vector3(this.overscanOffset, 0f))));
				for (int num10 = 0; num10 < Game1.SonicWaves.Count; num10++)
				{
					Game1.SonicWaves[num10].draw(this.spriteBatch);
				}
				this.spriteBatch.End();
				this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, new Matrix?(Matrix.CreateTranslation(new Vector3(this.overscanOffset, 0f))));
				foreach (Sprite sprite2 in this.bombs)
				{
					((ProjectileSprite)sprite2).draw(this.spriteBatch);
				}
				foreach (Sprite sprite3 in this.largeBombs)
				{
					((ProjectileSprite)sprite3).draw(this.spriteBatch);
				}
				foreach (Sprite sprite4 in this.missiles)
				{
					((MissileProjectileSprite)sprite4).draw(this.spriteBatch);
				}
				foreach (Sprite sprite5 in this.nukes)
				{
					((ProjectileSprite)sprite5).draw(this.spriteBatch);
				}
				foreach (Sprite sprite6 in this.mines)
				{
					((MineProjectileSprite)sprite6).draw(this.spriteBatch, Game1.cartoonFONT);
				}
				foreach (Sprite sprite7 in this.mervs)
				{
					((ProjectileSprite)sprite7).draw(this.spriteBatch);
				}
				// The additive mine pass runs only when mines exist, which saves two batch
				// switches per frame otherwise.
				if (this.mines.Count > 0)
				{
					this.spriteBatch.End();
					// This batch and the NonPremultiplied one reopened after it carry no overscan
					// translation, unlike the projectile batch they replace.
					this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, default(Matrix?));
					foreach (Sprite sprite8 in this.mines)
					{
						((MineProjectileSprite)sprite8).drawAdditive(this.spriteBatch);
					}
					this.spriteBatch.End();
					this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
				}
				// Each mine beyond an edge gets a warning marker 30 pixels above the land height
				// that getOffScreenMineLandHeights reports. The marker sits at x = 28 on the left
				// and x = 1574 on the right, and its fade follows warnScale.
				if (this.minesOffScreen(Facing.LEFT))
				{
					using (List<int>.Enumerator enumerator10 = this.getOffScreenMineLandHeights(Facing.LEFT).GetEnumerator())
					{
						while (enumerator10.MoveNext())
						{
							int num11 = enumerator10.Current;
							Color color = new Color(1f, 1f, 1f, this.warnScale);
							this.spriteBatch.Draw(this.exclamation, new Vector2(28f, (float)(num11 - 30)), null, color, 0f, new Vector2((float)(this.exclamation.Width / 2), (float)(this.exclamation.Height / 2)), 1f, SpriteEffects.None, 0f);
						}
					}
				}
				if (this.minesOffScreen(Facing.RIGHT))
				{
					using (List<int>.Enumerator enumerator10 = this.getOffScreenMineLandHeights(Facing.RIGHT).GetEnumerator())
					{
						while (enumerator10.MoveNext())
						{
							int num12 = enumerator10.Current;
							Color color2 = new Color(1f, 1f, 1f, this.warnScale);
							// The right-hand marker is mirrored so it points toward its edge.
							this.spriteBatch.Draw(this.exclamation, new Vector2(1574f, (float)(num12 - 30)), null, color2, 0f, new Vector2((float)(this.exclamation.Width / 2), (float)(this.exclamation.Height / 2)), 1f, SpriteEffects.FlipHorizontally, 0f);
						}
					}
				}
				if (Game1.plane.isActive)
				{
					this.spriteBatch.Draw(this.planePIC, Game1.plane.position, null, Color.White, Game1.plane.rotation, new Vector2((float)(this.planePIC.Width / 2), (float)(this.planePIC.Height / 2)), 1f, (Game1.plane.flyingDirection == Facing.LEFT) ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 0f);
					// The propeller shares the plane's origin. When flipped, the origin shifts by
					// the width difference so the propeller stays at the nose. propAnim at 0.5 or
					// above shifts the origin down by half the plane height to show the second
					// propeller frame.
					this.spriteBatch.Draw(Game1.planePropPIC, Game1.plane.position, new Rectangle?(Game1.plane.PropRect), Color.White, Game1.plane.rotation, new Vector2((float)(this.planePIC.Width / 2), (float)(this.planePIC.Height / 2)) - (((Game1.plane.flyingDirection == Facing.LEFT) ? Vector2.Zero : new Vector2((float)(this.planePIC.Width - Game1.planePropPIC.Width), 0f)) + ((Game1.plane.propAnim < 0.5f) ? Vector2.Zero : new Vector2(0f, (float)(this.planePIC.Height / 2)))), 1f, (Game1.plane.flyingDirection == Facing.LEFT) ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 0f);
				}
				// The rock bed strip covers rows 887 to 899 across the whole render width and is
				// drawn over the bottom of the landscape.
				this.spriteBatch.Draw(this.rockPIC, new Rectangle(0, 887, RENDER_AREA_X, 13), this.rockBedColor);
				TankSprite.drawHUDFrontAll(Game1.tanks, this.spriteBatch);
				if (GameVariables.landscapeType == LandscapeType.Woodland && (GameVariables.typeOfLevel != TypeOfLevel.Preset || !Landscape.isLevelCavern()))
				{
					// The remaining sixth of the clouds starts where the first loop stopped, so
					// each cloud is drawn exactly once per frame.
					for (int i2 = this.clouds.Length * 5 / 6; i2 < this.clouds.Length; i2++)
					{
						this.spriteBatch.Draw(this.cloudPIC, this.clouds[i2].position, null, Color.White, this.clouds[i2].rotation, new Vector2((float)(this.cloudPIC.Width / 2), (float)(this.cloudPIC.Height / 2)), this.clouds[i2].scale, SpriteEffects.None, 0f);
					}
				}
				if (GameVariables.landscapeType == LandscapeType.Gothic)
				{
					// This second mist pass draws the same first 5/6 of the mist again at alpha
					// 150, this time over the tanks.
					for (int m2 = 0; m2 < this.mist.Length * 5 / 6; m2++)
					{
						this.spriteBatch.Draw(this.mistPIC, this.mist[m2].position, null, new Color(255, 255, 255, 150), this.mist[m2].rotation, new Vector2((float)(this.mistPIC.Width / 2), (float)(this.mistPIC.Height / 2)), this.mist[m2].scale, SpriteEffects.None, 0f);
					}
				}
				for (int m3 = 0; m3 < Game1.EMPs.Count; m3++)
				{
					Game1.EMPs[m3].Draw2(this.spriteBatch);
				}
				foreach (Sprite sprite9 in this.missiles)
				{
					((MissileProjectileSprite)sprite9).drawIcons(this.spriteBatch);
				}
				// Motion blur draws with the GraphicsDevice directly, so the sprite batch is ended
				// first and reopened afterwards.
				this.spriteBatch.End();
				using (IEnumerator<MotionBlur> enumerator11 = ((IEnumerable<MotionBlur>)this.moBlur).GetEnumerator())
				{
					while (enumerator11.MoveNext())
					{
						enumerator11.Current.Draw(this.spriteBatch, base.GraphicsDevice);
					}
				}
				this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
				FloatingText.drawAll(this.spriteBatch);
				// The gap between status panels is the width left over after one 256-pixel panel
				// per player, split into numberOfPlayers + 1 equal gaps. With a width of 1600 and
				// 4 players the gap is (1600 - 1024) / 5 = 115.
				int num13 = (RENDER_AREA_X - 256 * this.numberOfPlayers) / (this.numberOfPlayers + 1);
				for (int m4 = 0; m4 < this.numberOfPlayers; m4++)
				{
					// Panel m starts after m panels and m + 1 gaps. With the numbers above, panel
					// 1 starts at 256 + 230 = 486.
					int num14 = 256 * m4 + num13 * (m4 + 1);
					Vector2 vector2 = new Vector2(67f, 23f);
					Vector2 vector3 = new Vector2(27f, 8f);
					this.spriteBatch.Draw(this.hudBack2PIC, new Vector2((float)(num14 + 14), 1f), Game1.tanks[m4].color);
					// Energy of 0 to 100 maps to 0 to 111 pixels; 7 pixels are taken off the bar
					// to make room for the end cap drawn next. At 100 energy the bar is 104 pixels
					// wide. The bar turns red while the tank is knocked down.
					this.spriteBatch.Draw(this.hudBarPIC, new Rectangle(num14 + 115, 50, (int)(Game1.tanks[m4].energy * 111f / 100f) - 7, 7), (!Game1.tanks[m4].KnockedDown) ? Color.Cyan : Color.Red);
					this.spriteBatch.Draw(this.hudBarEndPIC, new Rectangle(num14 + 115 + (int)(Game1.tanks[m4].energy * 111f / 100f) - 7, 50, 7, 7), null, (!Game1.tanks[m4].KnockedDown) ? Color.Cyan : Color.Red, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f);
					// The health bar is skipped at zero or below so no negative-width rectangle is
					// drawn. Full health (tankHealth) gives 120 - 7 = 113 pixels before the cap.
					if (Game1.tanks[m4].health > 0f)
					{
						this.spriteBatch.Draw(this.hudBarPIC, new Rectangle(num14 + 115, 27, (int)(Game1.tanks[m4].health * 120f / GameVariables.tankHealth) - 7, 10), new Color(0, 160, 0));
						this.spriteBatch.Draw(this.hudBarEndPIC, new Vector2((float)(num14 + 115 + (int)(Game1.tanks[m4].health * 120f / GameVariables.tankHealth) - 7), 27f), new Color(0, 160, 0));
					}
					if (Game1.tanks[m4].ai == null)
					{
						NetGamer netGamer = Game1.tanks[m4].netGamer;
						// A human player without a profile picture gets the generic icon tinted in
						// the tank's colour. The profile picture itself is drawn untinted.
						if (netGamer == null || netGamer.profilePic == null)
						{
							this.spriteBatch.Draw(this.playerIcon, new Rectangle(num14 + (int)vector3.X, 0 + (int)vector3.Y, 48, 48), null, Game1.tanks[m4].color, 0f, Vector2.Zero, SpriteEffects.None, 0f);
						}
						else
						{
							this.spriteBatch.Draw(Game1.tanks[m4].netGamer.profilePic, new Rectangle(num14 + (int)vector3.X, 0 + (int)vector3.Y, 48, 48), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
						}
					}
					else
					{
						this.spriteBatch.Draw(this.computerIcon, new Rectangle(num14 + (int)vector3.X, 0 + (int)vector3.Y, 48, 48), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
					}
					Color color3 = new Color(86, 144, 189);
					// The ammo bar is 107 pixels split into one segment per unit of the weapon's
					// maximum stock. A maximum of 4 gives 26.75 pixels per segment.
					int num15 = GameConstants.MaxAllowedWeapons[Game1.tanks[m4].currentWeapon];
					float num16 = 107f / (float)num15;
					// A stock of -1 marks an unlimited weapon, which fills the whole bar. Zero
					// stock draws no bar at all.
					if (Game1.tanks[m4].weaponsInStock[Game1.tanks[m4].currentWeapon] == -1)
					{
						this.spriteBatch.Draw(this.hudBarPIC, new Rectangle(num14 + 116, 41, 107, 9), color3);
					}
					else if (Game1.tanks[m4].weaponsInStock[Game1.tanks[m4].currentWeapon] > 0)
					{
						// The filled width is rounded up, so any ammo left shows at least one
						// pixel. A stock of 3 out of 4 gives ceil(80.25) = 81.
						this.spriteBatch.Draw(this.hudBarPIC, new Rectangle(num14 + 116, 41, (int)Math.Ceiling((double)((float)Game1.tanks[m4].weaponsInStock[Game1.tanks[m4].currentWeapon] * num16)), 9), color3);
					}
					this.spriteBatch.Draw(this.hudBackPIC, new Vector2((float)num14, 0f), Game1.tanks[m4].color);
					this.spriteBatch.Draw(this.hudBallsPIC, new Vector2((float)(num14 + 14), 1f), Color.White);
					// The energy lights are revealed by cropping: 110 pixels plus 30 for each full
					// 25 energy. 60 energy shows 110 + 2 * 30 = 170 pixels.
					this.spriteBatch.Draw(this.hudBalls2PIC, new Vector2((float)(num14 + 14), 1f), new Rectangle(0, 0, 110 + (int)(Game1.tanks[m4].energy / 25f) * 30, this.hudBalls2PIC.Height), Color.White);
					this.spriteBatch.Draw(this.hudShadePIC, new Vector2((float)num14, 0f), Color.White);
					if (Game1.tanks[m4].weaponsInStock[Game1.tanks[m4].currentWeapon] > 0)
					{
						for (int num17 = 1; num17 <= num15; num17++)
						{
							this.spriteBatch.Draw(this.ammoDivPic, new Vector2((float)num14 + 116f + (float)num17 * num16 - (float)this.ammoDivPic.Width + 2f, 41f), Color.White);
						}
					}
					// Every panel switches to additive blending and back, so each player costs two
					// batch switches.
					this.spriteBatch.End();
					this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, default(Matrix?));
					this.spriteBatch.Draw(this.hudAddPIC, new Vector2((float)num14, 0f), Color.White);
					if (Game1.tanks[m4].weaponsInStock[Game1.tanks[m4].currentWeapon] > 0)
					{
						for (int num18 = 1; num18 <= num15; num18++)
						{
							this.spriteBatch.Draw(this.ammoDivAddPic, new Vector2((float)num14 + 116f + (float)num18 * num16 - (float)this.ammoDivPic.Width + 2f, 41f), null, new Color(255, 255, 255, 200));
							// When a segment is wider than 9 pixels, a 1x3 sliver is stretched to
							// num16 - 8 pixels so the highlight spans the segment. 26.75-pixel
							// segments get 18.75-pixel highlights.
							if (num16 > 9f)
							{
								this.spriteBatch.Draw(this.ammoDivAddPic, new Vector2((float)num14 + 116f + (float)num18 * num16 - (float)this.ammoDivPic.Width + 2f - (num16 - 8f), 41f), new Rectangle?(new Rectangle(0, 0, 1, 3)), new Color(255, 255, 255, 255), 0f, Vector2.Zero, new Vector2(num16 - 8f, 1f), SpriteEffects.None, 0f);
							}
						}
					}
					else
					{
						// With no finite ammo in stock, a single divider sits at the right end
						// with a 99-pixel highlight before it.
						this.spriteBatch.Draw(this.ammoDivAddPic, new Vector2((float)num14 + 116f + 107f - (float)this.ammoDivPic.Width + 2f, 41f), null, new Color(255, 255, 255, 200));
						this.spriteBatch.Draw(this.ammoDivAddPic, new Vector2((float)num14 + 116f + 107f - (float)this.ammoDivPic.Width + 2f - 99f, 41f), new Rectangle?(new Rectangle(0, 0, 1, 3)), new Color(255, 255, 255, 255), 0f, Vector2.Zero, new Vector2(99f, 1f), SpriteEffects.None, 0f);
					}
					this.spriteBatch.End();
					this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
					if (!Game1.tanks[m4].Dead)
					{
						// Weapon indices 0 to 5 map to bomb, large bomb, mine, missile, merv and
						// nuke. The mine icon is drawn in three layers so its base and top can
						// take the tank's colours.
						if (Game1.tanks[m4].currentWeapon == 0)
						{
							this.spriteBatch.Draw(this.iconBombPIC, new Vector2((float)num14, 0f) + vector2, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
						if (Game1.tanks[m4].currentWeapon == 1)
						{
							this.spriteBatch.Draw(this.iconLargeBombPIC, new Vector2((float)num14, 0f) + vector2, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
						if (Game1.tanks[m4].currentWeapon == 2)
						{
							this.spriteBatch.Draw(this.iconMinePIC, new Vector2((float)num14, 0f) + vector2, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
							this.spriteBatch.Draw(this.iconMineBasePIC, new Vector2((float)num14, 0f) + vector2, null, Game1.tanks[m4].color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
							this.spriteBatch.Draw(this.iconMineTopPIC, new Vector2((float)num14, 0f) + vector2, null, Game1.tanks[m4].mineTopColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
						if (Game1.tanks[m4].currentWeapon == 3)
						{
							this.spriteBatch.Draw(this.iconMissilePIC, new Vector2((float)num14, 0f) + vector2, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
						if (Game1.tanks[m4].currentWeapon == 4)
						{
							this.spriteBatch.Draw(this.iconMervPIC, new Vector2((float)num14, 0f) + vector2, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
						if (Game1.tanks[m4].currentWeapon == 5)
						{
							this.spriteBatch.Draw(this.iconNukePIC, new Vector2((float)num14, 0f) + vector2, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
					}
					else
					{
						this.spriteBatch.Draw(this.deathIconPIC, new Vector2((float)num14, 0f) + vector2, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
					}
					string text;
					if (Game1.tanks[m4].netGamer != null)
					{
						text = Game1.tanks[m4].netGamer.GamerName;
					}
					else
					{
						text = Game1.tanks[m4].playerName;
					}
					Game1.drawName(this.spriteBatch, text, new Vector2((float)(num14 + 155), 17f), 0f, null, new float?(142f), false, new float?(0.9f), 0.2f, null, null);
					if (NetworkMgr.IsNetworkGame)
					{
						// RoundTripTime is a TimeSpan, and Milliseconds is only its millisecond
						// component, so a one-and-a-half-second ping reads as 500ms. In network
						// games netGamer is dereferenced without a null check.
						string pingText = Game1.tanks[m4].netGamer.RoundTripTime.Milliseconds.ToString();
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, pingText + "ms", new Vector2((float)(num14 + 52), 49f), Color.White, 0f, Game1.cartoonFONT.MeasureString(pingText + "ms") / 2f, 0.25f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
				}
				// The result banner appears once more than half the shop timer remains, or while
				// the second shop timer runs.
				if (1.0 - this.shopScreenTimer.currentTime / this.shopScreenTimer.totalTime > 0.5 || this.shopScreenTimer2.isRunning)
				{
					int num19 = 0;
					int num20 = -1;
					for (int m5 = 0; m5 < this.numberOfPlayers; m5++)
					{
						// Tanks that are dead or in the hurling state do not count as survivors.
						// No survivors means a draw. Otherwise the banner names the survivor with
						// the highest index, so with several survivors only the last one found is
						// shown.
						if (!Game1.tanks[m5].Dead && Game1.tanks[m5].tankstate != TankState.hurling)
						{
							num19++;
							num20 = m5;
						}
					}
					if (num19 == 0)
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_DRAW).ToUpper(), new Vector2(800f, 360f), Color.White, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_DRAW).ToUpper()) / 2f, 1f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
					else
					{
						Game1.drawTankName(this.spriteBatch, Game1.tanks[num20], new Vector2(800f, 360f), 0f, null, new float?((float)1400), false, new float?(0.9f), 1f, true, " " + Translator.theTranslator.get(LangPhrase.GENERAL_WINS).ToUpper(), null);
					}
				}
				else if (Game1.plane.appearanceTimer.isRunning && this.planeWarningSW.Value > 1f)
				{
					this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_INCOMING), new Vector2(800f, 150f * num), Color.White, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_INCOMING)) / 2f, 1f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
				}
				foreach (TankSprite tankSprite in Game1.tanks)
				{
					// Weapon icons float 80 pixels above the tank, with the pointer 28 pixels
					// below the icon.
					float num21 = -80f;
					if (!tankSprite.Dead)
					{
						// A weapon change takes priority over a crate pickup; the crate icon only
						// shows once the change icon has fully faded. Crate index 6 is the
						// jetpack, which has no weapon-change counterpart.
						if (!tankSprite.Dead && tankSprite.changedWeaponIconTranspar > 0f)
						{
							if (tankSprite.currentWeapon == 0)
							{
								this.spriteBatch.Draw(Game1.theGame.iconBombPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.changedWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconBombPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.currentWeapon == 1)
							{
								this.spriteBatch.Draw(Game1.theGame.iconLargeBombPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.changedWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconLargeBombPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.currentWeapon == 2)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMinePIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.changedWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconMinePIC), 1f, SpriteEffects.None, 0f);
								this.spriteBatch.Draw(Game1.theGame.iconMineBasePIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(tankSprite.color.ToVector3().X, tankSprite.color.ToVector3().Y, tankSprite.color.ToVector3().Z, tankSprite.changedWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconMineBasePIC), 1f, SpriteEffects.None, 0f);
								this.spriteBatch.Draw(Game1.theGame.iconMineTopPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(tankSprite.mineTopColor.ToVector3().X, tankSprite.mineTopColor.ToVector3().Y, tankSprite.mineTopColor.ToVector3().Z, tankSprite.changedWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconMineTopPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.currentWeapon == 3)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMissilePIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.changedWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconMissilePIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.currentWeapon == 4)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMervPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.changedWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconMervPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.currentWeapon == 5)
							{
								this.spriteBatch.Draw(Game1.theGame.iconNukePIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.changedWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconNukePIC), 1f, SpriteEffects.None, 0f);
							}
							this.spriteBatch.Draw(Game1.theGame.pointyBitPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21 + 28f), null, new Color(1f, 1f, 1f, tankSprite.changedWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.pointyBitPIC), 1f, SpriteEffects.None, 0f);
						}
						else if (tankSprite.crateWeaponIconTranspar > 0f)
						{
							if (tankSprite.crateLastWeaponCollected == 0)
							{
								this.spriteBatch.Draw(Game1.theGame.iconBombPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconBombPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.crateLastWeaponCollected == 1)
							{
								this.spriteBatch.Draw(Game1.theGame.iconLargeBombPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconLargeBombPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.crateLastWeaponCollected == 2)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMinePIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconMinePIC), 1f, SpriteEffects.None, 0f);
								this.spriteBatch.Draw(Game1.theGame.iconMineBasePIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(tankSprite.color.ToVector3().X, tankSprite.color.ToVector3().Y, tankSprite.color.ToVector3().Z, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconMineBasePIC), 1f, SpriteEffects.None, 0f);
								this.spriteBatch.Draw(Game1.theGame.iconMineTopPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(tankSprite.mineTopColor.ToVector3().X, tankSprite.mineTopColor.ToVector3().Y, tankSprite.mineTopColor.ToVector3().Z, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconMineTopPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.crateLastWeaponCollected == 3)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMissilePIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconMissilePIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.crateLastWeaponCollected == 4)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMervPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconMervPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.crateLastWeaponCollected == 5)
							{
								this.spriteBatch.Draw(Game1.theGame.iconNukePIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.iconNukePIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tankSprite.crateLastWeaponCollected == 6)
							{
								this.spriteBatch.Draw(Game1.theGame.jetPackPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.jetPackPIC), 1f, SpriteEffects.None, 0f);
							}
							this.spriteBatch.Draw(this.iconWhiteFrame, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21), null, new Color(1f, 1f, 1f, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(this.iconWhiteFrame), 1f, SpriteEffects.None, 0f);
							this.spriteBatch.Draw(Game1.theGame.pointyBitPIC, new Vector2(tankSprite.drawPosition.X, tankSprite.drawPosition.Y + num21 + 28f), null, new Color(1f, 1f, 1f, tankSprite.crateWeaponIconTranspar), 0f, tankSprite.getCentreOrigin(Game1.theGame.pointyBitPIC), 1f, SpriteEffects.None, 0f);
						}
					}
				}
				if (Game1.replayMode)
				{
					this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, "R", new Vector2(120f * num, 120f * num), new Color(255, 0, 0, 180), 0f, Game1.cartoonFONT.MeasureString("R") / 2f, 1.75f * (this.optionScale * 1.2f), SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					if (!this.skipReplayCountdownTimer.isRunning)
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, "Skip", new Vector2(1600f - 134f * num, 95f * num), new Color(255, 255, 255, 180), 0f, Game1.cartoonFONT.MeasureString("Skip") / 2f, 0.75f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
						this.spriteBatch.Draw(this.buttonAPIC, new Vector2(1600f - 134f * num, 150f * num), null, new Color(255, 255, 255, 220), 0f, new Vector2((float)(this.buttonAPIC.Width / 2), (float)(this.buttonAPIC.Height / 2)), 0.95f, SpriteEffects.None, 0f);
						if (this.replaySkipVotes.Count > 0)
						{
							this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, this.replaySkipVotes.Count + " Votes", new Vector2(1600f - 134f * num, 200f * num), new Color(255, 0, 0, 240), 0f, Game1.cartoonFONT.MeasureString(this.replaySkipVotes.Count + " Votes") / 2f, 0.75f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
						}
					}
					else
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, "Skipping..", new Vector2(1600f - 134f * num, 150f * num), new Color(255, 255, 255, 180), 0f, Game1.cartoonFONT.MeasureString("Skipping..") / 2f, 0.75f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
				}
				// Round intro timing: names fade in over 0 to 3.6 seconds, stay fully opaque until
				// 5.2, then fade out by 6.8.
				float num22 = 6.8f;
				float num23 = 5.2f;
				float num24 = 3.6f;
				if (!this.gameBegun && this.roundBeginTimer.currentTime < (double)num22)
				{
					float num25;
					if (this.roundBeginTimer.currentTime > (double)num23)
					{
						float num26 = num22 - num23;
						// For example, 6.0 seconds gives (6.8 - 6.0) / 1.6 = 0.5.
						num25 = (float)((double)num22 - this.roundBeginTimer.currentTime) / num26;
					}
					else if (this.roundBeginTimer.currentTime > (double)num24)
					{
						num25 = 1f;
					}
					else
					{
						num25 = (float)(this.roundBeginTimer.currentTime / (double)num24);
					}
					Gamemode[] array = new Gamemode[]
					{
						Gamemode.Flying_Lottery,
						Gamemode.Lottery,
						Gamemode.Mirror_Lottery
					};
					foreach (TankSprite tankSprite2 in Game1.tanks)
					{
						// In lottery modes, and in Shuffle when the shuffled mode is a lottery,
						// every unlimited (-1) weapon is shown above the tank, 95 pixels up.
						if (array.Contains(Game1.gamemode) || (Game1.gamemode == Gamemode.Shuffle && array.Contains(Game1.lastShuffledGameMode)))
						{
							List<int> list = new List<int>();
							for (int num27 = 0; num27 < tankSprite2.weaponsInStock.Length; num27++)
							{
								if (tankSprite2.weaponsInStock[num27] == -1)
								{
									list.Add(num27);
								}
							}
							float num28 = -95f;
							float num29 = 28f;
							float num30 = -1f;
							using (List<int>.Enumerator enumerator2 = list.GetEnumerator())
							{
								while (enumerator2.MoveNext())
								{
									int num31 = enumerator2.Current;
									// The first icon is offset 28 pixels left. num30 is then set
									// to 1, so every later icon sits 28 pixels right, and the
									// icons after the first share one spot.
									float num32 = num29 * num30;
									if (num31 == 0)
									{
										this.spriteBatch.Draw(Game1.theGame.iconBombPIC, new Vector2(tankSprite2.drawPosition.X + num32, tankSprite2.drawPosition.Y + num28), null, new Color(1f, 1f, 1f, num25), 0f, tankSprite2.getCentreOrigin(Game1.theGame.iconBombPIC), 1f, SpriteEffects.None, 0f);
									}
									if (num31 == 1)
									{
										this.spriteBatch.Draw(Game1.theGame.iconLargeBombPIC, new Vector2(tankSprite2.drawPosition.X + num32, tankSprite2.drawPosition.Y + num28), null, new Color(1f, 1f, 1f, num25), 0f, tankSprite2.getCentreOrigin(Game1.theGame.iconLargeBombPIC), 1f, SpriteEffects.None, 0f);
									}
									if (num31 == 2)
									{
										this.spriteBatch.Draw(Game1.theGame.iconMinePIC, new Vector2(tankSprite2.drawPosition.X + num32, tankSprite2.drawPosition.Y + num28), null, new Color(1f, 1f, 1f, num25), 0f, tankSprite2.getCentreOrigin(Game1.theGame.iconMinePIC), 1f, SpriteEffects.None, 0f);
										this.spriteBatch.Draw(Game1.theGame.iconMineBasePIC, new Vector2(tankSprite2.drawPosition.X + num32, tankSprite2.drawPosition.Y + num28), null, new Color(tankSprite2.color.ToVector3().X, tankSprite2.color.ToVector3().Y, tankSprite2.color.ToVector3().Z, num25), 0f, tankSprite2.getCentreOrigin(Game1.theGame.iconMineBasePIC), 1f, SpriteEffects.None, 0f);
										this.spriteBatch.Draw(Game1.theGame.iconMineTopPIC, new Vector2(tankSprite2.drawPosition.X + num32, tankSprite2.drawPosition.Y + num28), null, new Color(tankSprite2.mineTopColor.ToVector3().X, tankSprite2.mineTopColor.ToVector3().Y, tankSprite2.mineTopColor.ToVector3().Z, num25), 0f, tankSprite2.getCentreOrigin(Game1.theGame.iconMineTopPIC), 1f, SpriteEffects.None, 0f);
									}
									if (num31 == 3)
									{
										this.spriteBatch.Draw(Game1.theGame.iconMissilePIC, new Vector2(tankSprite2.drawPosition.X + num32, tankSprite2.drawPosition.Y + num28), null, new Color(1f, 1f, 1f, num25), 0f, tankSprite2.getCentreOrigin(Game1.theGame.iconMissilePIC), 1f, SpriteEffects.None, 0f);
									}
									if (num31 == 4)
									{
										this.spriteBatch.Draw(Game1.theGame.iconMervPIC, new Vector2(tankSprite2.drawPosition.X + num32, tankSprite2.drawPosition.Y + num28), null, new Color(1f, 1f, 1f, num25), 0f, tankSprite2.getCentreOrigin(Game1.theGame.iconMervPIC), 1f, SpriteEffects.None, 0f);
									}
									if (num31 == 5)
									{
										this.spriteBatch.Draw(Game1.theGame.iconNukePIC, new Vector2(tankSprite2.drawPosition.X + num32, tankSprite2.drawPosition.Y + num28), null, new Color(1f, 1f, 1f, num25), 0f, tankSprite2.getCentreOrigin(Game1.theGame.iconNukePIC), 1f, SpriteEffects.None, 0f);
									}
									if (num31 == 6)
									{
										this.spriteBatch.Draw(Game1.theGame.jetPackPIC, new Vector2(tankSprite2.drawPosition.X + num32, tankSprite2.drawPosition.Y + num28), null, new Color(1f, 1f, 1f, num25), 0f, tankSprite2.getCentreOrigin(Game1.theGame.jetPackPIC), 1f, SpriteEffects.None, 0f);
									}
									num30 = 1f;
								}
							}
						}
						// In network games a tank's name is held back until an update has arrived
						// for that tank, so placeholder positions are never labelled.
						if (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tankSprite2))
						{
							Game1.drawTankName(this.spriteBatch, tankSprite2, new Vector2(tankSprite2.drawPosition.X, tankSprite2.drawPosition.Y - 50f), 0f, new Color?(new Color(tankSprite2.color.ToVector3().X, tankSprite2.color.ToVector3().Y, tankSprite2.color.ToVector3().Z, num25)), new float?((float)350), false, new float?(0.75f), 0.5f, false, null, null);
						}
					}
				}
				if (this.nukeFlashActive)
				{
					// The flash fades with the square of the timer ratio, so it drops slowly at
					// first and quickly near the end.
					float num33 = (float)this.nukeFlashTimer.currentTime / (float)this.nukeFlashTimer.totalTime;
					num33 *= num33;
					// With the divisor 2.2, the flash peaks at about 255 / 2.2 = 115 alpha. The
					// start-of-game flash uses 1, reaching full white, and also resets the bloom
					// to the landscape's preset.
					GameVariables.nukeStartTransparency = 2.2f;
					if (this.startGameNukeFlash)
					{
						this.bloom.ActiveSettings = BloomSettings.PresetSettings[(int)GameVariables.landscapeType];
						GameVariables.nukeStartTransparency = 1f;
					}
					this.spriteBatch.Draw(this.nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(255, 255, 255, (int)(byte)(num33 / GameVariables.nukeStartTransparency * 255f)));
					BloomSettings activeSettings = this.bloom.ActiveSettings;
					float bloomThreshold = activeSettings.BloomThreshold;
					float baseSaturation = activeSettings.BaseSaturation;
					float blurAmount = activeSettings.BlurAmount;
					// New bloom settings are built from ActiveSettings every frame rather than
					// added onto the previous result, so the boost never builds up. At full
					// strength saturation triples and blur grows 31 times.
					this.bloom.Settings = new BloomSettings(activeSettings.Name, bloomThreshold, blurAmount, activeSettings.BloomIntensity, activeSettings.BaseIntensity, activeSettings.BloomSaturation, activeSettings.BaseSaturation)
					{
						BaseSaturation = baseSaturation + baseSaturation * 2f * num33,
						BlurAmount = blurAmount + blurAmount * 30f * num33
					};
				}
				foreach (TankSprite tankSprite3 in Game1.tanks)
				{
					if (!tankSprite3.Dead && tankSprite3.emoticonTimer > 0f)
					{
						// The bubble and the icon inside it mirror to the tank's left when
						// doSpeechLeftFlip is set.
						float num34 = tankSprite3.doSpeechLeftFlip ? (-53) : 50;
						float num35 = -49f;
						float num36 = tankSprite3.doSpeechLeftFlip ? (-51) : 51;
						float num37 = -47f;
						float num38 = 1f;
						// The emote fades out over its last 1.333 seconds and is fully opaque
						// before that.
						if (tankSprite3.emoticonTimer < 1.3333334f)
						{
							num38 = tankSprite3.emoticonTimer / 1.3333334f;
						}
						this.spriteBatch.Draw(Game1.emoteSpeechBubble, new Vector2(tankSprite3.drawPosition.X + num36, tankSprite3.drawPosition.Y + num37), null, new Color(1f, 1f, 1f, num38), 0f, tankSprite3.getCentreOrigin(Game1.emoteSpeechBubble), 1f, tankSprite3.doSpeechLeftFlip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
						int currentEmoteIndex = (int)tankSprite3.currentEmoteIndex;
						Texture2D texture2D = null;
						switch (tankSprite3.currentEmoteType)
						{
						case EmoteType.Taunt:
							texture2D = Game1.emoteLaughTex;
							break;
						case EmoteType.Scared:
							texture2D = Game1.emoteScaredTex;
							break;
						case EmoteType.Death:
							texture2D = Game1.emoteGrrTex;
							break;
						}
						// Emote sheets are grids five frames wide of 34x34 frames. Index 7 reads
						// from (68, 34).
						this.spriteBatch.Draw(texture2D, new Vector2(tankSprite3.drawPosition.X + num34, tankSprite3.drawPosition.Y + num35), new Rectangle?(new Rectangle(currentEmoteIndex % 5 * 34, currentEmoteIndex / 5 * 34, 34, 34)), new Color(1f, 1f, 1f, num38), 0f, new Vector2(16f, 16f), 1f, SpriteEffects.None, 0f);
					}
				}
				// The dimming overlay is clear up to 3.5 seconds, ramps to 180 alpha by 5.0, and
				// stays at 180 after that. At 4.25 seconds the alpha is 90.
				float num39 = 180f;
				if (this.roundBeginTimer.currentTime > 3.5 && this.roundBeginTimer.currentTime < 5.0)
				{
					float num40 = ((float)this.roundBeginTimer.currentTime - 3.5f) / 1.5f;
					num39 = 180f * num40;
				}
				else if (this.roundBeginTimer.currentTime <= 3.5)
				{
					num39 = 0f;
				}
				if (this.roundBeginTimer.currentTime > 0.0)
				{
					this.spriteBatch.Draw(Game1.tankCheckSpotsPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(50, 50, 50, (int)num39));
				}
				// The round banner shows between 4.1 and 7.2 seconds of the intro.
				if (!this.gameBegun && this.roundBeginTimer.currentTime < 7.199999809265137 && this.roundBeginTimer.currentTime > 4.099999904632568)
				{
					if (this.roundBeginTimer.currentTime < 10.0)
					{
						string text2 = Translator.theTranslator.get(LangPhrase.GENERAL_ROUND) + " " + (this.numberOfRoundsPlayed + 1);
						// When exactly one round remains, the round number is replaced by the
						// final-round text.
						if (this.numberOfRoundsPlayed == GameVariables.NumberOfRoundsPerGame - 1f)
						{
							text2 = Translator.theTranslator.get(LangPhrase.GENERAL_FINALROUND);
						}
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, text2, this.roundEffectPos, Color.White, 0f, Game1.cartoonFONT.MeasureString(text2) / 2f, 2f * num, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
					if (Game1.gamemode == Gamemode.Shuffle)
					{
						int num41 = 85;
						Vector2 vector4 = new Vector2(800f, 900f - (float)num41 * num);
						// The enum name doubles as the label shown, with underscores turned into
						// spaces, and its value indexes gamemodeColors.
						string text3 = Game1.lastShuffledGameMode.ToString().Replace("_", " ");
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, "(" + text3 + ")", vector4, Game1.gamemodeColors[(int)Game1.lastShuffledGameMode], 0f, Game1.cartoonFONT.MeasureString("(" + text3 + ")") / 2f, 0.8f * num, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
				}
				if (this.shopScreenTimer2.isRunning)
				{
					// This fade is twice the remaining fraction of shopScreenTimer2, clamped, so
					// the screen stays fully black for the first half of the timer.
					float num42 = (1f - (float)this.shopScreenTimer2.currentTime / (float)this.shopScreenTimer2.totalTime) * 2f;
					float num43 = MathHelper.Clamp(num42, 0f, 1f);
					this.spriteBatch.Draw(this.nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(0f, 0f, 0f, num43));
					// Above 1.9, within the first 5% of the timer, the loading text shows and any
					// nuke flash is cancelled, so the flash cannot carry into the next screen.
					if (num42 > 1.9f)
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_LOADING), new Vector2(800f, 450f - 20f * num), new Color(255f, 255f, 255f, num43), 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_LOADING)) / 2f, 1f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
						this.nukeFlashTimer.currentTime = 0.0;
						this.nukeFlashActive = false;
					}
				}
				if (Game1.pausedBy != -1 && !this.pauseShowControls)
				{
					this.spriteBatch.Draw(this.nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(180, 180, 180, 128));
					// Pause value 99 outside a network game shows a generic paused title. Any
					// other value indexes tanks, so it must be a valid player index.
					if (NetworkMgr.IsNetworkGame || Game1.pausedBy != 99)
					{
						SpriteBatch spriteBatch = this.spriteBatch;
						TankSprite tankSprite4 = Game1.tanks[Game1.pausedBy];
						Vector2 pos = new Vector2(800f, 134f * num);
						float rotation = 0f;
						Color? color2 = null;
						Color? color3 = color2;
						float? num44 = new float?((float)1400);
						bool flag = false;
						float? num45 = new float?(0.8f);
						float num46 = 1f;
						bool doGlow = false;
						// Network games show the pauser's name in brackets; local games prefix it
						// with the paused-by phrase.
						string beforeText = NetworkMgr.IsNetworkGame ? "(" : (Translator.theTranslator.get(LangPhrase.MENU_PAUSEDBY) + " ");
						string afterText = NetworkMgr.IsNetworkGame ? ")" : null;
						Game1.drawTankName(spriteBatch, tankSprite4, pos, rotation, color3, num44, flag, num45, num46, doGlow, afterText, beforeText);
					}
					else
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_PAUSED), new Vector2(800f, 134f * num), Game1.tanks[Game1.pausedBy].color, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_PAUSED)) / 2f, 1f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
					this.drawScores(this.spriteBatch, 225f, 800f, 60f, 900f, false, true);
					this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_QUIT), new Vector2(800f - 282f * num, 642f * num), Color.Gray, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_QUIT)) / 2f, 0.8f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					this.spriteBatch.Draw(this.buttonStartPIC, new Vector2(800f - 282f * num, 688f * num), null, Color.White, 0f, new Vector2((float)(this.buttonStartPIC.Width / 2), (float)(this.buttonStartPIC.Height / 2)), 0.8f, SpriteEffects.FlipHorizontally, 0f);
					// The controls option is offered only offline.
					if (!NetworkMgr.IsNetworkGame)
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_CONTROLS), new Vector2(800f, 642f * num), Color.Gray, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_CONTROLS)) / 2f, 0.8f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
						this.spriteBatch.Draw(this.buttonYPIC, new Vector2(800f, 688f * num), null, Color.White, 0f, new Vector2((float)(this.buttonYPIC.Width / 2), (float)(this.buttonYPIC.Height / 2)), 0.85f, SpriteEffects.None, 0f);
					}
					this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_RESUME), new Vector2(800f + 282f * num, 642f * num), Color.Gray, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_RESUME)) / 2f, 0.8f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					this.spriteBatch.Draw(this.buttonStartPIC, new Vector2(800f + 282f * num, 688f * num), null, Color.White, 0f, new Vector2((float)(this.buttonStartPIC.Width / 2), (float)(this.buttonStartPIC.Height / 2)), 0.8f, SpriteEffects.None, 0f);
				}
				if (this.pauseShowControls)
				{
					float num47 = -40f * num;
					this.spriteBatch.Draw(this.nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(180, 180, 180, 128));
					float num48 = -42f * num;
					this.spriteBatch.Draw(this.controllersPIC, new Vector2(800f, (float)((int)(384f * num + num48))), null, Color.White, 0f, new Vector2((float)this.controllersPIC.Width, (float)this.controllersPIC.Height) / 2f, num, SpriteEffects.None, 0f);
					float num49 = 800f - 297f * num;
					float num50 = 800f + 297f * num;
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_JETPACK), new Vector2(num49, 186f * num + num47), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_HOP), new Vector2(num49, 250f * num + num47), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_CHANGEWEAP), new Vector2(num49, 323f * num + num47), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_MOVEMENT), new Vector2(num49, 462f * num + num47), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_ACCUAIM), new Vector2(num49, 499f * num + num47), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_TAUNT), new Vector2(num49, 537f * num + num47), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_LAMENT), new Vector2(num49, 574f * num + num47), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SHOOT), new Vector2(num50, 187f * num + num47), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_DASH), new Vector2(num50, 250f * num + num47), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_PAUSE), new Vector2(num50, 324f * num + num47), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_EMP), new Vector2(num50, 435f * num + num47), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SHIELD), new Vector2(num50, 467f * num + num47), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SHOCKWAVE), new Vector2(num50, 498f * num + num47), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_MEGAHOP), new Vector2(num50, 528f * num + num47), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_AIMING), new Vector2(num50, 558f * num + num47), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SELFDESTRUCT), new Vector2(800f - 196f * num, 403f * num + num47), 0.4f, Game1.Text_Justification.LEFT);
					this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_RETURN), new Vector2(800f, 665f * num), Color.White, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_RETURN)) / 2f, 0.75f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					this.spriteBatch.Draw(this.buttonBPIC, new Vector2(800f, 710f * num), null, Color.White, 0f, new Vector2((float)(this.buttonBPIC.Width / 2), (float)(this.buttonBPIC.Height / 2)), 0.85f, SpriteEffects.None, 0f);
				}
				if (!this.gameBegun)
				{
					// The countdown digit pulses with 1 minus the fractional second, times 1.1, so
					// each digit starts large and shrinks. At 2.3 seconds the scale is 0.77.
					// During the first second the scale is a further 1.5 times larger.
					float num51 = (1f - Math.Abs((float)((int)this.roundBeginTimer.currentTime - (float)this.roundBeginTimer.currentTime))) * 1.1f;
					if (this.roundBeginTimer.currentTime < 1.0)
					{
						num51 *= 1.5f;
					}
					// The sheet holds four stacked frames, picked with row 3 - floor(t). Times 0
					// to 1 show the bottom frame and 3 to 4 the top. The tint comes from
					// tankColors at index floor(t), so it needs at least four entries.
					if (this.roundBeginTimer.currentTime < 4.0)
					{
						float num52 = (float)(this.countdownPIC.Height / 4);
						this.spriteBatch.Draw(this.countdownPIC, new Vector2(800f, 378f), new Rectangle?(new Rectangle(0, (int)(num52 * (float)(3 - (int)this.roundBeginTimer.currentTime)), this.countdownPIC.Width, (int)num52)), Game1.tankColors[(int)this.roundBeginTimer.currentTime], 0f, new Vector2((float)(this.countdownPIC.Width / 2), num52 / 2f), num51, SpriteEffects.None, 0f);
					}
				}
				// The waiting fade only rises while a network round timer is stopped at exactly
				// 7.5. The alpha moves 4 per frame, reaching its cap of 128 after 32 frames and
				// falling back to 0 the same way.
				if (NetworkMgr.IsNetworkGame && !this.roundBeginTimer.isRunning && this.roundBeginTimer.currentTime == 7.5)
				{
					this.waitOnPlayersAlpha += 4f;
					if (this.waitOnPlayersAlpha > 128f)
					{
						this.waitOnPlayersAlpha = 128f;
					}
				}
				else
				{
					this.waitOnPlayersAlpha -= 4f;
					if (this.waitOnPlayersAlpha < 0f)
					{
						this.waitOnPlayersAlpha = 0f;
					}
				}
				// The overlay and text are drawn every frame, even when waitOnPlayersAlpha is 0
				// and they are invisible.
				this.spriteBatch.Draw(this.nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(0, 0, 0, (int)(byte)this.waitOnPlayersAlpha));
				this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_WAITINGPLAYERS), new Vector2(800f, 430f), new Color(255, 255, 255, (int)(byte)this.waitOnPlayersAlpha), 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_WAITINGPLAYERS)) / 2f, 1f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
			}
		}
	}
}
