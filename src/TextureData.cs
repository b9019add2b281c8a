/*
 * TextureData bundles a flat array of pixel colors with the width and height that describe its
 * layout.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters {
    public class TextureData {
        public Color[] Data { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public TextureData(Color[] Data, int Width, int Height) {
            this.Data = Data;
            this.Width = Width;
            this.Height = Height;
        }
    }
}
