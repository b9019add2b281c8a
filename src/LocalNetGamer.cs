/*
 * A NetGamer created with IsLocal set to true that also records which controller PlayerIndex
 * drives it. All other values pass straight to the base constructor.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    public class LocalNetGamer : NetGamer
    {
        public PlayerIndex controllerNum { get; set; }

        public LocalNetGamer(PlayerIndex controllerNum, string NetEnvMachineId, String pGamertag, bool pIsHost, Texture2D pProfilePic) : base(NetEnvMachineId, pGamertag, pIsHost, true, pProfilePic)
        {
            this.controllerNum = controllerNum;
        }
    }
}
