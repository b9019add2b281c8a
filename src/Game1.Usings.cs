#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Ionic.Zip;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Net;
using log4net;
using RoboCritters.Modules.Networking.Enums;
using Newtonsoft.Json;
#endregion

namespace RoboCritters
{
    public partial class Game1
    {
    }//end class
}//end namespace
