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
				// scale multiplies many of the fixed overlay positions and text sizes below; changing it
				// moves all of them together.
				float scale = BG_SCALE;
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
						float stripPhase = this.hazeCount + ((float)Math.PI * (float)i * 0.2f);
						// The sway amplitude grows with strip index by (i + hazeDivision) * 0.5 /
						// hazeDivision. With 32 strips that factor runs from 0.5 at the top to
						// about 0.98 at the bottom. The source rectangle is 60 pixels wider and
						// starts at -30, and the destination is shifted left by 30, so the
						// sideways sway never exposes the edge of the strip.
						this.spriteBatch.Draw(bgTex, new Rectangle((int)((float)Math.Sin((double)stripPhase) * this.hazeAmplitude * (float)(i + this.hazeDivision) * 0.5f / (float)this.hazeDivision - 30f), i * this.hazeBlockHeight2, 1660, this.hazeBlockHeight2), new Rectangle(-30, i * this.hazeBlockHeight, bgTex.Width + 60, this.hazeBlockHeight), this.backgroundColor);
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
					Vector2 snowOrigin = new Vector2((float)(this.snowPIC.Width / 2), (float)(this.snowPIC.Height / 2));
					for (int l = 0; l < this.snow.Length; l++)
					{
						this.spriteBatch.Draw(this.snowPIC, this.snow[l].position, null, Color.White, this.snow[l].rotation, snowOrigin, this.snow[l].scale, SpriteEffects.None, 0f);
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
				for (int i = 0; i < Game1.smallParticles.Count; i++)
				{
					if (Game1.smallParticles[i].isActive)
					{
						this.spriteBatch.Draw(this.smallParticlePIC, Game1.smallParticles[i].position, null, Game1.smallParticles[i].color, Game1.smallParticles[i].rotation, new Vector2((float)(this.smallParticlePIC.Width / 2), (float)(this.smallParticlePIC.Height / 2)), Game1.smallParticles[i].scale, SpriteEffects.None, 0f);
					}
				}
				// Crates are drawn first, then all portal shades. An additive batch is opened only
				// if at least one crate has a portal, which avoids two batch switches in the
				// common case.
				if (this.crates.Count > 0)
				{
					bool anyPortal = false;
					foreach (Sprite crate in this.crates)
					{
						((Crate)crate).draw(this.spriteBatch);
					}
					foreach (Crate crate in this.crates)
					{
						if (crate.portal != null)
						{
							anyPortal = true;
							crate.portal.drawShade(this.spriteBatch);
						}
					}
					if (anyPortal)
					{
						// Portal glows need additive blending, so the batch is ended and
						// restarted. It is then reopened as NonPremultiplied, the blend state the
						// following draws expect.
						this.spriteBatch.End();
						this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, default(Matrix?));
						foreach (Crate crate in this.crates)
						{
							if (crate.portal != null)
							{
								crate.portal.draw(this.spriteBatch);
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
				this.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
				Game1.AlphaShader.CurrentTechnique.Passes[0].Apply();
				this.spriteBatch.Draw(this.landscape.finishedLandscapeTex, Vector2.Zero, Color.White);
				this.spriteBatch.End();
				this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
				// Tanks and explosions are drawn after the landscape so they appear on top of the
				// ground.
				TankSprite.draw(Game1.tanks, this.spriteBatch);
				for (int i = 0; i < this.tinyExplosions.Count; i++)
				{
					this.tinyExplosions[i].draw(this.spriteBatch);
				}
				for (int i = 0; i < this.smallExplosions.Count; i++)
				{
					this.smallExplosions[i].draw(this.spriteBatch);
				}
				for (int i = 0; i < this.smallishExplosions.Count; i++)
				{
					this.smallishExplosions[i].draw(this.spriteBatch);
				}
				for (int i = 0; i < this.mediumExplosions.Count; i++)
				{
					this.mediumExplosions[i].draw(this.spriteBatch);
				}
				for (int i = 0; i < this.largeExplosions.Count; i++)
				{
					this.largeExplosions[i].draw(this.spriteBatch);
				}
				for (int i = 0; i < Game1.fireRings.Count; i++)
				{
					Game1.fireRings[i].draw(this.spriteBatch);
				}
				this.spriteBatch.End();
				// This batch and the next one carry the overscanOffset translation, so sonic waves
				// and projectiles are shifted by it. Batches opened later without a matrix are not
				// shifted.
				this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, new Matrix?(Matrix.CreateTranslation(new Vector3(this.overscanOffset, 0f))));
				for (int i = 0; i < Game1.SonicWaves.Count; i++)
				{
					Game1.SonicWaves[i].draw(this.spriteBatch);
				}
				this.spriteBatch.End();
				this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, new Matrix?(Matrix.CreateTranslation(new Vector3(this.overscanOffset, 0f))));
				foreach (Sprite bomb in this.bombs)
				{
					((ProjectileSprite)bomb).draw(this.spriteBatch);
				}
				foreach (Sprite largeBomb in this.largeBombs)
				{
					((ProjectileSprite)largeBomb).draw(this.spriteBatch);
				}
				foreach (Sprite missile in this.missiles)
				{
					((MissileProjectileSprite)missile).draw(this.spriteBatch);
				}
				foreach (Sprite nuke in this.nukes)
				{
					((ProjectileSprite)nuke).draw(this.spriteBatch);
				}
				foreach (Sprite mine in this.mines)
				{
					((MineProjectileSprite)mine).draw(this.spriteBatch, Game1.cartoonFONT);
				}
				foreach (Sprite merv in this.mervs)
				{
					((ProjectileSprite)merv).draw(this.spriteBatch);
				}
				// The additive mine pass runs only when mines exist, which saves two batch
				// switches per frame otherwise.
				if (this.mines.Count > 0)
				{
					this.spriteBatch.End();
					// This batch and the NonPremultiplied one reopened after it carry no overscan
					// translation, unlike the projectile batch they replace.
					this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, default(Matrix?));
					foreach (Sprite mine in this.mines)
					{
						((MineProjectileSprite)mine).drawAdditive(this.spriteBatch);
					}
					this.spriteBatch.End();
					this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
				}
				// Each mine beyond an edge gets a warning marker 30 pixels above the land height
				// that getOffScreenMineLandHeights reports. The marker sits at x = 28 on the left
				// and x = 1574 on the right, and its fade follows warnScale.
				if (this.minesOffScreen(Facing.LEFT))
				{
					using (List<int>.Enumerator heightEnumerator = this.getOffScreenMineLandHeights(Facing.LEFT).GetEnumerator())
					{
						while (heightEnumerator.MoveNext())
						{
							int landHeight = heightEnumerator.Current;
							Color warnColor = new Color(1f, 1f, 1f, this.warnScale);
							this.spriteBatch.Draw(this.exclamation, new Vector2(28f, (float)(landHeight - 30)), null, warnColor, 0f, new Vector2((float)(this.exclamation.Width / 2), (float)(this.exclamation.Height / 2)), 1f, SpriteEffects.None, 0f);
						}
					}
				}
				if (this.minesOffScreen(Facing.RIGHT))
				{
					using (List<int>.Enumerator heightEnumerator = this.getOffScreenMineLandHeights(Facing.RIGHT).GetEnumerator())
					{
						while (heightEnumerator.MoveNext())
						{
							int landHeight = heightEnumerator.Current;
							Color warnColor = new Color(1f, 1f, 1f, this.warnScale);
							// The right-hand marker is mirrored so it points toward its edge.
							this.spriteBatch.Draw(this.exclamation, new Vector2(1574f, (float)(landHeight - 30)), null, warnColor, 0f, new Vector2((float)(this.exclamation.Width / 2), (float)(this.exclamation.Height / 2)), 1f, SpriteEffects.FlipHorizontally, 0f);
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
					for (int i = this.clouds.Length * 5 / 6; i < this.clouds.Length; i++)
					{
						this.spriteBatch.Draw(this.cloudPIC, this.clouds[i].position, null, Color.White, this.clouds[i].rotation, new Vector2((float)(this.cloudPIC.Width / 2), (float)(this.cloudPIC.Height / 2)), this.clouds[i].scale, SpriteEffects.None, 0f);
					}
				}
				if (GameVariables.landscapeType == LandscapeType.Gothic)
				{
					// This second mist pass draws the same first 5/6 of the mist again at alpha
					// 150, this time over the tanks.
					for (int i = 0; i < this.mist.Length * 5 / 6; i++)
					{
						this.spriteBatch.Draw(this.mistPIC, this.mist[i].position, null, new Color(255, 255, 255, 150), this.mist[i].rotation, new Vector2((float)(this.mistPIC.Width / 2), (float)(this.mistPIC.Height / 2)), this.mist[i].scale, SpriteEffects.None, 0f);
					}
				}
				for (int i = 0; i < Game1.EMPs.Count; i++)
				{
					Game1.EMPs[i].Draw2(this.spriteBatch);
				}
				foreach (Sprite missile in this.missiles)
				{
					((MissileProjectileSprite)missile).drawIcons(this.spriteBatch);
				}
				// Motion blur draws with the GraphicsDevice directly, so the sprite batch is ended
				// first and reopened afterwards.
				this.spriteBatch.End();
				using (IEnumerator<MotionBlur> blurEnumerator = ((IEnumerable<MotionBlur>)this.moBlur).GetEnumerator())
				{
					while (blurEnumerator.MoveNext())
					{
						blurEnumerator.Current.Draw(this.spriteBatch, base.GraphicsDevice);
					}
				}
				this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
				FloatingText.drawAll(this.spriteBatch);
				// The gap between status panels is the width left over after one 256-pixel panel
				// per player, split into numberOfPlayers + 1 equal gaps. With a width of 1600 and
				// 4 players the gap is (1600 - 1024) / 5 = 115.
				int panelGap = (RENDER_AREA_X - 256 * this.numberOfPlayers) / (this.numberOfPlayers + 1);
				for (int playerIdx = 0; playerIdx < this.numberOfPlayers; playerIdx++)
				{
					// Panel m starts after m panels and m + 1 gaps. With the numbers above, panel
					// 1 starts at 256 + 230 = 486.
					int panelX = 256 * playerIdx + panelGap * (playerIdx + 1);
					Vector2 weaponIconOffset = new Vector2(67f, 23f);
					Vector2 playerIconOffset = new Vector2(27f, 8f);
					this.spriteBatch.Draw(this.hudBack2PIC, new Vector2((float)(panelX + 14), 1f), Game1.tanks[playerIdx].color);
					// Energy of 0 to 100 maps to 0 to 111 pixels; 7 pixels are taken off the bar
					// to make room for the end cap drawn next. At 100 energy the bar is 104 pixels
					// wide. The bar turns red while the tank is knocked down.
					this.spriteBatch.Draw(this.hudBarPIC, new Rectangle(panelX + 115, 50, (int)(Game1.tanks[playerIdx].energy * 111f / 100f) - 7, 7), (!Game1.tanks[playerIdx].KnockedDown) ? Color.Cyan : Color.Red);
					this.spriteBatch.Draw(this.hudBarEndPIC, new Rectangle(panelX + 115 + (int)(Game1.tanks[playerIdx].energy * 111f / 100f) - 7, 50, 7, 7), null, (!Game1.tanks[playerIdx].KnockedDown) ? Color.Cyan : Color.Red, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f);
					// The health bar is skipped at zero or below so no negative-width rectangle is
					// drawn. Full health (tankHealth) gives 120 - 7 = 113 pixels before the cap.
					if (Game1.tanks[playerIdx].health > 0f)
					{
						this.spriteBatch.Draw(this.hudBarPIC, new Rectangle(panelX + 115, 27, (int)(Game1.tanks[playerIdx].health * 120f / GameVariables.tankHealth) - 7, 10), new Color(0, 160, 0));
						this.spriteBatch.Draw(this.hudBarEndPIC, new Vector2((float)(panelX + 115 + (int)(Game1.tanks[playerIdx].health * 120f / GameVariables.tankHealth) - 7), 27f), new Color(0, 160, 0));
					}
					if (Game1.tanks[playerIdx].ai == null)
					{
						NetGamer netGamer = Game1.tanks[playerIdx].netGamer;
						// A human player without a profile picture gets the generic icon tinted in
						// the tank's colour. The profile picture itself is drawn untinted.
						if (netGamer == null || netGamer.profilePic == null)
						{
							this.spriteBatch.Draw(this.playerIcon, new Rectangle(panelX + (int)playerIconOffset.X, 0 + (int)playerIconOffset.Y, 48, 48), null, Game1.tanks[playerIdx].color, 0f, Vector2.Zero, SpriteEffects.None, 0f);
						}
						else
						{
							this.spriteBatch.Draw(Game1.tanks[playerIdx].netGamer.profilePic, new Rectangle(panelX + (int)playerIconOffset.X, 0 + (int)playerIconOffset.Y, 48, 48), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
						}
					}
					else
					{
						this.spriteBatch.Draw(this.computerIcon, new Rectangle(panelX + (int)playerIconOffset.X, 0 + (int)playerIconOffset.Y, 48, 48), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
					}
					Color ammoBarColor = new Color(86, 144, 189);
					// The ammo bar is 107 pixels split into one segment per unit of the weapon's
					// maximum stock. A maximum of 4 gives 26.75 pixels per segment.
					int maxAmmo = GameConstants.MaxAllowedWeapons[Game1.tanks[playerIdx].currentWeapon];
					float ammoSegmentWidth = 107f / (float)maxAmmo;
					// A stock of -1 marks an unlimited weapon, which fills the whole bar. Zero
					// stock draws no bar at all.
					if (Game1.tanks[playerIdx].weaponsInStock[Game1.tanks[playerIdx].currentWeapon] == -1)
					{
						this.spriteBatch.Draw(this.hudBarPIC, new Rectangle(panelX + 116, 41, 107, 9), ammoBarColor);
					}
					else if (Game1.tanks[playerIdx].weaponsInStock[Game1.tanks[playerIdx].currentWeapon] > 0)
					{
						// The filled width is rounded up, so any ammo left shows at least one
						// pixel. A stock of 3 out of 4 gives ceil(80.25) = 81.
						this.spriteBatch.Draw(this.hudBarPIC, new Rectangle(panelX + 116, 41, (int)Math.Ceiling((double)((float)Game1.tanks[playerIdx].weaponsInStock[Game1.tanks[playerIdx].currentWeapon] * ammoSegmentWidth)), 9), ammoBarColor);
					}
					this.spriteBatch.Draw(this.hudBackPIC, new Vector2((float)panelX, 0f), Game1.tanks[playerIdx].color);
					this.spriteBatch.Draw(this.hudBallsPIC, new Vector2((float)(panelX + 14), 1f), Color.White);
					// The energy lights are revealed by cropping: 110 pixels plus 30 for each full
					// 25 energy. 60 energy shows 110 + 2 * 30 = 170 pixels.
					this.spriteBatch.Draw(this.hudBalls2PIC, new Vector2((float)(panelX + 14), 1f), new Rectangle(0, 0, 110 + (int)(Game1.tanks[playerIdx].energy / 25f) * 30, this.hudBalls2PIC.Height), Color.White);
					this.spriteBatch.Draw(this.hudShadePIC, new Vector2((float)panelX, 0f), Color.White);
					if (Game1.tanks[playerIdx].weaponsInStock[Game1.tanks[playerIdx].currentWeapon] > 0)
					{
						for (int i = 1; i <= maxAmmo; i++)
						{
							this.spriteBatch.Draw(this.ammoDivPic, new Vector2((float)panelX + 116f + (float)i * ammoSegmentWidth - (float)this.ammoDivPic.Width + 2f, 41f), Color.White);
						}
					}
					// Every panel switches to additive blending and back, so each player costs two
					// batch switches.
					this.spriteBatch.End();
					this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, default(Matrix?));
					this.spriteBatch.Draw(this.hudAddPIC, new Vector2((float)panelX, 0f), Color.White);
					if (Game1.tanks[playerIdx].weaponsInStock[Game1.tanks[playerIdx].currentWeapon] > 0)
					{
						for (int i = 1; i <= maxAmmo; i++)
						{
							this.spriteBatch.Draw(this.ammoDivAddPic, new Vector2((float)panelX + 116f + (float)i * ammoSegmentWidth - (float)this.ammoDivPic.Width + 2f, 41f), null, new Color(255, 255, 255, 200));
							// When a segment is wider than 9 pixels, a 1x3 sliver is stretched to
							// ammoSegmentWidth - 8 pixels so the highlight spans the segment. 26.75-pixel
							// segments get 18.75-pixel highlights.
							if (ammoSegmentWidth > 9f)
							{
								this.spriteBatch.Draw(this.ammoDivAddPic, new Vector2((float)panelX + 116f + (float)i * ammoSegmentWidth - (float)this.ammoDivPic.Width + 2f - (ammoSegmentWidth - 8f), 41f), new Rectangle?(new Rectangle(0, 0, 1, 3)), new Color(255, 255, 255, 255), 0f, Vector2.Zero, new Vector2(ammoSegmentWidth - 8f, 1f), SpriteEffects.None, 0f);
							}
						}
					}
					else
					{
						// With no finite ammo in stock, a single divider sits at the right end
						// with a 99-pixel highlight before it.
						this.spriteBatch.Draw(this.ammoDivAddPic, new Vector2((float)panelX + 116f + 107f - (float)this.ammoDivPic.Width + 2f, 41f), null, new Color(255, 255, 255, 200));
						this.spriteBatch.Draw(this.ammoDivAddPic, new Vector2((float)panelX + 116f + 107f - (float)this.ammoDivPic.Width + 2f - 99f, 41f), new Rectangle?(new Rectangle(0, 0, 1, 3)), new Color(255, 255, 255, 255), 0f, Vector2.Zero, new Vector2(99f, 1f), SpriteEffects.None, 0f);
					}
					this.spriteBatch.End();
					this.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, default(Matrix?));
					if (!Game1.tanks[playerIdx].Dead)
					{
						// Weapon indices 0 to 5 map to bomb, large bomb, mine, missile, merv and
						// nuke. The mine icon is drawn in three layers so its base and top can
						// take the tank's colours.
						if (Game1.tanks[playerIdx].currentWeapon == 0)
						{
							this.spriteBatch.Draw(this.iconBombPIC, new Vector2((float)panelX, 0f) + weaponIconOffset, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
						if (Game1.tanks[playerIdx].currentWeapon == 1)
						{
							this.spriteBatch.Draw(this.iconLargeBombPIC, new Vector2((float)panelX, 0f) + weaponIconOffset, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
						if (Game1.tanks[playerIdx].currentWeapon == 2)
						{
							this.spriteBatch.Draw(this.iconMinePIC, new Vector2((float)panelX, 0f) + weaponIconOffset, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
							this.spriteBatch.Draw(this.iconMineBasePIC, new Vector2((float)panelX, 0f) + weaponIconOffset, null, Game1.tanks[playerIdx].color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
							this.spriteBatch.Draw(this.iconMineTopPIC, new Vector2((float)panelX, 0f) + weaponIconOffset, null, Game1.tanks[playerIdx].mineTopColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
						if (Game1.tanks[playerIdx].currentWeapon == 3)
						{
							this.spriteBatch.Draw(this.iconMissilePIC, new Vector2((float)panelX, 0f) + weaponIconOffset, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
						if (Game1.tanks[playerIdx].currentWeapon == 4)
						{
							this.spriteBatch.Draw(this.iconMervPIC, new Vector2((float)panelX, 0f) + weaponIconOffset, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
						if (Game1.tanks[playerIdx].currentWeapon == 5)
						{
							this.spriteBatch.Draw(this.iconNukePIC, new Vector2((float)panelX, 0f) + weaponIconOffset, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
						}
					}
					else
					{
						this.spriteBatch.Draw(this.deathIconPIC, new Vector2((float)panelX, 0f) + weaponIconOffset, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
					}
					string displayName;
					if (Game1.tanks[playerIdx].netGamer != null)
					{
						displayName = Game1.tanks[playerIdx].netGamer.GamerName;
					}
					else
					{
						displayName = Game1.tanks[playerIdx].playerName;
					}
					Game1.drawName(this.spriteBatch, displayName, new Vector2((float)(panelX + 155), 17f), 0f, null, new float?(142f), false, new float?(0.9f), 0.2f, null, null);
					if (NetworkMgr.IsNetworkGame)
					{
						// RoundTripTime is a TimeSpan, and Milliseconds is only its millisecond
						// component, so a one-and-a-half-second ping reads as 500ms. In network
						// games netGamer is dereferenced without a null check.
						string pingText = Game1.tanks[playerIdx].netGamer.RoundTripTime.Milliseconds.ToString();
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, pingText + "ms", new Vector2((float)(panelX + 52), 49f), Color.White, 0f, Game1.cartoonFONT.MeasureString(pingText + "ms") / 2f, 0.25f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
				}
				// The result banner appears once more than half the shop timer remains, or while
				// the second shop timer runs.
				if (1.0 - this.shopScreenTimer.currentTime / this.shopScreenTimer.totalTime > 0.5 || this.shopScreenTimer2.isRunning)
				{
					int survivorCount = 0;
					int survivorIdx = -1;
					for (int playerIdx = 0; playerIdx < this.numberOfPlayers; playerIdx++)
					{
						// Tanks that are dead or in the hurling state do not count as survivors.
						// No survivors means a draw. Otherwise the banner names the survivor with
						// the highest index, so with several survivors only the last one found is
						// shown.
						if (!Game1.tanks[playerIdx].Dead && Game1.tanks[playerIdx].tankstate != TankState.hurling)
						{
							survivorCount++;
							survivorIdx = playerIdx;
						}
					}
					if (survivorCount == 0)
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_DRAW).ToUpper(), new Vector2(800f, 360f), Color.White, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_DRAW).ToUpper()) / 2f, 1f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
					else
					{
						Game1.drawTankName(this.spriteBatch, Game1.tanks[survivorIdx], new Vector2(800f, 360f), 0f, null, new float?(1400f), false, new float?(0.9f), 1f, true, " " + Translator.theTranslator.get(LangPhrase.GENERAL_WINS).ToUpper(), null);
					}
				}
				else if (Game1.plane.appearanceTimer.isRunning && this.planeWarningSW.Value > 1f)
				{
					this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_INCOMING), new Vector2(800f, 150f * scale), Color.White, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_INCOMING)) / 2f, 1f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
				}
				foreach (TankSprite tank in Game1.tanks)
				{
					// Weapon icons float 80 pixels above the tank, with the pointer 28 pixels
					// below the icon.
					float iconOffsetY = -80f;
					if (!tank.Dead)
					{
						// A weapon change takes priority over a crate pickup; the crate icon only
						// shows once the change icon has fully faded. Crate index 6 is the
						// jetpack, which has no weapon-change counterpart.
						if (!tank.Dead && tank.changedWeaponIconTranspar > 0f)
						{
							if (tank.currentWeapon == 0)
							{
								this.spriteBatch.Draw(Game1.theGame.iconBombPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.changedWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconBombPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.currentWeapon == 1)
							{
								this.spriteBatch.Draw(Game1.theGame.iconLargeBombPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.changedWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconLargeBombPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.currentWeapon == 2)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMinePIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.changedWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconMinePIC), 1f, SpriteEffects.None, 0f);
								this.spriteBatch.Draw(Game1.theGame.iconMineBasePIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(tank.color.ToVector3().X, tank.color.ToVector3().Y, tank.color.ToVector3().Z, tank.changedWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconMineBasePIC), 1f, SpriteEffects.None, 0f);
								this.spriteBatch.Draw(Game1.theGame.iconMineTopPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(tank.mineTopColor.ToVector3().X, tank.mineTopColor.ToVector3().Y, tank.mineTopColor.ToVector3().Z, tank.changedWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconMineTopPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.currentWeapon == 3)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMissilePIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.changedWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconMissilePIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.currentWeapon == 4)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMervPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.changedWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconMervPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.currentWeapon == 5)
							{
								this.spriteBatch.Draw(Game1.theGame.iconNukePIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.changedWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconNukePIC), 1f, SpriteEffects.None, 0f);
							}
							this.spriteBatch.Draw(Game1.theGame.pointyBitPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY + 28f), null, new Color(1f, 1f, 1f, tank.changedWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.pointyBitPIC), 1f, SpriteEffects.None, 0f);
						}
						else if (tank.crateWeaponIconTranspar > 0f)
						{
							if (tank.crateLastWeaponCollected == 0)
							{
								this.spriteBatch.Draw(Game1.theGame.iconBombPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconBombPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.crateLastWeaponCollected == 1)
							{
								this.spriteBatch.Draw(Game1.theGame.iconLargeBombPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconLargeBombPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.crateLastWeaponCollected == 2)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMinePIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconMinePIC), 1f, SpriteEffects.None, 0f);
								this.spriteBatch.Draw(Game1.theGame.iconMineBasePIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(tank.color.ToVector3().X, tank.color.ToVector3().Y, tank.color.ToVector3().Z, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconMineBasePIC), 1f, SpriteEffects.None, 0f);
								this.spriteBatch.Draw(Game1.theGame.iconMineTopPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(tank.mineTopColor.ToVector3().X, tank.mineTopColor.ToVector3().Y, tank.mineTopColor.ToVector3().Z, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconMineTopPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.crateLastWeaponCollected == 3)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMissilePIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconMissilePIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.crateLastWeaponCollected == 4)
							{
								this.spriteBatch.Draw(Game1.theGame.iconMervPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconMervPIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.crateLastWeaponCollected == 5)
							{
								this.spriteBatch.Draw(Game1.theGame.iconNukePIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.iconNukePIC), 1f, SpriteEffects.None, 0f);
							}
							else if (tank.crateLastWeaponCollected == 6)
							{
								this.spriteBatch.Draw(Game1.theGame.jetPackPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.jetPackPIC), 1f, SpriteEffects.None, 0f);
							}
							this.spriteBatch.Draw(this.iconWhiteFrame, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(this.iconWhiteFrame), 1f, SpriteEffects.None, 0f);
							this.spriteBatch.Draw(Game1.theGame.pointyBitPIC, new Vector2(tank.drawPosition.X, tank.drawPosition.Y + iconOffsetY + 28f), null, new Color(1f, 1f, 1f, tank.crateWeaponIconTranspar), 0f, tank.getCentreOrigin(Game1.theGame.pointyBitPIC), 1f, SpriteEffects.None, 0f);
						}
					}
				}
				if (Game1.replayMode)
				{
					this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, "R", new Vector2(120f * scale, 120f * scale), new Color(255, 0, 0, 180), 0f, Game1.cartoonFONT.MeasureString("R") / 2f, 1.75f * (this.optionScale * 1.2f), SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					if (!this.skipReplayCountdownTimer.isRunning)
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, "Skip", new Vector2(RENDER_AREA_X - 134f * scale, 95f * scale), new Color(255, 255, 255, 180), 0f, Game1.cartoonFONT.MeasureString("Skip") / 2f, 0.75f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
						this.spriteBatch.Draw(this.buttonAPIC, new Vector2(RENDER_AREA_X - 134f * scale, 150f * scale), null, new Color(255, 255, 255, 220), 0f, new Vector2((float)(this.buttonAPIC.Width / 2), (float)(this.buttonAPIC.Height / 2)), 0.95f, SpriteEffects.None, 0f);
						if (this.replaySkipVotes.Count > 0)
						{
							this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, this.replaySkipVotes.Count + " Votes", new Vector2(RENDER_AREA_X - 134f * scale, 200f * scale), new Color(255, 0, 0, 240), 0f, Game1.cartoonFONT.MeasureString(this.replaySkipVotes.Count + " Votes") / 2f, 0.75f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
						}
					}
					else
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, "Skipping..", new Vector2(RENDER_AREA_X - 134f * scale, 150f * scale), new Color(255, 255, 255, 180), 0f, Game1.cartoonFONT.MeasureString("Skipping..") / 2f, 0.75f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
				}
				// Round intro timing: names fade in over 0 to 3.6 seconds, stay fully opaque until
				// 5.2, then fade out by 6.8.
				float fadeHighTime = 6.8f;
				float opaqueHighTime = 5.2f;
				float opaqueLowTime = 3.6f;
				if (!this.gameBegun && this.roundBeginTimer.currentTime < (double)fadeHighTime)
				{
					float introAlpha;
					if (this.roundBeginTimer.currentTime > (double)opaqueHighTime)
					{
						float fadeSpan = fadeHighTime - opaqueHighTime;
						// For example, 6.0 seconds gives (6.8 - 6.0) / 1.6 = 0.5.
						introAlpha = (float)((double)fadeHighTime - this.roundBeginTimer.currentTime) / fadeSpan;
					}
					else if (this.roundBeginTimer.currentTime > (double)opaqueLowTime)
					{
						introAlpha = 1f;
					}
					else
					{
						introAlpha = (float)(this.roundBeginTimer.currentTime / (double)opaqueLowTime);
					}
					Gamemode[] lotteryModes = new Gamemode[]
					{
						Gamemode.Flying_Lottery,
						Gamemode.Lottery,
						Gamemode.Mirror_Lottery
					};
					foreach (TankSprite tank in Game1.tanks)
					{
						// In lottery modes, and in Shuffle when the shuffled mode is a lottery,
						// every unlimited (-1) weapon is shown above the tank, 95 pixels up.
						if (lotteryModes.Contains(Game1.gamemode) || (Game1.gamemode == Gamemode.Shuffle && lotteryModes.Contains(Game1.lastShuffledGameMode)))
						{
							List<int> unlimitedWeapons = new List<int>();
							for (int weapon = 0; weapon < tank.weaponsInStock.Length; weapon++)
							{
								if (tank.weaponsInStock[weapon] == -1)
								{
									unlimitedWeapons.Add(weapon);
								}
							}
							float iconOffsetY = -95f;
							float iconSpacing = 28f;
							float iconSide = -1f;
							using (List<int>.Enumerator weaponEnumerator = unlimitedWeapons.GetEnumerator())
							{
								while (weaponEnumerator.MoveNext())
								{
									int weapon = weaponEnumerator.Current;
									// The first icon is offset 28 pixels left. iconSide is then set
									// to 1, so every later icon sits 28 pixels right, and the
									// icons after the first share one spot.
									float iconOffsetX = iconSpacing * iconSide;
									if (weapon == 0)
									{
										this.spriteBatch.Draw(Game1.theGame.iconBombPIC, new Vector2(tank.drawPosition.X + iconOffsetX, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, introAlpha), 0f, tank.getCentreOrigin(Game1.theGame.iconBombPIC), 1f, SpriteEffects.None, 0f);
									}
									if (weapon == 1)
									{
										this.spriteBatch.Draw(Game1.theGame.iconLargeBombPIC, new Vector2(tank.drawPosition.X + iconOffsetX, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, introAlpha), 0f, tank.getCentreOrigin(Game1.theGame.iconLargeBombPIC), 1f, SpriteEffects.None, 0f);
									}
									if (weapon == 2)
									{
										this.spriteBatch.Draw(Game1.theGame.iconMinePIC, new Vector2(tank.drawPosition.X + iconOffsetX, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, introAlpha), 0f, tank.getCentreOrigin(Game1.theGame.iconMinePIC), 1f, SpriteEffects.None, 0f);
										this.spriteBatch.Draw(Game1.theGame.iconMineBasePIC, new Vector2(tank.drawPosition.X + iconOffsetX, tank.drawPosition.Y + iconOffsetY), null, new Color(tank.color.ToVector3().X, tank.color.ToVector3().Y, tank.color.ToVector3().Z, introAlpha), 0f, tank.getCentreOrigin(Game1.theGame.iconMineBasePIC), 1f, SpriteEffects.None, 0f);
										this.spriteBatch.Draw(Game1.theGame.iconMineTopPIC, new Vector2(tank.drawPosition.X + iconOffsetX, tank.drawPosition.Y + iconOffsetY), null, new Color(tank.mineTopColor.ToVector3().X, tank.mineTopColor.ToVector3().Y, tank.mineTopColor.ToVector3().Z, introAlpha), 0f, tank.getCentreOrigin(Game1.theGame.iconMineTopPIC), 1f, SpriteEffects.None, 0f);
									}
									if (weapon == 3)
									{
										this.spriteBatch.Draw(Game1.theGame.iconMissilePIC, new Vector2(tank.drawPosition.X + iconOffsetX, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, introAlpha), 0f, tank.getCentreOrigin(Game1.theGame.iconMissilePIC), 1f, SpriteEffects.None, 0f);
									}
									if (weapon == 4)
									{
										this.spriteBatch.Draw(Game1.theGame.iconMervPIC, new Vector2(tank.drawPosition.X + iconOffsetX, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, introAlpha), 0f, tank.getCentreOrigin(Game1.theGame.iconMervPIC), 1f, SpriteEffects.None, 0f);
									}
									if (weapon == 5)
									{
										this.spriteBatch.Draw(Game1.theGame.iconNukePIC, new Vector2(tank.drawPosition.X + iconOffsetX, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, introAlpha), 0f, tank.getCentreOrigin(Game1.theGame.iconNukePIC), 1f, SpriteEffects.None, 0f);
									}
									if (weapon == 6)
									{
										this.spriteBatch.Draw(Game1.theGame.jetPackPIC, new Vector2(tank.drawPosition.X + iconOffsetX, tank.drawPosition.Y + iconOffsetY), null, new Color(1f, 1f, 1f, introAlpha), 0f, tank.getCentreOrigin(Game1.theGame.jetPackPIC), 1f, SpriteEffects.None, 0f);
									}
									iconSide = 1f;
								}
							}
						}
						// In network games a tank's name is held back until an update has arrived
						// for that tank, so placeholder positions are never labelled.
						if (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))
						{
							Game1.drawTankName(this.spriteBatch, tank, new Vector2(tank.drawPosition.X, tank.drawPosition.Y - 50f), 0f, new Color?(new Color(tank.color.ToVector3().X, tank.color.ToVector3().Y, tank.color.ToVector3().Z, introAlpha)), new float?(350f), false, new float?(0.75f), 0.5f, false, null, null);
						}
					}
				}
				if (this.nukeFlashActive)
				{
					// The flash fades with the square of the timer ratio, so it drops slowly at
					// first and quickly near the end.
					float flashStrength = (float)this.nukeFlashTimer.currentTime / (float)this.nukeFlashTimer.totalTime;
					flashStrength *= flashStrength;
					// With the divisor 2.2, the flash peaks at about 255 / 2.2 = 115 alpha. The
					// start-of-game flash uses 1, reaching full white, and also resets the bloom
					// to the landscape's preset.
					GameVariables.nukeStartTransparency = 2.2f;
					if (this.startGameNukeFlash)
					{
						this.bloom.ActiveSettings = BloomSettings.PresetSettings[(int)GameVariables.landscapeType];
						GameVariables.nukeStartTransparency = 1f;
					}
					this.spriteBatch.Draw(this.nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(255, 255, 255, (int)(byte)(flashStrength / GameVariables.nukeStartTransparency * 255f)));
					BloomSettings activeSettings = this.bloom.ActiveSettings;
					float bloomThreshold = activeSettings.BloomThreshold;
					float baseSaturation = activeSettings.BaseSaturation;
					float blurAmount = activeSettings.BlurAmount;
					// New bloom settings are built from ActiveSettings every frame rather than
					// added onto the previous result, so the boost never builds up. At full
					// strength saturation triples and blur grows 31 times.
					this.bloom.Settings = new BloomSettings(activeSettings.Name, bloomThreshold, blurAmount, activeSettings.BloomIntensity, activeSettings.BaseIntensity, activeSettings.BloomSaturation, activeSettings.BaseSaturation)
					{
						BaseSaturation = baseSaturation + baseSaturation * 2f * flashStrength,
						BlurAmount = blurAmount + blurAmount * 30f * flashStrength
					};
				}
				foreach (TankSprite tank in Game1.tanks)
				{
					if (!tank.Dead && tank.emoticonTimer > 0f)
					{
						// The bubble and the icon inside it mirror to the tank's left when
						// doSpeechLeftFlip is set.
						float emoteOffsetX = tank.doSpeechLeftFlip ? (-53) : 50;
						float emoteOffsetY = -49f;
						float bubbleOffsetX = tank.doSpeechLeftFlip ? (-51) : 51;
						float bubbleOffsetY = -47f;
						float emoteAlpha = 1f;
						// The emote fades out over its last 1.333 seconds and is fully opaque
						// before that.
						if (tank.emoticonTimer < 1.3333334f)
						{
							emoteAlpha = tank.emoticonTimer / 1.3333334f;
						}
						this.spriteBatch.Draw(Game1.emoteSpeechBubble, new Vector2(tank.drawPosition.X + bubbleOffsetX, tank.drawPosition.Y + bubbleOffsetY), null, new Color(1f, 1f, 1f, emoteAlpha), 0f, tank.getCentreOrigin(Game1.emoteSpeechBubble), 1f, tank.doSpeechLeftFlip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
						int currentEmoteIndex = tank.currentEmoteIndex;
						Texture2D emoteSheet = null;
						switch (tank.currentEmoteType)
						{
						case EmoteType.Taunt:
							emoteSheet = Game1.emoteLaughTex;
							break;
						case EmoteType.Scared:
							emoteSheet = Game1.emoteScaredTex;
							break;
						case EmoteType.Death:
							emoteSheet = Game1.emoteGrrTex;
							break;
						}
						// Emote sheets are grids five frames wide of 34x34 frames. Index 7 reads
						// from (68, 34).
						this.spriteBatch.Draw(emoteSheet, new Vector2(tank.drawPosition.X + emoteOffsetX, tank.drawPosition.Y + emoteOffsetY), new Rectangle?(new Rectangle(currentEmoteIndex % 5 * 34, currentEmoteIndex / 5 * 34, 34, 34)), new Color(1f, 1f, 1f, emoteAlpha), 0f, new Vector2(16f, 16f), 1f, SpriteEffects.None, 0f);
					}
				}
				// The dimming overlay is clear up to 3.5 seconds, ramps to 180 alpha by 5.0, and
				// stays at 180 after that. At 4.25 seconds the alpha is 90.
				float dimAlpha = 180f;
				if (this.roundBeginTimer.currentTime > 3.5 && this.roundBeginTimer.currentTime < 5.0)
				{
					float dimProgress = ((float)this.roundBeginTimer.currentTime - 3.5f) / 1.5f;
					dimAlpha = 180f * dimProgress;
				}
				else if (this.roundBeginTimer.currentTime <= 3.5)
				{
					dimAlpha = 0f;
				}
				if (this.roundBeginTimer.currentTime > 0.0)
				{
					this.spriteBatch.Draw(Game1.tankCheckSpotsPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(50, 50, 50, (int)dimAlpha));
				}
				// The round banner shows between 4.1 and 7.2 seconds of the intro.
				if (!this.gameBegun && this.roundBeginTimer.currentTime < GameConstants.LevelStingStartTime && this.roundBeginTimer.currentTime > GameConstants.LevelStingEndTime)
				{
					if (this.roundBeginTimer.currentTime < 10.0)
					{
						string roundText = Translator.theTranslator.get(LangPhrase.GENERAL_ROUND) + " " + (this.numberOfRoundsPlayed + 1);
						// When exactly one round remains, the round number is replaced by the
						// final-round text.
						if (this.numberOfRoundsPlayed == GameVariables.NumberOfRoundsPerGame - 1f)
						{
							roundText = Translator.theTranslator.get(LangPhrase.GENERAL_FINALROUND);
						}
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, roundText, this.roundEffectPos, Color.White, 0f, Game1.cartoonFONT.MeasureString(roundText) / 2f, 2f * scale, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
					if (Game1.gamemode == Gamemode.Shuffle)
					{
						Vector2 modeTextPos = new Vector2(800f, RENDER_AREA_Y - 85f * scale);
						// The enum name doubles as the label shown, with underscores turned into
						// spaces, and its value indexes gamemodeColors.
						string modeName = Game1.lastShuffledGameMode.ToString().Replace("_", " ");
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, "(" + modeName + ")", modeTextPos, Game1.gamemodeColors[(int)Game1.lastShuffledGameMode], 0f, Game1.cartoonFONT.MeasureString("(" + modeName + ")") / 2f, 0.8f * scale, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
				}
				if (this.shopScreenTimer2.isRunning)
				{
					// This fade is twice the remaining fraction of shopScreenTimer2, clamped, so
					// the screen stays fully black for the first half of the timer.
					float shopFade = (1f - (float)this.shopScreenTimer2.currentTime / (float)this.shopScreenTimer2.totalTime) * 2f;
					float shopAlpha = MathHelper.Clamp(shopFade, 0f, 1f);
					this.spriteBatch.Draw(this.nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(0f, 0f, 0f, shopAlpha));
					// Above 1.9, within the first 5% of the timer, the loading text shows and any
					// nuke flash is cancelled, so the flash cannot carry into the next screen.
					if (shopFade > 1.9f)
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_LOADING), new Vector2(800f, 450f - 20f * scale), new Color(255f, 255f, 255f, shopAlpha), 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_LOADING)) / 2f, 1f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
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
						// Network games show the pauser's name in brackets; local games prefix it
						// with the paused-by phrase.
						string beforeText = NetworkMgr.IsNetworkGame ? "(" : (Translator.theTranslator.get(LangPhrase.MENU_PAUSEDBY) + " ");
						string afterText = NetworkMgr.IsNetworkGame ? ")" : null;
						Game1.drawTankName(this.spriteBatch, Game1.tanks[Game1.pausedBy], new Vector2(800f, 134f * scale), 0f, null, new float?(1400f), false, new float?(0.8f), 1f, false, afterText, beforeText);
					}
					else
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_PAUSED), new Vector2(800f, 134f * scale), Game1.tanks[Game1.pausedBy].color, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_PAUSED)) / 2f, 1f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					}
					this.drawScores(this.spriteBatch, 225f, 800f, 60f, 900f, false, true);
					this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_QUIT), new Vector2(800f - 282f * scale, 642f * scale), Color.Gray, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_QUIT)) / 2f, 0.8f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					this.spriteBatch.Draw(this.buttonStartPIC, new Vector2(800f - 282f * scale, 688f * scale), null, Color.White, 0f, new Vector2((float)(this.buttonStartPIC.Width / 2), (float)(this.buttonStartPIC.Height / 2)), 0.8f, SpriteEffects.FlipHorizontally, 0f);
					// The controls option is offered only offline.
					if (!NetworkMgr.IsNetworkGame)
					{
						this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_CONTROLS), new Vector2(800f, 642f * scale), Color.Gray, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_CONTROLS)) / 2f, 0.8f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
						this.spriteBatch.Draw(this.buttonYPIC, new Vector2(800f, 688f * scale), null, Color.White, 0f, new Vector2((float)(this.buttonYPIC.Width / 2), (float)(this.buttonYPIC.Height / 2)), 0.85f, SpriteEffects.None, 0f);
					}
					this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_RESUME), new Vector2(800f + 282f * scale, 642f * scale), Color.Gray, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_RESUME)) / 2f, 0.8f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					this.spriteBatch.Draw(this.buttonStartPIC, new Vector2(800f + 282f * scale, 688f * scale), null, Color.White, 0f, new Vector2((float)(this.buttonStartPIC.Width / 2), (float)(this.buttonStartPIC.Height / 2)), 0.8f, SpriteEffects.None, 0f);
				}
				if (this.pauseShowControls)
				{
					float textOffsetY = -40f * scale;
					this.spriteBatch.Draw(this.nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(180, 180, 180, 128));
					float controllersOffsetY = -42f * scale;
					this.spriteBatch.Draw(this.controllersPIC, new Vector2(800f, (float)((int)(384f * scale + controllersOffsetY))), null, Color.White, 0f, new Vector2((float)this.controllersPIC.Width, (float)this.controllersPIC.Height) / 2f, scale, SpriteEffects.None, 0f);
					float leftColumnX = 800f - 297f * scale;
					float rightColumnX = 800f + 297f * scale;
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_JETPACK), new Vector2(leftColumnX, 186f * scale + textOffsetY), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_HOP), new Vector2(leftColumnX, 250f * scale + textOffsetY), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_CHANGEWEAP), new Vector2(leftColumnX, 323f * scale + textOffsetY), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_MOVEMENT), new Vector2(leftColumnX, 462f * scale + textOffsetY), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_ACCUAIM), new Vector2(leftColumnX, 499f * scale + textOffsetY), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_TAUNT), new Vector2(leftColumnX, 537f * scale + textOffsetY), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_LAMENT), new Vector2(leftColumnX, 574f * scale + textOffsetY), 0.4f, Game1.Text_Justification.RIGHT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SHOOT), new Vector2(rightColumnX, 187f * scale + textOffsetY), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_DASH), new Vector2(rightColumnX, 250f * scale + textOffsetY), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_PAUSE), new Vector2(rightColumnX, 324f * scale + textOffsetY), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_EMP), new Vector2(rightColumnX, 435f * scale + textOffsetY), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SHIELD), new Vector2(rightColumnX, 467f * scale + textOffsetY), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SHOCKWAVE), new Vector2(rightColumnX, 498f * scale + textOffsetY), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_MEGAHOP), new Vector2(rightColumnX, 528f * scale + textOffsetY), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_AIMING), new Vector2(rightColumnX, 558f * scale + textOffsetY), 0.4f, Game1.Text_Justification.LEFT);
					this.drawStrJustify(this.spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SELFDESTRUCT), new Vector2(800f - 196f * scale, 403f * scale + textOffsetY), 0.4f, Game1.Text_Justification.LEFT);
					this.spriteBatch.DrawOutlinedString(Game1.cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_RETURN), new Vector2(800f, 665f * scale), Color.White, 0f, Game1.cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_RETURN)) / 2f, 0.75f, SpriteEffects.None, 0f, default(Color?), 1.5f, false, true);
					this.spriteBatch.Draw(this.buttonBPIC, new Vector2(800f, 710f * scale), null, Color.White, 0f, new Vector2((float)(this.buttonBPIC.Width / 2), (float)(this.buttonBPIC.Height / 2)), 0.85f, SpriteEffects.None, 0f);
				}
				if (!this.gameBegun)
				{
					// The countdown digit pulses with 1 minus the fractional second, times 1.1, so
					// each digit starts large and shrinks. At 2.3 seconds the scale is 0.77.
					// During the first second the scale is a further 1.5 times larger.
					float digitScale = (1f - Math.Abs((int)this.roundBeginTimer.currentTime - (float)this.roundBeginTimer.currentTime)) * 1.1f;
					if (this.roundBeginTimer.currentTime < 1.0)
					{
						digitScale *= 1.5f;
					}
					// The sheet holds four stacked frames, picked with row 3 - floor(t). Times 0
					// to 1 show the bottom frame and 3 to 4 the top. The tint comes from
					// tankColors at index floor(t), so it needs at least four entries.
					if (this.roundBeginTimer.currentTime < 4.0)
					{
						float frameHeight = (float)(this.countdownPIC.Height / 4);
						this.spriteBatch.Draw(this.countdownPIC, new Vector2(800f, 378f), new Rectangle?(new Rectangle(0, (int)(frameHeight * (float)(3 - (int)this.roundBeginTimer.currentTime)), this.countdownPIC.Width, (int)frameHeight)), Game1.tankColors[(int)this.roundBeginTimer.currentTime], 0f, new Vector2((float)(this.countdownPIC.Width / 2), frameHeight / 2f), digitScale, SpriteEffects.None, 0f);
					}
				}
				// The waiting fade only rises while a network round timer is stopped at exactly
				// 7.5. The alpha moves 4 per frame, reaching its cap of 128 after 32 frames and
				// falling back to 0 the same way.
				if (NetworkMgr.IsNetworkGame && !this.roundBeginTimer.isRunning && this.roundBeginTimer.currentTime == GameConstants.LevelRoundStartTime)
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
