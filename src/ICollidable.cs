/*
 * Declares a single contract method, checkCollisions, which takes no arguments and returns
 * nothing, for objects that check their own collisions.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using log4net;


namespace RoboCritters
{
    public interface ICollidable
    {
        void checkCollisions();
    }
}
